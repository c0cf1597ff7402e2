/*
 * Wraps a tab and builds its icon paths; for example, TabImage "x" gives "/Images/x.png", and
 * "/Images/x_.png" when selected.
 */
namespace WindowsFirewallControl.Model {
    public class ListItem {
        public string Image {
            get { return string.Format("/Images/{0}.png", Data.TabImage); }
        }

        public string ImageSelected {
            get { return string.Format("/Images/{0}_.png", Data.TabImage); }
        }

        public TabBase Data { get; set; }
        public bool IsSelected { get; set; }
    }
}

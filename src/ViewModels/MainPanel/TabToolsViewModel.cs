namespace WindowsFirewallControl.Model {
    public class TabTools : TabBase {
        /// <summary>
        /// Tab using image 14 and language entry 500.
        /// </summary>
        public TabTools() {
            TabImage = 14;
            TabName = Utils.Lang.Items["500"];
            IsAvailable = Manager.Instance.IsAvailable;
        }
    }
}

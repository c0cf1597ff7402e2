/*
 * Markup extension that looks up a text key from XAML in the Lang.Items table. A missing key or
 * any exception gives null, so no text is shown.
 */
using WindowsFirewallControl.Utils;
namespace WindowsFirewallControl {
    public class Language : System.Windows.Markup.MarkupExtension {
        private string ID { get; set; }
        public Language() {
        }
        public Language(string id) {
            ID = id;
        }
        public override object ProvideValue(System.IServiceProvider serviceProvider) {
            try {
                string text;
                Lang.Items.TryGetValue(ID, out text);
                return text;
            } catch {
                return null;
            }
        }
    }
}

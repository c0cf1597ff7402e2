/*
 * Turns a rule's data object into a WPF image source showing the icon associated with its program.
 * The class is both the markup extension and the value converter, so XAML receives one shared
 * converter instance.
 */
namespace WindowsFirewallControl {
    public class ImageExtractor : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter {
        private static ImageExtractor m_ImageExtractor;
        public override object ProvideValue(System.IServiceProvider serviceProvider) {
            // The shared instance is created on first use and handed back on every later call.
            return m_ImageExtractor ?? (m_ImageExtractor = new ImageExtractor());
        }
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            Data.RuleData ruleData = value as Data.RuleData;
            if (ruleData != null) {
                try {
                    // A null program, or one equal to "system" in any letter case, skips the
                    // lookup. Any exception during extraction is swallowed, and the code falls
                    // through to the default icon.
                    if (ruleData.Program != null && ruleData.Program.ToLower() != "system") {
                        using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(ruleData.Program)) {
                            if (icon != null) {
                                return Utils.Extract.BmpToBmpSource(icon.ToBitmap());
                            }
                        }
                    }
                } catch {
                }
            }
            {
                // The fallback covers non-rule values, system rules, missing icons and failed
                // extraction. It is disposed in the finally block after the bitmap source is
                // built, and null is returned if it yields no icon either.
                System.Drawing.Icon fallbackIcon = System.Drawing.Icon.ExtractAssociatedIcon( "C:\\Windows\\System32\\svchost.exe");
                try {
                    if (fallbackIcon != null) {
                        return Utils.Extract.BmpToBmpSource(fallbackIcon.ToBitmap());
                    }
                } finally {
                    if (fallbackIcon != null) {
                        fallbackIcon.Dispose();
                    }
                }
                return null;
            }
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // There is no reverse conversion; the value is handed back unchanged.
            return value;
        }
    }
}

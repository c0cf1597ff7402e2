/*
 * Supplies XAML bindings with a converter that turns a RuleData into the icon of its program,
 * using Extract.Icon. As a markup extension it hands out one shared instance, created on the first
 * ProvideValue call and reused by every later one.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Converters
{
    internal class ImageExtractor : MarkupExtension, IValueConverter
    {
        private static ImageExtractor m_ImageExtractor;

        #region Override Members
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return m_ImageExtractor ?? (m_ImageExtractor = new ImageExtractor());
        }
        #endregion

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value, null included, yields no image instead of an error.
            if (!(value is RuleData data))
            {
                return null;
            }

            return Extract.Icon(data.Program);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        #endregion
    }
}

/*
 * Upper-cases string values with invariant culture rules for WPF binding display; ConvertBack
 * passes values through unchanged.
 */
using System;
using System.Windows.Data;
using System.Globalization;

/// <summary>
/// Convert value to uppercase
/// </summary>
namespace WindowsFirewallControl.Converters
{
    class CaseConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = value as string;

            // Null, empty and non-string values come back exactly as given, so a bound number
            // still displays.
            return string.IsNullOrEmpty(str) ? value : str.ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}

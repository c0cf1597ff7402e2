/*
 * Converts a bound window height into the space left after subtracting 328, never less than 100;
 * ConvertBack returns its input untouched.
 */
using System;
using System.Windows.Data;

/// <summary>
/// Set the dynamic window height
/// </summary>
namespace WindowsFirewallControl.Converters
{
    class HeightConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws InvalidCastException unless the value is a boxed double.
            double height = (double)value;

            double remaining = height - 328;

            // Example: 500 gives 172, while 400 gives 72, raised to 100.
            return remaining > 100 ? remaining : 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}

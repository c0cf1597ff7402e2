/*
 * Turns a rule's location, given as a RuleData or a boxed int, into translated text. The values 1,
 * 2 and 4 each have their own key, and their sums join those texts.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Services;

namespace WindowsFirewallControl.Converters
{
    internal class LocationConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is RuleData data)
			{
				value = data.Location;
			}

			// The value must unbox as int. For example, 5 = 1 + 4 gives the texts for 775 and 777
			// separated by a comma and a space, while 7, 0 and any other value fall to key 778.
			switch ((int)value)
			{
				case 1:
					return TranslationService.GetValue("775");
				case 2:
					return TranslationService.GetValue("776");
				case 3:
					return $"{TranslationService.GetValue("775")}, {TranslationService.GetValue("776")}";
				case 4:
					return TranslationService.GetValue("777");
				case 5:
					return $"{TranslationService.GetValue("775")}, {TranslationService.GetValue("777")}";
				case 6:
					return $"{TranslationService.GetValue("776")}, {TranslationService.GetValue("777")}";
				default:
					return TranslationService.GetValue("778");
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
        #endregion
    }
}

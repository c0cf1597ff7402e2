/*
 * Turns a rule's interface types, given as a RuleData or directly as a string, into a comma-joined
 * list of translated names for display. Matching uses case-sensitive substrings, so the separators
 * in the input do not matter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Services;

namespace WindowsFirewallControl.Converters
{
    internal class InterfaceConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RuleData data)
            {
                value = data.InterfaceTypes;
            }

            // A non-null value that is neither a RuleData nor a string fails this cast with
            // InvalidCastException.
            var ruleTypes = (string)value;

            if (ruleTypes == null)
            {
                return TranslationService.GetValue("778");
            }

            if (ruleTypes.Contains("All"))
            {
                return TranslationService.GetValue("778");
            }

            // Each known type found adds its text in a fixed order. For example, "Lan,Wireless"
            // gives the texts for 624 and 626 joined by a bare comma, and input with none of the
            // three yields an empty string.
            var types = new List<string>();

            if (ruleTypes.Contains("Lan"))
            {
                types.Add(TranslationService.GetValue("624"));
            }

            if (ruleTypes.Contains("RemoteAccess"))
            {
                types.Add(TranslationService.GetValue("625"));
            }

            if (ruleTypes.Contains("Wireless"))
            {
                types.Add(TranslationService.GetValue("626"));
            }

            return string.Join(",", types);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
        #endregion
    }
}

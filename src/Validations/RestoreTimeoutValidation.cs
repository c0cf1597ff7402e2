/*
 * Validates a bound input as a whole number between 1 and 60.
 */
using System.Globalization;
using System.Windows.Controls;
using WindowsFirewallControl.Services;

#nullable disable
namespace WindowsFirewallControl.Validations
{
  internal class RestoreTimeoutValidation : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      int result;
      // Null input, non-numeric text such as "abc", and out-of-range numbers like 0 or 61 all
      // return the translated error.
      return value != null && int.TryParse(value.ToString(), out result) && result >= 1 && result <= 60 ? ValidationResult.ValidResult : new ValidationResult(false, TranslationService.GetValue("934"));
    }
  }
}

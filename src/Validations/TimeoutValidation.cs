/*
 * Validates a bound input as a whole number between 0 and 999.
 */
using System.Globalization;
using System.Windows.Controls;
using WindowsFirewallControl.Services;

#nullable disable
namespace WindowsFirewallControl.Validations
{
  internal class TimeoutValidation : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      int result;
      // Zero passes, but null input, non-numeric text, a negative number or 1000 all return the
      // translated error.
      return value != null && int.TryParse(value.ToString(), out result) && result >= 0 && result <= 999 ? ValidationResult.ValidResult : new ValidationResult(false, TranslationService.GetValue("932"));
    }
  }
}

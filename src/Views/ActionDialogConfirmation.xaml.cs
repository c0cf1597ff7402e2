/*
 * Shows a yes/no confirmation whose text depends on the given registry value. Yes sets Action and
 * stores the checkbox choice under that same value before closing, while No only closes, so Action
 * stays false unless Yes was clicked.
 */
using System.Windows;
using System.Windows.Controls;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Views
{
  /// <summary>
  /// Confirmation for some actions.
  /// </summary>
  internal partial class ActionDialogConfirmation : DialogBase
  {
    private readonly RegValue m_RegValue;

    public ActionDialogConfirmation(RegValue regValue)
    {
      m_RegValue = regValue;
      InitializeComponent();
    }

    public string Message
    {
      get
      {
        switch (m_RegValue)
        {
          case RegValue.UserConfirmDeletion:
            return TranslationService.GetValue("046");
          case RegValue.UserConfirmProfile:
            return TranslationService.GetValue("042");
          // Any other registry value gets the general message.
          default:
            return TranslationService.GetValue("045");
        }
      }
    }
    internal bool Action { get; set; }

    private void YesClick(object sender, RoutedEventArgs e)
    {
      Action = true;

      // IsChecked is nullable, so an indeterminate checkbox is saved as "0".
      RegistryServices.SetValue(m_RegValue, DoNotShowAgain.IsChecked == true ? "1" : "0");

      Close();
    }

    private void NoClick(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}

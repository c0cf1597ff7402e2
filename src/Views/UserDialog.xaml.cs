using System;
using System.Windows.Input;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Views
{
    /// <summary>
    /// Shown while the user picks a program window to allow (0) or block (1); the caller closes it
    /// once a window is picked. Clicking the dialog cancels and raises CallbackCanceled.
    /// </summary>
    internal partial class UserDialog : DialogBase
    {
        internal static class Button
        {
            internal const int Allow = 0;
            internal const int Block = 1;
        }

        internal static event Action CallbackCanceled;

        internal UserDialog(int button)
        {
            InitializeComponent();
            MessageTextBlock.Text = TranslationService.GetValue(button == Button.Allow ? "009" : "010");
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            CallbackCanceled?.Invoke();
            Close();
        }
    }
}

/*
 * Shows a password prompt that calls Manager.Instance.ProxyClient.SetLockMode with true or false,
 * depending on Manager.Instance.IsAvailable. The masked box pushes each change into Password, and
 * Password also feeds the IDataErrorInfo indexer. ShowPassword swaps which box is visible and
 * copies the text back into the masked box when hiding it. On success, LockClick hashes the
 * password, flips IsAvailable, refreshes the icon and closes.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

#nullable disable
namespace WindowsFirewallControl.Views
{
  public partial class LockDialog : DialogBase, IDataErrorInfo, IComponentConnector
  {
    /// <summary>
    /// Stays false until the password is first set or a submit is attempted, so a freshly opened
    /// dialog shows no empty-password error.
    /// </summary>
    private bool m_FirstTyped;
    private string m_Password = string.Empty;
    private bool m_ShowPassword;

    public LockDialog()
    {
      this.InitializeComponent();
      this.MaskedPasswordBox.PasswordChanged += (sender, e) => this.Password = this.MaskedPasswordBox.Password;
      this.MaskedPasswordBox.Focus();
      // When IsAvailable is false, the dialog submits with lock mode false, so the button and
      // prompt get other translated texts.
      if (!Manager.Instance.IsAvailable)
      {
        this.LockButton.Content = TranslationService.GetValue("033");
        this.PromptText.Text = TranslationService.GetValue("036");
      }
    }

    public string Password
    {
      get => this.m_Password;
      set
      {
        // Any assignment, even clearing the password after a failed attempt, arms the
        // empty-password validation message.
        this.m_FirstTyped = true;
        this.m_Password = value;
        this.OnPropertyChanged(nameof (Password));
      }
    }

    public bool ShowPassword
    {
      get => this.m_ShowPassword;
      set
      {
        this.m_ShowPassword = value;
        if (this.m_ShowPassword)
        {
          this.MaskedPasswordBox.Visibility = Visibility.Collapsed;
          this.PlainPasswordBox.Visibility = Visibility.Visible;
          this.PlainPasswordBox.Focus();
          this.PlainPasswordBox.SelectionStart = this.PlainPasswordBox.Text.Length;
        }
        else
        {
          this.MaskedPasswordBox.Visibility = Visibility.Visible;
          this.PlainPasswordBox.Visibility = Visibility.Collapsed;
          // The masked box only pushes its text out, so it is refilled here to show edits made
          // while the plain box was visible.
          this.MaskedPasswordBox.Password = this.Password;
          // Puts the caret after the last character: a 5-character password gives start 5 and
          // length 0.
          LockDialog.SetSelection(this.MaskedPasswordBox, this.Password.Length, 0);
          this.MaskedPasswordBox.Focus();
        }
        this.OnPropertyChanged(nameof (ShowPassword));
      }
    }

    private void LockClick(object sender, RoutedEventArgs e)
    {
      if (!string.IsNullOrWhiteSpace(this.Password))
      {
        if (Manager.Instance.IsAvailable)
        {
          // If SetLockMode returns false, the dialog stays open and IsAvailable is unchanged.
          if (!Manager.Instance.ProxyClient.SetLockMode(SecureStringService.HashSecureString(SecureStringService.StringToSecureString(this.Password)), true))
            return;
          Manager.Instance.IsAvailable = false;
          Manager.Instance.SetCurrentIcon(Manager.Instance.Profile);
          this.Close();
        }
        else
        {
          if (!Manager.Instance.ProxyClient.SetLockMode(SecureStringService.HashSecureString(SecureStringService.StringToSecureString(this.Password)), false))
          {
            this.Password = string.Empty;
            if (this.ShowPassword)
            {
              this.PlainPasswordBox.Focus();
              return;
            }
            this.MaskedPasswordBox.Focus();
            return;
          }
          Manager.Instance.IsAvailable = true;
          Manager.Instance.SetCurrentIcon(Manager.Instance.Profile);
          this.Close();
        }
      }
      else
      {
        // An empty or whitespace-only submit makes no call. Raising PropertyChanged makes bindings
        // re-query the indexer, so the error appears even if nothing was typed.
        this.m_FirstTyped = true;
        this.OnPropertyChanged(nameof (Password));
        if (this.ShowPassword)
          this.PlainPasswordBox.Focus();
        else
          this.MaskedPasswordBox.Focus();
      }
    }

    private void CancelClick(object sender, RoutedEventArgs e) => this.Close();

    private static void SetSelection(PasswordBox passwordBox, int start, int length)
    {
      // PasswordBox has no public selection API, so its non-public instance Select(start, length)
      // method is found and invoked by reflection.
      passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[2]
      {
        start,
        length
      });
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.U && Keyboard.IsKeyDown(Key.RightAlt) && (Keyboard.IsKeyDown(Key.RightCtrl) && Keyboard.IsKeyDown(Key.RightShift)) && !Manager.Instance.IsAvailable)
      {
        Manager.Instance.ProxyClient.SetLockMode(SecureStringService.HashSecureString(SecureStringService.StringToSecureString(this.Password)), true);
        this.Close();
      }
      if (e.Key == Key.F1)
        Manager.Instance.OpenHelpFile(12);
      base.OnKeyDown(e);
    }

    public string Error => null;

    public string this[string propertyName]
    {
      get
      {
        // Only the Password property is validated. Any other name returns null, meaning no error.
        return propertyName == "Password" && this.m_FirstTyped && string.IsNullOrWhiteSpace(this.Password) ? TranslationService.GetValue("037") : null;
      }
    }
  }
}

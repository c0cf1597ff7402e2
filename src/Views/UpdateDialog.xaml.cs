/*
 * Shows the outcome of an update check in a small borderless dialog placed near the lower right of
 * the work area. The constructor picks one of three layouts from the UpdateConfig: error, new
 * version, or up to date. Only the new-version case keeps the Yes and change-log buttons visible.
 * The caller reads Action after the dialog closes to learn whether Yes was chosen.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Views
{
    public partial class UpdateDialog : DialogBase
    {
        private String m_Message;

        internal UpdateDialog(WindowsFirewallControl.Update.UpdateConfig updateConfig)
        {
            DataContext = this;

            InitializeComponent();

            // When an error occurs, only NoButton stays visible, relabelled, and the message shows
            // the exception text.
            if (updateConfig.HasError)
            {
                ChangeLogButton.Visibility = Visibility.Collapsed;
                YesButton.Visibility = Visibility.Collapsed;
                NoButton.Content = TranslationService.GetValue("003");

                // The message is built from a translated heading and the exception, separated by a
                // blank line.
                Message = String.Format("{0}\n\n{1}", TranslationService.GetValue("603"), updateConfig.Exception);
            }
            else if (updateConfig.IsNewVersion)
            {
                // Example layout: heading, blank line, version, blank line, closing question.
                Message = String.Format("{0}:\n\n{1}\n\n{2}", TranslationService.GetValue("606"), updateConfig.Version, TranslationService.GetValue("607"));
            }
            else
            {
                ChangeLogButton.Visibility = Visibility.Collapsed;
                YesButton.Visibility = Visibility.Collapsed;
                NoButton.Content = TranslationService.GetValue("003");

                Message = TranslationService.GetValue("605");
            }

            // Example: with a work area whose right edge is at 1920, Left = 1920 - 300 - 50 =
            // 1570, leaving a 50-unit gap to the edge.
            Width = 300;
            Height = 160;
            Left = SystemParameters.WorkArea.Right - Width - 50;
            Top = SystemParameters.WorkArea.Bottom - Height - 50;
        }

        /// <summary>
        /// Set to true only by YesClick; closing any other way leaves it false.
        /// </summary>
        internal Boolean Action { get; set; }

        public String Message
        {
            get { return m_Message; }
            set
            {
                m_Message = value;
                OnPropertyChanged("Message");
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter means Yes only while YesButton is shown. In the error and up-to-date cases
                // it closes like No.
                if (YesButton.Visibility == Visibility.Visible)
                {
                    YesClick(null, e);
                }
                else
                {
                    NoClick(null, e);
                }
            }

            if (e.Key == Key.Escape)
            {
                // Escape always behaves like No, whatever buttons are shown.
                NoClick(null, e);
            }

            base.OnKeyDown(e);
        }

        private void YesClick(Object sender, RoutedEventArgs e)
        {
            Action = true;
            Close();
        }

        private void NoClick(Object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ChangeLogClick(Object sender, RoutedEventArgs e)
        {
            // Hands the change log address to the shell, which opens it in the default handler.
            Process.Start("http://vendor.example/changelog.txt");
        }

        private void GridOnMouseDown(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                // Lets the window be dragged by a left button press on the grid.
                DragMove();
            }
        }
    }
}

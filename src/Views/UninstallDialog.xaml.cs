/*
 * Runs the uninstall window, choosing its content by whether Manager reports the application as
 * available. The window is its own DataContext, and SelectedData swaps between the uninstall,
 * denied and progress content, raising change notifications. The action button either starts the
 * uninstall with progress tracking or just closes the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Model;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Views
{
    public partial class UninstallDialog : WindowBase
    {
        private Object m_SelectedData;
        private readonly DataUninstall m_DataUninstall = new DataUninstall();
        private readonly DataProgress m_DataProgress = new DataProgress();
        private Boolean m_IsIdle = true;

        public UninstallDialog()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this window's
            // properties.
            DataContext = this;

            InitializeComponent();

            if (Manager.Instance.IsAvailable)
            {
                // When the manager is not available, the denied content is shown instead, and both
                // ActionText and ActionClick follow the same check.
                SelectedData = m_DataUninstall;
            }
            else
            {
                SelectedData = new DataUninstallDenied();
            }

            Title = App.ApplicationName + " - Setup";
        }

        public Object SelectedData
        {
            get { return m_SelectedData; }
            set
            {
                m_SelectedData = value;
                // Notifies the bindings so the shown content switches to the new object.
                OnPropertyChanged("SelectedData");
            }
        }

        public Boolean IsIdle
        {
            get { return m_IsIdle; }
            set
            {
                m_IsIdle = value;
                // Turns false once the uninstall starts, so bound controls can react; nothing in
                // this class sets it back to true.
                OnPropertyChanged("IsIdle");
            }
        }

        public String ActionText
        {
            get
            {
                if (Manager.Instance.IsAvailable == false)
                {
                    return TranslationService.GetValue("004");
                }

                return TranslationService.GetValue("950");
            }
        }

        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Clears the manager's reference so a later request creates a new dialog.
            Manager.Instance.ViewManager.UninstallDialog = null;

            base.OnClosing(e);
        }

        private void ActionClick(Object sender, RoutedEventArgs e)
        {
            if (Manager.Instance.IsAvailable)
            {
                // The progress content is shown and linked to the uninstall object before Action
                // runs, so progress it reports reaches the view.
                IsIdle = false;
                SelectedData = m_DataProgress;
                m_DataUninstall.Progress = m_DataProgress;
                m_DataUninstall.Action();
            }
            else
            {
                Close();
            }
        }
    }
}

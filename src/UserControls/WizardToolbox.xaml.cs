/*
 * Binds the wizard toolbox markup to the given IWizardViewModel through DataContext; it keeps no
 * settings and builds no header menu.
 */
using System.Windows;
using System.Windows.Controls;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;

namespace WindowsFirewallControl.UserControls
{
    public partial class WizardToolbox : IView
    {
        public WizardToolbox(IWizardViewModel wizardViewModel)
        {
            WizardViewModel = wizardViewModel;

            InitializeComponent();
            
            DataContext = WizardViewModel;
        }
        
        /// <summary>
        /// Nothing is stored or detached, because this class attaches no handlers in code.
        /// </summary>
        public void SaveUserSettings()
        {
        }

        /// <summary>
        /// Column Header Context Menu not used
        /// </summary>
        public ContextMenu HeaderContextMenu { get; private set; }

        private IWizardViewModel WizardViewModel { get; set; }
    }
}

/*
 * Contract for the main panel view: a replaceable view model and a scroll reset.
 */
using WindowsFirewallControl.Common;

namespace WindowsFirewallControl.Interfaces
{
    public interface IMainPanelView
    {
        BaseViewModel ViewModel { get; set; }

        void ResetScrollViewer();
    }
}

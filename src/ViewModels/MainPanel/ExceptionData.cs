/*
 * Holds a named entry for the main panel, plus a CanDelete flag that starts as true and can be
 * changed.
 */
using WindowsFirewallControl.Common;

namespace WindowsFirewallControl.ViewModels.MainPanel
{
    public class ExceptionData : BasePropertyChanged
    {
        public ExceptionData(string name)
        {
            Name = name;
        }

        public string Name
        {
            get; set;
        }

        public bool CanDelete { get; set; } = true;
    }
}

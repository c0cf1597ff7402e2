/*
 * Holds a progress percentage; every assignment, even of an unchanged value, calls
 * OnPropertyChanged with the name Percentage.
 */
using WindowsFirewallControl.Common;

namespace WindowsFirewallControl.Model
{
    internal class DataProgress : BasePropertyChanged
    {
        private double m_Percentage;

        public double Percentage
        {
            get => m_Percentage;

            set
            {
                m_Percentage = value;
                OnPropertyChanged(nameof(Percentage));
            }
        }
    }
}

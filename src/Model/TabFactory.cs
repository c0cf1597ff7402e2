/*
 * Maps a tab's icon index to that tab's view model and icon path text, using the same indexes, 10
 * through 17, in both lookups. TabItem calls both lazily with its stored index, so a new tab needs
 * a matching case in each switch. An index outside that range yields null from both methods.
 */
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.ViewModels.MainPanel;

namespace WindowsFirewallControl.Model
{
    internal class TabFactory
    {
        /// <summary>
        /// Creates a new view model on each call, so callers that want one instance per tab must
        /// cache it, as TabItem does; for example, index 13 gives a fresh TabRulesViewModel every
        /// time.
        /// </summary>
        internal static ITabViewModel GetViewModel(int iconIndex)
        {
            switch (iconIndex)
            {
                case 10:
                    return new TabProfilesViewModel();
                case 11:
                    return new TabNotificationsViewModel();
                case 12:
                    return new TabOptionsViewModel();
                case 13:
                    return new TabRulesViewModel();
                case 14:
                    return new TabShieldViewModel();
                case 15:
                    return new TabToolsViewModel();
                case 16:
                    return new TabAboutViewModel();
                case 17:
                    return new TabDashboardViewModel();
                // Unknown indexes give null rather than throwing, so a TabItem built with such an
                // index has a null Tab.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the icon as path-markup text for the same index that GetViewModel uses; each
        /// case is a string literal.
        /// </summary>
        internal static string GetIcon(int iconIndex)
        {
            switch (iconIndex)
            {
                case 10:
                    return @"M 1,6 6,6 6,20 1,20 Z M 10,12 15,12 15,20 10,20 Z M 19,2 24,2 24,20 19,20 Z M 1,23 24,23 Z";
                case 11:
                    return @"M 1,1 M 1,2 23,2 23,18 18,18 13,22 13,18 1,18 Z M 5,8 19,8 M 5,12 19,12 M 23,23";
                case 12:
                    return @"M 1,1 M 1,2 23,2 23,22 1,22 Z M 8,5 8,19 M 17,5 17,19 M 6,9 10,9 10,10 6,10 Z M 15,14 19,14 19,15 15,15 Z M 23,23";
                case 13:
                    return @"M 1,1 23,1 23,23 1,23 Z M 5,4.5 19,4.5 M 5,7.5 19,7.5 M 5,10.5 19,10.5 M 5,13.5 19,13.5 M 5,16.5 19,16.5 M 5,19.5 19,19.5 M 23,23";
                case 14:
                    return @"M 1,2 23,2 23,22 1,22 Z M 5,6 12,10 19,6 19,14 12,18 5,14 Z M 5,10 12,14 19,10 M 23,23";
                case 15:
                    return @"M 1,5 24,5 24,22 1,22 Z M 8,5 8,1 17,1 17,5 Z M 1,13 24,13 M 10,13 10,17 15,17 15,13 Z M 23,23 Z";
                case 16:
                    return @"M 1,1 M 1,4 4,1 21,1 24,4 24,19 21,22 4,22 1,19 Z M 11,4 14,4 14,5 11,5 11,6 14,6 14,7 11,7 Z M 11,10 14,10 14,11 11,11 11,12 14,12 14,13 11,13 11,14 14,14 14,15 11,15 11,16 14,16 14,17 11,17 11,18 14,18 14,19 11,19 Z M 23,23";
                case 17:
                    return @"M 0,12 A 1,1 0 0 1 23,12 M 0,12 A 1,1 1 0 0 23,12 M 0,12 5,12 9,17 14,7 18,13 23,13";
                default:
                    return null;
            }
        }
    }
}

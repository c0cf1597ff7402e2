/*
 * Contract for the connections list view model. It covers log filter settings held as integers,
 * the selected rows, the customize state and a refresh entry point. It also holds a deferred
 * action and a reference back to the IConnectionsView it updates.
 */
using System.Collections.Generic;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Interfaces
{
    public interface IConnectionsViewModel
    {
        bool AutoLoad { get; set; }

        int LogConnections { get; set; }

        int LogDirection { get; set; }

        int LogEntries { get; set; }

        int LogKind { get; set; }

        int ItemsCount { get; set; }

        bool BlockedConnections { get; set; }

        bool CanCustomize { get; set; }

        List<RuleData> SelectedItems { get; set; }

        /// <summary>
        /// The action is passed as a string, and the implementer decides which values it accepts.
        /// </summary>
        void ExecuteCustomizeRuleCommand(string action);

        void Refresh();

        /// <summary>
        /// Gets or sets the deferred action.
        /// </summary>
        /// <value>The deferred action.</value>
        DeferredAction DeferredAction { get; set; }

        IConnectionsView ConnectionsView { get; set; }
    }
}

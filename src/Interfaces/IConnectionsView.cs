namespace WindowsFirewallControl.Interfaces
{
    /// <summary>
    /// View side of the connections panel.
    /// </summary>
    public interface IConnectionsView
    {
        /// <summary>
        /// Copy selected cell or row to the clipboard
        /// </summary>
        void CopyToClipbboard();

        /// <summary>
        /// Updates the list view
        /// </summary>
        void UpdateView();
    }
}

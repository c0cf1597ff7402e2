namespace WindowsFirewallControl.Usb
{
    /// <summary>
    /// The USB state change carried by UsbStateChangedEventArgs. No code in the tree names a
    /// member, so none is defined.
    /// </summary>
    public enum UsbStateChange
    {
    }
}

/*
 * Event arguments carrying one UsbStateChange value, fixed at construction and exposed read-only
 * through State.
 */
using System;

namespace WindowsFirewallControl.Usb
{
    public class UsbStateChangedEventArgs : EventArgs
    {
        public UsbStateChangedEventArgs(UsbStateChange state)
        {
            State = state;
        }

        public UsbStateChange State { get; }
    }
}

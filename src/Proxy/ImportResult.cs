/*
 * Import outcomes: complete, partial, invalid format, or communication error.
 */
namespace WindowsFirewallControl.Proxy {
    public enum ImportResult {
        CompleteDone,
        PartialDone,
        InvalidFormat,
        CommunicationError
    }
}

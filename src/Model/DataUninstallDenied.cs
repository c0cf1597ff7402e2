/*
 * Declares DataUninstallDenied, an empty class with no fields or behavior.
 */
namespace WindowsFirewallControl.Model
{
  class DataUninstallDenied
  {
  }
}

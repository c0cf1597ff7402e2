using System;
using System.Diagnostics;
using System.Management;

namespace WindowsFirewallControl.Services
{
    /// <summary>
    /// Process look-ups for the notifications.
    /// </summary>
    internal static class ProcessService
    {
        /// <summary>
        /// The process that started the given one, from WMI's Win32_Process; null when either has
        /// ended or WMI does not answer (or is absent, as under Mono). The caller disposes it.
        /// </summary>
        internal static Process GetParentProcess(int processId)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_Process", "ProcessId = " + processId, new[] { "ParentProcessId" })))
                using (var results = searcher.Get())
                {
                    foreach (var result in results)
                        return Process.GetProcessById(Convert.ToInt32(result["ParentProcessId"]));
                }
            }
            catch (ArgumentException)
            {
                // The parent has ended.
            }
            catch (ManagementException)
            {
            }
            catch (NotImplementedException)
            {
                // Mono has no WMI.
            }

            return null;
        }
    }
}

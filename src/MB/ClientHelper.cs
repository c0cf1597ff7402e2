/*
 * Collects facts about the local machine and the running process: OS bitness, the file system of
 * the C: drive, domain membership, administrator rights, this assembly's product version, and the
 * Windows name and build. Each method reads its source on its own, with no shared state, and
 * returns strings or flags.
 */
using Microsoft.Win32;
using System;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
namespace WindowsFirewallControl.MB {
    class ClientHelper
    {
        internal static string GetOsArchitecture() {
            return Environment.Is64BitOperatingSystem ? "x64" : "x86";
        }
        internal static string GetOsFileSystem() {
            // Only a drive named exactly C:\ counts; a machine without one gets "unknown" rather
            // than null.
            var osDrive = DriveInfo.GetDrives().FirstOrDefault(x => x.Name == @"C:\");
            if (osDrive == null)
                return "unknown";
            return osDrive.DriveFormat.ToLowerInvariant();
        }
        internal static void GetDomainName(out string domainName, out bool domainJoined) {
            // Any exception from the domain lookup, such as on a workgroup machine, means not
            // joined: the name is empty and the flag is false.
            try {
                var domain = Domain.GetComputerDomain();
                domainName = domain.Name;
                domainJoined = true;
            }
            catch { 
                domainName = string.Empty;
                domainJoined = false;
            }
        }
        internal static bool GetIsAdministrator() {
            var wi = WindowsIdentity.GetCurrent();
            var wp = new WindowsPrincipal(wi);
            // The check runs against the current token, so under UAC a non-elevated process does
            // not report the Administrators role.
            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }
        internal static string GetApplicationVersion() {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        }
        internal static string GetWindowsVersion() {
            var winVer = string.Empty;
            // The key is opened read-only. If it is missing, the result stays empty, and a missing
            // value prints as empty text, e.g. "Windows 10 Pro (Build 19045)".
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false)) {
                if (rk != null) {
                    winVer = string.Format("{0} (Build {1})", 
                        rk.GetValue("ProductName", string.Empty), 
                        rk.GetValue("CurrentBuildNumber", string.Empty));
                }
            }
            return winVer;
        }
    }
}

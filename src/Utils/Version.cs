/*
 * Maps the operating system's reported version numbers to a WindowsVersion value.
 */
using System;
using WindowsFirewallControl.Enums;

namespace WindowsFirewallControl.Utils
{
    internal class Version
    {
        internal static string Info => "B877BD668744229A6F9B960A23F3F830B90EB3A1E19D35A5BF95F7C403740B85";

        internal static WindowsVersion GetWindowsVersion()
        {
			OperatingSystem os = Environment.OSVersion;
			int majorVersion = os.Version.Major;
			
			// Major 5 gives XP, and 6.0 to 6.2 give Vista, 7 and 8. Any other pair, such as 6.3 or
			// an unknown major, falls back to Windows10.
			switch (majorVersion)
			{
				case 5:
					return WindowsVersion.WindowsXp;
				case 6:
					switch (os.Version.Minor)
					{
						case 0:
							return WindowsVersion.WindowsVista;
						case 1:
							return WindowsVersion.Windows7;
						case 2:
							return WindowsVersion.Windows8;
					}
					break;
                case 10:
                    return WindowsVersion.Windows10;
			}

			return WindowsVersion.Windows10;
		}
    }
}

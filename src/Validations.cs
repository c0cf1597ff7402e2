/*
 * Checks lists of parameter strings and IP address strings, and turns an IP address into an
 * integer; the three static methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace WindowsFirewallControl
{
    public static class ParameterValidations
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int CheckParameters(List<string> listToCheck)
        {
            List<string> tempList = new List<string>();
            foreach (string entry in listToCheck)
            {
                // Empty is tested first so entry[0] is never read on an empty string; the first
                // failing entry decides the result.
                if (entry == string.Empty)
                {
                    return 0;
                }
                else if (entry[0] == '-')
                {
                    return -1;
                }

                // tempList holds entries already accepted, so a repeat returns 2.
                if (tempList.Contains(entry))
                {
                    return 2;
                }
                if (entry == PQvYUOEtcCWM6aFU4y.w27qOLTrLJ8bZIBZMm.dP23GjZun(14034))
                {
                    return 3;
                }
                tempList.Add(entry);
            }

            // Reached only when every entry passes, including for an empty list.
            return 1;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsValidIP(string addr)
        {
            if (Uri.CheckHostName(addr) == UriHostNameType.IPv4 || Uri.CheckHostName(addr) == UriHostNameType.IPv6)
            {
                return true;
            }
            else if (addr == PQvYUOEtcCWM6aFU4y.w27qOLTrLJ8bZIBZMm.dP23GjZun(14040))
            {
                return true;
            }
            return false;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int IpToInt32(string ipAddress)
        {
            return BitConverter.ToInt32(IPAddress.Parse(ipAddress).GetAddressBytes().Reverse().ToArray(), 0);
        }
    }
}

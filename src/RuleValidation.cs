/*
 * Checks the text a user typed for a firewall rule's port list or remote address list, and returns
 * null when it is acceptable or a localized message from Lang.Items for the first problem found.
 * Each validator rejects any whitespace and, when there are several comma-separated tokens,
 * screens them with CheckParameters. It then checks every token as either a single value or a
 * low-high range. Keyword tokens are accepted alone, but they cannot be range ends because their
 * numeric conversions return null.
 */
namespace WindowsFirewallControl {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Text.RegularExpressions;
  using WindowsFirewallControl.Utils;
  public static class RuleValidation {
    private static readonly List<string> KeywordAddress =
                        new List<string> {"LocalSubnet", "DefaultGateway", "DNS", "DHCP", "WINS"};
    private static readonly List<string> KeywordPorts = new List<string> {"IPHTTPS", "RPC", "RPC-EPMap", "Teredo"};
    public static string ValidatePorts(string input) {
      // Expect incoming parameter is a string of comma separated tokens
      string outcome = null;
      if (Regex.IsMatch(input, @"\s")) {
        // found a white space character
        return Lang.Items["921"];
      }
      List<string> portRanges = input.Split(',').ToList();
      // The tokens are checked from the last one entered backwards, so when several tokens are
      // bad, the message reported comes from the last one in input order.
      portRanges.Reverse();
      // A single token skips this screen, so an empty input ("") or a lone "-5" fails later with
      // 922, because its first part is empty.
      if (portRanges.Count > 1) {
        switch (CheckParameters(portRanges)) {
        case Check.Duplicate:
          return Lang.Items["925"];
        case Check.Empty:
          return Lang.Items["926"];
        case Check.Negative: // Leads the token parsing awry
          return Lang.Items["927"];
        }
      }

      foreach (string token in portRanges) {
        if (KeywordPorts.Contains(token)) {
          continue;
        }
        string[] rangeParts = token.Split('-');
        int numRanges = rangeParts.Count();
        switch (numRanges) {
        case 1:
          if (!IsValidPort(rangeParts[0])) {
            outcome = Lang.Items["922"];
          }
          break;
        case 2:
          if (!IsValidPort(rangeParts[0]) || !IsValidPort(rangeParts[1])) {
            outcome = Lang.Items["922"];
          }
          else {
            int? start = PortToInt32(rangeParts[0]);
            int? stop = PortToInt32(rangeParts[1]);
            // Ends must be strictly ascending: "80-90" passes, while "90-80" or "80-80" gives 928.
            // A keyword end also gives 928, since PortToInt32 returns null for it.
            if (!start.HasValue || !stop.HasValue || (start >= stop)) {
              outcome = Lang.Items["928"];
            }
          }
          break;
        // Three or more parts, such as "1-2-3".
        default: // > 2
          // Detected multiple '-'
          return Lang.Items["928"];
        }
        if (outcome != null) {
          break;
        }
      }
      return outcome;
    }

    public static string ValidateRemoteAddresses(string input) {
      // Expect incoming parameter is a string of comma separated tokens
      string outcome = null;
      if (Regex.IsMatch(input, @"\s")) {
        // found a white space character
        return Lang.Items["921"];
      }
      List<string> addressRanges = input.Split(',').ToList();
      addressRanges.Reverse();
      if (addressRanges.Count > 1) {
        switch (CheckParameters(addressRanges)) {
        case Check.Duplicate:
          return Lang.Items["925"];
        case Check.Empty:
          return Lang.Items["926"];
        case Check.Negative: // Leads the token parsing awry
          return Lang.Items["927"];
        }
      }

      foreach (string token in addressRanges) {
        string[] rangeParts = token.Split('-');
        int numRanges = rangeParts.Count();
        switch (numRanges) {
        case 1:
          if (!IsValidIp(rangeParts[0])) {
            outcome = Lang.Items["924"];
          }
          break;
        case 2:
          if (!IsValidIp(rangeParts[0]) || !IsValidIp(rangeParts[1])) {
            outcome = Lang.Items["924"];
          }
          else {
            double? start = IpToInt32(rangeParts[0]);
            double? stop = IpToInt32(rangeParts[1]);
            if (!start.HasValue || !stop.HasValue || (start >= stop)) {
              outcome = Lang.Items["923"];
            }
          }
          break;
        default: // > 2
          // Detected multiple '-'
          return Lang.Items["923"];
        }
        if (outcome != null) {
          break;
        }
      }
      return outcome;
    }

    /// <summary>
    /// Returns the first problem met in iteration order and Ok only if every token is non-empty,
    /// does not start with '-' and is unique by exact, case-sensitive text.
    /// </summary>
    private static Check CheckParameters(IEnumerable<string> parameters) {
      List<string> found = new List<string>();
      foreach (string token in parameters) {
        if (string.IsNullOrEmpty(token)) {
          return Check.Empty;
        }
        if (token[0] == '-') {
          return Check.Negative;
        }
        else if (found.Contains(token)) {
          return Check.Duplicate;
        }
        else {
          found.Add(token);
        }
      }
      return Check.Ok;
    }

    private static bool IsValidPort(string input) {
      int port;
      bool isNumeric = int.TryParse(input, out port);
      // The accepted range is 0 to 65535 inclusive, so "65536" is rejected.
      return (isNumeric && (port >= 0) && (port < 65536)) || KeywordPorts.Contains(input);
    }

    private static bool IsValidIp(string addr) {
      IPAddress address;
      if (IPAddress.TryParse(addr, out address)) {
        switch (address.AddressFamily) {
        case System.Net.Sockets.AddressFamily.InterNetwork:
          // IPAddress.TryParse also accepts short forms such as "10.1", so exactly three dots are
          // required for an IPv4 address.
          return addr.Count(c => (c == '.')) == 3;
        case System.Net.Sockets.AddressFamily.InterNetworkV6:
          return true;
        default:
          return false;
        }
      } else {
        return KeywordAddress.Contains(addr);
      }
    }

    private static double? IpToInt32(string ipAddress) {
      double result = 0;
      string[] ip = ipAddress.Split('.');
      if (ip.Length == 1 || ipAddress.Contains(':')) { // not dotted IPv4: keyword or IPv6, also "::ffff:10.0.0.1"
        return null;
      }
      for (int i = ip.Length - 1; i >= 0; i--) {
        // The index i counts from the left, so octet i is weighted by 256^(3-i).
        result += int.Parse(ip[i]) % 256 * Math.Pow(256, 3 - i);
      }
      return result;
    }

    private static int? PortToInt32(string input) {
      int result;
      // Keywords have no numeric value, which makes a range using them fail the start/stop check.
      if (KeywordPorts.Contains(input)) {
        return null;
      }
      bool isValid = int.TryParse(input, out result);
      return isValid ? (int?)result : null;
    }

    private enum Check {
      Duplicate = 0,
      Empty = 1,
      Negative = 2,
      Ok = 3
    }
  }
}

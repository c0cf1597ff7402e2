/*
 * Holds lists of web lookup URL templates for IPs, files, whois and ports, each with a {0}
 * placeholder the caller fills in, and picks one by an index taken from a setting. Each getter
 * parses the index with GetIndex and falls back to the first template when the index is past the
 * end of its list.
 */
using System.Collections.Generic;
using System.Windows;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Services;

internal static class UrlServices
{
    internal static List<string> UrlCheckIp = new()
    {
        "https://www.ipvoid.com/scan/{0}/",
        "https://multirbl.valli.org/lookup/{0}.html",
        "https://dnslytics.com/ip/{0}"
    };

    internal static List<string> UrlCheckFile = new()
    {
        "https://www.virustotal.com/file/{0}/analysis/",
        "https://virusscan.jotti.org/en-US/search/hash/{0}"
    };

    internal static List<string> UrlCheckWhoIs = new()
    {
        "https://who.is/whois-ip/ip-address/{0}",
        "https://multirbl.valli.org/whois-lookup/{0}.html",
        "https://www.ip-adress.com/whois/{0}",
        "https://dnslytics.com/whois-lookup/{0}",
        "https://db-ip.com/{0}",
        "https://myip.ms/info/whois/{0}",
        "https://check-host.net/ip-info?host={0}"
    };

    internal static List<string> UrlCheckPort = new()
    {
        "https://www.grc.com/port_{0}.htm"
    };

    /// <summary>
    /// For example, an index of "5" against the three IP templates exceeds the count, so the first
    /// template is returned.
    /// </summary>
    internal static string GetUrlCheckIp(object index)
    {
        var idx = GetIndex(index);

        return UrlCheckIp.Count > idx ? UrlCheckIp[idx] : UrlCheckIp[0];
    }

    internal static string GetUrlCheckFile(object index)
    {
        var idx = GetIndex(index);

        return UrlCheckFile.Count > idx ? UrlCheckFile[idx] : UrlCheckFile[0];
    }

    internal static string GetUrlCheckWhoIs(object index)
    {
        var idx = GetIndex(index);

        return UrlCheckWhoIs.Count > idx ? UrlCheckWhoIs[idx] : UrlCheckWhoIs[0];
    }

    internal static string GetUrlCheckPort(object index)
    {
        var idx = GetIndex(index);

        return UrlCheckPort.Count > idx ? UrlCheckPort[idx] : UrlCheckPort[0];
    }

    /// <summary>
    /// Null gives 0, and any value whose text is not an integer also gives 0, because TryParse
    /// leaves result at 0 on failure. A boxed int such as 2 is parsed from its text "2".
    /// </summary>
    internal static int GetIndex(object index)
    {
        if (index == null) return 0;

        int.TryParse(index.ToString(), out var result);
        return result;
    }
}

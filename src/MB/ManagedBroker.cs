/*
 * Defines the JSON shape of a client report. ClientStream nests a Client, which holds a Machine
 * and a Data, together with a Header and a License. Newtonsoft.Json maps each property to the
 * snake_case key in its JsonProperty attribute. Nothing here fills in values; the properties with
 * setters must be set before serializing.
 */
using System;
using Newtonsoft.Json;

namespace WindowsFirewallControl.MB {

    /// <summary>
    /// Its fields match the types returned by ClientHelper.GetDomainName and GetIsAdministrator.
    /// </summary>
    internal class Machine {
        [JsonProperty(PropertyName = "domain_name")]
        public string DomainName { get; set; }

        [JsonProperty(PropertyName = "is_admin")]
        public bool IsAdmin { get; set; }

        [JsonProperty(PropertyName = "is_on_domain")]
        public bool IsOnDomain { get; set; }
    }
    /// <summary>
    /// All three flags are typed as strings, so they serialize as JSON strings rather than
    /// booleans.
    /// </summary>
    internal class Data {
        [JsonProperty(PropertyName = "proxy_auth")]
        public string ProxyAuth { get; set; }

        [JsonProperty(PropertyName = "proxy_enabled")]
        public string ProxyEnabled { get; set; }

        [JsonProperty(PropertyName = "telemetry_optedout")]
        public string TelemetryOptedout { get; set; }
    }
    internal class Client {
        [JsonProperty(PropertyName = "program")]
        public string Program => "MBFW-C";

        [JsonProperty(PropertyName = "build")]
        public string Build => "consumer";

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "is_a_biz")]
        public bool IsABiz { get; set; }

        [JsonProperty(PropertyName = "os_version")]
        public string OsVersion { get; set; }

        [JsonProperty(PropertyName = "architecture")]
        public string Architecture { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        [JsonProperty(PropertyName = "filesystem")]
        public string FileSystem { get; set; }

        [JsonProperty(PropertyName = "machine")]
        public Machine Machine { get; set; }

        [JsonProperty(PropertyName = "data")]
        public Data Data { get; set; }
    }
    public class Header {
        [JsonProperty(PropertyName = "machine_id")]
        public string MachineId { get; set; }

        /// <summary>
        /// This is written in Newtonsoft's default ISO 8601 form; the DateTimeKind of the value
        /// decides whether a Z or an offset is added.
        /// </summary>
        [JsonProperty(PropertyName = "time")]
        public DateTime Time { get; set; }
    }
    public class License {
        [JsonProperty(PropertyName = "license_state")]
        public string LicenseState => "free"; 
    }    
    /// <summary>
    /// This is the root object; serializing it gives the top-level keys client, header and license.
    /// </summary>
    internal class ClientStream {
        [JsonProperty(PropertyName = "client")]
        public Client Client { get; set; }
        
        [JsonProperty(PropertyName = "header")]
        public Header Header { get; set; }

        [JsonProperty(PropertyName = "license")]
        public License License { get; set; }
    }

}

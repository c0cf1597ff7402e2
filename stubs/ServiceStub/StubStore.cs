// The stand-in for the product's background service: what it keeps (rules, groups through the
// rules' Group, settings, lock, installation id, recorded requests) in one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;

namespace WindowsFirewallControl.ServiceStub
{
    /// <summary>
    /// The settings the service answers for. FirewallLocation and InboundMode have no setter in
    /// the contract; edit the JSON file to change them.
    /// </summary>
    public class StubSettings
    {
        public Profile Profile { get; set; } = Profile.Medium;
        public NotificationLevel NotificationLevel { get; set; } = NotificationLevel.Medium;
        public int NotificationTimeout { get; set; }
        public bool NotificationSound { get; set; } = true;
        public string NotificationSoundFile { get; set; } = string.Empty;
        public Log Log { get; set; } = Log.All;
        public RuleDirection Direction { get; set; } = RuleDirection.Out;
        public Location Location { get; set; } = Location.All;
        public int FirewallLocation { get; set; } = 2;
        public InboundMode InboundMode { get; set; } = InboundMode.Block;
        public bool ShellIntegration { get; set; }
        public bool StartWithWindows { get; set; }
        public bool SecureRules { get; set; }
        public bool SecureBoot { get; set; }
        public bool NotificationTopMost { get; set; }
        public bool RestoreActive { get; set; }
        public Profile RestoreProfile { get; set; }
        public int RestoreTimeout { get; set; } = 10;
    }

    /// <summary>
    /// A policy file: its rules, and whether it holds only some rules (partial) or all (complete).
    /// </summary>
    public class PolicyFile
    {
        public bool Partial { get; set; }
        public List<RuleData> Rules { get; set; }
    }

    /// <summary>
    /// Everything the stand-in keeps. The owner saves it after each change.
    /// </summary>
    public class StubStore
    {
        private static readonly JsonSerializerSettings s_JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            Converters = { new StringEnumConverter() }
        };

        public List<RuleData> Rules { get; set; } = new List<RuleData>();
        public StubSettings Settings { get; set; } = new StubSettings();

        /// <summary>
        /// The password hash while locked; null while unlocked.
        /// </summary>
        public string LockHash { get; set; }

        public string InstallationId { get; set; }

        /// <summary>
        /// Requests the stand-in cannot carry out here (EnableService, ExecuteExternalApplication).
        /// </summary>
        public List<string> Requests { get; set; } = new List<string>();

        /// <summary>
        /// Reads the file, or starts anew when there is none; gives the installation id once.
        /// </summary>
        public static StubStore Load(string file)
        {
            StubStore store = File.Exists(file)
                ? JsonConvert.DeserializeObject<StubStore>(File.ReadAllText(file), s_JsonSettings) ?? new StubStore()
                : new StubStore();
            if (string.IsNullOrEmpty(store.InstallationId))
            {
                store.InstallationId = Guid.NewGuid().ToString("D").ToUpperInvariant();
                store.Save(file);
            }
            return store;
        }

        public void Save(string file)
        {
            WriteJson(file, this);
        }

        /// <summary>
        /// Reads a policy file, as ProxyService writes it.
        /// </summary>
        public static PolicyFile ReadPolicy(string file)
        {
            return JsonConvert.DeserializeObject<PolicyFile>(File.ReadAllText(file), s_JsonSettings);
        }

        /// <summary>
        /// Writes the value as JSON through a temporary file, so a reader never sees half of it.
        /// </summary>
        public static void WriteJson(string file, object value)
        {
            string temporary = file + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(value, s_JsonSettings));
            if (File.Exists(file))
                File.Delete(file);
            File.Move(temporary, file);
        }
    }
}

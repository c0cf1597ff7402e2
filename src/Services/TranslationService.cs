/*
 * Supplies user interface text looked up by zero-padded numeric string keys. A static dictionary
 * is built lazily, first filled with built-in English texts and then overridden by a language file
 * in a "lang" folder beside the application. The first GetValue call, or the first one after
 * LanguageFile is assigned, builds the dictionary; later calls only read the cached entries.
 * Assigning LanguageFile drops the cache and calls Invalidate on Translator.Instance, so the next
 * lookup rebuilds from the new file. A language file can only replace texts for keys that already
 * exist among the defaults, and unknown keys yield null.
 */
using System.Collections.Generic;
using System.IO;
using WindowsFirewallControl.Converters;

namespace WindowsFirewallControl.Services
{
    /// <summary>
    /// Translation service class
    /// </summary>
    class TranslationService
    {
        #region Instance variables

        /// <summary>
        /// Language file
        /// </summary>
        private static string m_LanguageFile = "wfcEN.lng";
        /// <summary>
        /// Language file
        /// </summary>
        internal static string LanguageFile
        {
            // Only the bare file name is kept here; the folder is resolved in GetValue each time
            // the dictionary is rebuilt.
            get { return m_LanguageFile; }
            // Every assignment clears the cache, even when the new name equals the current one, so
            // the next lookup always reads the file again.
            set
            {
                // The name is stored as given. Whether the file exists is checked only during the
                // next rebuild, and a missing file leaves the English defaults in place.
                m_LanguageFile = value;
                // Setting the shared dictionary to null is the only signal GetValue uses to decide
                // it must rebuild, so this must happen before anything asks for a text again.
                Dictionary = null;
                // Invalidate is called after the cache has been cleared, so any lookup it triggers
                // through GetValue already rebuilds from the newly chosen file.
                Translator.Instance.Invalidate();
            }
        }

        /// <summary>
        /// Language translations dictionary
        /// </summary>
        internal static Dictionary<string, string> Dictionary;

        #endregion

        #region Instance methods

        /// <summary>
        /// Gets the translated value
        /// </summary>
        /// <param name="key">String index</param>
        /// <returns>Translated value</returns>
        internal static string GetValue(string key)
        {
            #region Load language translations

            // Lazy build: the work below runs only when the cache is empty, which is at the first
            // call and after each LanguageFile assignment. Later calls skip straight to the
            // lookup.
            if (Dictionary == null)
            {
                // The new dictionary is assigned to the shared field before it is filled. If
                // reading the file fails partway, the defaults and any overrides read so far stay
                // cached, and no later call retries the load.
                Dictionary = new Dictionary<string, string>();

                #region Load default language

                // Defaults go in first for two reasons. Every known key has a text even when the
                // language file is missing or partial. The override loop below also uses them as
                // the whitelist of accepted keys.
                AddDefaultItems();

                #endregion

                #region Load selected language

                // The folder is the directory part of App.ApplicationLocation, with
                // App.AppDefaultInstallationFolder as the fallback when that directory is null.
                // For example, an executable at C:\Programs\WFC\wfc.exe with the default name
                // resolves to C:\Programs\WFC\lang\wfcEN.lng.
                string file = Path.Combine(Path.GetDirectoryName(App.ApplicationLocation) ?? App.AppDefaultInstallationFolder, "lang", LanguageFile);
                // With no file at this path the dictionary holds only the English defaults, and no
                // error is raised.
                if (File.Exists(file))
                {
                    // The using block closes the file even if reading throws. StreamReader detects
                    // a byte order mark and otherwise reads the text as UTF-8.
                    using (StreamReader reader = new StreamReader(file))
                    {
                        string line;
                        // ReadLine returns null only at end of file, which ends the loop. Lines
                        // are handled one at a time, so a later line for the same key replaces an
                        // earlier one.
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Blank and whitespace-only lines are skipped, which also makes
                            // line[0] safe to read. A line counts as a comment only if its very
                            // first character is '/'. Indented text such as "  // note" is not
                            // treated as a comment and goes on to the split.
                            if (!string.IsNullOrWhiteSpace(line) && line[0] != '/')
                            {
                                // The line is split at every '=', not just the first one. "712 =
                                // Protocol" gives two parts, while "712 = a=b" gives three.
                                string[] item = line.Split('=');

                                // Only exactly one '=' is accepted. Lines without one, or with
                                // several, are silently ignored, so a translated text cannot
                                // contain '='.
                                if (item.Length == 2)
                                {
                                    // Spaces around the key are trimmed, so "  712  " matches
                                    // "712". The key must still keep its leading zeros, because
                                    // "12" and "012" are different keys.
                                    string propertyName = item[0].Trim();
                                    // The value is trimmed at both ends, so any intended leading
                                    // or trailing spaces in a translation are lost.
                                    string propertyValue = item[1].Trim();

                                    // Keys not already present among the defaults are ignored, so
                                    // a file cannot add new entries. An empty value after trimming
                                    // also keeps the English default rather than blanking the
                                    // text.
                                    if (Dictionary.ContainsKey(propertyName) && propertyValue.Length > 0)
                                    {
                                        // The indexer replaces the existing value; Add would throw
                                        // here because the key is already present.
                                        Dictionary[propertyName] = propertyValue;
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion
            }

            #endregion

            // Reached with a fully built cache. ContainsKey throws ArgumentNullException when key
            // is null, so callers must pass a non-null key.
            if (!Dictionary.ContainsKey(key))
            {
                // Keys that were never defined, such as "014" or "999", return null instead of
                // throwing, so callers must handle a null text.
                return null;
            }

            // The value is either the English default or the override from the language file that
            // was read at the last rebuild.
            return Dictionary[key];
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds the default language file items and values
        /// </summary>
        private static void AddDefaultItems()
        {
            // Dictionary.Add throws on a duplicate key, so every key in this method must be
            // unique. Adding one twice would make the first GetValue call fail while the
            // dictionary is left half filled. Keys are three-digit strings and their order here
            // has no effect on lookups.
            Dictionary.Add("000", "English");
            Dictionary.Add("001", "Yes");
            Dictionary.Add("002", "No");
            Dictionary.Add("003", "OK");
            Dictionary.Add("004", "Exit");
            Dictionary.Add("005", "Main Panel");
            Dictionary.Add("006", "Rules Panel");
            Dictionary.Add("007", "Browse for the program that you want to allow");
            Dictionary.Add("008", "Browse for the program that you want to block");
            Dictionary.Add("009", "Click on a program window to allow connecting");
            Dictionary.Add("010", "Click on a program window to block connecting");
            Dictionary.Add("011", "Or click on this dialog to cancel this operation");
            Dictionary.Add("012", "A new rule was successfully created to allow connections for");
            Dictionary.Add("013", "A new rule was successfully created to block connections for");
            // Keys "014" and "015" are not defined, so GetValue returns null for them and language
            // file lines using them are ignored. The same holds for every other gap in the
            // numbering below.
            Dictionary.Add("016", "A complete policy was successfully imported from");
            Dictionary.Add("017", "A complete policy was successfully exported to");
            Dictionary.Add("018", "The default policy was successfully restored");
            Dictionary.Add("019", "Profile changed to");
            Dictionary.Add("021", "Specify the full path of the file that this rule matches");
            Dictionary.Add("022", "A partial policy was successfully imported from");
            Dictionary.Add("023", "A partial policy was successfully exported to");
            Dictionary.Add("024", "Failed to import the policy file");
            Dictionary.Add("025", "Failed to export the policy file");
            // The numbering skips here as well, from "025" to "028".
            Dictionary.Add("028", "Connected to location");
            Dictionary.Add("029", "Get more information");
            Dictionary.Add("030", "Lock the state of Windows Firewall");
            Dictionary.Add("031", "Unlock the state of Windows Firewall");
            Dictionary.Add("032", "Lock");
            Dictionary.Add("033", "Unlock");
            Dictionary.Add("034", "Cancel");
            Dictionary.Add("035", "Please set your password");
            Dictionary.Add("036", "Enter password to unlock");
            Dictionary.Add("037", "Invalid password");
            Dictionary.Add("038", "Show password");
            Dictionary.Add("039", "Open the website");
            Dictionary.Add("040", "Manage Windows Firewall rules");
            Dictionary.Add("042", "Are you sure you want to disable Windows Firewall protection?");
            Dictionary.Add("043", "Do not show again");
            Dictionary.Add("044", "Read Only");
            Dictionary.Add("045", "Inbound rules with EdgeTraversal set to 'Defer to user' support only limited customization, therefore some properties will be disabled. Do you want to continue?");
            Dictionary.Add("046", "Are you sure you want to delete these rules?");
            Dictionary.Add("050", "Extended properties");
            Dictionary.Add("051", "This rule contains extra properties which are configurable only from WFwAS");
            Dictionary.Add("052", "Count");
            Dictionary.Add("053", "None");
            Dictionary.Add("054", "The rule could not be created");
            Dictionary.Add("060", "Refresh settings");
            Dictionary.Add("061", "Auto refresh on open");
            // Keys from "070" to "081" continue the low range. Several values here, such as
            // "Allow" and "Block", appear again under other keys further down, which is allowed
            // because only keys must be unique.
            Dictionary.Add("070", "Dashboard");
            Dictionary.Add("071", "Windows Firewall Control");
            Dictionary.Add("072", "Open Draberia");
            Dictionary.Add("073", "Windows Firewall state");
            Dictionary.Add("074", "On");
            Dictionary.Add("075", "Off");
            Dictionary.Add("076", "Inbound connections");
            Dictionary.Add("077", "Outbound connections");
            Dictionary.Add("078", "Allow all");
            Dictionary.Add("079", "Allow");
            Dictionary.Add("080", "Block");
            Dictionary.Add("081", "Block all");
            // The section headings "100" to "600" are added before their detail entries. This is
            // harmless because lookup order does not depend on insertion order, but new keys in
            // these ranges must not repeat any of them.
            Dictionary.Add("100", "Profiles");
            Dictionary.Add("200", "Notifications");
            Dictionary.Add("300", "Options");
            Dictionary.Add("400", "Rules");
            Dictionary.Add("500", "Tools");
            Dictionary.Add("600", "About");
            // Profile texts begin here. "104" and "110" both name the medium level, one with a
            // recommendation suffix and one without, and each can be translated on its own.
            Dictionary.Add("101", "Filtering level specifies which connections should be blocked and which connections should be allowed");
            Dictionary.Add("102", "High Filtering");
            Dictionary.Add("103", "All outbound and inbound connections are blocked. This profile blocks all attempts to connect to and from your computer.");
            Dictionary.Add("104", "Medium Filtering (recommended)");
            Dictionary.Add("105", "Outbound connections that do not match a rule are blocked. Only the programs with an allow rule are allowed.");
            Dictionary.Add("106", "Low Filtering");
            Dictionary.Add("107", "Outbound connections that do not match a rule are allowed. Only the programs with a block rule are blocked.");
            Dictionary.Add("108", "No Filtering");
            Dictionary.Add("109", "Windows Firewall is turned off. Avoid using this setting unless you have another firewall running.");
            Dictionary.Add("110", "Medium Filtering");
            Dictionary.Add("111", "Specify the profile that will be reverted in case it is switched to a lower filtering profile for installing/updating purposes");
            Dictionary.Add("112", "Automatically set");
            Dictionary.Add("113", "after");
            Dictionary.Add("114", "minutes");
            // Notification texts use the "2xx" range. The "220"-"225" block holds the advanced
            // matching options.
            Dictionary.Add("201", "Notifications mode specifies which blocked outbound connections should be displayed to the user");
            Dictionary.Add("204", "Display notifications");
            Dictionary.Add("205", "Display notifications for all blocked outbound connections but do not display them for the programs defined as exceptions below");
            Dictionary.Add("206", "Learning mode");
            Dictionary.Add("207", "Automatically create outbound allow rules for digitally signed programs and display notifications only for unsigned programs");
            Dictionary.Add("208", "Disabled");
            Dictionary.Add("209", "Do not display notifications");
            Dictionary.Add("210", "Notifications options");
            Dictionary.Add("211", "Automatically close a notification in");
            Dictionary.Add("212", "seconds");
            Dictionary.Add("213", "Custom timeout for temporary rules is");
            Dictionary.Add("214", "Play a sound when a new notification is generated");
            Dictionary.Add("215", "Play default sound");
            Dictionary.Add("216", "Play custom sound");
            Dictionary.Add("217", "Please select a custom notification sound");
            Dictionary.Add("220", "Display notifications on top of other windows");
            Dictionary.Add("221", "Advanced notifications settings");
            Dictionary.Add("222", "Reset default advanced settings");
            Dictionary.Add("223", "Use allow rules when searching for matching rules. Recommended for compatibility with other security programs if duplicate notifications are displayed.");
            Dictionary.Add("224", "Use generic block rules when searching for matching rules. If a block rule that apply to all programs matches the blocked connection, the notifications will not be displayed.");
            Dictionary.Add("225", "Use disabled rules when searching for matching rules. If a matching disabled rule is found the notifications will not be displayed.");
            Dictionary.Add("230", "Rule created by Learning mode");
            Dictionary.Add("240", "Define below the programs and folders for which the notifications should not be displayed");
            Dictionary.Add("241", "Notifications exceptions");
            Dictionary.Add("242", "Add exception");
            Dictionary.Add("243", "Remove exception");
            Dictionary.Add("244", "Define here a new exception");
            Dictionary.Add("245", "Add to notifications exceptions");
            Dictionary.Add("246", "Exclude file");
            Dictionary.Add("247", "Exclude folder");
            // Options texts use the "3xx" range.
            Dictionary.Add("301", "Specify below the options to apply for all user accounts from the local computer");
            Dictionary.Add("302", "Shell Integration");
            Dictionary.Add("303", "Integrate the program into the context menu of the executable files and the shortcuts of executable files");
            Dictionary.Add("304", "Start automatically at user logon");
            Dictionary.Add("305", "When using Fast User Switching feature, this option applies for the first logon of the user");
            Dictionary.Add("308", "Global HotKeys");
            Dictionary.Add("309", "Global HotKeys are keyboard shortcuts that you can use from within any running application");
            Dictionary.Add("310", "Toggle between Low and Medium filtering profiles");
            Dictionary.Add("321", "High Filtering profile is enabled. Network connections are blocked until the profile is switched manually.");
            Dictionary.Add("324", "Import, export or restore the user settings");
            Dictionary.Add("325", "Import user settings from file");
            Dictionary.Add("326", "Export user settings to a file");
            Dictionary.Add("327", "Reset all settings to the default values");
            Dictionary.Add("328", "User settings were successfully exported to");
            Dictionary.Add("329", "After confirming this action, the program will restart in order to reload all the settings. Are you sure you want to continue?");
            Dictionary.Add("330", "Allow through Windows Firewall");
            Dictionary.Add("331", "Block through Windows Firewall");
            Dictionary.Add("340", "User interface language");
            // Rules texts use the "4xx" range. "404" and "773" both read "Inbound" but are
            // separate entries for translation.
            Dictionary.Add("401", "Specify the direction for which a new rule is applied when creating a new rule:");
            Dictionary.Add("402", "Outbound (recommended)");
            Dictionary.Add("403", "By default create only outbound rules when creating new rules to allow or block applications.");
            Dictionary.Add("404", "Inbound");
            Dictionary.Add("405", "By default create only inbound rules. Use this option with caution. Inbound access is usually required for server applications.");
            Dictionary.Add("406", "Outbound and inbound");
            Dictionary.Add("407", "By default create both types of rules. Not recommended.");
            Dictionary.Add("408", "Specify the locations for which a new rule is applied when creating a new rule:");
            Dictionary.Add("409", "Import, export or restore firewall rules");
            Dictionary.Add("410", "Import Windows Firewall rules from a file");
            Dictionary.Add("411", "Export Windows Firewall rules to a file");
            Dictionary.Add("412", "Restore Windows Firewall default set of rules");
            Dictionary.Add("413", "Restore Windows Firewall Control recommended rules");
            // The long confirmation texts must stay free of '=' in any translation, because the
            // parser skips lines containing more than one '='.
            Dictionary.Add("414", "A complete policy file was selected. Importing firewall rules from this file will overwrite all of the current Windows Firewall rules. If you wish to save a copy of your current rules, you should first export them to a file. Do you want to import firewall rules from the selected file?");
            Dictionary.Add("415", "Restoring the default set of rules will reset all changes to settings of Windows Firewall that you have made since Windows was installed. This may cause some programs to stop working. Do you want to continue?");
            Dictionary.Add("416", "Import from file...");
            Dictionary.Add("417", "Export to file...");
            Dictionary.Add("418", "WFC recommended rules were recreated successfully");
            Dictionary.Add("420", "This action will erase all the current records from the Windows Firewall log. Are you sure you want to continue?");
            Dictionary.Add("421", "A partial policy file was selected. Importing firewall rules from this file will leave your current rules unchanged and the rules contained in this file will be added to your current set of rules. Do you want to import firewall rules from the selected file?");
            Dictionary.Add("422", "Import failed! The file is not accessible or has an invalid format.");
            Dictionary.Add("423", "Restoring the WFC recommended rules will recreate these rules again. The current existing rules will remain unchanged. Do you want to continue?");
            // Security settings use the "45x"-"47x" range, inside the rules block but after the
            // policy texts.
            Dictionary.Add("450", "Security");
            Dictionary.Add("451", "Specify below the security enhancements that will be enforced by Draberia Windows Firewall Control");
            Dictionary.Add("452", "Secure Boot");
            Dictionary.Add("453", "Automatically set High Filtering profile at system shut down. At Windows start-up, all network connections will be blocked until the user manually changes the profile.");
            Dictionary.Add("454", "Secure Rules");
            Dictionary.Add("455", "Enable protection against firewall rules that are not created in the authorized groups defined below. This applies to the newly created firewall rules and to existing ones.");
            Dictionary.Add("456", "Authorized groups");
            Dictionary.Add("457", "Add group");
            Dictionary.Add("458", "Remove group");
            Dictionary.Add("459", "Define here a new authorized group");
            Dictionary.Add("460", "Warning. All firewall rules, including Windows Firewall default firewall rules, which have the group name different than the authorized groups defined will be deleted or disabled. Creating a backup copy of your current rules is recommended. Are you sure you want to continue?");
            Dictionary.Add("461", "Import group names from the current existing rules");
            Dictionary.Add("466", "Rules with no group defined were detected. To preserve them, do you want to add these rules to Windows Firewall Control group before enabling Secure rules?");
            Dictionary.Add("467", "Authorize group");
            Dictionary.Add("470", "Secure Profile");
            Dictionary.Add("471", "Protect Windows Firewall state from external tampering. When this feature is enabled, importing firewall rules and changing the filtering mode can be done only through this software.");
            Dictionary.Add("475", "Delete unauthorized rules");
            Dictionary.Add("476", "Disable unauthorized rules");
            Dictionary.Add("477", "Allow Windows Store rules");
            // Tools texts use the "5xx" range.
            Dictionary.Add("501", "Use the shortcuts below to launch various system utilities. These programs will be executed with highest privileges available.");
            Dictionary.Add("502", "Windows Firewall with Advanced Security");
            Dictionary.Add("503", "Event Viewer");
            Dictionary.Add("504", "Resource Monitor");
            Dictionary.Add("505", "Windows Firewall Control Panel applet");
            Dictionary.Add("510", "Specify below the URL services used for various online verifications");
            Dictionary.Add("511", "URL to check an IP address reputation");
            Dictionary.Add("512", "URL to check a file based on the SHA256 hash of the file");
            Dictionary.Add("513", "URL to start a WHOIS query");
            Dictionary.Add("514", "URL to read more about a specific port");
            Dictionary.Add("520", "Copy...");
            Dictionary.Add("521", "All");
            // About and update texts start the "6xx" range. From "621" onward the range is reused
            // for rule property labels.
            Dictionary.Add("601", "About the program");
            Dictionary.Add("602", "Check now if a new version is available");
            Dictionary.Add("603", "Unable to connect to the update server. Make sure you have the required rule to allow connections for this program and a correct proxy configuration, if required.");
            Dictionary.Add("605", "You are using the latest available version. A new version is not available at this time.");
            Dictionary.Add("606", "A new version of Draberia Windows Firewall Control is available");
            Dictionary.Add("607", "Would you like to download and update to this new version?");
            Dictionary.Add("608", "View change log");
            Dictionary.Add("610", "All rights reserved.");
            Dictionary.Add("611", "Third-party notices");
            Dictionary.Add("612", "End User License Agreement (EULA)");
            Dictionary.Add("621", "Interface types");
            Dictionary.Add("622", "All interface types");
            Dictionary.Add("623", "Specific interface types");
            Dictionary.Add("624", "Local Area Network");
            Dictionary.Add("625", "Remote Access");
            Dictionary.Add("626", "Wireless");
            Dictionary.Add("627", "In");
            Dictionary.Add("628", "Out");
            Dictionary.Add("629", "Both");
            Dictionary.Add("640", "Edge traversal");
            Dictionary.Add("641", "ICMP settings");
            Dictionary.Add("642", "Freeze first column");
            // Log view labels begin here. The "69x" keys cover update and proxy settings.
            Dictionary.Add("680", "Entries");
            Dictionary.Add("681", "All entries");
            Dictionary.Add("682", "Last entry");
            Dictionary.Add("690", "Automatic check for updates");
            Dictionary.Add("691", "Use proxy configuration");
            Dictionary.Add("692", "Proxy configuration");
            Dictionary.Add("693", "Address");
            Dictionary.Add("694", "Username");
            Dictionary.Add("695", "Password");
            Dictionary.Add("699", "Parent process");
            Dictionary.Add("700", "Process ID");
            // Column and rule grid labels start at "699". Their numbering is contiguous up to
            // "799".
            Dictionary.Add("701", "Name");
            Dictionary.Add("702", "Group");
            Dictionary.Add("703", "Program");
            Dictionary.Add("704", "Location");
            Dictionary.Add("705", "Enabled");
            Dictionary.Add("706", "Action");
            Dictionary.Add("707", "Direction");
            Dictionary.Add("708", "Local addresses");
            Dictionary.Add("709", "Local ports");
            Dictionary.Add("710", "Remote addresses");
            Dictionary.Add("711", "Remote ports");
            Dictionary.Add("712", "Protocol");
            Dictionary.Add("713", "Service");
            Dictionary.Add("714", "Description");
            Dictionary.Add("715", "Time generated");
            Dictionary.Add("716", "Actions");
            Dictionary.Add("717", "Refresh list");
            Dictionary.Add("718", "Show invalid rules");
            Dictionary.Add("719", "Clear log");
            Dictionary.Add("720", "Search rules");
            Dictionary.Add("721", "Connections Log");
            Dictionary.Add("722", "View Windows Firewall connections log");
            Dictionary.Add("723", "View");
            Dictionary.Add("724", "Display");
            Dictionary.Add("725", "Last 100 connections");
            Dictionary.Add("726", "Last 500 connections");
            Dictionary.Add("727", "All connections");
            Dictionary.Add("728", "connections");
            Dictionary.Add("729", "Columns configuration");
            // "730" has the same text as "724"; they remain distinct keys so each place can be
            // translated differently.
            Dictionary.Add("730", "Display");
            Dictionary.Add("731", "rules");
            Dictionary.Add("732", "All rules");
            Dictionary.Add("733", "Inbound rules");
            Dictionary.Add("734", "Outbound rules");
            Dictionary.Add("735", "User created rules");
            Dictionary.Add("736", "Filter");
            Dictionary.Add("737", "No filter");
            Dictionary.Add("738", "Filter by enabled");
            Dictionary.Add("739", "Filter by disabled");
            Dictionary.Add("740", "Search");
            Dictionary.Add("741", "Log connections");
            Dictionary.Add("742", "Policies");
            Dictionary.Add("743", "Import rules from a file");
            Dictionary.Add("744", "Export all rules");
            Dictionary.Add("745", "Export selected rules");
            Dictionary.Add("746", "Restore default rules");
            Dictionary.Add("747", "Restore recommended rules");
            Dictionary.Add("748", "Allowed connections");
            Dictionary.Add("749", "Blocked connections");
            Dictionary.Add("750", "Create new rule");
            Dictionary.Add("751", "Browse to allow");
            Dictionary.Add("752", "Click to allow");
            Dictionary.Add("753", "Browse to block");
            Dictionary.Add("754", "Click to block");
            Dictionary.Add("755", "Allow this program");
            Dictionary.Add("756", "Block this program");
            Dictionary.Add("757", "Blank rule");
            Dictionary.Add("758", "Customize and create");
            Dictionary.Add("759", "Disabling the logging for blocked connections will also disable the notifications. Are you sure you want to continue?");
            // "760" repeats the text of "300", and "761"/"762" repeat "079"/"080". These are
            // separate keys, so changing one does not change the other.
            Dictionary.Add("760", "Options");
            Dictionary.Add("761", "Allow");
            Dictionary.Add("762", "Block");
            Dictionary.Add("763", "Enable");
            Dictionary.Add("764", "Disable");
            Dictionary.Add("765", "Delete");
            Dictionary.Add("766", "Properties");
            Dictionary.Add("767", "Create duplicate");
            Dictionary.Add("768", "General");
            Dictionary.Add("769", "Advanced");
            Dictionary.Add("770", "Apply");
            Dictionary.Add("771", "Protocols and ports");
            Dictionary.Add("772", "Local and remote IP addresses");
            Dictionary.Add("773", "Inbound");
            Dictionary.Add("774", "Outbound");
            Dictionary.Add("775", "Domain");
            Dictionary.Add("776", "Private");
            Dictionary.Add("777", "Public");
            Dictionary.Add("778", "All");
            Dictionary.Add("779", "Create");
            Dictionary.Add("780", "Any");
            Dictionary.Add("781", "All Ports");
            Dictionary.Add("782", "Custom Ports");
            Dictionary.Add("783", "Custom Addresses");
            Dictionary.Add("784", "All Programs");
            Dictionary.Add("785", "This program");
            Dictionary.Add("786", "Browse...");
            // The example hint texts are shown as given unless the language file replaces them;
            // their contents are not parsed or checked.
            Dictionary.Add("787", "Eg: 80,443,9-29");
            Dictionary.Add("788", "Eg: 203.0.113.5");
            Dictionary.Add("792", "Use Refresh button, Ctrl+R or F5 key to load data");
            Dictionary.Add("793", "Please wait...");
            Dictionary.Add("794", "Add to group");
            Dictionary.Add("795", "Reset sorting");
            Dictionary.Add("796", "Connections");
            Dictionary.Add("797", "Recently blocked");
            Dictionary.Add("798", "Recently allowed");
            Dictionary.Add("799", "Show duplicate rules");
            // Notification dialog texts use the "8xx" range. "806" and "808" repeat "755" and
            // "756" under their own keys.
            Dictionary.Add("800", "Outgoing connection blocked");
            Dictionary.Add("801", "Source");
            Dictionary.Add("802", "Remote");
            Dictionary.Add("803", "Signed");
            Dictionary.Add("804", "Remote IP");
            Dictionary.Add("805", "Customize this rule before creating it");
            Dictionary.Add("806", "Allow this program");
            Dictionary.Add("807", "Always allow this program to access the Internet");
            Dictionary.Add("808", "Block this program");
            Dictionary.Add("809", "Always block this program to access the Internet");
            Dictionary.Add("810", "Block for now and ask me later");
            Dictionary.Add("812", "Check this file");
            Dictionary.Add("813", "Start a WHOIS query");
            Dictionary.Add("814", "Verify this IP address");
            Dictionary.Add("815", "Open file location");
            Dictionary.Add("816", "Open file properties");
            Dictionary.Add("817", "Copy path to clipboard");
            Dictionary.Add("818", "Read more about port");
            Dictionary.Add("819", "Back to rule details");
            Dictionary.Add("823", "Allow temporarily");
            Dictionary.Add("824", "Block temporarily");
            Dictionary.Add("825", "Until WFC restart");
            Dictionary.Add("827", "Open Task Manager");
            Dictionary.Add("830", "Merge rules");
            Dictionary.Add("831", "Merged rule");
            Dictionary.Add("840", "Apply to all programs and services");
            Dictionary.Add("841", "Apply to services only");
            Dictionary.Add("850", "Source address");
            Dictionary.Add("851", "Source port");
            Dictionary.Add("852", "Destination address");
            Dictionary.Add("853", "Destination port");
            Dictionary.Add("860", "Not valid");
            // Validation messages use the "92x"-"93x" range. The numeric ranges quoted in these
            // texts are not enforced in this class.
            Dictionary.Add("920", "Please enter a rule name");
            Dictionary.Add("921", "Empty spaces are not allowed");
            Dictionary.Add("922", "Port must be a value between 0 and 65535");
            Dictionary.Add("923", "Please enter a valid IP range");
            Dictionary.Add("924", "Please enter a valid IP address");
            Dictionary.Add("925", "Duplicate parameters are not allowed");
            Dictionary.Add("926", "Empty parameters are not allowed");
            Dictionary.Add("927", "Negative parameters are not allowed");
            Dictionary.Add("928", "Invalid port range");
            Dictionary.Add("929", "Field can not be empty");
            Dictionary.Add("930", "This file does not exist");
            Dictionary.Add("931", "Supported extensions");
            Dictionary.Add("932", "This field must be a numeric value between 0 and 999");
            Dictionary.Add("933", "Invalid subnet mask");
            Dictionary.Add("934", "This field must be a numeric value between 1 and 60");
            Dictionary.Add("935", "Required field");
            Dictionary.Add("936", "The program path of this rule is not accessible or does not exist");
            Dictionary.Add("940", "Can't connect to Draberia Windows Firewall Control service");
            // Uninstall texts use the "95x" range and are the last defaults added. Any new key
            // must go into this method, or a language file cannot supply a text for it.
            Dictionary.Add("950", "Uninstall");
            Dictionary.Add("951", "This will remove the program from your computer. Please choose what you would like to do with the current Windows Firewall settings:");
            Dictionary.Add("952", "Reset to the default Windows Firewall settings. All user created firewall rules will be deleted and only Windows Firewall default rules will be kept.");
            Dictionary.Add("953", "Restore to the state before installing this program. All previous firewall rules that were found at program installation will be restored.");
            Dictionary.Add("954", "Keep the current firewall rules and settings. Remove the program only and keep all other settings and firewall rules like they are at this moment.");
            Dictionary.Add("956", "Disable Windows Firewall logging");
            Dictionary.Add("957", "Uninstallation in progress...");
            // This is the final default. After this method returns, GetValue goes on to apply
            // overrides from the language file.
            Dictionary.Add("958", "Uninstallation is not allowed while the program is locked with a password. Please unlock the program and then try again. Do not attempt to force the uninstall by using a 3rd party software because you will make Windows Firewall unusable.");
        }

        #endregion
    }
}

/*
 * Builds a process-wide table of interface text keyed by three-digit codes, with the option of
 * overriding it from a language file next to the application. Initialize first fills the table
 * with English defaults. It then reads the first *.lng file in the application's directory line by
 * line and replaces the value of each key that already exists. Keys absent from the defaults are
 * ignored, so a language file can only translate known strings, and keys it leaves out keep their
 * English text. Other code reads the text from Items once Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace WindowsFirewallControl.Utils
{
        #region Language file

        /// <summary>
        /// Static, so one table serves the whole process and stays for its lifetime; nothing in
        /// this class clears or reloads it.
        /// </summary>
        static class Lang
        {
            /// <summary>
            /// Maps a code such as "101" to its display text. The file loop only replaces values
            /// and never adds keys, so reading a code that AddDefaultItems did not define through
            /// the indexer throws KeyNotFoundException.
            /// </summary>
            static internal Dictionary<string, string> Items = new Dictionary<string, string>();

            /// <summary>
            /// Must run before any text is read, and only once. AddDefaultItems uses
            /// Dictionary.Add, so a second call throws ArgumentException on the first key that
            /// already exists. When no language file is found, the defaults stay as they are.
            /// </summary>
            static internal void Initialize()
            {
                // The defaults must go in first because the file loop only overwrites keys that
                // are present. Reversing the two steps would make every line of the file be
                // ignored.
                AddDefaultItems();

                // Only the directory part of App.ApplicationLocation is searched, not its
                // subfolders. The ?? keeps a null directory name from being passed on.
                string[] files = Directory.GetFiles(Path.GetDirectoryName(App.ApplicationLocation) ?? string.Empty, "*.lng");
                // No language file means nothing is overridden and the English text is used.
                if (files.Length == 0)
                    return;

                string line;
                // Only files[0] is read, and any further .lng files are ignored.
                // Directory.GetFiles does not promise an order, so which file is used when several
                // exist is not fixed. StreamReader honours a byte order mark and otherwise reads
                // UTF-8, so non-English text should be saved in one of those forms.
                using (StreamReader sr = new StreamReader(files[0]))
                {
                    // ReadLine returns null at the end of the file, which ends the loop. The using
                    // block closes the file even if a line throws while it is being handled.
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Blank and whitespace-only lines are dropped first, which also guarantees
                        // that line[0] on the next check exists.
                        if (string.IsNullOrWhiteSpace(line))
                            continue;

                        // Only a slash in the very first position counts. " // note" begins with a
                        // space, so it goes on to the parser and is then dropped only because it
                        // has no '='.
                        if (line[0] == '/') //This is a comment, ignore
                            continue;

                        // The split happens at every '=', so a value that itself contains '='
                        // produces three or more parts.
                        string[] split = line.Split('=');

                        // Lines without exactly one '=' are skipped silently. "101 = Low" is kept,
                        // while "101" and "a = b = c" are dropped, so '=' can never appear inside
                        // a translated value.
                        if (split.Length != 2)
                            continue;

                        // Trimming allows spaces around the '='. For " 102 = Filtrage élevé " the
                        // key is "102" and the value is "Filtrage élevé".
                        string key = split[0].Trim();
                        // Only the ends are trimmed; spaces inside the text are kept, and a value
                        // left blank is still stored.
                        string value = split[1].Trim();

                        // Unknown keys are ignored without any message. A key that appears twice
                        // in the file ends up with the value from its last line.
                        if (Items.ContainsKey(key))
                        {
                            Items[key] = value;
                        }
                    }
                }
            }

            /// <summary>
            /// Adds the English text for every known code. Keys are three-digit strings grouped by
            /// hundreds for each area of the program, with unused gaps. Each key must be unique,
            /// because Add throws on a duplicate and Initialize would fail before reading any file.
            /// The same text may appear under several keys, and each of those keys is translated
            /// separately.
            /// </summary>
            static void AddDefaultItems()
            {
                // Key 000 holds the name of the language itself, and a .lng file overrides it like
                // any other entry.
                Items.Add("000", "English");
                // Codes 001 to 004 are short generic captions.
                Items.Add("001", "Yes");
                Items.Add("002", "No");
                Items.Add("003", "OK");
                Items.Add("004", "Exit");

                //Window titles
                Items.Add("005", "Main Panel");
                // Codes 005 and 006 are window titles.
                Items.Add("006", "Rules Panel");

                // Codes 007 and 008 differ only in allow versus block, as do 009 and 010, and 012
                // and 013. Translations should keep each pair parallel.
                Items.Add("007", "Browse for the program that you want to allow");
                Items.Add("008", "Browse for the program that you want to block");

                Items.Add("009", "Click on a program window to allow connecting");
                Items.Add("010", "Click on a program window to block connecting");
                Items.Add("011", "Or click on this dialog to cancel this operation");

                // These two texts end without a period, as do 016, 017, 022, 023 and 028, while
                // 018 is a complete sentence.
                Items.Add("012", "A new rule was successfully created to allow connections for");
                Items.Add("013", "A new rule was successfully created to block connections for");

                // Codes 014, 015, 019, 020, 026 and 027 are not defined, so any line for them in a
                // language file is ignored.
                Items.Add("016", "A complete policy was successfully imported from");
                Items.Add("017", "A complete policy was successfully exported to");
                Items.Add("018", "The default policy was successfully restored.");

                Items.Add("021", "Specify the full path of the file that this rule matches");

                Items.Add("022", "A partial policy was successfully imported from");
                Items.Add("023", "A partial policy was successfully exported to");

                Items.Add("024", "Failed to import the policy file");
                Items.Add("025", "Failed to export the policy file");

                Items.Add("028", "Connected to location");
                Items.Add("029", "User manual");

                //Lock/Unlock
                Items.Add("030", "Lock the state of Windows Firewall");
                // Codes 030 to 046 cover locking, password prompts and several yes/no
                // confirmations. Codes 047 to 049 are not defined.
                Items.Add("031", "Unlock the state of Windows Firewall");
                Items.Add("032", "Lock");
                Items.Add("033", "Unlock");
                Items.Add("034", "Cancel");
                Items.Add("035", "Please set your password");
                Items.Add("036", "Enter password to unlock");
                Items.Add("037", "Invalid password");
                Items.Add("038", "Show password");
                Items.Add("039", "Open the website");
                Items.Add("040", "Manage Windows Firewall rules");
                Items.Add("041", "Press on the lock icon to unlock");
                Items.Add("042", "Are you sure you want to disable Windows Firewall protection?");
                Items.Add("043", "Do not show again");
                Items.Add("044", "Read Only");
                // The single quotes in 045 pass through the parser unchanged, because '=' is the
                // only character it treats specially.
                Items.Add("045", "Inbound rules with EdgeTraversal set to 'Defer to user' support only limited customization, therefore some properties will be disabled. Do you want to continue?");
                Items.Add("046", "Are you sure you want to delete these rules?");

                // Codes 050 to 052 describe extended rule properties.
                Items.Add("050", "Extended properties");
                Items.Add("051", "This rule contains extra properties which are configurable only from WFwAS");
                Items.Add("052", "Count");

                //Menu tooltips
                Items.Add("060", "Refresh settings");
                // Codes 060 to 062 are menu tooltips. After them, keys jump to the round hundreds
                // used by the section headings below.
                Items.Add("061", "Auto refresh on open");
                Items.Add("062", "Auto receive updates");

                //Menu items
                Items.Add("100", "Profiles");
                // Each section heading sits on a round hundred from 100 to 600. The strings of
                // that section use the codes right after it, such as 101 to 114 for profiles.
                Items.Add("200", "Notifications");
                Items.Add("300", "Options");
                Items.Add("400", "Rules");
                Items.Add("500", "Tools");
                Items.Add("600", "About");

                //Profiles
                Items.Add("101", "Filtering level specifies which connections should be blocked and which connections should be allowed");
                // Profile names alternate with their descriptions in the pairs 102/103, 104/105,
                // 106/107 and 108/109. Code 110 repeats the text of 104 without the word in
                // brackets.
                Items.Add("102", "High Filtering");
                Items.Add("103", "All outbound and inbound connections are blocked. This profile blocks all attempts to connect to and from your computer.");
                Items.Add("104", "Medium Filtering (recommended)");
                Items.Add("105", "Outbound connections that do not match a rule are blocked. Only the programs with an allow rule are allowed.");
                Items.Add("106", "Low Filtering");
                Items.Add("107", "Outbound connections that do not match a rule are allowed. Only the programs with a block rule are blocked.");
                Items.Add("108", "No Filtering");
                Items.Add("109", "Windows Firewall is turned off. Avoid using this setting unless you have another firewall running.");
                Items.Add("110", "Medium Filtering");
                // Codes 111 to 114 form the automatic profile revert option, and 113 and 114 are
                // single words that are translated on their own.
                Items.Add("111", "Specify the profile that will be reverted in case it is switched to a lower filtering profile for installing/updating purposes");
                Items.Add("112", "Automatically set");
                Items.Add("113", "after");
                Items.Add("114", "minutes");

                //Notifications
                Items.Add("201", "Notifications mode specifies which blocked outbound connections should be displayed to the user");
                // The notification codes skip 202 and 203. Mode names alternate with their
                // descriptions in 204/205, 206/207 and 208/209.
                Items.Add("204", "Display notifications");
                Items.Add("205", "Display notifications for all blocked outbound connections but do not display them for the programs defined as exceptions below");
                Items.Add("206", "Learning mode");
                Items.Add("207", "Automatically create outbound allow rules for digitally signed programs and display notifications only for unsigned programs");
                Items.Add("208", "Disabled");
                Items.Add("209", "Do not display notifications");

                // Codes 210 to 213 belong to notification options, and 212 is a lone unit word.
                Items.Add("210", "Notifications options");
                Items.Add("211", "Automatically close a notification in");
                Items.Add("212", "seconds");
                Items.Add("213", "Custom timeout for temporary rules is");

                // Codes 214 to 217 cover notification sounds.
                Items.Add("214", "Play a sound when a new notification is generated");
                Items.Add("215", "Play default sound");
                Items.Add("216", "Play custom sound");
                Items.Add("217", "Please select a custom notification sound");

                Items.Add("218", "The notifications system is available only for registered users. In order to use this feature please activate the program. Thank you for your support.");
                Items.Add("219", "Click here to find how to become a registered user");

                Items.Add("220", "Display notifications on top of other windows");

                Items.Add("221", "Advanced notifications settings");
                Items.Add("222", "Reset default advanced settings");
                // Long texts such as 223 to 225 must stay on one physical line in a language file.
                // ReadLine stops at each line break, and a wrapped continuation line has no '='
                // and is dropped.
                Items.Add("223", "Use allow rules when searching for matching rules. Recommended for compatibility with other security programs if duplicate notifications are displayed.");
                Items.Add("224", "Use generic block rules when searching for matching rules. If a block rule that apply to all programs matches the blocked connection, the notifications will not be displayed.");
                Items.Add("225", "Use disabled rules when searching for matching rules. If a matching disabled rule is found the notifications will not be displayed.");
                // Code 230 follows 225 with a gap, since 226 to 229 are not defined.
                Items.Add("230", "Rule created by Learning mode");

                // Codes 240 to 247 cover the exceptions list for notifications.
                Items.Add("240", "Define below the programs and folders for which the notifications should not be displayed");
                Items.Add("241", "Notifications exceptions");
                Items.Add("242", "Add exception");
                Items.Add("243", "Remove exception");
                Items.Add("244", "Define here a new exception");
                Items.Add("245", "Add to notifications exceptions");
                Items.Add("246", "Exclude file");
                Items.Add("247", "Exclude folder");

                //Options
                Items.Add("301", "Specify below the options to apply for all user accounts from the local computer");
                // The Options range skips 306, 307, 315 to 320, 322 and 323.
                Items.Add("302", "Shell Integration");
                Items.Add("303", "Integrate the program into the context menu of the executable files and the shortcuts of executable files");
                Items.Add("304", "Start automatically at user logon");
                Items.Add("305", "When using Fast User Switching feature, this option applies for the first logon of the user");
                Items.Add("308", "Global HotKeys");
                Items.Add("309", "Global HotKeys are keyboard shortcuts that you can use from within any running application");
                // Codes 310 to 314 label the RGB colour settings.
                Items.Add("310", "Define below the appearance of the program by setting any RGB color combination");
                Items.Add("311", "Red");
                Items.Add("312", "Green");
                Items.Add("313", "Blue");
                Items.Add("314", "Hex Color");
                Items.Add("321", "High Filtering profile is enabled. Network connections are blocked until the profile is switched manually.");
                Items.Add("324", "Import, export or restore the user settings");
                Items.Add("325", "Import user settings from file");
                Items.Add("326", "Export user settings to a file");
                Items.Add("327", "Reset all settings to the default values");
                Items.Add("328", "User settings were successfully exported to");
                Items.Add("329", "After confirming this action, the program will restart in order to reload all the settings. Are you sure you want to continue?");

                // Codes 330 and 331 form another allow/block pair, like 007 and 008.
                Items.Add("330", "Allow through Windows Firewall");
                Items.Add("331", "Block through Windows Firewall");

                //Rules
                Items.Add("401", "Specify the direction for which a new rule is applied when creating a new rule:");
                // Direction choices alternate name and description in 402/403, 404/405 and
                // 406/407.
                Items.Add("402", "Outbound (recommended)");
                Items.Add("403", "By default create only outbound rules when creating new rules to allow or block applications.");
                Items.Add("404", "Inbound");
                Items.Add("405", "By default create only inbound rules. Use this option with caution. Inbound access is usually required for server applications.");
                Items.Add("406", "Outbound and inbound");
                Items.Add("407", "By default create both types of rules. Not recommended.");
                Items.Add("408", "Specify the locations for which a new rule is applied when creating a new rule:");
                // Codes 409 to 413 and 416 to 417 label the import, export and restore actions.
                // Codes 414, 415, 421 and 423 are yes/no questions about those actions.
                Items.Add("409", "Import, export or restore firewall rules");
                Items.Add("410", "Import Windows Firewall rules from a file");
                Items.Add("411", "Export Windows Firewall rules to a file");
                Items.Add("412", "Restore Windows Firewall default set of rules");
                Items.Add("413", "Restore Windows Firewall Control recommended rules");

                Items.Add("414", "A complete policy file was selected. Importing firewall rules from this file will overwrite all of the current Windows Firewall rules. If you wish to save a copy of your current rules, you should first export them to a file. Do you want to import firewall rules from the selected file?");
                Items.Add("415", "Restoring the default set of rules will reset all changes to settings of Windows Firewall that you have made since Windows was installed. This may cause some programs to stop working. Do you want to continue?");
                Items.Add("416", "Import from file...");
                Items.Add("417", "Export to file...");
                Items.Add("418", "WFC recommended rules were recreated successfully.");
                Items.Add("419", "Please refresh the rules in Rules Panel window. Thank you.");
                
                // Code 420 sits between import texts but is a question about erasing the log.
                Items.Add("420", "This action will erase all the current records from the Windows Firewall log. Are you sure you want to continue?");
            
                Items.Add("421", "A partial policy file was selected. Importing firewall rules from this file will leave your current rules unchanged and the rules contained in this file will be added to your current set of rules. Do you want to import firewall rules from the selected file?");
                // Code 422 is the message for an import that failed.
                Items.Add("422", "Import failed! The file is not accessible or has an invalid format.");
                Items.Add("423", "Restoring the WFC recommended rules will recreate these rules again. The current existing rules will remain unchanged. Do you want to continue?");
            
                //Security
                Items.Add("450", "Security");
                // Security texts run from 450 to 467 without gaps. Codes 460 and 466 are yes/no
                // questions.
                Items.Add("451", "Specify below the security enhancements that will be enforced by Windows Firewall Control");
                Items.Add("452", "Secure boot");
                Items.Add("453", "Automatically set High Filtering profile at system shut down. At Windows start-up, the network connections will be blocked until the user manually changes the profile.");
                Items.Add("454", "Secure rules");
                Items.Add("455", "Enable protection against firewall rules that are not created in the authorized groups defined below. This applies to the newly created firewall rules and to existing ones.");
                Items.Add("456", "Authorized groups");
                Items.Add("457", "Add group");
                Items.Add("458", "Remove group");
                Items.Add("459", "Define here a new authorized group");
                Items.Add("460", "Warning. All firewall rules, including Windows Firewall default firewall rules, which have the group name different than the authorized groups defined will be deleted or disabled. Creating a backup copy of your current rules is recommended. Are you sure you want to continue?");
                Items.Add("461", "Import group names from the current existing rules");
                Items.Add("462", "Unauthorized rules should be automatically");
                Items.Add("463", "deleted");
                Items.Add("464", "disabled");
                // The '@' here needs no escaping in a language file, because '=' is the only
                // character that cannot appear in a value.
                Items.Add("465", "Use a single @ to exclude firewall rules defined for Windows 10 apps");
                Items.Add("466", "Rules with no group defined were detected. To preserve them, do you want to add these rules to Windows Firewall Control group before enabling Secure rules?");
                Items.Add("467", "Authorize group");

                //Tools
                Items.Add("501", "Use the shortcuts below to launch various system utilities. These programs will be executed with highest privileges available.");
                // Tools use codes 501 to 505, and 506 to 509 are not defined.
                Items.Add("502", "Windows Firewall with Advanced Security");
                Items.Add("503", "Event Viewer");
                Items.Add("504", "Resource Monitor");
                Items.Add("505", "Windows Firewall Control Panel applet");

                //Online verification URLs
                Items.Add("510", "Specify below the URL services used for various online verifications");
                // Codes 510 to 514 only describe URL settings; no URL is stored in this table.
                Items.Add("511", "URL to check an IP address reputation");
                Items.Add("512", "URL to check a file based on the SHA256 hash of the file");
                Items.Add("513", "URL to start a WHOIS query");
                Items.Add("514", "URL to read more about a specific port");

                // Codes 520 and 521 are generic labels, and 521 has the same text as 778.
                Items.Add("520", "Copy...");
                Items.Add("521", "All");

                //About
                Items.Add("601", "About the program");
                // About texts run from 601 to 620, with 604 not defined.
                Items.Add("602", "Check now if a new version is available");
                Items.Add("603", "Unable to connect to the update server. Make sure you have the required rule to allow connections for this program and a correct proxy configuration, if required.");
                Items.Add("605", "You are using the latest available version. A new version is not available at this time.");
                Items.Add("606", "A new version of Windows Firewall Control is available");
                Items.Add("607", "Would you like to download and update to this new version?");
                Items.Add("608", "View change log");
                Items.Add("609", "Activation status");
                Items.Add("610", "Product Activated");
                Items.Add("611", "Product not activated");
                Items.Add("612", "Thank you for your support");
                Items.Add("613", "Click here to activate");
                // Code 614 is the longest About text, and a translation of it must still fit on
                // one line of the file.
                Items.Add("614", "Below is your Installation ID which was automatically generated at installation of this program. Please insert in the textbox below the corresponding activation code and then press on the Activate button to activate the product. To get the corresponding activation code please log in into your registered user account from our website.");
                Items.Add("615", "Click here to open the login page");
                Items.Add("616", "Installation ID");
                Items.Add("617", "Activation code");
                Items.Add("618", "Activate");
                Items.Add("619", "Copy to clipboard");
                Items.Add("620", "Paste from clipboard");

                //Tray Context Menu
                Items.Add("621", "Interface types");
                // Codes 621 to 629 cover interface types, plus the short direction labels 627 to
                // 629.
                Items.Add("622", "All interface types");
                Items.Add("623", "Specific interface types");
                Items.Add("624", "Local Area Network");
                Items.Add("625", "Remote Access");
                Items.Add("626", "Wireless");

                Items.Add("627", "In");
                Items.Add("628", "Out");
                Items.Add("629", "Both");

                // After 642 the codes jump to 680 to 682 and then to 690 to 698; the codes in
                // between are not defined.
                Items.Add("640", "Edge traversal");
                Items.Add("641", "ICMP settings");
                Items.Add("642", "Freeze first column");

                Items.Add("680", "Entries");
                Items.Add("681", "All entries");
                Items.Add("682", "Last entry");

                Items.Add("690", "Automatic check for updates");
                Items.Add("691", "Use proxy configuration");
                Items.Add("692", "Proxy configuration");
                Items.Add("693", "Address");
                Items.Add("694", "Username");
                Items.Add("695", "Password");
                // The 16 in 696 is only part of the text; nothing in this class checks activation
                // codes.
                Items.Add("696", "Activation code must have 16 characters");
                Items.Add("697", "Invalid activation code. Make sure you use the latest version of the program.");
                Items.Add("698", "The activation code is valid");

                //Rule Panel
                Items.Add("699", "Parent process");
                // Rules Panel labels run from 699 to 790 without a gap, then skip 791.
                Items.Add("700", "Process ID");
                Items.Add("701", "Name");
                Items.Add("702", "Group");
                Items.Add("703", "Program");
                Items.Add("704", "Location");
                Items.Add("705", "Enabled");
                Items.Add("706", "Action");

                Items.Add("707", "Direction");
                Items.Add("708", "Local addresses");
                Items.Add("709", "Local ports");
                Items.Add("710", "Remote addresses");
                Items.Add("711", "Remote ports");
                Items.Add("712", "Protocol");
                Items.Add("713", "Service");
                Items.Add("714", "Description");
                Items.Add("715", "Time generated");
                Items.Add("716", "Actions");
                Items.Add("717", "Refresh list");
                Items.Add("718", "Show invalid rules");
                Items.Add("719", "Clear log");

                Items.Add("720", "Search rules");

                Items.Add("721", "Connections Log");
                Items.Add("722", "View Windows Firewall connections log");
                Items.Add("723", "View");
                // Codes 724 and 730 both read "Display" but are separate keys, so a translation
                // may word them differently.
                Items.Add("724", "Display");
                Items.Add("725", "Last 100 connections");
                Items.Add("726", "Last 500 connections");
                Items.Add("727", "All connections");
                Items.Add("728", "connections");

                Items.Add("729", "Columns configuration");
                Items.Add("730", "Display");
                // Code 731 is a lone word.
                Items.Add("731", "rules");
                Items.Add("732", "All rules");
                Items.Add("733", "Inbound rules");
                Items.Add("734", "Outbound rules");
                Items.Add("735", "User created rules");
                Items.Add("736", "Filter");
                Items.Add("737", "No filter");
                Items.Add("738", "Filter by enabled");
                Items.Add("739", "Filter by disabled");
                Items.Add("740", "Search");
                Items.Add("741", "Log connections");
                Items.Add("742", "Policies");
                Items.Add("743", "Import rules from a file");
                Items.Add("744", "Export all rules");
                Items.Add("745", "Export selected rules");
                Items.Add("746", "Restore default rules");
                Items.Add("747", "Restore recommended rules");
                
                // Codes 748 and 749 are the allowed and blocked counterparts of the connection
                // labels.
                Items.Add("748", "Allowed connections");
                Items.Add("749", "Blocked connections");

                //New rule
                Items.Add("750", "Create new rule");
                // Codes 751 to 754 pair browse and click actions for allow and block.
                Items.Add("751", "Browse to allow");
                Items.Add("752", "Click to allow");
                Items.Add("753", "Browse to block");
                Items.Add("754", "Click to block");
                Items.Add("755", "Allow this program");
                Items.Add("756", "Block this program");
                Items.Add("757", "Blank rule");
                Items.Add("758", "Customize and create");

                // Code 759 is a yes/no question placed between the new-rule and rule-property
                // groups.
                Items.Add("759", "Disabling the logging for blocked connections will also disable the notifications. Are you sure you want to continue?");

                //Rule properties
                Items.Add("760", "Options");
                // Rule property labels run from 760 to 790. Several repeat earlier text under new
                // keys, such as 760 and 300, 773 and 404, and 778 and 521.
                Items.Add("761", "Allow");
                Items.Add("762", "Block");
                Items.Add("763", "Enable");
                Items.Add("764", "Disable");
                Items.Add("765", "Delete");
                Items.Add("766", "Properties");
                Items.Add("767", "Create duplicate");
                Items.Add("768", "General");
                Items.Add("769", "Advanced");
                Items.Add("770", "Apply");
                Items.Add("771", "Protocols and ports");
                Items.Add("772", "Local and remote IP addresses");
                Items.Add("773", "Inbound");
                Items.Add("774", "Outbound");
                Items.Add("775", "Domain");
                Items.Add("776", "Private");
                Items.Add("777", "Public");
                Items.Add("778", "All");
                Items.Add("779", "Create");
                Items.Add("780", "Any");
                Items.Add("781", "All Ports");
                Items.Add("782", "Custom Ports");
                Items.Add("783", "Custom Addresses");
                Items.Add("784", "All Programs");
                Items.Add("785", "This program");
                Items.Add("786", "Browse...");
                // The commas, hyphen and dots in 787 and 788 are plain characters to the parser.
                Items.Add("787", "Eg: 80,443,9-29");
                Items.Add("788", "Eg: 66.198.240.5");
                Items.Add("789", "Services only");
                Items.Add("790", "VPN");
                // Code 792 names keyboard shortcuts only as text; no shortcut is defined here.
                Items.Add("792", "Use Refresh button, Ctrl+R or F5 key to load data");
                Items.Add("793", "Please wait...");

                //Rules Panel filtering
                Items.Add("794", "Add to group");
                // Codes 794 to 799 are the Rules Panel filtering labels.
                Items.Add("795", "Reset sorting");
                Items.Add("796", "Connections");
                Items.Add("797", "Recently blocked");
                Items.Add("798", "Recently allowed");
                Items.Add("799", "Show duplicate rules");

                //Notification alert
                Items.Add("800", "Outgoing connection blocked");
                // Alert texts run from 800 to 827 but skip 811, 820 to 822 and 826. Codes 806 and
                // 808 repeat the text of 755 and 756.
                Items.Add("801", "Source");
                Items.Add("802", "Remote");
                Items.Add("803", "Signed");
                Items.Add("804", "Remote IP");
                Items.Add("805", "Customize this rule before creating it");
                Items.Add("806", "Allow this program");
                Items.Add("807", "Always allow this program to access the Internet");
                Items.Add("808", "Block this program");
                Items.Add("809", "Always block this program to access the Internet");
                Items.Add("810", "Block for now and ask me later");
                Items.Add("812", "Check this file");
                Items.Add("813", "Start a WHOIS query");
                Items.Add("814", "Verify this IP address");
                Items.Add("815", "Open file location");
                Items.Add("816", "Open file properties");
                Items.Add("817", "Copy path to clipboard");
                Items.Add("818", "Read more about port");
                Items.Add("819", "Back to rule details");
                Items.Add("823", "Allow temporarily");
                Items.Add("824", "Block temporarily");
                Items.Add("825", "Until WFC restart");
                Items.Add("827", "Open Task Manager");

                // Codes 830 and 831, 840 and 841, and 850 to 853 are small groups after the alert
                // range.
                Items.Add("830", "Merge rules");
                Items.Add("831", "Merged rule");

                Items.Add("840", "Apply to all programs and services");
                Items.Add("841", "Apply to services only");

                Items.Add("850", "Source address");
                Items.Add("851", "Source port");
                Items.Add("852", "Destination address");
                Items.Add("853", "Destination port");

                //Validation messages
                Items.Add("920", "Please enter a rule name");
                // Validation messages run from 920 to 936 without gaps. The ranges written in 922,
                // 932 and 934 are only text; nothing here checks them.
                Items.Add("921", "Empty spaces are not allowed");
                Items.Add("922", "Port must be a value between 0 and 65535");
                Items.Add("923", "Please enter a valid IP range");
                Items.Add("924", "Please enter a valid IP address");
                Items.Add("925", "Duplicate parameters are not allowed");
                Items.Add("926", "Empty parameters are not allowed");
                Items.Add("927", "Negative parameters are not allowed");
                Items.Add("928", "Invalid port range");
                Items.Add("929", "Field can not be empty");
                Items.Add("930", "This file does not exist");
                Items.Add("931", "Supported extensions");
                Items.Add("932", "This field must be a numeric value between 0 and 999");
                Items.Add("933", "Invalid subnet mask");
                Items.Add("934", "This field must be a numeric value between 1 and 60");
                Items.Add("935", "Required field");
                Items.Add("936", "Invalid rule. The program path for which this rule is defined does not exist.");
            
                // Code 940 stands alone between the validation and uninstall ranges.
                Items.Add("940", "Can't connect to Windows Firewall Control service");
            
                Items.Add("950", "Uninstall");
                // Codes 950 to 957 are uninstall texts, and 952 to 954 are the three choices
                // introduced by 951.
                Items.Add("951", "This will remove the program from your computer. Please choose what you would like to do with the current Windows Firewall settings:");
                Items.Add("952", "Reset to the default Windows Firewall settings. All user created firewall rules will be deleted and only Windows Firewall default rules will be kept.");
                Items.Add("953", "Restore to the state before installing this program. All previous firewall rules that were found at program installation will be restored.");
                Items.Add("954", "Keep the current firewall rules and settings. Remove the program only and keep all other settings and firewall rules like they are at this moment.");
                Items.Add("955", "Delete the activation status");
                Items.Add("956", "Disable Windows Firewall logging");
                // Code 957 is the highest default. Any .lng key above it, or in one of the gaps,
                // is ignored by Initialize.
                Items.Add("957", "Uninstallation in progress...");
            }
        }
        #endregion
}

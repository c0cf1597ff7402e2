/*
 * Creates firewall rules for programs the user picks, either through a multi-select file dialog or
 * by switching to the target program's window, and provides display helpers for rule data. Both
 * pickers build RuleData with the current direction and the caller's action and pass the list to
 * CreateRule. CreateRule fills interface types, location and group, sends each rule to
 * Manager.Instance.ProxyClient, then on the UI thread refreshes the rules panel and can show a
 * tray balloon. The pickers keep the parent window topmost while they run and reset it on each
 * return path. GetProtocol and GetIcmpTypesAndCodes turn protocol numbers and ICMP type:code lists
 * into names using the static maps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.Views;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Net.Http;
using MessageBox = System.Windows.MessageBox;
using System.Threading;
using StringWriter = System.IO.StringWriter;

namespace WindowsFirewallControl.Services
{
    internal static class RuleServices
    {
        #region Fields

        /// <summary>
        /// The dialog filter is in description|patterns form; only the pattern half after the bar
        /// controls which files are listed, with semicolons between extensions.
        /// </summary>
        private const string FileExtensions = "Applications (*.exe; *.dll; *.bin; *.setup *.scr *.tmp)|*.exe;*.dll;*.bin;*.setup;*.scr;*.tmp";
        /// <summary>
        /// Written by the timer thread in ClickAndCreateRule and read on the UI thread after the
        /// dialog closes. It is cleared after a rule is made so that a later call does not reuse
        /// it.
        /// </summary>
        private static string m_ProgramPath;

        #endregion

        #region Maps

        /// <summary>
        /// Keys are IP protocol numbers. The label for 256 is read through TranslationService once,
        /// when the class is first used.
        /// </summary>
        private static readonly Dictionary<int, string> Protocols = new Dictionary<int, string>
        {
            { 0, "HOPOPT" },
            { 1, "ICMPv4" },
            { 2, "IGMP" },
            { 6, "TCP" },
            { 17, "UDP" },
            { 41, "IPv6" },
            { 43, "IPv6-Route" },
            { 44, "IPv6-Frag" },
            { 47, "GRE" },
            { 50, "IPv6-ESP" },
            { 51, "IPv6-AH" },
            { 58, "ICMPv6" },
            { 59, "IPv6-NoNxt" },
            { 60, "IPv6-Opts" },
            { 112, "VRRP" },
            { 113, "PGM" },
            { 115, "L2TP" },
            { 256, TranslationService.GetValue("780") }
        };

        /// <summary>
        /// Keys are "type:code" strings as stored in rule data, with "*" as the wildcard.
        /// ReplaceIcmpTypes replaces only exact key matches.
        /// </summary>
        private static readonly Dictionary<string, string> Icmp4Types = new Dictionary<string, string>
        {
            { "*", "All ICMP Types" },
            { "2:*", "Packet Too Big" },
            { "3:*", "Destination Unreachable" },
            { "3:4", "Type 3, Code 4" },
            { "4:*", "Source Quench" },
            { "5:*", "Redirect" },
            { "8:*", "Echo Request" },
            { "9:*", "Router Advertisement" },
            { "10:*", "Router Solicitation" },
            { "11:*", "Time Exceeded" },
            { "12:*", "Parameter Problem" },
            { "13:*", "Timestamp Request" },
            { "17:*", "Address Mask Request" }
        };

        /// <summary>
        /// Same form as Icmp4Types, used for protocol 58. Both maps contain a "3:4" entry.
        /// </summary>
        private static readonly Dictionary<string, string> Icmp6Types = new Dictionary<string, string>
        {
            { "*", "All ICMP Types" },
            { "1:*", "Destination Unreachable" },
            { "2:*", "Packet Too Big" },
            { "3:*", "Time Exceeded" },
            { "3:4", "Type 3, Code 4" },
            { "4:*", "Parameter Problem" },
            { "128:*", "Echo Request" },
            { "130:*", "Multicast Listener Query" },
            { "131:*", "Multicast Listener Report" },
            { "132:*", "Multicast Listener Done" },
            { "133:*", "Router Solicitation" },
            { "134:*", "Router Advertisement" },
            { "135:*", "Neighbor Discovery Solicitation" },
            { "136:*", "Neighbor Discovery Advertisement" },
            { "137:*", "Redirect" },
            { "143:*", "Multicast Listener Report" }
        };

        #endregion

        #region Methods

        internal static void BrowseAndCreateRule(Window parentWindow, RuleAction action)
        {
            parentWindow.Topmost = true;

            string[] fileNames = null;

            // Mostramos el OpenFileDialog y esperamos respuesta
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = "exe",
                Multiselect = true,
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = FileExtensions,
                Title = TranslationService.GetValue("021")
            };

            // ShowDialog returns bool?, and only an explicit true counts. A cancelled or closed
            // dialog leaves fileNames null, so nothing is created and Topmost is reset.
            if (openFileDialog.ShowDialog() == true)
            {
                fileNames = openFileDialog.FileNames;
            }

            if (fileNames == null)
            {
                parentWindow.Topmost = false;

                return;
            }

            // Builds one RuleData per selected file, all with protocol 256 and the same action and
            // direction; CreateRule fills in the remaining fields.
            CreateRule(fileNames
                .Select(fileName => new RuleData
                {
                    Program = fileName,
                    Protocol = 256,
                    Action = action,
                    Direction = GetDirection()
                }).ToList());

            parentWindow.Topmost = false;
        }

        /// <summary>
        /// Every 2 seconds this reads the process path of the active window. It accepts the first
        /// one that is a drive-letter path and is not this application's own path. The path travels
        /// back through the static m_ProgramPath, which is reset to null after use. If the user
        /// closes the dialog first, no rule is created.
        /// </summary>
        internal static void ClickAndCreateRule(Window parentWindow, RuleAction action)
        {
            parentWindow.Topmost = true;

            // Creamos el control de usuario
            var userDialog = new UserDialog(action == RuleAction.Allow ? 0 : 1)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = parentWindow
            };

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the dialog
            // is closed through the dispatcher below.
            var timer = new System.Timers.Timer
            {
                Interval = 2000
            };

            timer.Elapsed += (_, _) =>
            {
                // Obtenemos la ruta del proceso de la ventana activa
                var activeWindow = NativeMethodsWrapper.GetActiveWindow();

                var programPath = NativeMethodsWrapper.GetProcessPath((IntPtr)activeWindow).Trim();

                if (activeWindow > 0)
                {
                    // Accepts paths whose second character is ':', such as "C:\Tools\app.exe". It
                    // rejects this application's own path regardless of case, so focusing the
                    // dialog or the main window does not count.
                    if (programPath.Length > 1 &&
                        programPath[1].ToString(CultureInfo.InvariantCulture) == ":" &&
                        string.Compare(programPath, App.ApplicationLocation, StringComparison.InvariantCultureIgnoreCase) !=
                        0 && !string.IsNullOrWhiteSpace(programPath))
                    {
                        // Stopping the timer before closing the dialog keeps a later tick from
                        // overwriting m_ProgramPath.
                        timer.Stop();

                        m_ProgramPath = programPath;

                        // Cerramos el dialogo del usuario
                        Application.Current.Dispatcher.Invoke(userDialog.Close);
                    }
                }
            };

            timer.Start();

            // Mostramos el control de usuario y esperamos respuesta
            userDialog.ShowDialog();
            // ShowDialog blocks until the dialog closes, either from the timer or by the user. If
            // the user closed it, m_ProgramPath is still null.
            timer.Close();

            if (m_ProgramPath != null)
            {
                CreateRule([
                    new RuleData {
                        Program = m_ProgramPath,
                        Protocol = 256,
                        Action = action,
                        Direction = GetDirection()
                    }]);

                m_ProgramPath = null;
            }

            parentWindow.Topmost = false;
        }

        /// <summary>
        /// Overwrites InterfaceTypes, Location and Group on every rule passed in, so any values the
        /// caller set for these are lost. Rules are sent one at a time, and the panel is refreshed
        /// once afterwards. With isShellIntegrationRule set, the balloon reports only the last
        /// rule's action and program, so the list must not be empty.
        /// </summary>
        internal static void CreateRule(IList<RuleData> rules, bool isShellIntegrationRule = false)
        {
            // Creamos la(s) regla(s)
            foreach (var rule in rules)
            {
                rule.InterfaceTypes = "All";
                rule.Location = GetLocation();
                rule.Group = ProfilesService.DefaultGroup;

                Manager.Instance.ProxyClient.CreateRule(rule);
            }

            // Recargamos el panel de reglas
            Application.Current.Dispatcher.Invoke(() =>
            {
                // If the panel or its view model does not exist yet, no refresh happens.
                if (Manager.Instance.ViewManager.RulesPanel != null && Manager.Instance.ViewManager.RulesPanel.ViewModel != null)
                {
                    Manager.Instance.ViewManager.RulesPanel.ViewModel.Refresh(false);
                }

                if (isShellIntegrationRule)
                {
                    Manager.Instance.NotifyIcon.ShowBalloonTip(
                        3,
                        rules.Last().Action == RuleAction.Allow ? TranslationService.GetValue("012") : TranslationService.GetValue("013"),
                        rules.Last().Program,
                        System.Windows.Forms.ToolTipIcon.None);
                }
            });
        }

        /// <summary>
        /// Maps the current location setting to an integer in which Domain, Private and Public are
        /// 1, 2 and 4 and each pair is their sum; for example, DomainPublic = 1 + 4 = 5. All and
        /// any unlisted value give int.MaxValue, which has every one of these bits set.
        /// </summary>
        internal static int GetLocation()
        {
            return Manager.Instance.Location switch
            {
                Location.All          => int.MaxValue,
                Location.Domain       => 1,
                Location.Private      => 2,
                Location.DomainPrivate => 3,
                Location.Public       => 4,
                Location.DomainPublic => 5,
                Location.PrivatePublic => 6,
                _                     => int.MaxValue
            };
        }

        internal static RuleDirection GetDirection()
        {
            return Manager.Instance.Direction;
        }

        /// <summary>
        /// Copies every public instance property of source's runtime type onto the same-named
        /// property of self's runtime type, matching names case-sensitively. Properties missing on
        /// self are skipped. A same-named property with no setter or an incompatible type makes
        /// SetValue throw, and a null source or self throws as well.
        /// </summary>
        internal static void CopyToFrom<TSelf, TSource>(this TSelf self, TSource source)
        {
            foreach (var info in source!.GetType().GetProperties())
            {
                var selfInfo = self!.GetType().GetProperty(info.Name);

                if (selfInfo != null)
                {
                    var sourceValue = info.GetValue(source, null);

                    selfInfo.SetValue(self, sourceValue, null);
                }
            }
        }

        internal static string GetProtocol(int protocolNumber)
        {
            // Known numbers return their map name, except 256, whose translation is fetched at
            // call time rather than taken from the stored map value. Unknown numbers such as 99
            // come back as "99".
            return Protocols.TryGetValue(protocolNumber, out var protocolName) ? protocolNumber == 256 ? TranslationService.GetValue("780") : protocolName : protocolNumber.ToString(CultureInfo.InvariantCulture);
        }

        internal static string GetIcmpTypesAndCodes(RuleData ruleData)
        {
            // Null stays null, and protocols other than 1 and 58 return the stored text unchanged.
            if (ruleData.IcmpTypesAndCodes == null) return null;

            var icmpTypesAndCodes = ruleData.IcmpTypesAndCodes;

            return ruleData.Protocol switch
            {
                1  => ReplaceIcmpTypes(icmpTypesAndCodes, Icmp4Types),
                58 => ReplaceIcmpTypes(icmpTypesAndCodes, Icmp6Types),
                _  => icmpTypesAndCodes
            };
        }

        private static string ReplaceIcmpTypes(string icmpType, IReadOnlyDictionary<string, string> icmpTypes)
        {
            // With Icmp4Types, "8:*,3:4,99:*" becomes "Echo Request,Type 3, Code 4,99:*". Unknown
            // tokens, and tokens with spaces around them, are left as they are. The walk runs from
            // the last token to the first, which does not change the result.
            var icmpTypesSplit = icmpType.Split(',');
            var lenghtWalk = icmpTypesSplit.Length;

            while (lenghtWalk-- > 0)
            {
                if (icmpTypes.ContainsKey(icmpTypesSplit[lenghtWalk]))
                {
                    icmpTypesSplit[lenghtWalk] = icmpTypes[icmpTypesSplit[lenghtWalk]];
                }
            }

            return string.Join(",", icmpTypesSplit);
        }
        #endregion
    }
}

/*
 * Starts the tray program and routes command-line actions. Main claims the single instance, loads
 * the texts and runs a WPF application. Start then runs on Startup: it connects Manager to the
 * service, builds the tray icon and the hot keys, warns when the firewall service is disabled, and
 * finally handles the arguments. A later start's arguments reach OnOtherInstance and go through
 * the same HandleArguments on the UI thread, so an action behaves alike whichever start receives
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl
{
    /// <summary>
    /// The program's start: one instance per session, the texts, the service connection, the tray
    /// icon and the hot keys. A later start hands its arguments to the first one; the argument
    /// "-uninstall" opens the uninstall dialog, and "-allow" or "-block" followed by a program's
    /// path, as the shell integration starts the program, creates that rule.
    /// </summary>
    public class App : Application
    {
        internal const string UninstallArgument = "-uninstall";
        internal const string AllowArgument = "-allow";
        internal const string BlockArgument = "-block";
        internal const string FirewallServiceName = "MpsSvc";

        internal static string ApplicationLocation { get; } = Assembly.GetExecutingAssembly().Location;

        internal static string ApplicationName { get; } = Assembly.GetExecutingAssembly().GetName().Name;

        internal static string ApplicationVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        internal static string AppDefaultInstallationFolder { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ApplicationName);

        internal static string SystemPath { get; } = Environment.SystemDirectory;

        [STAThread]
        public static void Main()
        {
            SingleInstanceManager.CreateSingleInstance(ApplicationName, OnOtherInstance, Process.GetCurrentProcess().SessionId);
            Lang.Initialize();
            // OnExplicitShutdown keeps the program running with no window open, as it lives in the
            // tray; only a call to Shutdown ends it.
            var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            // Running in Startup means Application.Current and its dispatcher exist before the
            // service connection and the tray icon are made.
            app.Startup += (sender, e) => Start(e.Args);
            app.Run();
        }

        private static void Start(string[] args)
        {
            var manager = Manager.Instance;
            // Without the service there is no state to show, so the program reports the error and
            // quits; the return is needed because Shutdown does not end this method.
            if (!manager.Initialize())
            {
                MessageBox.Show(Lang.Items["940"], ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown();
                return;
            }

            manager.NotifyIcon = new System.Windows.Forms.NotifyIcon { Visible = true };
            manager.NotifyIcon.MouseClick += (sender, e) => manager.ViewManager.OpenMainPanel();
            // The icon must exist first, because SetCurrentIcon does nothing while NotifyIcon is
            // null; Profile was just read by Initialize.
            manager.SetCurrentIcon(manager.Profile);

            manager.HotKeysService = new Services.HotKeysService();
            manager.HotKeysService.HotKeyPressed += manager.OnHotKeyPressed;
            // OnHotKeyPressed compares the pressed key with these same two registry values to
            // choose the panel.
            manager.HotKeysService.Register(Services.RegistryServices.GetValue(RegValue.HotKeyMainPanel));
            manager.HotKeysService.Register(Services.RegistryServices.GetValue(RegValue.HotKeyRulesPanel));

            // Only a Disabled start type opens the warning; a stopped service that is not disabled
            // does not.
            using (var service = new ServiceController(FirewallServiceName))
                if (service.StartType == ServiceStartMode.Disabled)
                    new ServiceDisabled(FirewallServiceName).Show();

            // Arguments come last, once the connection and the view manager are ready.
            HandleArguments(args);
        }

        private static void OnOtherInstance(object sender, InstanceCallbackEventArgs e)
        {
            // The callback may arrive off the UI thread; Invoke runs the handler on it and waits,
            // and the null check covers a moment with no application.
            Current?.Dispatcher.Invoke(() => HandleArguments(e.CommandLineArgs));
        }

        private static void HandleArguments(string[] args)
        {
            if (args == null) return;
            // The uninstall switch does not end handling, so an allow or block switch in the same
            // call still creates its rule.
            if (args.Contains(UninstallArgument, StringComparer.OrdinalIgnoreCase))
                Manager.Instance.ViewManager.OpenUninstallDialog();

            // Only the first allow or block switch counts, and the next argument is the program
            // path: {"-block", "C:\\a.exe"} gives index 0 and a Block rule for C:\a.exe.
            var index = Array.FindIndex(args, x => string.Equals(x, AllowArgument, StringComparison.OrdinalIgnoreCase)
                                                   || string.Equals(x, BlockArgument, StringComparison.OrdinalIgnoreCase));
            // A switch with no path after it creates nothing.
            if (index < 0 || index + 1 >= args.Length) return;
            // The rule covers any protocol (256) in the direction the user set as default.
            var rule = new Data.RuleData
            {
                Program = args[index + 1],
                Protocol = 256,
                Action = string.Equals(args[index], AllowArgument, StringComparison.OrdinalIgnoreCase) ? RuleAction.Allow : RuleAction.Block,
                Direction = Manager.Instance.Direction
            };
            Services.RuleServices.CreateRule(new List<Data.RuleData> { rule }, true);
        }
    }
}

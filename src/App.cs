using System;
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
    /// "-uninstall" opens the uninstall dialog.
    /// </summary>
    public class App : Application
    {
        internal const string UninstallArgument = "-uninstall";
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
            var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            app.Startup += (sender, e) => Start(e.Args);
            app.Run();
        }

        private static void Start(string[] args)
        {
            var manager = Manager.Instance;
            if (!manager.Initialize())
            {
                MessageBox.Show(Lang.Items["940"], ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown();
                return;
            }

            manager.NotifyIcon = new System.Windows.Forms.NotifyIcon { Visible = true };
            manager.NotifyIcon.MouseClick += (sender, e) => manager.ViewManager.OpenMainPanel();
            manager.SetCurrentIcon(manager.Profile);

            manager.HotKeysService = new Services.HotKeysService();
            manager.HotKeysService.HotKeyPressed += manager.OnHotKeyPressed;
            manager.HotKeysService.Register(Services.RegistryServices.GetValue(RegValue.HotKeyMainPanel));
            manager.HotKeysService.Register(Services.RegistryServices.GetValue(RegValue.HotKeyRulesPanel));

            using (var service = new ServiceController(FirewallServiceName))
                if (service.StartType == ServiceStartMode.Disabled)
                    new ServiceDisabled(FirewallServiceName).Show();

            HandleArguments(args);
        }

        private static void OnOtherInstance(object sender, InstanceCallbackEventArgs e)
        {
            Current?.Dispatcher.Invoke(() => HandleArguments(e.CommandLineArgs));
        }

        private static void HandleArguments(string[] args)
        {
            if (args != null && args.Contains(UninstallArgument, StringComparer.OrdinalIgnoreCase))
                Manager.Instance.ViewManager.OpenUninstallDialog();
        }
    }
}

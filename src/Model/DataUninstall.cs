using System.Threading.Tasks;
using System.Windows;
using WindowsFirewallControl.Enums;

namespace WindowsFirewallControl.Model
{
    /// <summary>
    /// The uninstall choices: reset to the Windows defaults (option 0), restore the rules found at
    /// installation (1) or keep the current rules (2), and whether to turn logging off. Action asks
    /// the service to do it and then ends the program, exit code 0 on success.
    /// </summary>
    internal class DataUninstall
    {
        public bool IsReset { get; set; }
        public bool IsRestore { get; set; }
        public bool IsKeep { get; set; } = true;
        public bool IsLogDisabled { get; set; }

        public DataProgress Progress { private get; set; }

        public async void Action()
        {
            int option = IsReset ? 0 : IsRestore ? 1 : 2;
            Progress.Percentage = 0;

            if (IsLogDisabled)
                await Task.Run(() => Manager.Instance.Log = Log.None);

            bool result = await Task.Run(() => Manager.Instance.ProxyClient.Uninstall(option));
            Progress.Percentage = 100;

            Application.Current.Shutdown(result ? 0 : 1);
        }
    }
}

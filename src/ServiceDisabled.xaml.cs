using System;
using WindowsFirewallControl.Utils;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace WindowsFirewallControl
{
    /// <summary>
    /// Interaction logic for ServiceDisabled.xaml
    /// </summary>
    public partial class ServiceDisabled: WindowBase
    {
        private string _serviceName = string.Empty;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If adding the hook fails, the dialog still works but cannot be dragged by its
            // borders.
            try
            {
                var handle = new WindowInteropHelper(this).Handle;
                // The handle exists only once the window has been created, which is why the hook
                // is added on Loaded.
                var source = HwndSource.FromHwnd(handle);
                source.AddHook(WndProc);
            }
            catch
            {
                // Intentionally left blank
            }

        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(msg == 0x84) //0x0084 = WM_NCHITTEST - Mouse Capture Test
            {
                // Every hit test is answered here, so WPF does not process it further; codes
                // outside 10 to 17 are returned unchanged.
                handled = true;

                // Windows mouse hit detection near borders of a window.
                var result = DefWindowProc(hwnd, msg, wParam, lParam).ToInt32();
                // Border hit codes are reported as the caption, so dragging any edge or corner
                // moves the window instead of resizing it.
                if (10 <= result && result <= 17)     // = HTLEFT...HTBOTTOMRIGHT
                    result = 18; // = HTCAPTION

                return new IntPtr(result);
            }

            return IntPtr.Zero;
        }

        public ServiceDisabled(string serviceName)
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(OnLoaded);

            _serviceName = serviceName;

            ServiceNameText.Text = serviceName;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter starts the request only while the button does, one at a time.
            if(e.Key == Key.Return && EnableButton.IsEnabled)
            {
                OnEnable(null, e);
            }

            if(e.Key == Key.Escape)
            {
                OnCancel(null, e);
            }

            base.OnKeyDown(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            Loaded -= new RoutedEventHandler(OnLoaded);

            base.OnClosing(e);
        }

        private void OnEnable(object sender, RoutedEventArgs e)
        {
            // Blocks a second click from starting another request while one is running.
            EnableButton.IsEnabled = false;

            var _worker = new BackgroundWorker();

            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

            _worker.RunWorkerAsync();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = Manager.Instance.ProxyClient.EnableService(_serviceName);
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after the worker has finished or thrown, so closing the window
            // here is allowed. When the service was not enabled the window stays, to try again.
            if (e.Error != null || !(bool)e.Result)
            {
                if (e.Error != null) MessageBox.Show(this, e.Error.Message);
                EnableButton.IsEnabled = true;
                return;
            }

            Close();
        }
    }
}

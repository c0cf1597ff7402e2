/*
 * Base window for dialogs that binds to itself, closes on a middle mouse click and blocks resizing
 * by intercepting hit testing. The hook goes in once the window has loaded and its native handle
 * exists. Subclasses raise property changes through OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace WindowsFirewallControl.Utils
{
    public class DialogBase : Window, INotifyPropertyChanged
    {
        public DialogBase()
        {
            DataContext = this;
            Loaded += NoResizeBorders;
        }

        private void NoResizeBorders(object sender, RoutedEventArgs e)
        {
            try
            {
                IntPtr hwnd = (new WindowInteropHelper(this)).Handle;
                // If the native window cannot be reached, the failure is swallowed and the dialog
                // stays resizable.
                HwndSource.FromHwnd(hwnd)?.AddHook(WndProc);
            }
            catch { }
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 0x0084 is WM_NCHITTEST. The default hit-test result is taken, and the edge and
            // corner results 10 to 17 become the plain border result 18, so no resize grip is
            // offered. For example, 12 for the top edge becomes 18.
            if (msg == 0x0084)
            {
                handled = true;

                var result = DefWindowProc(hwnd, msg, wParam, lParam).ToInt32();
                if (10 <= result && result <= 17)
                    result = 18; // HTBORDER.

                return new IntPtr(result);
            }

            // All other messages stay unhandled and pass on to WPF's own processing.
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Middle)
			{
				Close();
			}

			base.OnMouseDown(e);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
            Loaded -= NoResizeBorders;

            base.OnClosing(e);
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}

/*
 * Groups small helpers used across the program. Two holders of native memory free their unmanaged
 * allocations when disposed. An attached read-only property reports whether a TextBlock's text is
 * cut off, and it is recomputed each time the mouse enters the block. A pair of methods writes a
 * window's bounds, extended width and state to one registry string and applies them back only if
 * the string is well formed and fits on a screen. Thin user32 wrappers resolve a window's process
 * path and the foreground window.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.MB;
using WindowsFirewallControl.Services;
using Thread = System.Threading.Thread;

namespace WindowsFirewallControl.Utils {
    /// <summary>
    /// Sequential native layout. The constructor copies the optional subject GUID into HGlobal
    /// memory, and Dispose releases that copy.
    /// </summary>
    internal struct WINTRUST_FILE_INFO : IDisposable {
        public UInt32 CbStruct;
        [MarshalAs(UnmanagedType.LPTStr)] public string PcwszFilePath;
        public IntPtr HFile;
        public IntPtr PgKnownSubject;

        public WINTRUST_FILE_INFO(string fileName, Guid subject) {
            // The first field holds the marshaled size of the whole struct, computed from its
            // layout rather than fixed.
            CbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            PcwszFilePath = fileName;

            // Guid.Empty means no known subject: the pointer stays zero and Dispose has nothing to
            // free.
            if (subject != Guid.Empty) {
                PgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, PgKnownSubject, true);
            } else {
                PgKnownSubject = IntPtr.Zero;
            }

            HFile = IntPtr.Zero;
        }

        public void Dispose() {
            if (PgKnownSubject != IntPtr.Zero) {
                Marshal.DestroyStructure(PgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(PgKnownSubject);
            }
        }
    }

    /// <summary>
    /// Owns one unmanaged block and frees it with the routine that matches how it was allocated,
    /// either on Dispose or in the finalizer.
    /// </summary>
    internal sealed class UnmanagedPointer : IDisposable {
        private readonly AllocMethod m_Meth;
        private IntPtr m_Ptr;

        internal UnmanagedPointer(IntPtr ptr, AllocMethod method) {
            m_Meth = method;
            m_Ptr = ptr;
        }

        ~UnmanagedPointer() {
            Dispose(false);
        }

        /// <summary>
        /// Only HGlobal and CoTaskMem blocks are freed; any other method just clears the pointer.
        /// Zeroing the pointer makes a second call do nothing, and SuppressFinalize is skipped on
        /// the finalizer path because the object is already being finalized.
        /// </summary>
        private void Dispose(bool disposing) {
            if (m_Ptr != IntPtr.Zero) {
                if (m_Meth == AllocMethod.HGlobal) {
                    Marshal.FreeHGlobal(m_Ptr);
                } else if (m_Meth == AllocMethod.CoTaskMem) {
                    Marshal.FreeCoTaskMem(m_Ptr);
                }

                m_Ptr = IntPtr.Zero;
            }

            if (disposing) {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// After disposal this yields IntPtr.Zero, not the old address.
        /// </summary>
        public static implicit operator IntPtr(UnmanagedPointer ptr) {
            return ptr.m_Ptr;
        }
    }

    /// <summary>
    /// IsTextTrimmed is a read-only attached property: bindings and triggers can read it, but only
    /// this class can set it, through the key.
    /// </summary>
    public class TextBlockService {
        public static readonly DependencyProperty IsTextTrimmedProperty;
        public static readonly DependencyPropertyKey IsTextTrimmedKey;
        static TextBlockService() {
            IsTextTrimmedKey = DependencyProperty.RegisterAttachedReadOnly("IsTextTrimmed", typeof(bool),
                typeof(TextBlockService), new PropertyMetadata(false));
            IsTextTrimmedProperty = IsTextTrimmedKey.DependencyProperty;

            // Registered with handledEventsToo set to true, so every TextBlock is rechecked on
            // mouse enter even when another handler has marked the event handled. The registration
            // runs once, when the type is first used.
            EventManager.RegisterClassHandler(typeof(TextBlock), UIElement.MouseEnterEvent,
                new RoutedEventHandler(OnTextBlockMouseEnter), true);
        }

        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetIsTextTrimmed(TextBlock target) {
            return (bool)target.GetValue(IsTextTrimmedProperty);
        }

        /// <summary>
        /// A block with TextTrimming.None is never reported as trimmed, and it is not measured.
        /// </summary>
        public static void OnTextBlockMouseEnter(object sender, EventArgs e) {
            if (sender is TextBlock block) {
                SetIsTextTrimmed(block,
                    block.TextTrimming != TextTrimming.None &&
                    CalculateIsTextTrimmed(block));
            }
        }

        private static void SetIsTextTrimmed(DependencyObject target, bool value) {
            target.SetValue(IsTextTrimmedKey, value);
        }

        /// <summary>
        /// Measures the full text in the block's font with no width limit and compares the result
        /// to the rendered width. For example, 120 px of text in a 100 px block gives true.
        /// </summary>
        private static bool CalculateIsTextTrimmed(TextBlock textBlock) {
            Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight,
                textBlock.FontStretch);
            FormattedText formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);
            return formattedText.Width > textBlock.ActualWidth;
        }
    }

    public static class WindowPlacement {
        /// <summary>
        /// Stores six apostrophe-separated fields: top, left, width and height of the restore
        /// bounds rounded to whole numbers, then the extended width and the window state name, for
        /// example 100'200'800'600'80'Normal.
        /// </summary>
        public static void SavePosition(WindowBase window, RegValue regValue) {
            RegistryServices.SetValue(regValue, string.Format("{0}'{1}'{2}'{3}'{4}'{5}", DoubleToInt(window.RestoreBounds.Top),
                DoubleToInt(window.RestoreBounds.Left), DoubleToInt(window.RestoreBounds.Width),
                DoubleToInt(window.RestoreBounds.Height), window.ExtendedWidth, window.WindowState));
        }

        /// <summary>
        /// Leaves the window's current values untouched whenever the stored entry is absent,
        /// malformed or off every screen.
        /// </summary>
        public static void RestorePosition(WindowBase window, RegValue regValue) {
            string val = RegistryServices.GetValue(regValue);

            if (val == null) {
                // With no saved entry, only the notification placement gets a starting extended
                // width of 80 pixels.
                if (regValue == RegValue.PlacementNotification) {
                    window.ExtendedWidth = new GridLength(80, GridUnitType.Pixel);
                }

                return;
            }

            string[] placementArray = val.Split('\'');
            if (placementArray.Length != 6) {
                return;
            }

            // The first five fields must be plain digits. A negative coordinate such as -1200 from
            // a monitor left of the primary one, or a fractional width like 80.5, makes the whole
            // entry ignored. The state field is not checked here.
            for (int i = 0; i < 5; i++) {
                if (!IsDigitsOnly(placementArray[i])) {
                    return;
                }
            }

            bool isInBounds = false;
            // The rectangle must fit entirely inside the working area of at least one screen, so a
            // window that straddles two monitors does not count.
            foreach (Screen screen in Screen.AllScreens) {
                int left = Convert.ToInt32(Math.Round(Convert.ToDouble(placementArray[1])));
                int top = Convert.ToInt32(Math.Round(Convert.ToDouble(placementArray[0])));
                int width = Convert.ToInt32(Math.Round(Convert.ToDouble(placementArray[2])));
                int height = Convert.ToInt32(Math.Round(Convert.ToDouble(placementArray[3])));
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(left, top, width, height);
                if (screen.WorkingArea.Contains(rect)) {
                    isInBounds = true;
                }
            }

            // if off screen, just use defaults
            if (!isInBounds) {
                return;
            }

            // Bounds are set before the state, so a window restored as Maximized returns to these
            // bounds when it is no longer maximized.
            window.Top    = Convert.ToDouble(placementArray[0]);
            window.Left   = Convert.ToDouble(placementArray[1]);
            window.Width  = Convert.ToDouble(placementArray[2]);
            window.Height = Convert.ToDouble(placementArray[3]);

            window.ExtendedWidth = new GridLength(Convert.ToDouble(placementArray[4]), GridUnitType.Pixel);
            // Parses the state name written by SavePosition, such as Maximized.
            window.WindowState = (WindowState)Enum.Parse(typeof(WindowState), placementArray[5]);
        }

        /// <summary>
        /// Accepts only the ASCII digits 0 to 9, rejecting signs, decimal points and spaces.
        /// </summary>
        private static bool IsDigitsOnly(string str) {
            foreach (char c in str) {
                if (c < '0' || c > '9') {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private static int DoubleToInt(double value) {
            return (int)Math.Round(value);
        }
    }

    public class NativeMethodsWrapper {
        [DllImport("user32.dll")]
        private static extern int GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern int GetWindowText(int hWnd, StringBuilder text, int count);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int GetWindowThreadProcessId(IntPtr handle, out uint processId);

        /// <summary>
        /// Maps a window handle to the id of the process that owns it, then to the file path of
        /// that process's main module. Any failure along the way yields an empty string.
        /// </summary>
        public static string GetProcessPath(IntPtr hwnd) {
            try {
                GetWindowThreadProcessId(hwnd, out uint pid);
                Process proc = Process.GetProcessById((int)pid);

                return proc.MainModule.FileName;
            } catch (Exception) {
                // A process whose module cannot be read has no path to give.
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the foreground window handle only if GetWindowText copies at least one character
        /// of its title into the 256-character buffer; otherwise it returns 1.
        /// </summary>
        public static int GetActiveWindow() {
            const int nChars = 256;
            StringBuilder builder = new StringBuilder(nChars);
            int wh = GetForegroundWindow();
            return (GetWindowText(wh, builder, nChars) > 0) ? wh : 1;
        }
    }
}

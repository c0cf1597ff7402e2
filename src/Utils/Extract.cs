/*
 * Gets a WPF image of the icon associated with a program file, falling back to an icon taken from
 * svchost.exe in App.SystemPath. Blank paths, "system", svchost.exe itself, paths starting with \\
 * and missing files skip extraction and get the fallback.
 */
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace WindowsFirewallControl.Utils
{
    public class Extract
    {
        /// <summary>
        /// Fallback icon shared by all calls and kept once it has been filled.
        /// </summary>
        private static BitmapSource m_DefaultIcon;

        public static BitmapSource Icon(string filePath)
        {
            // Any exception while reading the file's icon is swallowed, so a bad path also yields
            // the fallback.
            try
            {
                if (!string.IsNullOrWhiteSpace(filePath) &&
                    !filePath.Equals("system", System.StringComparison.InvariantCultureIgnoreCase) &&
                    !filePath.EndsWith("svchost.exe", System.StringComparison.InvariantCultureIgnoreCase) &&
                    !filePath.StartsWith(@"\\") &&
                    File.Exists(filePath))
                {
                    using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(filePath))
                    {
                        if (icon != null)
                        {
                            return BmpToBmpSource(icon.ToBitmap());
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // The finally block runs on every call, including a successful return, so the
                // fallback is cached on the first call whatever the outcome. If svchost.exe gives
                // no icon, the field stays null, it is tried again on the next call, and the
                // caller gets null.
                if (m_DefaultIcon == null)
                {
                    using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(Path.Combine(App.SystemPath, "svchost.exe")))
                    {
                        if (icon != null)
                        {
                            m_DefaultIcon = BmpToBmpSource(icon.ToBitmap());
                        }
                    }
                }
            }

            return m_DefaultIcon;
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(System.IntPtr hObject);

        internal static BitmapSource BmpToBmpSource(Bitmap bmp)
        {
            // Converts the GDI bitmap into a WPF BitmapSource. Int32Rect.Empty takes the whole
            // bitmap. The source holds a copy, so the bitmap and its GDI handle are released.
            using (bmp)
            {
                System.IntPtr hBitmap = bmp.GetHbitmap();
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, System.IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;
using WindowsFirewallControl.MB;
using WindowsFirewallControl.Services;

namespace WindowsFirewallControl.Utils
{
    /// <summary>
    /// Native layout for WinVerifyTrust's request: no UI, no revocation check, one file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA
    {
        public UInt32 CbStruct;
        public IntPtr PPolicyCallbackData;
        public IntPtr PSIPClientData;
        public UInt32 DwUIChoice;
        public UInt32 FdwRevocationChecks;
        public UInt32 DwUnionChoice;
        public IntPtr PFile;
        public UInt32 DwStateAction;
        public IntPtr HWVTStateData;
        public IntPtr PwszURLReference;
        public UInt32 DwProvFlags;
        public UInt32 DwUIContext;

        public WINTRUST_DATA(IntPtr fileInfo)
        {
            this = default(WINTRUST_DATA);
            CbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_DATA));
            DwUIChoice = 2; // WTD_UI_NONE
            DwUnionChoice = 1; // WTD_CHOICE_FILE
            PFile = fileInfo;
        }
    }

    /// <summary>
    /// Windows' signature check (Authenticode) of a program file.
    /// </summary>
    internal static class AuthenticodeTools
    {
        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", ExactSpelling = true)]
        private static extern int WinVerifyTrust(IntPtr hWnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, ref WINTRUST_DATA data);

        /// <summary>
        /// True when the file has a valid signature that Windows trusts; signed is the text shown
        /// for it, "Yes" or "No". Where wintrust.dll or its entry is absent (Mono outside Windows)
        /// the file counts as not verified.
        /// </summary>
        internal static bool CheckIfSigned(string fileName, out string signed)
        {
            bool isSigned;
            try
            {
                isSigned = VerifyTrust(fileName) == 0;
            }
            catch (DllNotFoundException)
            {
                isSigned = false;
            }
            catch (EntryPointNotFoundException)
            {
                isSigned = false;
            }

            signed = TranslationService.GetValue(isSigned ? "001" : "002");
            return isSigned;
        }

        /// <summary>
        /// The older windows' form: only the text.
        /// </summary>
        internal static string CheckIfSigned(string fileName)
        {
            CheckIfSigned(fileName, out string signed);
            return signed;
        }

        private static int VerifyTrust(string fileName)
        {
            var fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty);
            using (var fileInfoPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO))), AllocMethod.HGlobal))
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                try
                {
                    var data = new WINTRUST_DATA(fileInfoPtr);
                    return WinVerifyTrust(IntPtr.Zero, WintrustActionGenericVerifyV2, ref data);
                }
                finally
                {
                    // Frees the path string that StructureToPtr copied out.
                    Marshal.DestroyStructure(fileInfoPtr, typeof(WINTRUST_FILE_INFO));
                }
            }
        }
    }
}

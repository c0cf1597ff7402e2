/*
 * Copies a plain string into a read-only SecureString. Later it copies the text out to unmanaged
 * memory, hashes its UTF-8 bytes with SHA-256 and wipes that copy.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace WindowsFirewallControl.Services
{
    /// <summary>
    /// Keeps passwords and activation codes in a SecureString and sends only their SHA-256 hash
    /// (upper-case hex) to the service.
    /// </summary>
    internal static class SecureStringService
    {
        internal static SecureString StringToSecureString(string value)
        {
            var secureString = new SecureString();
            foreach (char c in value)
                secureString.AppendChar(c);
            // Once read-only, any later attempt to append to or change the string throws.
            secureString.MakeReadOnly();
            return secureString;
        }

        internal static string HashSecureString(SecureString secureString)
        {
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                // For example, "abc" gives 3 bytes, and the 32-byte hash becomes 64 hex characters
                // once BitConverter's dashes are removed.
                byte[] bytes = Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(pointer));
                using (var sha256 = SHA256.Create())
                    return BitConverter.ToString(sha256.ComputeHash(bytes)).Replace("-", string.Empty);
            }
            finally
            {
                // Zeroes the unmanaged copy before freeing it, even when hashing throws.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}

using Microsoft.Win32;
using WindowsFirewallControl.Enums;

namespace WindowsFirewallControl.Services
{
    /// <summary>
    /// Registry services class
    /// </summary>
    internal static class RegistryServices
    {
        #region Instance variables

        /// <summary>
        /// Registry key
        /// </summary>
        private static readonly RegistryKey m_RegKey = Registry.CurrentUser.CreateSubKey(@"Software\VelriLor.org\Windows Firewall Control");

        #endregion

        #region Reg methods

        /// <summary>
        /// Sets the value
        /// </summary>
        /// <param name="regValue">Registry value</param>
        /// <param name="value">New value</param>
        internal static void SetValue(RegValue regValue, string value)
        {
            // A null string writes nothing and leaves any stored value unchanged.
            // RegistryKey.SetValue would throw ArgumentNullException on null.
            if (value == null)
                return;
            
            m_RegKey.SetValue(regValue.ToString(), value);
        }

        /// <summary>
        /// Sets the value
        /// </summary>
        /// <param name="regValue">Registry value</param>
        /// <param name="value">New value</param>
        internal static void SetValue(RegValue regValue, bool value)
        {
            // Booleans are stored as the strings "1" and "0", and GetValue returns them as
            // strings.
            m_RegKey.SetValue(regValue.ToString(), (value) ? "1" : "0");
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        /// <param name="regValue">Registry value</param>
        /// <returns>Registry value</returns>
        internal static string GetValue(RegValue regValue)
        {
            // This returns null when the value is absent. A value stored with a non-string
            // registry type makes the cast throw InvalidCastException. Value names come from the
            // RegValue member names.
            return (string)m_RegKey.GetValue(regValue.ToString());
        }

        #endregion
    }
}

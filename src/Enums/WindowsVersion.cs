namespace WindowsFirewallControl.Enums
{
    /// <summary>
    /// The Windows releases the program tells apart.
    /// </summary>
    public enum WindowsVersion
    {
        Windows,
        WindowsXp,
        WindowsVista,
        Windows7,
        Windows8,
        Windows10
    }
}

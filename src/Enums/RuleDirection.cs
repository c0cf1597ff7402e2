namespace WindowsFirewallControl.Enums
{
    /// <summary>
    /// Same order as the DirectionIndex mapping, except that index 0 is Out and 1 is In.
    /// </summary>
    public enum RuleDirection
    {
        Out = 0,
        In,
        BothWays
    }
}

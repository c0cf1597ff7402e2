namespace WindowsFirewallControl.Enums
{
    /// <summary>
    /// Same order as NotificationData.DirectionIndex: 0 Out, 1 In, 2 both ways.
    /// </summary>
    public enum RuleDirection
    {
        Out = 0,
        In,
        BothWays
    }
}

/*
 * Bit-flag notification behaviors with precomputed combinations, plus an ordinal notification
 * level from disabled to high.
 */
using System;

namespace WindowsFirewallControl.Enums
{
    /// <summary>
    /// The flags are distinct bits, so AllowBlockDisabled is 2|4|8 = 14.
    /// </summary>
    [Flags]
    public enum NotificationBehavior
    {
        NotSet = 0,
        Allow = 2,
        Block = 4,
        AllowBlock = Allow | Block,
        Disabled = 8,
        AllowDisabled = Allow | Disabled,
        BlockDisabled = Block | Disabled,
        AllowBlockDisabled = Allow | Block | Disabled
    }

    public enum NotificationLevel
    {
        Disabled = 0,
        Low,
        Medium,
        High
    }
}

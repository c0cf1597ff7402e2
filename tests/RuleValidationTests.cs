/*
 * Tests RuleValidation's port and remote-address checks through a replacement Lang whose texts
 * equal their keys. Each case therefore asserts null for accepted input, or the key of the message
 * chosen.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace WindowsFirewallControl.Utils
{
    /// <summary>
    /// The program's Lang needs App to load its file; here each text is its own key, so a test
    /// sees which message RuleValidation chose.
    /// </summary>
    internal static class Lang
    {
        /// <summary>
        /// Range(921, 8) gives keys 921 through 928, each mapped to itself.
        /// </summary>
        internal static Dictionary<string, string> Items = Enumerable.Range(921, 8).ToDictionary(x => x.ToString(), x => x.ToString());
    }
}

namespace WindowsFirewallControl.Tests
{
    public class RuleValidationTests
    {
        /// <summary>
        /// Both a reversed range and a three-part range get 928. A space after a comma gets 921,
        /// and 65536 gets 922.
        /// </summary>
        [Theory]
        [InlineData("80", null)]
        [InlineData("80,443,1000-2000,RPC-EPMap", null)]
        [InlineData("80, 443", "921")]
        [InlineData("80,80", "925")]
        [InlineData("80,,443", "926")]
        [InlineData("80,-5", "927")]
        [InlineData("65536", "922")]
        [InlineData("2000-1000", "928")]
        [InlineData("1-2-3", "928")]
        public void Ports(string input, string message)
        {
            Assert.Equal(message, RuleValidation.ValidatePorts(input));
        }

        /// <summary>
        /// A reversed IPv4 range and this IPv4-mapped IPv6 range both get 923. "10.1" gets 924, and
        /// a repeated address gets 925.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.1,10.0.0.1-10.0.0.9,LocalSubnet,fe80::1", null)]
        [InlineData("10.1", "924")]
        [InlineData("10.0.0.9-10.0.0.1", "923")]
        [InlineData("10.0.0.1,10.0.0.1", "925")]
        [InlineData("::ffff:10.0.0.1-::ffff:10.0.0.9", "923")]
        public void Addresses(string input, string message)
        {
            Assert.Equal(message, RuleValidation.ValidateRemoteAddresses(input));
        }
    }
}

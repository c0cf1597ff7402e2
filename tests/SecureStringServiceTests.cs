/*
 * Checks that hashing the secure string made from "abc" yields exactly this 64-digit uppercase hex
 * text.
 */
using WindowsFirewallControl.Services;
using Xunit;

namespace WindowsFirewallControl.Tests
{
    public class SecureStringServiceTests
    {
        [Fact]
        public void PasswordIsSentAsItsSha256InUpperCaseHex()
        {
            string hash = SecureStringService.HashSecureString(SecureStringService.StringToSecureString("abc"));

            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", hash);
        }
    }
}

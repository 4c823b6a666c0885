/*
 * Pins how CommandLineArgsHelper reads the launcher's arguments: bare flags, text values after an
 * equals sign, and an optional debugging port. Each test passes a plain string array that also
 * holds entries that are not the option under test, such as the URI or "x", so the helper has to
 * scan past them.
 */
using OBTENEX.Windows.ClientCommon.Logic;
using Xunit;

namespace Launcher.Tests
{
    // The launcher's command-line flags, as EntryPoint and the updater read them.
    public class CommandLineArgsTests
    {
        [Fact]
        public void FlagsMatchWholeArgumentsWithoutRegardToCase()
        {
            var args = new[] { "jaltador://open", "--Automated", "--FORCE-CRASH-ON-STARTUP", "--clearusers" };

            Assert.True(CommandLineArgsHelper.IsAutomatedTestLaunch(args));
            Assert.True(CommandLineArgsHelper.HasForceCrashOnStartup(args));
            Assert.True(CommandLineArgsHelper.HasClearUsersFlag(args));
            Assert.False(CommandLineArgsHelper.HasIgnoreUserSwitchFlag(args));
            // A flag with a value attached is not the bare flag, so "--automated=1" does not count
            // as an automated launch.
            Assert.False(CommandLineArgsHelper.IsAutomatedTestLaunch(new[] { "--automated=1" }));
        }

        [Fact]
        public void DownloadPathAndVersionAreTheTextAfterTheFirstEqualsSign()
        {
            var args = new[] { "--downloadpath=C:\\a=b", "--Version=2.6.3" };

            // The value stops at the next equals sign, so "--downloadpath=C:\a=b" gives C:\a
            // rather than C:\a=b.
            Assert.Equal("C:\\a", CommandLineArgsHelper.GetDownloadPath(args));
            Assert.Equal("2.6.3", CommandLineArgsHelper.GetVersion(args));
            // A missing option gives an empty string, not null.
            Assert.Equal(string.Empty, CommandLineArgsHelper.GetVersion(new[] { "--automated" }));
        }

        [Theory]
        [InlineData("--remote-debugging-port=9222", 9222)]
        [InlineData("-remote-debugging-port=9223", 9223)]
        [InlineData("--remote-debugging-port", null)]
        [InlineData("--remote-debugging-port=abc", null)]
        [InlineData("--remote-debugging-port=0", null)]
        public void RemoteDebuggingPortIsAPositiveNumberOrNothing(string arg, int? expected)
        {
            // One or two leading dashes are both accepted; a missing, non-numeric or zero value
            // yields null instead of a port.
            Assert.Equal(expected, CommandLineArgsHelper.GetRemoteDebuggingPort(new[] { "x", arg }));
        }
    }
}

using OBTENEX.Windows.ClientCommon.AppCommunication;
using OBTENEX.Windows.ClientCommon.Logic;
using Xunit;

namespace Launcher.Tests
{
    // The settings as the launcher reads them, and what they choose.
    public class AppSettingsTests
    {
        private readonly TestSettings _settings = new TestSettings();

        public AppSettingsTests()
        {
            AppSettings.Initialize(_settings);
        }

        [Theory]
        [InlineData("http://localhost:8080", "http://localhost:8080/")]
        [InlineData("http://localhost:8080/", "http://localhost:8080/")]
        [InlineData("", "")]
        [InlineData(null, "https://portal.jaltador.com/")]
        public void PortalUrlEndsInASlashAndFallsBackOnlyWhenUnset(string stored, string expected)
        {
            _settings.PortalUrl = stored;

            Assert.Equal(expected, AppSettings.PortalUrl);
        }

        [Fact]
        public void SettingsReadBeforeInitializeGiveTheirFallbacks()
        {
            AppSettings.Initialize(null);

            Assert.False(AppSettings.DisableQuit);
            Assert.Equal("", AppSettings.Application);
            Assert.False(AppSettings.IsTelmeVia);
        }

        [Theory]
        [InlineData("JaltadorForWindows", false, "Jaltador")]
        [InlineData("SomethingElse", false, "Jaltador")]
        [InlineData("TelmeVia", true, "TelmeVia")]
        public void TheApplicationSettingChoosesTheGameToStart(string application, bool telmeVia, string processName)
        {
            _settings.Application = application;

            Assert.Equal(telmeVia, AppSettings.IsTelmeVia);
            Assert.Equal(processName, UnityProcessHandler.UnityAppProcessName);
        }
    }
}

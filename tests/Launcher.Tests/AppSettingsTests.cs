/*
 * Checks that the Application setting picks which game the launcher starts. The constructor hands
 * a TestSettings instance to AppSettings, and each case sets Application and then reads both
 * IsTelmeVia and the Unity process name.
 */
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
            // xUnit builds a new instance for each case, so every case gives AppSettings a fresh
            // settings object.
            AppSettings.Initialize(_settings);
        }

        [Theory]
        [InlineData("JaltadorForWindows", false, "Jaltador")]
        [InlineData("SomethingElse", false, "Jaltador")]
        [InlineData("TelmeVia", true, "TelmeVia")]
        public void TheApplicationSettingChoosesTheGameToStart(string application, bool telmeVia, string processName)
        {
            // In these cases only TelmeVia selects that game; any other value, including an
            // unknown one, falls back to Jaltador.
            _settings.Application = application;

            Assert.Equal(telmeVia, AppSettings.IsTelmeVia);
            Assert.Equal(processName, UnityProcessHandler.UnityAppProcessName);
        }
    }
}

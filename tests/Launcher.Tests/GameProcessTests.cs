using OBTENEX.Windows.ClientCommon.AppCommunication;
using OBTENEX.Windows.ClientCommon.Logic;
using Xunit;

namespace Launcher.Tests
{
    // What the launcher hands the game, and the sensor check it runs before starting it.
    public class GameProcessTests
    {
        [Fact]
        public void TheLaunchMessageIsJsonWithMinusOneForMissingIds()
        {
            var message = new UnityLaunchMessage { ModuleId = 12, ClientId = 7, Token = "abc" };

            Assert.Equal("{\"ModuleId\": 12, \"ProgramId\": -1, \"ClientId\": 7, \"AuthToken\": \"abc\"}",
                         message.GetMessage());
        }

        [Fact]
        public void TheSensorCheckIntervalsFitTogether()
        {
            // The TelmeVia build never checks the sensor, so this only runs the check's own rules on
            // the reset helper's request interval, which throw when they do not hold.
            var settings = new TestSettings { Application = AppSettings.TelmeViaAppName };
            AppSettings.Initialize(settings);

            KinectServiceCheck.Run("test");
        }
    }
}

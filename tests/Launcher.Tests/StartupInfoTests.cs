using System.IO;
using OBTENEX.Windows.ClientCommon.Logic;
using Xunit;

namespace Launcher.Tests
{
    // The build stamp and environment written in the launcher's first log line.
    public class StartupInfoTests
    {
        public StartupInfoTests()
        {
            // Both are read once, when DebugUtils is first used (Mono may do that as soon as the test
            // is compiled), from the current folder and the settings; so they are laid out here.
            AppSettings.Initialize(new TestSettings { PortalUrl = "https://portalqa.example/" });
            Directory.CreateDirectory("data");
            File.WriteAllText("data/BuildDate.txt", "2024-03-05 07:08:09");
        }

        [Fact]
        public void BuildTimeAndEnvironmentComeFromTheBuildDateFileAndThePortal()
        {
            Assert.Equal("2024.03.05-07:08", DebugUtils.BuildTimestamp);
            Assert.Equal("QA", DebugUtils.BuildEnvironment);
        }
    }
}

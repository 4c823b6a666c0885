using System;
using System.IO;
using OBTENEX.Windows.ClientCommon.Logic;
using Xunit;

namespace Launcher.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ContainsComparesAsAskedAndAnEmptyTextAlwaysMatches()
        {
            Assert.True("Jaltador Launcher".Contains("LAUNCHER", StringComparison.OrdinalIgnoreCase));
            Assert.False("Jaltador Launcher".Contains("LAUNCHER", StringComparison.Ordinal));
            Assert.True("Jaltador".Contains("", StringComparison.Ordinal));
        }

        [Fact]
        public void SafeFileDeleteRemovesAFileAndNeverThrows()
        {
            string path = Path.GetTempFileName();

            FileHelper.SafeFileDelete(path);
            FileHelper.SafeFileDelete(path);
            FileHelper.SafeFileDelete(null);

            Assert.False(File.Exists(path));
        }
    }
}

/*
 * Exercises ConfigFileValidator against this test assembly's own exe.config and the .bak copy it
 * keeps beside that file. The constructor saves the config text and removes any backup, and
 * Dispose writes the text back and removes the backup again, so each test starts from a valid
 * config with no backup. A Validate call on a valid file writes the backup that later calls
 * restore from. A corrupt or deleted exe.config is restored only when that backup exists. A
 * corrupt user.config is deleted.
 */
using System;
using System.Configuration;
using System.IO;
using OBTENEX.Windows.ClientCommon.Logic;
using Xunit;

namespace Launcher.Tests
{
    // The start-up check of the config files. The exe.config here is this test assembly's
    // Launcher.Tests.dll.config; each test puts it back as it was.
    public class ConfigFileValidatorTests : IDisposable
    {
        /// <summary>
        /// Unclosed elements, so the XML cannot be parsed.
        /// </summary>
        private const string Corrupt = "<configuration><userSettings>";

        private readonly string _exeConfig = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        private readonly string _original;

        public ConfigFileValidatorTests()
        {
            _original = File.ReadAllText(_exeConfig);
            // A backup left by an earlier test would otherwise let the no-backup case restore the
            // file.
            File.Delete(Backup);
        }

        private string Backup => _exeConfig + ".bak";

        public void Dispose()
        {
            File.WriteAllText(_exeConfig, _original);
            File.Delete(Backup);
        }

        [Fact]
        public void AValidConfigIsBackedUp()
        {
            Assert.Equal(ConfigValidationResult.Valid, new ConfigFileValidator().Validate());
            Assert.Equal(_original, File.ReadAllText(Backup));
        }

        [Fact]
        public void ACorruptOrMissingExeConfigIsRestoredFromItsBackup()
        {
            // This first call on the valid config writes the backup that both restores below rely
            // on.
            new ConfigFileValidator().Validate();

            File.WriteAllText(_exeConfig, Corrupt);
            Assert.Equal(ConfigValidationResult.ExeConfigCorrupt, new ConfigFileValidator().Validate());
            Assert.Equal(_original, File.ReadAllText(_exeConfig));

            // A missing file is reported as corrupt too and is restored from the same backup.
            File.Delete(_exeConfig);
            Assert.Equal(ConfigValidationResult.ExeConfigCorrupt, new ConfigFileValidator().Validate());
            Assert.Equal(_original, File.ReadAllText(_exeConfig));
        }

        [Fact]
        public void ACorruptExeConfigWithoutBackupIsLeftInPlace()
        {
            File.WriteAllText(_exeConfig, Corrupt);

            Assert.Equal(ConfigValidationResult.ExeConfigCorrupt, new ConfigFileValidator().Validate());
            Assert.Equal(Corrupt, File.ReadAllText(_exeConfig));
            Assert.False(File.Exists(Backup));
        }

        [Fact]
        public void ACorruptUserConfigIsDeleted()
        {
            string userConfig = UserConfigOfTheLauncherLibrary();
            // Refuses to run over an existing user.config, since the finally block deletes that
            // path.
            Assert.False(File.Exists(userConfig), "a user.config is already there: " + userConfig);
            Directory.CreateDirectory(Path.GetDirectoryName(userConfig));
            File.WriteAllText(userConfig, "<configuration><broken");

            try
            {
                Assert.Equal(ConfigValidationResult.UserConfigCorrupt_Deleted, new ConfigFileValidator().Validate());
                Assert.False(File.Exists(userConfig));
                // Deleting the user config leaves the exe config as it was.
                Assert.Equal(_original, File.ReadAllText(_exeConfig));
            }
            finally
            {
                File.Delete(userConfig);
            }
        }

        // The test host has no entry assembly, so Mono names the user.config after the assembly that
        // opens the configuration: for the check, the launcher's library rather than this one.
        private static string UserConfigOfTheLauncherLibrary()
        {
            string ours = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string ourName = typeof(ConfigFileValidatorTests).Assembly.GetName().Name + "_";
            string libraryName = typeof(ConfigFileValidator).Assembly.GetName().Name + "_";
            Assert.Contains(ourName, ours);
            // Only the assembly-name part of the path changes; the rest stays as it was opened
            // here.
            return ours.Replace(ourName, libraryName);
        }
    }
}

using System;
using System.Configuration;
using System.IO;
using UpdateManager = OBTENEX.Windows.ClientCommon.Updater.UpdateManager;
using log4net;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    /// <summary>
    /// Validates and handles corrupt config files (user.config and exe.config).
    /// 
    /// exe.config corruption is handled dynamically: instead of a hardcoded version,
    /// we ask the update manager if ANY newer version is available. If so, we open
    /// the updater. If not (or if update check fails), we continue and the app will
    /// likely hang/crash — but manual reinstall is still possible even if no update
    /// is available (e.g., the currently running version had the corruption bug).
    /// </summary>
    public class ConfigFileValidator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigFileValidator));

        private static readonly string ExeConfigPath =
            AppDomain.CurrentDomain.SetupInformation.ConfigurationFile.Replace(".Config", ".config");

        private static readonly string ExeConfigBackupPath = ExeConfigPath + ".bak";

        public ConfigValidationResult Validate()
        {
            if (!File.Exists(ExeConfigPath))
            {
                Log.Error("[ConfigFileValidator] exe.config is missing: " + ExeConfigPath);
                TryRestoreExeConfigFromBackup();

                return ConfigValidationResult.ExeConfigCorrupt;
            }

            string exceptionMessage;
            string corruptFilePath;

            // Only a configuration that loads is copied to the backup, so the backup is the last
            // version known to load.
            if (CheckConfigFileIsValid_AtStartOfApp(out exceptionMessage, out corruptFilePath))
            {
                BackupExeConfig();

                return ConfigValidationResult.Valid;
            }

            // Determine which config file is corrupt.
            // If we can't determine, assume it's exe.config (conservative - don't delete)
            if (string.IsNullOrEmpty(corruptFilePath))
            {
                Log.Error("[ConfigFileValidator] Config is corrupt but could not determine which file. Treating as exe.config corruption (will not delete). | " + exceptionMessage);
                TryRestoreExeConfigFromBackup();
                return ConfigValidationResult.ExeConfigCorrupt;
            }

            if (string.Equals(corruptFilePath, ExeConfigPath, StringComparison.OrdinalIgnoreCase))
            {
                Log.Error("[ConfigFileValidator] exe.config is corrupt: " + corruptFilePath + " | " + exceptionMessage);

                // Safe self-heal: restore known-good backup and avoid deleting exe.config at runtime.
                // In-process update can't help because .NET resolves exe.config once at launch,
                // and the poisoned process never reaches ApplicationExit when startup throws.
                TryRestoreExeConfigFromBackup();

                return ConfigValidationResult.ExeConfigCorrupt;
            }

            // user.config is corrupt – delete it to allow recovery.
            Log.Warn("[ConfigFileValidator] user.config is corrupt, deleting to allow recovery: " + corruptFilePath + " | " + exceptionMessage);
            DeleteCorruptConfigFile(corruptFilePath);

            return ConfigValidationResult.UserConfigCorrupt_Deleted;
        }

        /// <summary>
        /// Called from App startup path (static context).
        /// </summary>
        public static void ValidateAndHandleCorruption(string clientInterfaceAppFilePath)
        {
            var validator = new ConfigFileValidator();
            var validationResult = validator.Validate();

            if (validationResult == ConfigValidationResult.ExeConfigCorrupt)
            {
                Log.Error("[Startup] exe.config is corrupt — running early update check before likely crash");
                // If an update is found this call ends the process; reaching the next line means
                // none was.
                UpdateManager.CheckForUpdateAndExitIfAvailable_earlyStartup(clientInterfaceAppFilePath);

                Log.Error("[Startup] No update available — continuing startup (will likely crash in AppManager.Run). If backup was restored, the next launch should work. Otherwise manual reinstall may be required.");
            }
        }

        private static void BackupExeConfig()
        {
            try
            {
                if (!File.Exists(ExeConfigPath))
                    return;

                var exeInfo = new FileInfo(ExeConfigPath);
                var backupInfo = new FileInfo(ExeConfigBackupPath);

                // Good enough: if backup exists and matches size + timestamp, don't rewrite it.
                if (backupInfo.Exists
                    && backupInfo.Length == exeInfo.Length
                    && backupInfo.LastWriteTimeUtc >= exeInfo.LastWriteTimeUtc)
                    return;

                File.Copy(ExeConfigPath, ExeConfigBackupPath, overwrite: true);
            }
            catch (Exception ex)
            {
                Log.Warn("[ConfigFileValidator] Failed to back up exe.config (non-fatal)", ex);
            }
        }

        private static bool TryRestoreExeConfigFromBackup()
        {
            try
            {
                var backupPath = ExeConfigBackupPath;
                if (!File.Exists(backupPath))
                {
                    Log.Error("[ConfigFileValidator] No exe.config.bak backup exists — cannot self-heal. Manual reinstall may be required if no update is available.");
                    return false;
                }

                Log.Warn("[ConfigFileValidator] Restoring exe.config from backup: " + backupPath + " -> " + ExeConfigPath);
                File.Copy(backupPath, ExeConfigPath, overwrite: true);
                Log.Warn("[ConfigFileValidator] exe.config restored from backup — the NEXT launch should work. This process is still poisoned (.NET caches the config error for the process lifetime).");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("[ConfigFileValidator] Failed to restore exe.config from backup", ex);
                return false;
            }
        }

        private bool CheckConfigFileIsValid_AtStartOfApp(out string exceptionMessage, out string corruptFilePath)
        {
            try
            {
                // Hard dependency will throw if config is invalid.
                _ = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                exceptionMessage = string.Empty;
                corruptFilePath = string.Empty;
                return true;
            }
            catch (ConfigurationErrorsException ex)
            {
                exceptionMessage = ex.ToString();
                corruptFilePath = string.Empty;

                if (!string.IsNullOrEmpty(ex.Filename))
                {
                    corruptFilePath = ex.Filename;
                }
                else
                {
                    // Sometimes the path is on the inner exception.
                    var inner = ex.InnerException as ConfigurationErrorsException;
                    if (inner != null && !string.IsNullOrEmpty(inner.Filename))
                        corruptFilePath = inner.Filename;
                }

                return false;
            }
        }

        private static void DeleteCorruptConfigFile(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                    return;

                var fileInfo = new FileInfo(filename);
                if (fileInfo.Directory == null)
                {
                    Log.Error("[ConfigFileValidator] Null directory for " + filename + ", cannot delete");
                    return;
                }

                // The watcher is created before the delete so that a delete finishing between the
                // two calls is not missed.
                using (var watcher = new FileSystemWatcher(fileInfo.Directory.FullName, fileInfo.Name))
                {
                    File.Delete(filename);

                    // Latency between starting to delete the file and it actually going.
                    if (File.Exists(filename))
                        watcher.WaitForChanged(WatcherChangeTypes.Deleted);
                }
            }
            catch (Exception ex)
            {
                Log.Error("[ConfigFileValidator] Failed to delete corrupt config file: " + filename, ex);
            }
        }
    }
}

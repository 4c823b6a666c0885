/*
 * Runs the updater executable with the given arguments, reads all of its standard output, and
 * turns the exit code into a ReturnCode. Logging is throttled per instance through the last code
 * and last log time, so throttling only spans calls made on the same WyUpdate object. The result
 * is Error when an updater is already running, when the executable is missing, or when the exit
 * code is unknown. On any other exception it is whatever returnCode held when the exception was
 * thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;

namespace OBTENEX.Windows.ClientCommon.Updater
{
    internal class WyUpdate
    {
        /// <summary>
        /// Return codes may depend on checkForUpdates.wyb -- not guaranteed
        /// </summary>
        public enum ReturnCode
        {
            NoUpdate = 0,
            Error = 1,
            UpdateAvailable = 2,
            Cancelled = 3,
        }

        /// <summary>
        /// Starts as Error, so a first NoUpdate counts as a change and gets logged.
        /// </summary>
        private ReturnCode _lastReturnCode = ReturnCode.Error;
        /// <summary>
        /// MinValue makes the first call's elapsed time exceed 30 minutes, so the first check
        /// always logs.
        /// </summary>
        private DateTime _lastLogTimeUtc = DateTime.MinValue;
        private static readonly TimeSpan LogSuppressionInterval = TimeSpan.FromMinutes(30);

        static readonly ILog Log = LogManager.GetLogger(typeof(WyUpdate));

        public const string ProcessName = "wyUpdate";

        public static string ExeFilePath => 
            AppDomain.CurrentDomain.BaseDirectory + "\\" + ProcessName + ".exe";

        public ReturnCode CheckForUpdates_blocking(string arguments)
        {
            ReturnCode returnCode = ReturnCode.Error;

            // Any process with this name counts, so a check started while another check is still
            // running comes back as Error.
            if (IsUpdateInProgress())
            {
                Log.Info("CheckForUpdates - update is already in progress");
                return returnCode;
            }

            if (!File.Exists(ExeFilePath))
            {
                Log.Info("Warning - update executable doesn't exist: " + ExeFilePath);
                return returnCode;
            }

            var processStartInfo = new ProcessStartInfo
            {
                FileName = ExeFilePath,
                Arguments = arguments,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };

            using (Process updateProcess = new Process())
            {
                string stdout = string.Empty;

                try
                {
                    // Suppress repeated info-level logs — fire every ~30 min regardless of what wyUpdate returns.
                    bool shouldLogInfo = (DateTime.UtcNow - _lastLogTimeUtc) >= LogSuppressionInterval;
                    if (shouldLogInfo)
                    {
                        Log.Info("Checking for client updates");
                    }

                    updateProcess.StartInfo = processStartInfo;
                    updateProcess.Start();

                    // Output is read to the end before WaitForExit. Otherwise a full pipe buffer
                    // could leave the child blocked on a write while this thread waits for it to
                    // exit.
                    stdout = updateProcess.StandardOutput.ReadToEnd(); // <-- need before exit or may fill buffer and freeze
                    updateProcess.WaitForExit();

                    returnCode = ConvertExitCode(updateProcess.ExitCode);

                    // Example: at minute 0 a NoUpdate logs and stamps the time, and at minute 1 a
                    // NoUpdate is suppressed. At minute 2 an Error logs and stamps, and at minute
                    // 3 a NoUpdate logs again because the code changed.
                    bool shouldLog = (returnCode != _lastReturnCode) || shouldLogInfo;

                    switch (returnCode)
                    {
                        case ReturnCode.NoUpdate:
                            if (shouldLog)
                            {
                                Log.Info($"No client updates. Suppressing repeat logs for {LogSuppressionInterval.TotalMinutes} min.");
                            }
                            break;
                        case ReturnCode.Error:
                            ProcessWyUpdateError(stdout);
                            shouldLog = true; // real failure, always record timestamp so a fresh failure gets a fresh suppression window
                            break;
                        case ReturnCode.UpdateAvailable:
                            Log.Info("Client update available. Version: " + stdout);
                            break;
                        default:
                            // Cancelled is a defined code, so it reaches this throw. The catch
                            // then logs it, returnCode still holds Cancelled and is returned, and
                            // _lastReturnCode is not updated.
                            throw new ArgumentOutOfRangeException(returnCode.ToString());
                    }

                    _lastReturnCode = returnCode;
                    if (shouldLog)
                    {
                        _lastLogTimeUtc = DateTime.UtcNow;
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Exception - wyUpdate for client has failed: [" + stdout + "]", e);
                }
            }

            return returnCode;
        }

        private static ReturnCode ConvertExitCode(int processExitCode)
        {
            // Enum.IsDefined checks the int against the enum's values, so only 0 to 3 pass; an
            // exit code of 5, for example, becomes Error.
            if (!Enum.IsDefined(typeof(ReturnCode), processExitCode))
            {
                Log.ErrorFormat("Error - can't convert process exit code [{0}]", processExitCode);

                return ReturnCode.Error;
            }

            ReturnCode returnCode = (ReturnCode)processExitCode;

            if (returnCode == ReturnCode.Cancelled)
            {
                Log.WarnFormat("wyUpdate return code: {0}. Did user cancel the update?", returnCode);
            }

            return returnCode;
        }

        public bool IsUpdateInProgress()
        {
            Process[] processes = Process.GetProcessesByName(ProcessName);
            return processes.Length > 0;
        }

        private static void ProcessWyUpdateError(string wyUpdateStdout)
        {
            // Both conditions must hold. The prefix test ignores case, but Contains is
            // case-sensitive. Output that matches is logged at info level, and anything else is
            // logged as an error.
            if (wyUpdateStdout.StartsWith("Unable to check for updates, the server file failed to load.", StringComparison.OrdinalIgnoreCase) &&
                wyUpdateStdout.Contains("Error trying to save file: Error downloading")) // e.g. "Error downloading .\updates30\files.txt: The data is invalid."
            {
                Log.Info("Error? - wyUpdate: (likely no available Internet connection): " + wyUpdateStdout);
                return;
            }

            Log.Error("Error - wyUpdate: " + wyUpdateStdout);
        }
    }
}

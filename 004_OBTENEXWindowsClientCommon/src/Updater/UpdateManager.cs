using System;
using System.Windows;
using OBTENEX.Windows.ClientCommon.AppCommunication;
using OBTENEX.Windows.ClientCommon.Logic;
using log4net;

namespace OBTENEX.Windows.ClientCommon.Updater
{
    /// <summary>
    /// Main class to check for and perform updates.
    /// NOTE: mark this class as Dispose() because it creates a timer
    /// </summary>
    public sealed class UpdateManager : IDisposable
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(UpdateManager));

        /// <summary>
        /// Period of the timer; each tick starts a blocking wyUpdate check on a thread-pool thread.
        /// </summary>
        private const int UPDATE_CHECK_INTERVAL_MS = 60000; // 60s = 1 min

        /// <summary>
        /// Runs wyUpdate without a window; the result comes back as the exit code, and stdout holds
        /// the details.
        /// </summary>
        private const string SILENT_CHECK_ARGUMENTS = "/quickcheck /justcheck /noerr /outputInfo";

        private readonly Application _app;
        private readonly WyUpdate _wyUpdate;
        private System.Timers.Timer _updateTimer;
        private bool _disposed;

        private static string _clientInterfaceAppFilePath;

        public bool CheckUpdateOnTimer { get; set; } = true;

        public bool UpdatePending { get; private set; } = false;

        private UpdateManager(Application app)
        {
            Log.Info("UpdateManager - creating");

            _app = app;
            _wyUpdate = new WyUpdate();

            // A running wyUpdate means an update is being applied, so this instance shuts down and
            // leaves the files to the updater. The timer below is still created.
            if (_wyUpdate.IsUpdateInProgress())
            {
                Log.Info("UpdateManager::UpdateManager() - Update is in progress! Shutting down..");

                UpdatePending = true;
                app.Shutdown();
            }

            // Removes a script left over from an earlier update, so it is not run a second time.
            UpdateScript.DeleteScript();

            _updateTimer = new System.Timers.Timer(UPDATE_CHECK_INTERVAL_MS);
            _updateTimer.Elapsed += new System.Timers.ElapsedEventHandler(UpdateTimerEvent);
            _updateTimer.Start();
        }

        /// <summary>
        /// Runs an update check using a lightweight wyUpdate process BEFORE any UI is created.
        /// If an update is available, the update is applied and the app exits.
        /// If no update is available (or the check fails), this returns normally and startup continues.
        /// </summary>
        public static void CheckForUpdateAndExitIfAvailable_earlyStartup(string clientInterfaceAppFilePath)
        {
            try
            {
                _clientInterfaceAppFilePath = clientInterfaceAppFilePath;
                var wyUpdate = new WyUpdate();

                if (wyUpdate.IsUpdateInProgress())
                {
                    Log.Info("[EarlyUpdateCheck] Update already in progress — exiting to let it complete");
                    // Exits the process at once; no WPF shutdown runs.
                    Environment.Exit(0);
                }

                UpdateScript.DeleteScript();

                var result = wyUpdate.CheckForUpdates_blocking(SILENT_CHECK_ARGUMENTS);

                if (result == WyUpdate.ReturnCode.UpdateAvailable)
                {
                    Log.Info("[EarlyUpdateCheck] Update available — applying update and exiting");
                    // PerformUpdateSteps stops the watchdog first, so exiting here does not cause
                    // a relaunch before wyUpdate starts.
                    PerformUpdateSteps();
                    Environment.Exit(0);
                }
                else
                {
                    Log.Info($"[EarlyUpdateCheck] No update available (result={result}) — continuing startup");
                }
            }
            catch (Exception e)
            {
                Log.Error("[EarlyUpdateCheck] Early update check failed (non-fatal, continuing startup)", e);
            }
        }

        /// <summary>
        /// Also sets the static client path, which PerformUpdateSteps later reads.
        /// </summary>
        public static UpdateManager CreateUpdaterAndCheckForUpdate_blocking(Application app, string clientInterfaceAppFilePath)
        {
            _clientInterfaceAppFilePath = clientInterfaceAppFilePath;
            var updater = new UpdateManager(app);

            if (updater.CheckForUpdatesSilently_blocking())
            {
                Log.Info("Update available!");
                updater.UpdateClient();
            }

            return updater;
        }

        public bool CheckForUpdatesSilently_blocking()
        {
            // Ask wyUpdate to check silently (no GUI)
            return _wyUpdate.CheckForUpdates_blocking(SILENT_CHECK_ARGUMENTS) == WyUpdate.ReturnCode.UpdateAvailable;
        }

        public void UpdateClient()
        {
            UpdatePending = true;

            Log.Info("UpdateClient - ensuring Unity app is not open");
            UnityProcessHandler.CloseUnityProcesses();

            if (_app != null && _app.Dispatcher != null)
            {
                Log.Info("UpdateClient - Dispatcher Invoke");
                // Runs on the UI thread, since the timer calls this from a thread-pool thread and
                // Shutdown must be called from the dispatcher thread.
                _app.Dispatcher.Invoke(() =>
                {
                    PerformUpdateSteps();
                    Log.Info("UpdateClient - Shutting down");
                    _app.Shutdown();
                });
            }
            else
            {
                Log.Info("UpdateClient - Dispatcher is null");
                // Without a dispatcher the update script is started but the app is not shut down
                // here; the caller has to exit.
                PerformUpdateSteps();
            }
        }

        private static void PerformUpdateSteps()
        {
            // We must end the KeepAlive process, otherwise it will start the app back up after it gets shut down
            KeepAliveProcess.End();

            Log.Info("UpdateClient - Update Script");
            var updateScript = new UpdateScript();
            updateScript.Start(_clientInterfaceAppFilePath);
        }

        /// <summary>
        /// A slow check can overlap the next tick, because System.Timers.Timer does not wait for
        /// the handler to finish.
        /// </summary>
        private void UpdateTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            if (!CheckUpdateOnTimer)
            {
                return;
            }

            if (CheckForUpdatesSilently_blocking())
            {
                // Terminate app (wyUpdate is only capable of updating the client when the client process isn't running)
                Log.Info("UpdateTimerEvent - Update available!");
                UnityProcessHandler.SafelyTerminateApp(); // clean up Unity before we shutdown
                UpdateClient();
            }
        }

        // Use C# destructor syntax for implicit object shutdown (part of IDisposable pattern)
        ~UpdateManager()
        {
            Dispose(false);
        }

        // Use C# Dispose syntax (also part of IDisposable pattern)
        public void Dispose()
        {
            Dispose(true);

            // Take this object off the finalization queue
            //  (to prevent finalization code for this object from executing a second time)
            GC.SuppressFinalize(this);
        }

        // IDisposable pattern
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing && _updateTimer != null)
            {
                _updateTimer.Stop();
                _updateTimer.Elapsed -= new System.Timers.ElapsedEventHandler(UpdateTimerEvent);
                _updateTimer.Dispose();
                _updateTimer = null;
            }

            _disposed = true;
        }
    }
}

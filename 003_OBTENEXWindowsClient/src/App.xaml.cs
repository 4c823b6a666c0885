/*
 * Runs the WPF client's lifetime around a separate Unity process. Startup shows a splash screen
 * and waits on an update check. If an update is pending, the process exits; otherwise it creates
 * the UnityProcessHandler and launches Unity with the first command-line argument. The splash
 * closes when Unity reports active, and the app shuts down when the handler reports it is no
 * longer busy. On exit, an update check runs if startup never made one, then the handler and the
 * update manager are disposed, each guarded on its own.
 */
#region

using System;
using System.Timers;
using System.Threading.Tasks;
using System.Windows;
using OBTENEX.Windows.Client.Logic;
using OBTENEX.Windows.ClientCommon.AppCommunication;
using OBTENEX.Windows.ClientCommon.Logic;
using OBTENEX.Windows.ClientCommon.Updater;
using log4net;

#endregion

namespace OBTENEX.Windows.Client
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(App));
        /// <summary>
        /// Stays null until the startup update check returns; OnExit uses null to decide whether to
        /// run a check of its own.
        /// </summary>
        private UpdateManager _updateManager;

        public App()
        {
            // Registered in the constructor so it is in place before OnStartup runs.
            ExceptionHandler.SetupExceptionHandlingForDispatcher(Dispatcher, Current,
                StartupHelper.ClientInterfaceAppFilePath);
        }

        public UnityProcessHandler UnityProcessHandler { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                Log.Info("[Startup] App.OnStartup - showing splash screen");
                var splashScreen = new SplashScreen(typeof(Branding).Assembly, Branding.SplashImg());
                // Passing false turns off auto-close, so the splash stays up until it is closed
                // explicitly, either on a pending update or when Unity becomes active.
                splashScreen.Show(false);

                if (_updateManager != null) Log.Error("UpdateManager already initialized in OnStartup?");

                Log.Info("[Startup] App.OnStartup - checking for updates");
                _updateManager =
                    UpdateManager.CreateUpdaterAndCheckForUpdate_blocking(Current,
                        StartupHelper.ClientInterfaceAppFilePath);
                _updateManager.CheckUpdateOnTimer = false;

                if (_updateManager.UpdatePending)
                {
                    Log.Info("[Startup] App.OnStartup - update pending, closing splash and exiting process");
                    splashScreen.Close(TimeSpan.Zero);
                    // Environment.Exit ends the process at once, so the return below is not
                    // reached in practice.
                    Environment.Exit(0);
                    return;
                }

                new InfoLogger().LogStartupInfo();

                Log.Info("[Startup] App.OnStartup - creating UnityProcessHandler");
                UnityProcessHandler = new UnityProcessHandler();
                // Subscribed before Launch, so a busy change raised during launch reaches
                // OnAppBusyChanged.
                UnityProcessHandler.OnAppBusyChanged += OnAppBusyChanged;

                try
                {
                    Log.Info("[Startup] App.OnStartup - calling InitializeComponent");
                    // A failure here is only logged, and startup goes on to launch Unity.
                    InitializeComponent();
                }
                catch (Exception ex)
                {
                    Log.Error("Unhandled exception in InitializeComponent", ex);
                }

                // With no arguments, uri is null and Launch(null) is called.
                var uri = e.Args.Length > 0 ? e.Args[0] : null;

                Log.Info("[Startup] App.OnStartup - launching Unity");
                // Throwing here sends control to the outer catch, which logs and exits with code
                // 1.
                if (!UnityProcessHandler.Launch(uri))
                    throw new Exception("Unity Launch Failed");

                // The bool argument is ignored; any OnUnityActive event closes the splash with a
                // one-second fade.
                UnityProcessHandler.OnUnityActive += b => { splashScreen.Close(TimeSpan.FromSeconds(1)); };

                Log.Info("[Startup] App.OnStartup - startup complete");
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                Log.Error("Problem starting application ", ex);
                // Reached by any startup exception, including ones from the splash screen or the
                // update check.
                Environment.Exit(1);
            }
        }

        private void OnAppBusyChanged(bool busy)
        {
            // Only a change to not-busy triggers shutdown. Invoke runs Shutdown on the dispatcher
            // thread, since the event may arrive on another thread.
            if (busy == false)
                Dispatcher.Invoke(new Action(() =>
                {
                    Log.Info("Unity is closed, shutting down application");
                    Current.Shutdown();
                }));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.Info("[Shutdown] App.OnExit - begin");
            try
            {
                // Null when startup threw before or during its update check.
                if (_updateManager == null)
                {
                    Log.Info("[Shutdown] App.OnExit - UpdateManager was null, checking for updates (30s timeout)");
                    var task = Task.Run(() =>
                        UpdateManager.CreateUpdaterAndCheckForUpdate_blocking(Current,
                            StartupHelper.ClientInterfaceAppFilePath));
                    // On timeout _updateManager stays null, so the later dispose step has nothing
                    // to dispose. A faulted task makes Wait throw, and the catch below logs it.
                    if (task.Wait(TimeSpan.FromSeconds(30)))
                    {
                        _updateManager = task.Result;
                        Log.Info("[Shutdown] App.OnExit - Update check completed");
                    }
                    else
                    {
                        Log.Error("[Shutdown] App.OnExit - Update check timed out after 30s, proceeding with shutdown");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("[Shutdown] App.OnExit - Error checking for update on Exit", ex);
            }

            Log.InfoFormat("[Shutdown] App.OnExit - exit code {0}", e.ApplicationExitCode);

            // Each disposal sits in its own try, so a failure in one still lets the other and
            // base.OnExit run.
            try
            {
                Log.Info("[Shutdown] App.OnExit - disposing UnityProcessHandler");
                UnityProcessHandler?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error("[Shutdown] App.OnExit - Error disposing UnityProcessHandler", ex);
            }

            try
            {
                Log.Info("[Shutdown] App.OnExit - disposing UpdateManager");
                _updateManager?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error("[Shutdown] App.OnExit - Error disposing UpdateManager", ex);
            }

            Log.Info("[Shutdown] App.OnExit - calling base.OnExit");
            base.OnExit(e);
            Log.Info("[Shutdown] App.OnExit - complete");
        }

        public void Activate(string message = null)
        {
            try
            {
                // A null or empty message skips sending, but the Unity window is still brought to
                // the foreground. Any exception is logged, not rethrown, including one raised when
                // UnityProcessHandler has not been created yet.
                if (!string.IsNullOrEmpty(message)) UnityProcessHandler.SendMessageToUnity(message);
                UnityProcessHandler.SetRunningUnityAppToForeground();
            }
            catch (Exception ex)
            {
                Log.Error("Problem activating window", ex);
            }
        }
    }
}

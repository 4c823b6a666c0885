/*
 * Starts, watches and ends one Unity child process and tracks whether it is busy. The constructor
 * clears leftover same-named processes, opens the read and write pipe servers and creates three
 * timers. Messages from the read pipe acknowledge launches, refresh the keep-alive countdown and
 * toggle camera capture. Launch starts the executable when it isn't running and sets AppBusy; the
 * overload taking a UnityLaunchMessage also records a pending launch before writing the message
 * line. AppBusy falls back to false on HidingUnity, on the process exiting, on the 10 s running
 * check or on a missed keep-alive. The process handle, its start time and the pending-launch time
 * are static, so every instance shares one Unity process and SafelyTerminateApp works without an
 * instance.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using OBTENEX.Windows.ClientCommon.Logic;
using log4net;

namespace OBTENEX.Windows.ClientCommon.AppCommunication
{
    public sealed class UnityProcessHandler : IDisposable
    {
        /// <summary>
        /// How often the running process should be queried. This is not a
        /// memory consideration since one query at this interval should
        /// be insignificant against what Unity is already allocating.
        /// </summary>
        private static readonly TimeSpan RunningCheckTimerInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Expected max time between keep alive signals from Unity. If no keep
        /// alive signal is seen over this time, AppBusy is set back to false.
        /// </summary>
        private static readonly TimeSpan KeepAliveTimeRequired = TimeSpan.FromSeconds(120);

        /// <summary>
        /// How long Unity is expected to take from the launch message to acknowledging it.
        /// </summary>
        private static readonly TimeSpan LaunchAckExpected = TimeSpan.FromSeconds(120);

        /// <summary>
        /// How long a Unity process has to survive before it is presumed it was not a
        /// startup crash, and an exit with no action of this app's is worth reporting.
        /// </summary>
        private static readonly TimeSpan StartupCrashWindow = TimeSpan.FromSeconds(60);

        private static readonly ILog Log = LogManager.GetLogger(typeof(UnityProcessHandler));

        /// <summary>
        /// Win32 error code matched against NativeErrorCode in CloseUnityProcesses, so that a
        /// process this account cannot open is skipped with a warning instead of logged as an
        /// error.
        /// </summary>
        private const int AccessDenied = 5;

        /// <summary>
        /// Outgoing pipe; used by the Launch overload taking a UnityLaunchMessage and by
        /// SendMessageToUnity.
        /// </summary>
        private readonly UnityWritePipeServer _unityWritePipeServer;

        /// <summary>
        /// Static, so the static members IsProcessRunning, DescribeApp and SafelyTerminateApp can
        /// reach it, and all handler instances see the same process. It is assigned before Start is
        /// called, so after a failed start it holds a Process that never ran.
        /// </summary>
        private static Process _app;
        /// <summary>
        /// Set just before Start; the exit logs and DescribeApp subtract it from the current time
        /// to report how long the process ran.
        /// </summary>
        private static DateTime _appStartedUtc;
        /// <summary>
        /// Set to true just before Kill in SafelyTerminateApp and reset to false on each start;
        /// OnAppExited uses it to tell an exit this app caused from one it did not.
        /// </summary>
        private static bool _endingApp;
        /// <summary>
        /// Kept so SafelyTerminateApp can remove exactly the delegate that StartProcess subscribed.
        /// </summary>
        private static EventHandler _appExitedHandler;

        /// <summary>
        /// The same name serves as the executable's file name in UnityAppFilePath and as the name
        /// passed to GetProcessesByName, which takes it without the .exe extension. An unknown
        /// application or brand is logged as an error and falls back to the first-listed name for
        /// that branch, so a value is always returned.
        /// </summary>
        public static string UnityAppProcessName
        {
            get
            {
                var app = AppSettings.Application;

                switch (app)
                {
                    case "TelmeVia":
                        var brand = Branding.GetBrand();
                        switch (brand)
                        {
                            case Branding.Brands.TelmeVia:
                                return "TelmeVia";
                            case Branding.Brands.BraleRix:
                                return "SYRIVIO Balance";
                            default:
                                Log.Error($"Unexpected Brand: {brand}");
                                return "TelmeVia";
                        }
                    case "JaltadorForWindows":
                        return "Jaltador";
                    default:
                        Log.Error($"Unexpected Application: {app}");
                        return "Jaltador";
                }
            }
        }

        /// <summary>
        /// Backing field for AppBusy; assignments go through the property so the keep-alive timer
        /// and OnAppBusyChanged follow every change.
        /// </summary>
        private bool _appBusy;

        // When != null, a launch has been sent but not yet acknowledged by Unity.
        // Unity's first message should be MessageHidingUnity or MessageUnityIsActive,
        // so if it is still pending after LaunchAckExpected Unity never ran it.
        // Access only under LaunchSync.
        private static DateTime? _launchPendingSinceUtc;
        /// <summary>
        /// Guards _launchPendingSinceUtc and the arming, stopping and disposal of _launchAckTimer.
        /// </summary>
        private static readonly object LaunchSync = new object();

        /// <summary>
        /// Repeating timer (AutoReset stays at its default of true), started and stopped only by
        /// the AppBusy setter and ResetKeepAliveTimer.
        /// </summary>
        private Timer _lastKeepAliveTimer;
        private Timer _runningCheckTimer;
        /// <summary>
        /// One-shot timer armed by MarkLaunchPending; it reports a launch still unacknowledged
        /// after LaunchAckExpected.
        /// </summary>
        private Timer _launchAckTimer;

        /// <summary>
        /// Start as empty lambdas so they can be invoked without a null check; assigning a new
        /// delegate replaces the no-op, += adds to it.
        /// </summary>
        public Action<bool> OnAppBusyChanged = a => { };
        public Action<bool> OnCaptureCameraFrameChanged = a => { };
        public Action<bool> OnUnityActive = a => { };

        public UnityProcessHandler()
        {
            // Runs first, so same-named processes left over in this session are gone before the
            // pipes and timers exist.
            CloseUnityProcesses();

            var writeFilePipeName = AppSettings.IsTelmeVia ? "TelmeViaCommunicatorOutgoingPipe" : "JaltadorCommunicatorOutgoingPipe";
            var readFilePipeName = AppSettings.IsTelmeVia ? "TelmeViaCommunicatorIncomingPipe" : "JaltadorCommunicatorIncomingPipe";

            // Not stored in a field; its background read thread holds the instance, and += adds
            // the handler to its default no-op delegate.
            var unityReadPipeServer = new UnityReadPipeServer(readFilePipeName);
            unityReadPipeServer.OnMessageReceived += OnUnityReadPipeMessageReceived;
            _unityWritePipeServer = new UnityWritePipeServer(writeFilePipeName);

            // Enabled at once and fires every 10 s whether or not AppBusy is set;
            // CheckRunning_Timer does nothing while AppBusy is false.
            _runningCheckTimer = new Timer(RunningCheckTimerInterval.TotalMilliseconds);
            _runningCheckTimer.Elapsed += CheckRunning_Timer;
            _runningCheckTimer.Enabled = true;

            // Created stopped; the AppBusy setter starts it when the app becomes busy.
            _lastKeepAliveTimer = new Timer(KeepAliveTimeRequired.TotalMilliseconds);
            _lastKeepAliveTimer.Elapsed += NotifyWhenKeepAliveTimeIsExceeded;

            // AutoReset false makes it fire once per arming, 120 s after MarkLaunchPending last
            // restarted it.
            _launchAckTimer = new Timer(LaunchAckExpected.TotalMilliseconds) { AutoReset = false };
            _launchAckTimer.Elapsed += LaunchNotAcknowledged_Timer;
        }

        /// <summary>
        /// For example, a base directory of D and a process name of Jaltador give D +
        /// "\app\Jaltador.exe".
        /// </summary>
        static string UnityAppFilePath => AppDomain.CurrentDomain.BaseDirectory + "\\app\\" + UnityAppProcessName + ".exe";

        /// <summary>
        /// Every assignment, even of the value already held, logs, starts or stops the keep-alive
        /// timer and raises OnAppBusyChanged.
        /// </summary>
        bool AppBusy
        {
            get { return _appBusy; }
            set
            {
                _appBusy = value;
                Log.InfoFormat("Unity AppBusy: {0}", value);
                if (value)
                {
                    _lastKeepAliveTimer.Start();
                }
                else
                {
                    _lastKeepAliveTimer.Stop();
                }

                OnAppBusyChanged(value);
            }
        }

        /// <summary>
        /// Stop followed by Start begins a fresh 120 s interval, so each UnityIsActive message
        /// pushes the keep-alive deadline out again.
        /// </summary>
        void ResetKeepAliveTimer()
        {
            _lastKeepAliveTimer.Stop();
            _lastKeepAliveTimer.Start();
        }

        /// <summary>
        /// Raised on the read pipe's background thread, so AppBusy and the three callbacks run on
        /// that thread. An exception thrown here is caught by the read loop, logged, and followed
        /// by its 2 s pause.
        /// </summary>
        private void OnUnityReadPipeMessageReceived(UnityReadPipeServer.Message message)
        {
            switch (message)
            {
                // Hiding counts as the end of a pending launch as well as the end of busy state.
                case UnityReadPipeServer.Message.HidingUnity:
                    LaunchAcknowledged("hid itself");
                    AppBusy = false;
                    OnUnityActive(false);
                    break;
                case UnityReadPipeServer.Message.UnityIsActive:
                    if (!AppBusy)
                    {
                        Log.Info("UnityIsActive message received while AppBusy is false");
                    }

                    LaunchAcknowledged("sent UnityIsActive");
                    // Restarts the keep-alive countdown but leaves AppBusy at whatever value it
                    // already has.
                    ResetKeepAliveTimer();
                    OnUnityActive(true);
                    break;
                case UnityReadPipeServer.Message.StartCameraFrameCapture:
                    OnCaptureCameraFrameChanged(true);
                    break;
                case UnityReadPipeServer.Message.StopCameraFrameCapture:
                    OnCaptureCameraFrameChanged(false);
                    break;
                case UnityReadPipeServer.Message.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(message), message, null);
            }
        }

        /// <summary>
        /// Runs on a timer thread every 10 s. It catches a process that is gone while AppBusy is
        /// still true, including the case of a null _app, for which IsProcessRunning returns false.
        /// </summary>
        private void CheckRunning_Timer(object source, ElapsedEventArgs e)
        {
            if (AppBusy && !IsProcessRunning())
            {
                Log.Info("RunningCheckTimer - Unity is not running");
                AppBusy = false;
            }
        }

        /// <summary>
        /// The keep-alive timer repeats, but setting AppBusy to false stops it, so while busy this
        /// fires once per missed 120 s interval.
        /// </summary>
        private void NotifyWhenKeepAliveTimeIsExceeded(object source, ElapsedEventArgs e)
        {
            if (!AppBusy)
            {
                Log.Info($"ERROR - App busy is false but keep alive time is exceeded?");
                return;
            }
            Log.InfoFormat("WARNING - Keep alive was not received from Unity. Manually setting AppBusy to false. [IsProcessRunning: {0}]", IsProcessRunning());
            AppBusy = false;
        }

        /// <summary>
        /// The timestamp is recorded even when the timer is already null after Dispose, and arming
        /// happens under the same lock that Dispose uses to clear the timer. Any exception is
        /// logged as a warning and not rethrown, so the launch message is still written.
        /// </summary>
        void MarkLaunchPending()
        {
            try
            {
                lock (LaunchSync)
                {
                    _launchPendingSinceUtc = DateTime.UtcNow;

                    if (_launchAckTimer == null)
                    {
                        return;
                    }

                    _launchAckTimer.Stop();
                    _launchAckTimer.Start();
                }
            }
            catch (Exception e)
            {
                Log.WarnFormat("Could not arm the launch acknowledgement timer: {0}", e.Message);
            }
        }

        /// <summary>
        /// Reads the pending age without clearing it; for example, a launch marked 90 s ago returns
        /// 90.0, and no pending launch returns null.
        /// </summary>
        static double? PendingLaunchSeconds()
        {
            lock (LaunchSync)
            {
                return _launchPendingSinceUtc.HasValue
                    ? (DateTime.UtcNow - _launchPendingSinceUtc.Value).TotalSeconds
                    : (double?)null;
            }
        }

        // Returns the seconds since the launch was sent, or null if nothing was pending.
        static double? TakePendingLaunch()
        {
            // Reading and clearing under one lock means that, for a given launch, only one of
            // LaunchAcknowledged, OnAppExited, SafelyTerminateApp or Dispose receives the value.
            lock (LaunchSync)
            {
                if (!_launchPendingSinceUtc.HasValue)
                {
                    return null;
                }

                var seconds = (DateTime.UtcNow - _launchPendingSinceUtc.Value).TotalSeconds;
                _launchPendingSinceUtc = null;
                return seconds;
            }
        }

        void LaunchAcknowledged(string how)
        {
            double? pendingSeconds;
            // Monitor locks are reentrant, so taking LaunchSync again inside TakePendingLaunch on
            // this thread does not block. Stopping the timer in the same lock keeps
            // MarkLaunchPending from re-arming it between the take and the stop.
            lock (LaunchSync)
            {
                pendingSeconds = TakePendingLaunch();
                if (pendingSeconds.HasValue)
                {
                    _launchAckTimer?.Stop();
                }
            }

            // The flag is taken whatever sent this, an ack or a hide, because
            // whichever one arrives ends the wait for it.
            if (!pendingSeconds.HasValue)
            {
                return;
            }

            // For example, an acknowledgement 45 s after the launch message is logged as info; one
            // at 130 s is logged as a warning, after the ack timer has already reported it at 120
            // s.
            if (pendingSeconds > LaunchAckExpected.TotalSeconds)
            {
                Log.WarnFormat("Unity acknowledged the launch late: {0} {1:0} s after the launch message", how, pendingSeconds);
            }
            else
            {
                Log.InfoFormat("Unity acknowledged the launch: {0} {1:0} s after the launch message", how, pendingSeconds);
            }
        }

        /// <summary>
        /// Only logs and leaves the pending time in place, so a later acknowledgement is still
        /// logged as late and SafelyTerminateApp still reports it.
        /// </summary>
        void LaunchNotAcknowledged_Timer(object source, ElapsedEventArgs e)
        {
            var waited = PendingLaunchSeconds();

            // Disposed while this was pending, which is a shutdown, not a hang. A
            // stopped System.Timers.Timer still raises Elapsed for one already queued,
            // so the event can land on an object that has just been disposed.
            if (!waited.HasValue || _disposed)
            {
                return;
            }

            Log.WarnFormat(
                "Unity has not acknowledged the launch {0:0} s after the launch message [{1} | AppBusy: {2}]",
                waited, DescribeApp(), AppBusy);
        }

        /// <summary>
        /// Any exception while reading the process, such as HasExited on a Process whose Start
        /// failed, becomes part of the returned text instead of propagating.
        /// </summary>
        static string DescribeApp()
        {
            try
            {
                if (_app == null)
                {
                    return "no Unity process";
                }

                if (_app.HasExited)
                {
                    return $"pid {_app.Id} has exited";
                }

                return $"pid {_app.Id} running, started {(DateTime.UtcNow - _appStartedUtc).TotalSeconds:0} s ago, " +
                       (_app.MainWindowHandle == IntPtr.Zero ? "no visible main window" : "main window visible");
            }
            catch (Exception e)
            {
                return "Unity process state unavailable: " + e.Message;
            }
        }

        /// <summary>
        /// Returns null for a null process, and when ExitCode throws because the process has not
        /// exited or its handle is unavailable; OnAppExited prints null as "unknown".
        /// </summary>
        static int? TryGetExitCode(Process process)
        {
            try
            {
                return process?.ExitCode;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool StartProcess(string deepLink)
        {
            // Callers reach this only when IsProcessRunning is false, so this mostly unsubscribes
            // and disposes the old, already exited Process before _app is replaced.
            SafelyTerminateApp();

            _app = new Process();

            // Each " | " in the saved-users string becomes ":::|||:::"; for example, "a | b"
            // becomes "a:::|||:::b".
            var legacyUsersArg = AppSettings.IsTelmeVia ? UserManager.GetSavedUsersInfoString().Replace(" | ", ":::|||:::") : "";

            // With TelmeVia the arguments read "-portalurl=U -legacyusers=L -version=V", plus "
            // -deeplink=D" when a deep link is given; otherwise they read "-popupwindow U". Values
            // are appended without quoting.
            string clArgs;
            if (AppSettings.IsTelmeVia)
            {
                clArgs = "-portalurl=" + AppSettings.PortalUrl;
                clArgs += " -legacyusers=" + legacyUsersArg;
                clArgs += " -version=" + AppSettings.Version;
                if (!string.IsNullOrEmpty(deepLink))
                {
                    clArgs += " -deeplink=" + deepLink;
                }
            }
            else
            {
                clArgs = "-popupwindow " + AppSettings.PortalUrl;
            }

            var startInfo = new ProcessStartInfo
            {
                FileName = UnityAppFilePath,
                Arguments = clArgs
            };
            _app.StartInfo = startInfo;

            Log.InfoFormat("Starting Unity app with following info: [Filename: {0} | Arguments: {1}]", _app.StartInfo.FileName, _app.StartInfo.Arguments);

            // Process raises Exited only when EnableRaisingEvents is true.
            _app.EnableRaisingEvents = true;
            _appExitedHandler = OnAppExited;
            _app.Exited += _appExitedHandler;

            try
            {
                // Set before Start, so an exit that fires at once is timed from this start and
                // treated as one this app did not cause.
                _appStartedUtc = DateTime.UtcNow;
                _endingApp = false;
                _app.Start();
                // Tells UnityWritePipeServer which pid to expect; SafelyTerminateApp sets it back
                // to 0.
                UnityWritePipeServer.ExpectedClientProcessId = _app.Id;
                Log.InfoFormat("Unity started, pid {0}", _app.Id);
                KillOnCloseJob.Add(_app);
                return true;
            }
            catch (Exception e)
            {
                // On failure _app keeps the unstarted Process, whose HasExited throws, so
                // IsProcessRunning reports false through its catch.
                if (e is Win32Exception w)
                {
                    Log.ErrorFormat("Error launching Unity (Win32 code {0}): {1}", w.NativeErrorCode, e);
                }
                else
                {
                    Log.ErrorFormat("Error launching Unity: {0}", e);
                }
            }

            return false;
        }

        /// <summary>
        /// Raised on a thread-pool thread. A sender other than the current _app is an earlier
        /// process. For an exit this app did not cause, under 60 s with a non-zero or unknown code
        /// is an error (for example 20 s with code 1), while 20 s with code 0 or 300 s with any
        /// code is a warning.
        /// </summary>
        void OnAppExited(object sender, EventArgs e)
        {
            var process = sender as Process;
            var exitCode = TryGetExitCode(process);
            var exitCodeText = exitCode?.ToString() ?? "unknown";

            if (!ReferenceEquals(process, _app))
            {
                Log.InfoFormat("A previous Unity process has exited [exit code: {0}]", exitCodeText);
            }
            else if (_endingApp)
            {
                Log.InfoFormat("Unity app has exited after being ended by this app [exit code: {0} | ran {1:0} s]",
                    exitCodeText, (DateTime.UtcNow - _appStartedUtc).TotalSeconds);
            }
            else
            {
                // Reaching here means nothing of this app's ended Unity, which is what makes
                // this the record of a crash or the app closing itself.
                var ranSeconds = (DateTime.UtcNow - _appStartedUtc).TotalSeconds;
                // Taking the pending launch here keeps the ack timer, which is still armed, from
                // reporting a hang later, because it finds nothing pending and returns.
                var pendingLaunch = TakePendingLaunch();
                var pendingText = pendingLaunch.HasValue
                    ? $"launch unacknowledged for {pendingLaunch:0} s"
                    : "no launch pending";

                if (ranSeconds < StartupCrashWindow.TotalSeconds && exitCode != 0)
                {
                    Log.ErrorFormat("Unity exited on its own {0:0} s after starting [exit code: {1} | AppBusy: {2} | {3}]",
                        ranSeconds, exitCodeText, AppBusy, pendingText);
                }
                else
                {
                    Log.WarnFormat("Unity exited on its own after {0:0} s [exit code: {1} | AppBusy: {2} | {3}]",
                        ranSeconds, exitCodeText, AppBusy, pendingText);
                }
            }

            // Guarded so that OnAppBusyChanged is not raised again when AppBusy is already false.
            if (AppBusy)
            {
                AppBusy = false;
            }
        }

        private bool StartProcessIfNotAlreadyRunning(string deepLink)
        {
            KinectServiceCheck.Run("Unity launch");

            bool started;

            // A process already running counts as started, so Launch marks AppBusy in both
            // branches.
            if (IsProcessRunning() == false)
            {
                Log.Info("Unity is not running, starting the app..");
                started = StartProcess(deepLink);
            }
            else
            {
                Log.InfoFormat("Unity is already running ({0})", DescribeApp());
                started = true;
            }

            return started;
        }

        /// <summary>
        /// False when there is no process, or when HasExited throws, for example on a Process that
        /// was never started; the exception is logged.
        /// </summary>
        private static bool IsProcessRunning()
        {
            try
            {
                return _app != null && _app.HasExited == false;
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Error checking IsProcessRunning: {0}", e);
            }

            return false;
        }

        /// <summary>
        /// The deep link reaches Unity only when a new process is started; if Unity is already
        /// running it is ignored.
        /// </summary>
        public bool Launch(string deepLink = null)
        {
            Log.InfoFormat("Launching Unity");

            var started = StartProcessIfNotAlreadyRunning(deepLink);
            if (started == true)
            {
                AppBusy = true;
            }

            return started;
        }

        /// <summary>
        /// Calls Launch with no deep link, so AppBusy is already true when the launch is marked
        /// pending and the message line is written.
        /// </summary>
        public bool Launch(UnityLaunchMessage unityLaunchMessage)
        {
            var launched = Launch();
            if (launched)
            {
                // Arm before anything is written, so an ack that beats this method back
                // from writing the launch line is still reported as on time.
                MarkLaunchPending();
                _unityWritePipeServer.WriteMessage(unityLaunchMessage.GetMessage());
            }

            return launched;
        }

        /// <summary>
        /// Static, and it acts on the shared _app. A pending launch older than 120 s is logged as
        /// an error, for example at 150 s, and a younger one as a warning, for example at 30 s.
        /// With nothing pending, the lifted comparison with null is false and neither branch logs.
        /// </summary>
        public static void SafelyTerminateApp()
        {
            try
            {
                if (IsProcessRunning())
                {
                    var pendingSeconds = TakePendingLaunch();
                    if (pendingSeconds > LaunchAckExpected.TotalSeconds)
                    {
                        Log.ErrorFormat("Ending Unity {0:0} s after a launch message it never acknowledged [{1}]",
                            pendingSeconds, DescribeApp());
                    }
                    else if (pendingSeconds.HasValue)
                    {
                        Log.WarnFormat("Ending Unity {0:0} s after a launch message, before it was acknowledged [{1}]",
                            pendingSeconds, DescribeApp());
                    }

                    Log.Info("Terminating the running Unity app..");
                    // Set before Kill, so OnAppExited logs this exit as caused by this app.
                    _endingApp = true;
                    _app.Kill();

                    // Waits at most 5000 ms; on a timeout it only logs, and the handle is still
                    // released below.
                    if (_app.WaitForExit(5000))
                    {
                        Log.Info("Successfully terminated Unity app");
                    }
                    else
                    {
                        Log.Error("Error terminating Unity app. Timed out!");
                    }
                }

                // Also runs when the process had already exited or never started, so a stale
                // handle is always released here unless an earlier step threw.
                if (_app != null)
                {
                    // Unsubscribe and reset the handle together so a subsequent
                    // process does not collide on the same static handler.
                    if (_appExitedHandler != null)
                    {
                        _app.Exited -= _appExitedHandler;
                    }
                    _appExitedHandler = null;
                    _app.Dispose();
                    _app = null;
                    UnityWritePipeServer.ExpectedClientProcessId = 0;
                }
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Problem killing app: {0}", e);
            }
        }

        /// <summary>
        /// Looks processes up by name rather than through _app. Each process is handled in its own
        /// try, so one failure does not stop the rest; processes in other Windows sessions, already
        /// exited ones and ones the account cannot open are skipped.
        /// </summary>
        public static void CloseUnityProcesses()
        {
            var runningUnityProcesses = Process.GetProcessesByName(UnityAppProcessName);

            if (runningUnityProcesses.Length == 0)
            {
                Log.Info("CloseUnityProcesses - no existing Unity process");
            }

            foreach (var p in runningUnityProcesses)
            {
                try
                {
                    if (OtherSessionInstances.IsInAnotherSession(p))
                    {
                        Log.WarnFormat("CloseUnityProcesses - Unity process {0} belongs to Windows session {1}, leaving it alone", p.Id, p.SessionId);
                        continue;
                    }

                    // Killing a process that has already exited makes Kill throw
                    // "cannot be terminated since it is not associated with a running process"
                    if (p.HasExited)
                    {
                        Log.InfoFormat("CloseUnityProcesses - Unity process {0} has already exited, leaving it alone", p.Id);
                        continue;
                    }

                    Log.InfoFormat("CloseUnityProcesses - Killing existing Unity process: {0}", p.Id);
                    p.Kill();

                    if (p.WaitForExit(5000))
                    {
                        Log.Info("CloseUnityProcesses - Successfully killed Unity app");
                    }
                    else
                    {
                        Log.Error("CloseUnityProcesses - Error killing Unity app. Timed out!");
                    }
                }
                catch (Win32Exception w) when (w.NativeErrorCode == AccessDenied)
                {
                    Log.WarnFormat("CloseUnityProcesses - Unity process {0} cannot be opened from this account, leaving it alone", p.Id);
                }
                catch (Exception e)
                {
                    Log.ErrorFormat("CloseUnityProcesses - Could not kill Unity process {0}: {1}", p.Id, e.Message);
                }
            }
        }

        /// <summary>
        /// Does nothing but warn when no tracked process is running. GetWindowThreadProcessId
        /// returns the id of the thread that created the foreground window and GetCurrentThreadId
        /// the calling thread's, so the check compares threads.
        /// </summary>
        public void SetRunningUnityAppToForeground()
        {
            if (IsProcessRunning())
            {
                var foregroundWindow = WindowsDllImport.GetForegroundWindow();
                var foregroundWindowProcess = WindowsDllImport.GetWindowThreadProcessId(foregroundWindow, out _);
                var currentProcess = WindowsDllImport.GetCurrentThreadId();

                if (foregroundWindowProcess != currentProcess)
                {
                    // Input is attached only around the two window calls and detached straight
                    // after; when the foreground window already belongs to this thread the calls
                    // are made without attaching.
                    WindowsDllImport.AttachThreadInput(foregroundWindowProcess, currentProcess, true);
                    WindowsDllImport.BringWindowToTop(_app.MainWindowHandle);
                    WindowsDllImport.ShowWindow(_app.MainWindowHandle, WindowsDllImport.ShowWindowCommand.SH_SHOW);
                    WindowsDllImport.AttachThreadInput(foregroundWindowProcess, currentProcess, false);
                }
                else
                {
                    WindowsDllImport.BringWindowToTop(_app.MainWindowHandle);
                    WindowsDllImport.ShowWindow(_app.MainWindowHandle, WindowsDllImport.ShowWindowCommand.SH_SHOW);
                }
            }
            else
            {
                Log.Warn("No running Unity app, can't set it to foreground");
            }
        }

        /// <summary>
        /// Writes the raw string; unlike the Launch overload, it marks no launch as pending.
        /// </summary>
        public void SendMessageToUnity(string message)
        {
            _unityWritePipeServer.WriteMessage(message);
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~UnityProcessHandler()
        {
            Dispose(false);
        }

        bool _disposed;

        /// <summary>
        /// Only the disposing path stops the Unity process and tears down the timers; from the
        /// finalizer, only _disposed is set.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (_disposed) { return; }

            if (disposing)
            {
                // SafelyTerminateApp is static, so disposing any instance ends the shared Unity
                // process.
                SafelyTerminateApp();

                // No ack is coming for a handler that is being thrown away, so whatever
                // was pending must not come out as a hang later.
                TakePendingLaunch();

                if (_runningCheckTimer != null)
                {
                    _runningCheckTimer.Stop();
                    _runningCheckTimer.Elapsed -= CheckRunning_Timer;
                    _runningCheckTimer.Dispose();
                    _runningCheckTimer = null;
                }

                if (_lastKeepAliveTimer != null)
                {
                    _lastKeepAliveTimer.Stop();
                    _lastKeepAliveTimer.Elapsed -= NotifyWhenKeepAliveTimeIsExceeded;
                    _lastKeepAliveTimer.Dispose();
                    _lastKeepAliveTimer = null;
                }

                // Cleared under LaunchSync, so MarkLaunchPending and LaunchAcknowledged see either
                // a live timer or null, never one being disposed.
                lock (LaunchSync)
                {
                    if (_launchAckTimer != null)
                    {
                        _launchAckTimer.Stop();
                        _launchAckTimer.Elapsed -= LaunchNotAcknowledged_Timer;
                        _launchAckTimer.Dispose();
                        _launchAckTimer = null;
                    }
                }
            }

            // LaunchNotAcknowledged_Timer checks this flag, so an Elapsed event already queued
            // when the timer was stopped is ignored.
            _disposed = true;
        }

        #endregion
    }
}

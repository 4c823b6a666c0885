/*
 * Runs one background check at a time, reading KinectService and KinectMonitor processes through
 * WMI until their state is normal or an allowance runs out. Run and RunForNewHandover start the
 * check under a lock. If a check is already running, a new hand-over is only recorded in shared
 * state; the loop picks it up and restarts its timers, or the ending task starts a fresh check for
 * it. When the state stays off normal past the allowance, the check asks the reset helper to act,
 * waits briefly for the state to recover, and raises Stuck if it does not. The static constructor
 * enforces the required ordering among the timing constants.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using log4net;


namespace OBTENEX.Windows.ClientCommon.Logic
{
    // Checks that exactly one KinectService runs in this session, started by a running KinectMonitor,
    // and asks the reset helper to act while that is not the case.
    public static class KinectServiceCheck
    {
        /// <summary>
        /// Process names are compared with WMI results ignoring case; the WQL query below repeats
        /// them as literals.
        /// </summary>
        private const string ServiceName = "KinectService.exe";
        private const string MonitorName = "KinectMonitor.exe";

        // How often the state of the service and the monitor is read.
        private static readonly TimeSpan RecheckInterval = TimeSpan.FromSeconds(15);

        // Time the state may stay off normal before the reset is asked for again and the check gives up.
        private static readonly TimeSpan HandoverAllowance = TimeSpan.FromMinutes(3);

        // How long the check waits for the reset helper to put the state right.
        private static readonly TimeSpan HelperAllowance = TimeSpan.FromSeconds(30);

        // How often the state is read while waiting for the reset helper.
        private static readonly TimeSpan HelperRecheckInterval = TimeSpan.FromSeconds(5);

        // Wait before the first reading of a check started for a new hand-over.
        private static readonly TimeSpan HandoverSettleDelay = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Win32_Process lists processes of every session, so TryRead filters by session itself;
        /// only the four selected properties are read.
        /// </summary>
        private const string ProcessQuery =
            "SELECT Name, ProcessId, ParentProcessId, SessionId FROM Win32_Process " +
            "WHERE Name = 'KinectService.exe' OR Name = 'KinectMonitor.exe'";

        private static readonly ILog Log = LogManager.GetLogger(typeof(KinectServiceCheck));
        /// <summary>
        /// Set by Start and cleared only in the task's finally block; guarded by Gate together with
        /// _newHandover.
        /// </summary>
        private static bool _running;
        /// <summary>
        /// Null means nothing is pending. Each new hand-over overwrites the previous one, so only
        /// the latest trigger is kept.
        /// </summary>
        private static string _newHandover;   // a newer state change seen while a check runs, and its cause
        private static readonly object Gate = new object();

        // Raised, on the check's thread, when the state has not become normal and the reset helper did not
        // put it right.
        public static event Action Stuck;

        static KinectServiceCheck()
        {
            // With the 3-minute allowance, a reset request interval of 3 minutes or more makes the
            // type initializer throw, and every use of the class then fails.
            if (KinectResetHelper.RequestInterval >= HandoverAllowance)
            {
                throw new InvalidOperationException(
                    "The reset request interval must be shorter than the hand-over allowance");
            }

            // The 30-second wait for the helper must fit inside one request interval.
            if (HelperAllowance >= KinectResetHelper.RequestInterval)
            {
                throw new InvalidOperationException(
                    "The helper allowance must be shorter than the reset request interval");
            }
        }

        public static void Run(string trigger)
        {
            // Not a new hand-over, so a check that is already running is left unchanged and only
            // the call is logged.
            Start(trigger, false);
        }

        // A start that is known to be a new hand-over. For a check already running, its allowance starts again.
        public static void RunForNewHandover(string trigger)
        {
            Start(trigger, true);
        }

        private static void Start(string trigger, bool newHandover)
        {
            // The TelmeVia build never checks the sensor service.
            if (AppSettings.IsTelmeVia)
            {
                return;
            }

            lock (Gate)
            {
                if (_running)
                {
                    if (newHandover)
                    {
                        // The running loop takes this value at its next reading and gives the new
                        // trigger a full allowance.
                        _newHandover = trigger;
                    }
                }
                else
                {
                    _running = true;
                    // The WMI reads and delays run on the thread pool, so the caller returns at
                    // once.
                    Task.Run(() => CheckUntilNormal(trigger, newHandover));
                    // Logging is done outside the lock, and only when no new task was started.
                    return;   // _running stays set: the task clears it when it ends
                }
            }

            if (newHandover)
            {
                Log.InfoFormat("KinectService - {0}: a check is already running, it starts its allowance again",
                               trigger);
            }
            else
            {
                Log.InfoFormat("KinectService - {0}: a check is already running", trigger);
            }
        }

        private static async Task CheckUntilNormal(string trigger, bool newHandover)
        {
            try
            {
                if (newHandover)
                {
                    // Gives processes time to settle after a sign-in or switch before the first
                    // reading.
                    await Task.Delay(HandoverSettleDelay).ConfigureAwait(false);
                }

                int services;
                int monitors;
                bool normal;
                string found;

                if (!TryRead(out services, out monitors, out normal, out found))
                {
                    Log.WarnFormat("KinectService - {0}: state not reported", trigger);
                    // If the first reading fails, the check ends without a reset request; the
                    // finally block still clears _running.
                    return;
                }

                if (normal)
                {
                    Log.InfoFormat("KinectService - {0}: one service in this session: {1}", trigger, found);
                    return;
                }

                Log.WarnFormat("KinectService - {0}: not one service in this session, " +
                               "expected shortly after a Windows sign-in or account switch. " +
                               "Checking every {1} s for up to {2} s. Found: {3}",
                               trigger, RecheckInterval.TotalSeconds, HandoverAllowance.TotalSeconds, found);

                KinectResetHelper.Request(trigger + ": " + found);

                // Total time off normal, and the time a service has been running off normal.
                var total = Stopwatch.StartNew();
                // The fault timer runs only while at least one service is seen; for example, two
                // services at the first reading start it at once.
                var fault = new Stopwatch();
                if (services > 0)
                {
                    fault.Start();
                }

                while (true)
                {
                    await Task.Delay(RecheckInterval).ConfigureAwait(false);

                    // A hand-over recorded by Start during the delay restarts the total timer and
                    // clears the fault timer, so the new trigger gets the full 3 minutes.
                    string handover = TakeNewHandover();
                    if (handover != null)
                    {
                        trigger = handover;
                        total.Restart();
                        fault.Reset();
                    }

                    if (!TryRead(out services, out monitors, out normal, out found))
                    {
                        Log.WarnFormat("KinectService - stopped checking {0:0} s after {1}, no further state will be reported for it",
                                       total.Elapsed.TotalSeconds, trigger);
                        return;
                    }

                    if (normal)
                    {
                        Log.InfoFormat("KinectService - one service in this session {0:0} s after {1}, " +
                                       "which does not show that the sensor works yet: {2}",
                                       total.Elapsed.TotalSeconds, trigger, found);
                        return;
                    }

                    if (handover != null)
                    {
                        // After a new hand-over that is still off normal, the reset is requested
                        // again under the new trigger.
                        KinectResetHelper.Request(trigger + ": " + found);
                    }

                    if (services == 0)
                    {
                        // With no service, fault time is cleared, so a service that appears later
                        // starts its own 3 minutes.
                        fault.Reset();

                        if (total.Elapsed >= HandoverAllowance)
                        {
                            // After 3 minutes with no service, only the no-monitor case asks for a
                            // reset; with a monitor running, the check only warns and stops.
                            if (monitors == 0)
                            {
                                Log.ErrorFormat("KinectService - no service and no monitor {0:0} s after {1}. Found: {2}",
                                                total.Elapsed.TotalSeconds, trigger, found);
                                RequestReset(found);

                                // The helper is waited for unless IsInstalled reports false; in
                                // that case Stuck is raised at once.
                                if (KinectResetHelper.IsInstalled() != false && await HelperPutItRight().ConfigureAwait(false))
                                {
                                    return;
                                }

                                // The handler is copied to a local so that it cannot become null
                                // between the test and the call.
                                var stuck = Stuck;
                                if (stuck != null)
                                {
                                    stuck();
                                }
                                return;
                            }

                            Log.WarnFormat("KinectService - still none {0:0} s after {1}, the sensor will not be available. Found: {2}",
                                           total.Elapsed.TotalSeconds, trigger, found);
                            return;
                        }

                        continue;
                    }

                    if (!fault.IsRunning)
                    {
                        fault.Start();
                    }

                    // One or more services in the wrong session, without a running monitor as
                    // parent, or more than one service, for 3 minutes of fault time.
                    if (fault.Elapsed >= HandoverAllowance)
                    {
                        bool waiting;
                        // If a hand-over arrived after the last TakeNewHandover, acting is
                        // deferred; the next pass takes it and restarts both timers.
                        lock (Gate)
                        {
                            waiting = _newHandover != null;
                        }

                        if (!waiting)
                        {
                            Log.ErrorFormat("KinectService - still not one service in this session {0:0} s after {1}. Found: {2}",
                                            total.Elapsed.TotalSeconds, trigger, found);
                            RequestReset(found);

                            if (KinectResetHelper.IsInstalled() != false && await HelperPutItRight().ConfigureAwait(false))
                            {
                                return;
                            }

                            var stuck = Stuck;
                            if (stuck != null)
                            {
                                stuck();
                            }
                            return;
                        }

                        continue;
                    }

                    // Reached only while a service is present and fault time is under 3 minutes.
                    // Because each no-service reading clears fault time, a state that keeps
                    // flipping can go on indefinitely, so the check stops after 6 minutes in total
                    // without a reset.
                    if (total.Elapsed >= HandoverAllowance + HandoverAllowance)
                    {
                        Log.WarnFormat("KinectService - state kept changing for {0:0} s after {1}, no longer checking. Found: {2}",
                                       total.Elapsed.TotalSeconds, trigger, found);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Nothing may be let out of this task, or the error would be written nowhere.
                Log.ErrorFormat("KinectService - check ended unexpectedly: {0}", ex);
            }
            finally
            {
                string pending;
                lock (Gate)
                {
                    // A hand-over seen while this check ran and not yet taken starts a new check.
                    pending = _newHandover;
                    _newHandover = null;
                    // _running stays true when a hand-over is pending, so a Start between here and
                    // the new task cannot launch a second check.
                    _running = pending != null;
                }

                if (pending != null)
                {
                    // The pending trigger is checked as a new hand-over, with the settle delay
                    // first.
                    Task.Run(() => CheckUntilNormal(pending, true));
                }
            }
        }

        private static string TakeNewHandover()
        {
            // Returns and clears the pending hand-over in one locked step, so no trigger is taken
            // twice.
            lock (Gate)
            {
                string handover = _newHandover;
                _newHandover = null;
                return handover;
            }
        }

        // Waits up to HelperAllowance for a reset this check has asked for to make the state normal.
        private static async Task<bool> HelperPutItRight()
        {
            // Reads every 5 seconds for up to about 30 seconds, about six readings; a failed
            // reading counts as not normal.
            var waited = Stopwatch.StartNew();

            while (waited.Elapsed < HelperAllowance)
            {
                await Task.Delay(HelperRecheckInterval).ConfigureAwait(false);

                int services;
                int monitors;
                bool normal;
                string found;
                if (TryRead(out services, out monitors, out normal, out found) && normal)
                {
                    Log.InfoFormat("KinectService - one service in this session {0:0} s after the reset request, the helper reset the runtime: {1}",
                                   waited.Elapsed.TotalSeconds, found);
                    return true;
                }
            }

            Log.ErrorFormat("KinectService - still not one service in this session {0:0} s after the reset request, the helper did not reset the runtime",
                            waited.Elapsed.TotalSeconds);
            return false;
        }

        private static void RequestReset(string found)
        {
            KinectResetHelper.Request("runtime stuck: " + found);
        }

        private static bool TryRead(out int services, out int monitors, out bool normal, out string found)
        {
            // Every output is set first so that the values are defined when the reading throws.
            services = 0;
            monitors = 0;
            normal = false;
            found = "";

            try
            {
                // This process's session is the one the service must run in.
                int ourSession = Process.GetCurrentProcess().SessionId;

                using (var searcher = new ManagementObjectSearcher(ProcessQuery))
                using (var results = searcher.Get())
                {
                    var processes = results.Cast<ManagementBaseObject>()
                                           .Select(p => new {
                                                        Name = (string)p["Name"],
                                                        Pid = Convert.ToInt32(p["ProcessId"]),
                                                        Parent = Convert.ToInt32(p["ParentProcessId"]),
                                                        Session = Convert.ToInt32(p["SessionId"])
                                                    })
                                           .ToList();

                    var monitorPids = processes.Where(p => p.Name.Equals(MonitorName, StringComparison.OrdinalIgnoreCase))
                                               .Select(p => p.Pid)
                                               .ToList();
                    monitors = monitorPids.Count;

                    var all = processes.Where(p => p.Name.Equals(ServiceName, StringComparison.OrdinalIgnoreCase)).ToList();
                    services = all.Count;

                    // For example, with this process in session 2, one service in session 2 whose
                    // parent pid 1234 is a running monitor is normal, but the same service in
                    // session 1, or two services, is not. The monitor's own session is not
                    // checked.
                    normal = services == 1 && all[0].Session == ourSession && monitorPids.Contains(all[0].Parent);

                    // Log text such as "monitor pid 1234; service pid 5678, session 2, account
                    // none, parent 1234 (the running monitor)".
                    found = (monitors > 0 ? "monitor pid " + string.Join(", ", monitorPids) : "no monitor running")
                          + "; "
                          + (services == 0 ? "no service running" :
                             string.Join("; ", all.Select(s => string.Format("service pid {0}, session {1}, account {2}, ",
                                                                             s.Pid, s.Session, OtherSessionInstances.GetSessionAccount(s.Session) ?? "none")
                                                              + string.Format("parent {0} ", s.Parent)
                                                              + (monitorPids.Contains(s.Parent)
                                                                     ? "(the running monitor)"
                                                                     : "(not the running monitor)"))));
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any WMI or conversion error makes the reading fail; callers treat that as no
                // state reported.
                Log.WarnFormat("KinectService - check failed: {0}", ex.Message);
                return false;
            }
        }
    }
}

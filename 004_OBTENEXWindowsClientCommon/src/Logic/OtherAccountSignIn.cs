/*
 * Polls the Windows Terminal Services session list on a one-shot timer that is restarted at the
 * end of each tick, unless the tick has handed an account to the quit action. Each tick uses
 * FindActiveOtherAccount, which looks for an active session belonging to someone else through
 * ListSessions. ListSessions reads the native session array, and GetSessionAccount supplies each
 * session's account. Repeated log lines are suppressed through two static fields that remember the
 * last reading and the last error. Describe turns the same session list, plus a policy registry
 * value, into diagnostic text and never throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Microsoft.Win32;


namespace OBTENEX.Windows.ClientCommon.Logic
{
    // Watches for another Windows account that is active at the console while this session is not,
    // and hands it to the caller's quit action.
    public static class OtherAccountSignIn
    {
        // How often the sessions are read.
        public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);

        private static readonly ILog Log = LogManager.GetLogger(typeof(OtherAccountSignIn));

        /// <summary>
        /// AutoReset is off and the timer is restarted only at the end of a tick, so ticks never
        /// overlap.
        /// </summary>
        private static System.Timers.Timer _timer;
        /// <summary>
        /// The last logged reading, compared with each new one.
        /// </summary>
        private static string _lastSeen;
        /// <summary>
        /// The last logged error message; null when no error is outstanding.
        /// </summary>
        private static string _lastError;

        public static readonly TimeSpan QuitDeadline = TimeSpan.FromSeconds(10);

        // Reads the sessions every PollInterval and calls quit with the other account once one is found.
        // The timer is not started again after quit has been called.
        public static void QuitWhenDetected(Action<string> quit)
        {
            Log.InfoFormat("OtherAccountSignIn - watching for another Windows account at the console, every {0} s",
                           PollInterval.TotalSeconds);

            _timer = new System.Timers.Timer(PollInterval.TotalMilliseconds) { AutoReset = false };
            _timer.Elapsed += (sender, e) =>
            {
                try
                {
                    bool atConsole;
                    string other = FindActiveOtherAccount(out atConsole);
                    LogWhenChanged(atConsole ? "this session is at the console"
                                  : other == null ? "this session is not at the console, nobody else is signed in there"
                                  : "account " + other + " is at the console");

                    if (other != null)
                    {
                        // If quit throws, the catch block logs the error and the timer is started
                        // again, so quit can be called on a later tick.
                        quit(other);
                        return;
                    }

                    // The first successful tick after an error logs the recovery once and clears
                    // the error.
                    if (_lastError != null)
                    {
                        Log.Info("OtherAccountSignIn - the check works again");
                        _lastError = null;
                    }
                }
                catch (Exception ex)
                {
                    // Logged once per distinct message; the check is tried again either way.
                    if (ex.Message != _lastError)
                    {
                        Log.ErrorFormat("OtherAccountSignIn - check or quit failed, trying again every {0} s, not logged again until it changes: {1}",
                                        PollInterval.TotalSeconds, ex);
                        _lastError = ex.Message;
                    }
                }
                // Reached after a tick with no other account and after any exception.
                _timer.Start();
            };
            _timer.Start();
        }

        // Logs a reading only when it differs from the previous one.
        private static void LogWhenChanged(string seen)
        {
            if (seen == _lastSeen)
            {
                return;
            }

            Log.InfoFormat("OtherAccountSignIn - {0}", seen);
            _lastSeen = seen;
        }

        // The account of the first active session when this session is not active; atConsole tells
        // whether this session is the active one.
        public static string FindActiveOtherAccount(out bool atConsole)
        {
            // Sessions are scanned in list order. Meeting our own active session returns null at
            // once, even if another active session came earlier.
            atConsole = false;
            int ourSession = System.Diagnostics.Process.GetCurrentProcess().SessionId;
            string otherAccount = null;

            foreach (Session session in ListSessions())
            {
                if (session.State != WindowsDllImport.WtsConnectState.Active)
                {
                    continue;
                }

                if (session.Id == ourSession)
                {
                    atConsole = true;
                    return null;
                }

                // A null account does not stop the scan, so a later active session with an account
                // can still be returned.
                otherAccount = otherAccount ?? session.Account;
            }

            return otherAccount;
        }

        public static List<Session> ListSessions()
        {
            IntPtr buffer = IntPtr.Zero;
            var sessions = new List<Session>();

            try
            {
                uint count;

                // Zero selects the local server; the reserved argument must be 0 and the version
                // must be 1. On failure, Win32Exception takes the last Win32 error.
                if (!WindowsDllImport.WTSEnumerateSessions(IntPtr.Zero, 0, 1, out buffer, out count))
                {
                    throw new System.ComponentModel.Win32Exception();
                }

                // The buffer holds count contiguous structures, so entry i starts i times the
                // structure size past the buffer.
                int entrySize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(WindowsDllImport.WtsSessionInfo));

                for (int index = 0; index < (int)count; index++)
                {
                    var info = (WindowsDllImport.WtsSessionInfo)System.Runtime.InteropServices
                        .Marshal.PtrToStructure(buffer + (index * entrySize), typeof(WindowsDllImport.WtsSessionInfo));
                    sessions.Add(new Session { Id = info.SessionId, State = info.State, Account = OtherSessionInstances.GetSessionAccount(info.SessionId) });
                }
            }
            finally
            {
                // Freed even if marshalling throws; the buffer stays zero when enumeration
                // allocated nothing.
                if (buffer != IntPtr.Zero)
                {
                    WindowsDllImport.WTSFreeMemory(buffer);
                }
            }

            return sessions;
        }

        // The sessions, whether this session is remote, and whether fast user switching is hidden by policy.
        public static string Describe()
        {
            try
            {
                int ourSession = System.Diagnostics.Process.GetCurrentProcess().SessionId;
                string sessions = string.Join("; ", ListSessions().Select(s =>
                    string.Format("{0} {1}{2}{3}", s.Id, s.State, s.Account != null ? " " + s.Account : "",
                                  s.Id == ourSession ? " (ours)" : "")));
                // Registry.GetValue returns the default 0 when the value is missing and null when
                // the key is missing; the ?? covers the null case.
                bool hideFriendlyUi = Convert.ToInt32(Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System",
                    "HideFastUserSwitching", 0) ?? 0) != 0;

                // SystemInformation.TerminalServerSession is true when this process runs in a
                // remote session.
                return string.Format("sessions: {0} | this session is remote: {1} | fast user switching hidden by policy: {2}",
                                     sessions, System.Windows.Forms.SystemInformation.TerminalServerSession, hideFriendlyUi);
            }
            catch (Exception ex)
            {
                return "could not be read: " + ex.Message;
            }
        }

        /// <summary>
        /// One enumerated session; Account is null when GetSessionAccount returns null for it.
        /// </summary>
        public struct Session
        {
            public int Id;
            public WindowsDllImport.WtsConnectState State;
            public string Account;
        }
    }
}

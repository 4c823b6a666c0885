using System;
using System.Diagnostics;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    /// <summary>
    /// Writes to the Windows Application event log, for what cannot go to the log file. Like the
    /// keep-alive program, it uses the existing "Application" source, since creating a source of
    /// its own needs administrative rights.
    /// </summary>
    public static class WindowsEventLog
    {
        private const string EventLogSource = "Application";

        private const int EventID = 9999;

        public static void Warn(string message)
        {
            try
            {
                EventLog.WriteEntry(EventLogSource, message, EventLogEntryType.Warning, EventID);
            }
            catch (Exception ex)
            {
                // The event log is the last place left to report to, so a failure here is only
                // written to the console.
                Console.Error.WriteLine("Could not write to the Windows event log: " + ex.Message + " | " + message);
            }
        }
    }
}

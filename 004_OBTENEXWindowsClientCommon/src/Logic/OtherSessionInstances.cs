using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    /// <summary>
    /// Tells the processes of other Windows sessions (another account signed in on the same machine)
    /// from this session's own, so that the launcher leaves another account's game and sensor
    /// service alone.
    /// </summary>
    public static class OtherSessionInstances
    {
        // WTS_CURRENT_SERVER_HANDLE: the sessions of this machine.
        private static readonly IntPtr LocalServer = IntPtr.Zero;

        public static bool IsInAnotherSession(Process process)
        {
            return process.SessionId != Process.GetCurrentProcess().SessionId;
        }

        // The account signed in to the session, as "DOMAIN\user"; null when nobody is signed in to it
        // or it cannot be read.
        public static string GetSessionAccount(int sessionId)
        {
            string user = QuerySessionString(sessionId, WindowsDllImport.WtsInfoClass.UserName);
            if (string.IsNullOrEmpty(user))
            {
                return null;
            }

            string domain = QuerySessionString(sessionId, WindowsDllImport.WtsInfoClass.DomainName);
            return string.IsNullOrEmpty(domain) ? user : domain + "\\" + user;
        }

        private static string QuerySessionString(int sessionId, WindowsDllImport.WtsInfoClass infoClass)
        {
            IntPtr buffer = IntPtr.Zero;
            try
            {
                uint bytes;
                if (!WindowsDllImport.WTSQuerySessionInformation(LocalServer, sessionId, infoClass, out buffer, out bytes))
                {
                    return null;
                }

                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    WindowsDllImport.WTSFreeMemory(buffer);
                }
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using OBTENEX.Windows.ClientCommon.Logic;
using log4net;

namespace OBTENEX.Windows.ClientCommon.AppCommunication
{
    /// <summary>
    /// A Windows job object that ends every process added to it when the launcher's process ends,
    /// however it ends, so that a crashed launcher leaves no game running. The job's handle is held
    /// for the life of the process and closed by Windows when it exits.
    /// </summary>
    public static class KillOnCloseJob
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(KillOnCloseJob));

        private static readonly object Sync = new object();
        private static IntPtr _job = IntPtr.Zero;

        // A failure is logged and not thrown: the process has already started and keeps running.
        public static void Add(Process process)
        {
            try
            {
                lock (Sync)
                {
                    if (_job == IntPtr.Zero)
                    {
                        _job = CreateJob();
                    }

                    if (!WindowsDllImport.AssignProcessToJobObject(_job, process.Handle))
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }
                }

                Log.InfoFormat("KillOnCloseJob - process {0} ends when this app ends", process.Id);
            }
            catch (Exception e)
            {
                Log.WarnFormat("KillOnCloseJob - process {0} could not be tied to this app, it may outlive it: {1}",
                               process.Id, e.Message);
            }
        }

        private static IntPtr CreateJob()
        {
            IntPtr job = WindowsDllImport.CreateJobObject(IntPtr.Zero, null);
            if (job == IntPtr.Zero)
            {
                throw new System.ComponentModel.Win32Exception();
            }

            var info = new WindowsDllImport.JobObjectExtendedLimitInformation();
            info.BasicLimitInformation.LimitFlags = WindowsDllImport.JobObjectLimitKillOnJobClose;

            if (!WindowsDllImport.SetInformationJobObject(job, WindowsDllImport.JobObjectExtendedLimitInformationClass,
                                                          ref info, (uint)Marshal.SizeOf(info)))
            {
                throw new System.ComponentModel.Win32Exception();
            }

            return job;
        }
    }
}

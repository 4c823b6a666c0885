/*
 * Writes diagnostic lines to the log at startup: build, version, saved usernames and session
 * details, then the Windows sign-in and Kinect reset helper descriptions, then one line of
 * hardware and OS specs. Each spec comes from a private helper that queries the environment, the
 * registry, WMI or Windows Forms and joins the results into a comma-separated string. Everything
 * runs inside one try block, so a failing helper stops the lines after it but never lets the
 * exception escape.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using log4net;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    public class InfoLogger
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InfoLogger));

        public void LogStartupInfo()
        {
            try
            {
                var currentProcess = Process.GetCurrentProcess();

                Log.InfoFormat("Starting [Build: {0}] [Version:{1}] [Uid: {2}] [Users: {3}] [Windows: {4} | session {5} | pid {6}]", DebugUtils.BuildTimestamp, AppSettings.Version, DebugUtils.UniqueID, UserManager.GetSavedUsersInfoString(), Environment.UserName, currentProcess.SessionId, currentProcess.Id);
                Log.InfoFormat("Windows login - {0}", OtherAccountSignIn.Describe());
                // The Kinect line is written only when the app is not running as TelmeVia.
                if (!AppSettings.IsTelmeVia)
                {
                    Log.InfoFormat("Kinect reset helper - {0}", KinectResetHelper.Describe());
                }
                // All helpers run before the line is formatted, so one failing query suppresses
                // the whole specs line.
                Log.InfoFormat("SystemSpecs - OS: {0} | Installed .NET: {1} | CPU: {2} | GPU: {3} | RAM: {4} | Screens: {5} | Video Input: {6} | Drives: {7}", GetOperatingSystemVersion(), GetHighestInstalledFrameworkVersion(), GetCPUInfo(), GetGPUInfo(), GetRAMInfo(), GetScreenInfo(), GetVideoInputDevices(), GetDriveInfo());
            }
            catch (Exception ex)
            {
                Log.Error("Problem logging system specs", ex);
            }
        }

        private static string GetOperatingSystemVersion()
        {
            return Environment.OSVersion.ToString();
        }

        /// <summary>
        /// Reads the Release value under the .NET Framework 4 Full setup key and maps it to a
        /// version name; a missing value counts as zero.
        /// </summary>
        private static string GetHighestInstalledFrameworkVersion()
        {
            using(Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full"))
            {
                if (ndpKey != null)
                {
                    var releaseKey = (int) (ndpKey.GetValue("Release") ?? default(int));

                    // Thresholds are checked from highest to lowest, so the first one met names
                    // the newest version the key reaches; versions below 4.6 also log a warning.
                    if (releaseKey >= 528040)
                        return "4.8 or later";
                    if (releaseKey >= 461808)
                        return "4.7.2";
                    if (releaseKey >= 461308)
                        return "4.7.1";
                    if (releaseKey >= 460798)
                        return "4.7";
                    if (releaseKey >= 394802)
                        return "4.6.2";
                    if (releaseKey >= 394254)
                        return "4.6.1";
                    if (releaseKey >= 393295)
                        return "4.6";
                    if (releaseKey >= 379893)
                    {
                        LogUnsupportedVersionWarning("4.5.2");
                        return "4.5.2";
                    }
                    if (releaseKey >= 378675)
                    {
                        LogUnsupportedVersionWarning("4.5.1");
                        return "4.5.1";
                    }
                    if (releaseKey >= 378389)
                    {
                        LogUnsupportedVersionWarning("4.5");
                        return "4.5";
                    }
                    
                    // A value below every threshold, including the zero used for a missing Release
                    // value, is reported as invalid together with the raw number.
                    var keyValString = $"[Invalid: {releaseKey}]";
                    LogUnsupportedVersionWarning(keyValString);
                    return keyValString;
                }

                // With no key at all, no 4.5-or-later Framework is registered, and the same text
                // is both logged and returned.
                LogUnsupportedVersionWarning(
                    "[No .NET >4.5 key. (This method may need to be updated for .NET Core or .NET >5)]");
            
                return "[No .NET >4.5 key. (This method may need to be updated for .NET Core or .NET >5)]";
            }
        }

        private static void LogUnsupportedVersionWarning(string info) => Log.WarnFormat("Unsupported .NET version: {0}", info);

        private static string GetGPUInfo()
        {
            var info = "";
            // Names are joined with commas; a null Name appends nothing but its separator, if one
            // is due.
            var searcher = new ManagementObjectSearcher("select * from Win32_VideoController");
            foreach (var item in searcher.Get())
            {
                if (!string.IsNullOrEmpty(info))
                    info += ", ";
                info += item["Name"]?.ToString();
            }
            return info;
        }

        /// <summary>
        /// Each drive contributes its name and type. Label, format and sizes are read only when
        /// IsReady, because those properties throw on drives that are not ready, such as an empty
        /// optical drive.
        /// </summary>
        private static string GetDriveInfo()
        {
            var info = "";
            var drives = System.IO.DriveInfo.GetDrives();

            foreach (System.IO.DriveInfo drive in drives)
            {
                if (!string.IsNullOrEmpty(info))
                    info += ", ";
                info += drive.Name;

                info += " " + drive.DriveType.ToString();

                if (drive.IsReady)
                {
                    if(!string.IsNullOrEmpty(drive.VolumeLabel))
                        info += " \"" + drive.VolumeLabel + "\"";
                    
                    info += "  " + drive.DriveFormat;

                    info += "  " + SizeSuffix(drive.AvailableFreeSpace) + " available of";
                    info += "  " + SizeSuffix(drive.TotalSize);
                }
            }
            return info;
        }

        /// <summary>
        /// Scales a byte count by powers of 1024 and prints one decimal. For example, 1536 gives
        /// Log(1536, 1024) ≈ 1.06, so mag is 1, and 1536 / 1024 shows as "1.5 KB".
        /// </summary>
        private static string SizeSuffix(long value)
        {
            // https://stackoverflow.com/a/14488941
            string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            // A negative value is formatted as its magnitude with a minus sign. Zero is handled
            // before Math.Log, which would give negative infinity for it.
            if (value < 0) { return "-" + SizeSuffix(-value); }
            if (value == 0) { return "0.0 bytes"; }
            int mag = (int)Math.Log(value, 1024);
            // Shifting 1 left by mag * 10 bits equals 1024 to the power of mag.
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));
            return $"{adjustedSize:n1} {SizeSuffixes[mag]}";
        }

        private static string GetCPUInfo()
        {
            var info = "";
            var searcher = new ManagementObjectSearcher("select * from Win32_Processor");
            foreach (var item in searcher.Get())
            {
                if (!string.IsNullOrEmpty(info))
                    info += ", ";
                info += item["Name"]?.ToString();
            }
            return info;
        }

        private static string GetScreenInfo()
        {
            // https://stackoverflow.com/a/2344506
            var info = "";
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (!string.IsNullOrEmpty(info))
                    info += ", ";

                // WorkingArea excludes taskbars and docked toolbars, so the sizes may be smaller
                // than the display resolution.
                info += screen.DeviceName + ": " + screen.WorkingArea.Width.ToString() + "x" + screen.WorkingArea.Height.ToString();
            }
            return info;
        }

        private static string GetRAMInfo()
        {
            //http://stackoverflow.com/questions/11985557/detect-installed-ram-size-using-c-sharp
            var info = "";
            var ObjSearcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem"));
            foreach (ManagementObject objMgmt in ObjSearcher.Get())
            {
                // TotalVisibleMemorySize is in kilobytes, so dividing by 1048576 gives gigabytes;
                // for example, 16777216 KB becomes 16 GB, rounded to two decimals.
                var RAM = (UInt64)objMgmt["TotalVisibleMemorySize"];
                info += String.Format("{0} GB", Math.Round(RAM / 1048576.0, 2));
            }
            return info;
        }

        private static string GetVideoInputDevices()
        {
            var info = "";
            // Cameras and imaging devices are found by their Plug and Play class.
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE PNPClass = 'Camera' OR PNPClass = 'Image'");
            foreach (var item in searcher.Get())
            {
                if (!string.IsNullOrEmpty(info))
                    info += ", ";
                info += item["Name"]?.ToString();
            }
            return info;
        }
    }
}

/*
 * Computes three diagnostic strings once, when the class is first used: a build timestamp read
 * from a file, an environment label derived from the configured portal URL, and an identifier
 * taken from the first network interface's physical address. They are read-only static fields, so
 * AppSettings must already hold the portal URL and the current directory must point at the build
 * date file before anything touches this class. StartupHelper.Initialize sets up both the
 * directory and the settings.
 */
using log4net;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    public static class DebugUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DebugUtils));

        /// <summary>
        /// Static fields initialize in declaration order, and each helper runs exactly once per
        /// process.
        /// </summary>
        public static readonly string BuildTimestamp = RetrieveBuildDateString();
        public static readonly string BuildEnvironment = DetermineBuildEnvironment();
        public static readonly string UniqueID = DetermineUniqueID();

        private const string PortalQaUrl = "https://portalqa.example/";
        private const string PortalLiveUrl = "https://portal.example/";
        private const string TelmeViaQaUrl = "https://fitqa.example/";
        private const string TelmeViaLiveUrl = "https://fitweb.example/";
        private const string TelmeViaSyrivioQaUrl = "https://rctqa.example/";
        private const string TelmeViaSyrivioLiveUrl = "https://rctlive.example/";

        /// <summary>
        /// Known portal addresses map to a short label, and any other URL is returned unchanged as
        /// its own label.
        /// </summary>
        private static string DetermineBuildEnvironment()
            => AppSettings.PortalUrl switch
            {
                PortalQaUrl => "QA",
                PortalLiveUrl => "LIVE",
                TelmeViaQaUrl => "QA",
                TelmeViaLiveUrl => "LIVE",
                TelmeViaSyrivioQaUrl => "QA_SYRIVIO",
                TelmeViaSyrivioLiveUrl => "LIVE_SYRIVIO",
                _ => AppSettings.PortalUrl
            };


        private static string DetermineUniqueID()
        {
            // Takes whichever interface the system lists first, so the result depends on adapter
            // order. PhysicalAddress.ToString gives the address as hex digits without separators.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault();
            if (networkInterface == null)
                return "MissingNetworkInterface";
            
            return networkInterface.GetPhysicalAddress().ToString();
        }

        private static string RetrieveBuildDateString() => FormatDateIntoString(ExtractDateTimeFromResource());

        private static DateTime ExtractDateTimeFromResource()
        {
            string dateString;
            try
            {
                // The path is relative to the current directory, which StartupHelper sets to the
                // executable's folder.
                dateString = File.ReadAllText(Directory.GetCurrentDirectory() + "/" + Properties.Resources.BuildDateFileLocation);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get build date", ex);
                // On any read failure the default DateTime (year 1) is formatted and parsed back,
                // so a timestamp is still produced instead of an exception.
                dateString = default(DateTime).ToString(CultureInfo.InvariantCulture);
            }
            return DateTime.Parse(dateString);
        }

        /// <summary>
        /// Produces year.month.day-hour:minute, with month, day, hour and minute padded to two
        /// digits; seconds are dropped.
        /// </summary>
        private static string FormatDateIntoString(DateTime t) =>
            string.Format("{0}.{1:D2}.{2:D2}-{3:D2}:{4:D2}", t.Date.Year, t.Date.Month, t.Date.Day, t.TimeOfDay.Hours, t.TimeOfDay.Minutes);
    }
}

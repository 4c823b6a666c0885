using System;
using System.Linq;
using System.ServiceProcess;
using log4net;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    // Asks the reset helper, a Windows service installed beside the launcher with the rights to
    // restart the sensor runtime, to reset it. The helper is sent at most one request per
    // RequestInterval; a request inside that time is only logged.
    public static class KinectResetHelper
    {
        public const string ServiceName = "KinectResetHelper";

        // The service's own command that asks for the reset (Windows leaves 128 to 255 to services).
        private const int ResetCommand = 128;

        // The shortest time between two requests sent to the helper.
        public static readonly TimeSpan RequestInterval = TimeSpan.FromSeconds(60);

        private static readonly ILog Log = LogManager.GetLogger(typeof(KinectResetHelper));
        private static readonly object Gate = new object();
        private static DateTime? _lastRequestUtc;

        public static void Request(string reason)
        {
            lock (Gate)
            {
                DateTime now = DateTime.UtcNow;
                if (_lastRequestUtc.HasValue && now - _lastRequestUtc.Value < RequestInterval)
                {
                    Log.InfoFormat("Kinect reset helper - not asked again {0:0} s after the last request: {1}",
                                   (now - _lastRequestUtc.Value).TotalSeconds, reason);
                    return;
                }

                _lastRequestUtc = now;
            }

            try
            {
                using (var service = new ServiceController(ServiceName))
                {
                    service.ExecuteCommand(ResetCommand);
                }

                Log.InfoFormat("Kinect reset helper - asked to reset the runtime: {0}", reason);
            }
            catch (Exception ex)
            {
                Log.WarnFormat("Kinect reset helper - could not be asked to reset the runtime ({0}): {1}", reason, ex.Message);
            }
        }

        // Whether the helper service is installed; null when the services cannot be read.
        public static bool? IsInstalled()
        {
            try
            {
                return ServiceController.GetServices().Any(s => s.ServiceName.Equals(ServiceName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Log.WarnFormat("Kinect reset helper - installed services could not be read: {0}", ex.Message);
                return null;
            }
        }

        public static string Describe()
        {
            try
            {
                var service = ServiceController.GetServices()
                                               .FirstOrDefault(s => s.ServiceName.Equals(ServiceName, StringComparison.OrdinalIgnoreCase));
                if (service == null)
                {
                    return "service " + ServiceName + " not installed";
                }

                using (service)
                {
                    return "service " + ServiceName + " installed, " + service.Status;
                }
            }
            catch (Exception ex)
            {
                return "could not be read: " + ex.Message;
            }
        }
    }
}

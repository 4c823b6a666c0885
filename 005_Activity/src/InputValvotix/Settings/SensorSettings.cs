using InputValvotix.MoveNet;

namespace InputValvotix.Settings
{
    /// <summary>
    /// Sensor settings as the settings panel reads them.
    /// </summary>
    public static class SensorSettings
    {
        /// <summary>
        /// The start-up states of a sensor, as its Status reports them.
        /// </summary>
        public static class InitializationStatus
        {
            public const Sensor.SensorStatus Error = Sensor.SensorStatus.Error;
        }
    }
}

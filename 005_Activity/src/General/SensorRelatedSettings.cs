/*
 * Switches the sensor and related device settings to match the active scene. A fixed list of scene
 * names decides whether a scene needs the sensor. SetSensorStateAndSettings then starts or stops
 * capture, toggles sensor updates, picks the graphics mode, sets the screen sleep timeout and sets
 * black bars. The sleep timeout also depends on a keep-awake flag set through SetAIAgentKeepAwake,
 * which stays in effect across later calls.
 */
using General.Globals;
using InputValvotix;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace General
{
    public static class SensorRelatedSettings
    {
        /// <summary>
        /// Kept so that both sleep-timeout setters can combine it with the scene's own need to stay
        /// awake.
        /// </summary>
        private static bool _aiAgentKeepAwake;
        
        private static Performance.AdaptiveResolution AdaptiveResolution => Singleton<GlobalBehaviours.GlobalBehaviour>
                                                                .Instance
                                                                .AdaptiveResolution;
        private static string ActiveSceneName => SceneManager.GetActiveScene().name;
        
        public static bool IsActivitySceneAndRequiresSensor(string sceneName)
        {
            switch (sceneName)
            {
                case "BallMazeScene":
                case "BallMazeInputPrototype":
                case "BallMazeObstaclePrototypes":
                case "CyclingScene":
                case "DebugSelect":
                case "RaftingScene":
                case "RockClimbingScene":
                case "SlalomEasyScene":
                case "PickleballScene":
                case "TempleScene":
                case "WalkInputTestScene":
                case "MoveNetPerformanceDebug":
                    return true;
                case "ActivitySelect":
                case "AdminScene":
                case "EntryPoint":
                case "FirstTimeAssessment":
                case "LoginScene":
                case "LoginScene_SYRIVIO":
                case "StartupScene":
                case "InAppPurchaseTest":
                    return false;
                // Unlisted scenes log an error and are treated as not needing the sensor, so
                // capture stops and graphics go to High.
                default:
                    Debug.LogErrorFormat(
                        "Not found, please add scene to activity scene definition list: " +
                        sceneName);
                    return false;
            }
        }

        public static void SetSensorStateAndSettingsForCurrentScene()
        {
            SetSensorStateAndSettings(IsActivitySceneAndRequiresSensor(ActiveSceneName));
        }

        public static void SetSensorStateAndSettings(bool sensorEnabled)
        {
            if (sensorEnabled)
            {
                Singleton<InputManager>.Instance.Sensor.StartCapture();
            }
            else
            {
                Singleton<InputManager>.Instance.Sensor.StopCapture();
            }

            SetSensorUpdateIsEnabled(sensorEnabled);

            // The graphics mode reads the active scene name as well as the flag, so passing true
            // from the login scene still yields High.
            var graphicsMode = GetGraphicsMode(sensorEnabled, ActiveSceneName);
            AdaptiveResolution.SetGraphicsMode(graphicsMode);

            SetDeviceSleepSetting(sensorEnabled);

            SetBlackBarsEnabled(ActiveSceneName);
        }

        public static void SetSensorUpdateIsEnabled(bool isUpdateEnabled)
        {
            Singleton<InputManager>.Instance.Sensor.IsUpdateEnabled = isUpdateEnabled;
        }

        /// <summary>
        /// Example: CyclingScene with the sensor on gives Low; LoginScene or FirstTimeAssessment
        /// give High whatever the flag, as does any scene with the sensor off.
        /// </summary>
        private static Performance.GraphicsMode GetGraphicsMode(bool isSensorEnabled, string scene)
        {
            if (scene == nameof(SceneList.FirstTimeAssessment))
            {
                return Performance.GraphicsMode.High;
            }

            if (scene == nameof(SceneList.LoginScene))
            {
                return Performance.GraphicsMode.High;
            }

            if (isSensorEnabled == false)
            {
                return Performance.GraphicsMode.High;
            }

            return Performance.GraphicsMode.Low;
        }

        public static void SetAIAgentKeepAwake(bool keepAwake)
        {
            _aiAgentKeepAwake = keepAwake;
            // Unlike SetDeviceSleepSetting, this checks the scene list instead of the current
            // sensor flag, so clearing the keep-awake flag still keeps an activity scene awake.
            Screen.sleepTimeout = (_aiAgentKeepAwake || IsActivitySceneAndRequiresSensor(ActiveSceneName))
                                      ? SleepTimeout.NeverSleep
                                      : SleepTimeout.SystemSetting;
        }

        private static void SetDeviceSleepSetting(bool isSensorEnabled)
        {
            Screen.sleepTimeout = (isSensorEnabled || _aiAgentKeepAwake)
                                      ? SleepTimeout.NeverSleep
                                      : SleepTimeout.SystemSetting;
        }

        private static void SetBlackBarsEnabled(string scene)
        {
            var trackingImprovementsDeviceAi = Singleton<InputManager>.Instance.TrackingImprovements;

            // Black bars are left alone when no tracking improvements object exists; otherwise
            // they are off only in the three scenes listed and on everywhere else, non-activity
            // scenes included.
            if (trackingImprovementsDeviceAi != null)
            {
                trackingImprovementsDeviceAi.BlackBarsEnabled = scene switch
                {
                    "CyclingScene" => false,
                    "RaftingScene" => false,
                    "MoveNetPerformanceDebug" => false,
                    _ => true
                };
            }
        }
    }
}

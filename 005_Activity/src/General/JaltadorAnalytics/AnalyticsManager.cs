/*
 * Collects app analytics and sends them to Unity Analytics as custom events tagged with a hashed
 * user id. Screen timing works in pairs: StartTimer sends a screen-start event and adds a key to a
 * dictionary that Update advances every frame, and StopTimer reads the elapsed time, reports it
 * and removes the key. The other public methods each build one event, for device specs, button
 * clicks, finished play sessions or badge upgrades. These events, and the onboarding events sent
 * by OnboardingFunnel, all pass through RecordEvent. It attaches the user id and either records
 * the event at once or queues it until the asynchronous service start in Awake has finished.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using AIAgent;
using Branding;
using Cysharp.Threading.Tasks;
using General.Badges;
using General.Configuration;
using General.Debugging;
using General.Extensions;
using General.Globals;
using General.Save;
using GlobalBehaviours;
using Jaltador.Serializable;
using OBTENEX.Portal.Contract.WCFModels;
using Unity.Services.Analytics;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using UnityEngine;

namespace General.JaltadorAnalytics
{
    /// <summary>
    /// Holds the per-screen timers, a queue of events waiting for initialization, and an optional
    /// console that mirrors sent events for inspection.
    /// </summary>
    public class AnalyticsManager : Singleton<AnalyticsManager>
    {
        /// <summary>
        /// Member names, not numbers, reach the backend: the ScreenName overloads of the timer
        /// methods pass ToString() as the key, so renaming a member changes the sceneName value
        /// that gets recorded.
        /// </summary>
        public enum ScreenName
        {
            Login = 0,
            SignUp = 1,
            TermsOfService = 2,
            AccountSettings = 3,
            SubscriptionPage = 4,
            HomeScreen = 5,
            AccountInfo = 6,
            AssessmentTutorial = 10,
            SitToStandAssessment = 11,
            Questionnaire = 12,
            PositionHelper = 14,
            RPEScreen = 15,
            LoadingScreen = 16,
            TutorialVideo = 17,
            LoginMainView = 18,
            ChooseAvatar = 19,
            AppStoreReview = 20
        }

        /// <summary>
        /// Parameter and event names as they appear in the analytics backend; renaming one sends
        /// new events under a different name than the ones already recorded.
        /// </summary>
        private const string userIdParam = "user_id";
        private const string userType = "UserType";
        private const string sceneName = "sceneName";
        private const string secondsInScreen = "secondsInScreen";
        private const string buttonName = "buttonName";
        private const string Webcam = "Webcam";
        private const string cpuType = "cpuType";
        private const string gpuType = "gpuType";
        private const string ramTotal = "ramTotal";
        private const string screenResolution = "screenResolution";
        private const string screenHeight = "screenHeight";
        private const string screenWidth = "screenWidth";
        private const string playSessionId = "playSessionId";
        private const string TimePlayed = "TimePlayed";
        private const string difficultyLevel = "difficultyLevel";
        private const string moduleType = "moduleType";
        private const string badgeType = "badgeType";
        private const string badgeCategory = "badgeCategory";
        private const string totalTime = "totalTime";
        private const string systemSpecs = "systemSpecs";
        private const string buttonClicked = "buttonClicked";
        private const string SessionResult = "SessionResult";
        private const string badgeEvent = "badgeEvent";
        private const string screenStart = "screenStart";
        private const string timeSpentOnScreen = "timeSpentOnScreen";

        /// <summary>
        /// Maps a timer key to the seconds elapsed since its StartTimer; Update advances every
        /// entry each frame.
        /// </summary>
        private Dictionary<string, float> _timerDictionary = new Dictionary<string, float>();
        /// <summary>
        /// Recording calls made before Awake finishes initializing; ProcessPendingEvents replays
        /// them in arrival order.
        /// </summary>
        private Queue<Action> _pendingEvents = new Queue<Action>();
        private AnalyticsConsole _analyticsConsole;
        /// <summary>
        /// Set only after the services initialize and data collection starts; until then
        /// RecordEvent queues instead of recording.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Lets RecordEvent log a service teardown during quit as a plain message rather than as an
        /// exception.
        /// </summary>
        private bool _isShuttingDown;

        private static readonly byte[] UserIdHashKey = Encoding.UTF8.GetBytes("YOUR_USER_ID_HASH_KEY");

        /// <summary>
        /// The user currently playing, which for a logged-in clinician can differ from the
        /// logged-in user; GetUserType compares the two.
        /// </summary>
        private User User => GlobalBehaviours.Global.UserSettings.PlayingUser;

        /// <summary>
        /// Unity does not await an async void Awake, so the object can receive events before
        /// initialization completes, and those go to the pending queue. On failure the exception is
        /// logged and _isInitialized stays false.
        /// </summary>
        protected override async void Awake()
        {
            try
            {
                await UnityServicesInitializer.Initialize();
                AnalyticsService.Instance.StartDataCollection();
                _isInitialized = true;
                // Runs after the flag is set, so events recorded from here on go straight to the
                // service; this is the only place the queue is drained.
                ProcessPendingEvents();
            }
            catch (Exception ex)
            {
                Debug.LogError($"Unity Services Initialization failed: {ex}");
            }
        }

        private void Update()
        {
            // A new dictionary is built because values cannot be assigned while the same
            // dictionary is being enumerated. Unscaled delta time keeps timers running when
            // Time.timeScale is changed, for example set to 0 for a pause.
            var oldDictionary = new Dictionary<string, float>();
            foreach (KeyValuePair<string, float> value in _timerDictionary)
            {
                oldDictionary.Add(value.Key, value.Value + Time.unscaledDeltaTime);
            }

            _timerDictionary = oldDictionary;
        }

        private void OnApplicationPause(bool paused)
        {
            // Reports the onboarding step in front of the user when the app goes to the
            // background; resuming sends nothing.
            if (paused) OnboardingFunnel.Abandon();
        }

        private void OnApplicationQuit()
        {
            // Abandon runs before the flag is set, while the services are still up; later failures
            // are then treated as shutdown noise.
            OnboardingFunnel.Abandon();
            _isShuttingDown = true;
        }

        private void ProcessPendingEvents()
        {
            while (_pendingEvents.Count > 0)
            {
                // Each queued action calls the service's RecordEvent with the event captured when
                // it was queued.
                _pendingEvents.Dequeue()();
            }
        }

        public void StartTimer(ScreenName screenName)
        {
            // ToString gives the member name, so ScreenName.HomeScreen keys the timer as
            // "HomeScreen".
            StartTimer(screenName.ToString());
        }

        public void StartTimer(string key)
        {
            var log = "New Screen: " + key + Environment.NewLine;
            // The start event is sent before the duplicate check, so a second StartTimer for a
            // running key still reports a screen start.
            SendScreenStartAnalytic(key, log);

            try
            {
                // On a duplicate key, Add throws and the existing entry keeps its elapsed time, so
                // the timer is not restarted.
                _timerDictionary.Add(key, 0);
            }
            catch (ArgumentException ex)
            {
                Debug.LogWarning("Attempt to add " + key + " twice to Analytics. Ensure matching calls to StartTimer and StopTimer:" + Environment.NewLine + ex);
            }
        }

        public void StopTimer(ScreenName screenName)
        {
            StopTimer(screenName.ToString());
        }

        public void StopTimer(string key)
        {
            // An unknown key reads as 0 and is not reported. Rounding goes to the nearest second:
            // 1.4 s becomes 1 and is dropped by the check below, while 1.6 s becomes 2 and is
            // sent.
            var seconds = Mathf.RoundToInt(_timerDictionary.GetValueOrDefault(key));
            var log = $"Screen: {key}{Environment.NewLine}" +
                $"Time: {seconds}s";

            if (seconds > 1)
            {
                SendTimeOnScreen(seconds, key, log);
            }

            // The key is removed even when nothing was sent, so the same screen can be timed
            // again.
            _timerDictionary.Remove(key);
        }

        public void SendUserSpecs()
        {
            // currentResolution is the display's resolution rather than the window's.
            var resolution = Screen.currentResolution;
            var systemSpecsAnalytic = new CustomEvent(systemSpecs)
            {
                { userType, GetUserType() },
                { Webcam, GetWebcamNames() },
                { cpuType, SystemInfo.processorType },
                { gpuType, SystemInfo.graphicsDeviceName },
                { ramTotal, SystemInfo.systemMemorySize },
                { screenResolution, (int) Screen.dpi },
                { screenHeight, resolution.height },
                { screenWidth, resolution.width }
            };
            // systemMemorySize is reported by Unity in megabytes.
            RecordEvent(systemSpecsAnalytic);
        }

        public void SendButtonClickedEvent(string buttonNameValue)
        {
            var buttonClickedAnalytic = new CustomEvent(buttonClicked)
            {
                { userType, GetUserType() },
                { buttonName, buttonNameValue }
            };

            try
            {
                RecordEvent(buttonClickedAnalytic);
                // The console entry is written only if recording returned without throwing.
                if (_analyticsConsole != null) _analyticsConsole.LogAnalyticToConsole("Button Clicked:", buttonNameValue);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Sending analytic failed for button: " + buttonNameValue + Environment.NewLine + e);
            }
        }

        public void SendPlaySessionEvent(WCFHomeResult result)
        {
            // The cast truncates, so a 90.8 s session is sent as 90.
            var playSessionTime = (int)(result.EndTime - result.StartTime).TotalSeconds;
            var userTypeString = GetUserType() ?? "Unknown User Type";
            var playerSessionId = string.IsNullOrEmpty(result.PlaySessionId) ? "Unknown Session Id" : result.PlaySessionId;
            var moduleTypeValue = result.ModuleType.ToString();
            var gameDifficulty = result.Difficulty.ToString();
            var log = $"SessionId: {playerSessionId}{Environment.NewLine}" +
                $"UserType: {userTypeString}{Environment.NewLine}" +
                $"Activity: {moduleTypeValue}{Environment.NewLine}" +
                $"Time: {playSessionTime} seconds {Environment.NewLine}" +
                $"Difficulty: {gameDifficulty}";

            // difficultyLevel carries the Difficulty value itself, while the log uses its string
            // form.
            var playSessionAnalytic = new CustomEvent(SessionResult)
            {
                { userType, userTypeString },
                { playSessionId, playerSessionId },
                { TimePlayed, playSessionTime },
                { difficultyLevel, result.Difficulty },
                { moduleType, moduleTypeValue }
            };

            try
            {
                RecordEvent(playSessionAnalytic);
                LogToConsole("Session Completed:", log);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Sending analytic failed for session: " + result.PlaySessionId + Environment.NewLine + e);
            }
        }

        public void SendBadgeAnalytic(BadgeType nextBadgeType, BadgeCategory badgeCategoryValue, BadgeInfoContainer badge)
        {
            // totalTime is minutes rounded to one decimal, so 12.34 minutes is sent as 12.3.
            var badgeAnalytic = new CustomEvent(badgeEvent)
            {
                { badgeType, nextBadgeType.ToString() },
                { badgeCategory, badgeCategoryValue.ToString() },
                { totalTime, (float)Math.Round(badge.TotalTime.TotalMinutes, 1) }
            };

            try
            {
                RecordEvent(badgeAnalytic);
                LogToConsole("Badge Upgrade Event: ", $"BadgeType = {nextBadgeType}{Environment.NewLine}" +
                    $"Badge Category = {badgeCategoryValue}{Environment.NewLine}" +
                    $"Total Time = {Math.Round(badge.TotalTime.TotalMinutes, 1)}");
            }
            catch (Exception e)
            {
                Debug.LogWarning("Sending analytic failed for upgrade badge event: " + badge.BadgeCategory + Environment.NewLine + e);
            }
        }

        private void SendScreenStartAnalytic(string screenNameValue, string log)
        {
            var screenStartAnalytic = new CustomEvent(screenStart)
            {
                { sceneName, screenNameValue }
            };

            // The console is written before recording, so it shows the screen start even when
            // recording is queued or dropped.
            LogToConsole("Screen Start", log);
            RecordEvent(screenStartAnalytic);
        }

        private void SendTimeOnScreen(int seconds, string screenNameValue, string log)
        {
            // The user type is attached only when both the settings object and a playing user
            // exist; otherwise the event is built without it.
            if (GlobalBehaviours.Global.HasUserSettings && User != null)
            {
                //Send analytics with the user type, if one exists. Otherwise default to anonymous.
                var userTypeValue = GetUserType();

                var timeOnScreenAnalytic = new CustomEvent(timeSpentOnScreen)
                {
                    { userType, userTypeValue },
                    { secondsInScreen, seconds },
                    { sceneName, screenNameValue }
                };
                if (seconds != 0)
                {
                    try
                    {
                        RecordEvent(timeOnScreenAnalytic);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Sending analytic failed for screen: " + screenNameValue + Environment.NewLine + e);
                    }

                    LogToConsole("Time Analytics", log);
                }
                else Debug.LogWarning($"Only spent {seconds} at {screenNameValue} so it will not be included in the analytics.{Environment.NewLine}"
                    + $"This can be caused by an Analytics Timer prefab appearing in a scene and enabling/disabling very quickly at the start of a scene.");
            }
            else
            {
                Debug.Log("No username. Sending anonymous data instead");

                var timeOnScreenAnalytic = new CustomEvent(timeSpentOnScreen)
                {
                    { secondsInScreen, seconds },
                    { sceneName, screenNameValue }
                };
                // RecordEvent returns early for custom events when there are no user settings, so
                // this event is recorded only when settings exist but the playing user is null.
                RecordEvent(timeOnScreenAnalytic);
            }
        }

        public void RecordEvent(Unity.Services.Analytics.Event analyticsEvent)
        {
            // No settings, no playing user or an ID below 0 all give "anonymous".
            var user = GlobalBehaviours.Global.HasUserSettings ? User : null;
            var userId = user != null && user.ID >= 0 ? HashUserId(user.ID) : "anonymous";

            switch (analyticsEvent)
            {
                // Onboarding events are never dropped for a missing user and carry "anonymous"
                // instead, so funnel steps from before login still arrive.
                case OnboardingEvent onboardingEvent:
                    onboardingEvent.SetUserId(userId);
                    break;
                case CustomEvent customEvent:
                    // Custom events are dropped when there are no user settings; any other Event
                    // subtype is dropped by the default case.
                    if (GlobalBehaviours.Global.HasUserSettings) customEvent[userIdParam] = userId;
                    else return;
                    break;
                default:
                    return;
            }

            // This catches exceptions from the direct call or from enqueueing. Exceptions thrown
            // later, when a queued action is replayed, surface in Awake's catch instead.
            try
            {
                if (_isInitialized)
                {
                    AnalyticsService.Instance.RecordEvent(analyticsEvent);
                }
                else
                {
                    // Queue the event to be recorded after initialization
                    _pendingEvents.Enqueue(() => 
                    {
                        AnalyticsService.Instance.RecordEvent(analyticsEvent);
                    });
                }
            }
            catch (ServicesInitializationException sie)
            {
                if (_isShuttingDown) Debug.Log("Skipping analytics event — services torn down during shutdown: " + sie.Message);
                else Debug.LogException(sie);
            }
            catch (Exception e)
            {
                var message = _isInitialized ? "Failed to record analytics event" : "Failed to enqueue analytics event";
                Debug.LogWarning($"{message}: {e}");
            }
        }

        private static string HashUserId(int id)
        {
            // A keyed HMAC-SHA256 of the ID's decimal text; the same ID always gives the same
            // output, so a user's events can be linked without sending the raw ID.
            using var hmac = new HMACSHA256(UserIdHashKey);
            var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(id.ToString()));
            // Keeps the first 8 of the 32 hash bytes. BitConverter gives pairs joined by dashes,
            // for example "AB-CD-…", and removing the dashes and lowercasing leaves 16 hex
            // characters.
            return BitConverter.ToString(hash, 0, 8).Replace("-", "").ToLowerInvariant();
        }

        private string GetWebcamNames()
        {
            var webcamDevices = WebCamTexture.devices;
            var allWebCams = "";

            foreach (var webcamDevice in webcamDevices)
            {
                // Each name is prefixed with ", ", so two cameras named A and B give ", A, B", and
                // no cameras give an empty string.
                allWebCams += ", " + webcamDevice.name;
            }

            return allWebCams;
        }

        private string GetUserType()
        {
            // Only a logged-in clinician can produce the clinician labels: playing as a clinician
            // gives "Clinician as Clinician" and playing as a patient gives "Clinician as
            // Patient". Every other combination gives "Patient as Patient".
            var result =
                GlobalBehaviours.Global.UserSettings.LoggedInUser.Type ==
                UserType.Clinician ? (GlobalBehaviours.Global.UserSettings.PlayingUser.Type == UserType.Clinician ? "Clinician as Clinician" : GlobalBehaviours.Global.UserSettings.PlayingUser.Type == UserType.Patient ? "Clinician as Patient" : "Patient as Patient") : "Patient as Patient";

            // The BraleRix brand gets a suffix so its users can be separated in the same dataset.
            return DebugUtils.Brand == Branding.Brand.BraleRix ? result + " SYRIVIO" : result;
        }

        public void SetAnalyticsConsole(AnalyticsConsole console)
        {
            // Passing null turns console mirroring off, since both logging paths check for null
            // before writing.
            _analyticsConsole = console;
        }

        private void LogToConsole(string header, string content)
        {
            if (_analyticsConsole != null) _analyticsConsole.LogAnalyticToConsole(header, content);
        }

        //Stub method to force the class to initialize on the first screen
        public static void InitializeAtAppStartup() { _ = Instance; }
    }
}

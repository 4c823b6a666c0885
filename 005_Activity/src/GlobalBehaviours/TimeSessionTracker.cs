/*
 * Measures how long the user stays in each scene and queues that span to PortalService as a time
 * session. Active-scene changes close the previous session and open one for the next scene. Idle
 * events close the session early, with its end time moved back by the idle duration, and resume
 * events reopen it for the same scene. The shared state is the session start time, current scene
 * and logged-in user ID. A null start time means no session is open, and every send clears it.
 */
using System;
using System.Collections.Generic;
using General;
using General.Debugging;
using General.Globals;
using UnityEngine;
using UnityEngine.SceneManagement;
using WCF;

namespace GlobalBehaviours
{
    /// <summary>
    /// Client identifies when the user moves to a new scene and sends a message identifying how long they were in the last scene when they start a new one
    /// If they were in a scene on the ignore list then no message is sent
    /// </summary>
    public class TimeSessionTracker : MonoBehaviour
    {
        private void Awake()
        {
            // These subscriptions assume GlobalBehaviour and its IdleTimer already exist when this
            // Awake runs.
            SceneManager.activeSceneChanged += SceneChanged;
            Singleton<GlobalBehaviour>.Instance.IdleTimer.OnIdle += OnIdle;
            Singleton<GlobalBehaviour>.Instance.IdleTimer.OnResume += OnResume;
        }

        private void OnDestroy()
        {
            SceneManager.activeSceneChanged -= SceneChanged;

            if (Singleton<GlobalBehaviour>.Instance != null)
            {
                Singleton<GlobalBehaviour>.Instance.IdleTimer.OnIdle -= OnIdle;
                Singleton<GlobalBehaviour>.Instance.IdleTimer.OnResume -= OnResume;
            }
        }

        private void OnApplicationQuit()
        {
            // Flushes the open session on quit, because no scene change will follow to close it.
            SendTimeSession();
        }

        private void SceneChanged(Scene currentScene, Scene nextScene)
        {
            // The outgoing session must be sent before StartTracking, since StartTracking does
            // nothing while a start time is still set.
            SendTimeSession();
            StartTracking(nextScene.name);
        }

        private void OnIdle(float timeSinceIdle)
        {
            // timeSinceIdle is how long the user had already been idle, so the queued end time is
            // moved back by that much. The session is then cleared until OnResume.
            SendTimeSession(timeSinceIdle);
            _startTime = null;
        }

        private void OnResume()
        {
            // Reopens a session for the scene that was active before idling; an ignored scene
            // leaves tracking off.
            StartTracking(_currentScene);
        }

        private void StartTracking(string scene)
        {
            _currentScene = scene;

            bool isIgnored = IgnoredSceneNames.Contains(scene);

            // An already running session is never overwritten, so a repeated start for the same
            // span keeps the earlier start time.
            if (!_startTime.HasValue)
            {
                if (!isIgnored)
                {
                    _startTime = DateTime.UtcNow;
                    _currentToken = Singleton<AppSettings>.Instance.ApiToken;
                    // The user ID is captured at start, so a session is credited to whoever was
                    // logged in when it began, even if the user changes before it is sent.
                    _loggedInUserId = Global.UserSettings.LoggedInUser.ID;
                }
                else
                {
                    _startTime = null;
                    _currentToken = null;
                    // -1 marks that no user was captured; SendTimeSession refuses to queue with
                    // it.
                    _loggedInUserId = -1;
                }
            }
        }

        public void FinishAndSendSession(bool resetTimer = true, bool restartSession = true)
        {
            SendTimeSession();
            _startTime = null;
            if (resetTimer)
            {
                _startTime = null;
            }
            if (restartSession)
            {
                StartTracking(_currentScene);
            }
        }

        private void SendTimeSession(float timeSinceIdle = 0f)
        {
            if (_startTime.HasValue)
            {
                // The duration is rounded to hundredths of a minute. For example, 90 s gives 1.5
                // and is queued, while 2 s gives 0.03, falls below the 0.05 (3 s) threshold, and
                // is only logged. The duration runs to now, not to the idle-adjusted end time.
                double minutes = Math.Round((DateTime.UtcNow - _startTime.Value).TotalMinutes, 2);
                string saving = "Skipping";

                if (minutes >= 0.05)
                {
                    if (_loggedInUserId != -1)
                    {
                        var endTime= DateTime.UtcNow.AddSeconds(-timeSinceIdle);
                        Singleton<PortalService>.Instance.QueueTimeSession((DateTime)_startTime, endTime, _currentScene, _loggedInUserId);
                    }
                    else
                    {
                        DebugUtils.LogWarningUnlessEditor("SendTimeSession - invalid loggedInUserId");
                    }
                saving = "Saving";            
                }

                UnityEngine.Debug.LogFormat("SendTimeSession - {0} min in {1}. {2}", minutes, _currentScene, saving);
                // The session is cleared whether it was queued, skipped for being short, or
                // rejected for lacking a user.
                _startTime = null;
            }
        }

        private static readonly List<string> IgnoredSceneNames = new()
        {
            "EntryPoint",
            "StartupScene",
            "LoginScene"
        };

        private int _loggedInUserId = -1;
        private DateTime? _startTime;
        private string _currentScene;
        private string _currentToken;

    }
}

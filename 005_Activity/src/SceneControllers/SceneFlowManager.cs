/*
 * Handles scene navigation for the app as a singleton. An activity is picked through
 * SetNextActivityParameters and then consumed by GoToActivity, which loads the program data,
 * starts a loading screen and clears the selection. Login can be skipped straight to the home
 * screen when the user settings allow it. A reload can ask, once, for the screen to be blocked.
 * Every scene load starts an analytics timer at the end of that frame, and every unload stops the
 * timer for that scene.
 */
using System;
using System.Collections;
using AIAgent;
using Branding;
using General;
using General.Configuration;
using General.Debugging;
using General.JaltadorAnalytics;
using General.PlayHistory;
using General.ProgramLoader;
using GlobalBehaviours;
using UI.ActivitySelection;
using UI.Agenda.Loading;
using WCF;

using UnityEngine;
using UnityEngine.SceneManagement;
using General.Utilities;
using Globals = General.Globals;



namespace SceneControllers
{
    public class SceneFlowManager : Globals.Singleton<SceneFlowManager>
    {       
        public ActivityTileData NextActivityData {get;set;}

        public TimeSpan? NextActivityDuration {get;set;}
        
        private bool _blockScreenAfterReload = false;

        /// <summary>
        /// The getter clears the flag as it reads it, so after RefreshScene(true) it returns true
        /// exactly once and false after that.
        /// </summary>
        public bool BlockScreenAfterReload
        {
            get
            {
                if (_blockScreenAfterReload)
                {
                    _blockScreenAfterReload = false;
                    return true;
                }
                return false;
            }
        }
        
        protected override void Start()
        {
            // Subscribed once, in Start, so scene loads that happen before Start are not timed.
            SceneManager.sceneLoaded += StartAnalyticsTimer;
            SceneManager.sceneUnloaded += StopAnalyticsTimer;
        }        
        
        public void GoToStartupScene()
        {
            GoToScene("StartupScene");
        }
        
        public static bool LoginSkipped { get; private set; }
        public void GoToLoginScene(bool allowLoginSkip = true)
        {
            // The single & binds tighter than &&, so this reads (MaySkipLogin & allowLoginSkip) &&
            // !CameraBasicsPending, and MaySkipLogin is called even when skipping is disallowed.
            if (Global.UserSettings.MaySkipLogin() & allowLoginSkip &&
                !Global.UserSettings.CameraBasicsPending)
            {
                Debug.Log("Skipping login straight to activity select");
                
                // Static, and nothing here sets it back to false, so it stays true for the rest of
                // the run.
                LoginSkipped = true;
                //Setup Session
                Global.UserSettings.ResumeSavedSession();
                //Go to home screen
                GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
            }
            else
            {
                // Only the Default brand uses "LoginScene"; every other brand loads the SYRIVIO
                // variant.
                var sceneName = DebugUtils.Brand == Brand.Default ? "LoginScene" : "LoginScene_SYRIVIO";
                GoToScene(sceneName);
            }
        }
        
        
        public void SetNextActivityParameters(ActivityTileData activityData, TimeSpan duration)
        {
            NextActivityData = activityData;
            NextActivityDuration = duration;
        }

        public void GoToActivity()
        {
            // This relies on ActivityTileData's conversion to bool; a false result throws before
            // any program data or scene loading starts.
            if(!(bool) NextActivityData)
                throw new Exception("Trying to move to activity scene but there is no activity selected");


            // The null-conditional call skips the AI agent step when no AIAgentManager instance
            // exists.
            Globals.Singleton<AIAgentManager>.Instance?.HandleActivityStarting();


            // Program data is loaded before the loading screen starts, so the new scene can find
            // it.
            Globals.Singleton<ProgramManager>.Instance.LoadData(new Module(NextActivityData, Global.UserSettings.Stance), NextActivityDuration);
            
            var loader = Instantiate(Resources.Load<LoadingScreenController>("Prefabs/UI/LoadingController"));
            loader.LoadScene(NextActivityData);
            
            Global.SyncedUserSaveData.SaveUserSaveData();
            
            // The selection is cleared after use, so a second GoToActivity without new parameters
            // throws.
            NextActivityData = null;
            NextActivityDuration = null;    
        }

        public void GoToActivitySelectScreen(ActivitySelectMenuState startingState = ActivitySelectMenuState.HomeScreen)
        {
            SoundPlayer.StopAllSounds(false);
            
            // The static starting state is set before loading, so ActivitySelectController can
            // read it in the scene being loaded.
            ActivitySelectController.StartingMenuState = startingState;

            var loader = Instantiate(Resources.Load<LoadingScreenController>("Prefabs/UI/LoadingController"));
            loader.LoadSceneSimple("ActivitySelect", startingState == ActivitySelectMenuState.HomeScreen);
        }

        public void GoToAssessment()
        {     
            // The assessment is always run as a SitToStand module under the fixed
            // "FirstTimeAssessment" name.
            var curModule = new Module(ModuleType.SitToStand, "FirstTimeAssessment", Global.UserSettings.Stance);
            Globals.Singleton<ProgramManager>.Instance.LoadData(curModule, null);

            GoToScene("FirstTimeAssessment");
            // SceneManager.LoadScene only completes on the next frame, so this save still runs in
            // the current scene.
            Global.SyncedUserSaveData.SaveUserSaveData();
        }

        public void GoToAdminScreen(bool saveData = true)
        {
            GoToScene("AdminScene");
            if (saveData)
            {
                Global.SyncedUserSaveData.SaveUserSaveData();
            }
        }
        
        
        public void GoToScene(string sceneName)
        {
            Debug.LogFormat("LoadScene: {0}", sceneName);
            // A normal scene change drops any pending block request, so only RefreshScene can set
            // the flag.
            _blockScreenAfterReload = false;
            SceneManager.LoadScene(sceneName);
        }

        public string GetCurrentSceneName()
        {
            return SceneManager.GetActiveScene().name;
        }

        public void RefreshScene(bool showBlockersOnReload = false)
        {
            _blockScreenAfterReload = showBlockersOnReload;
            SceneManager.LoadScene(GetCurrentSceneName());
        }

        public void QuitApplication()
        {
            // Execution continues after Application.Quit; for the BraleRix brand on Windows, macOS
            // or in the editor, the portal home page is then opened.
            Application.Quit();

            if(DebugUtils.Brand == Brand.BraleRix)
            {
                if (ApplicationValvotix.IsWindows || ApplicationValvotix.IsMacOS || Application.isEditor)
                {
                    Application.OpenURL(UrlUtils.Combine(DebugUtils.SyrivioUrl, "home"));
                }
            }
            
        }


        /// <summary>
        /// Only these five module types return true; every other type needs no extra load step.
        /// </summary>
        public bool DoesActivityRequireAdditionalLoadStep(ModuleType moduleType)
        {
            switch (moduleType)
            {
                case ModuleType.Slalom:
                case ModuleType.RockClimb:
                case ModuleType.Cycling:
                case ModuleType.Rafting:
                case ModuleType.Temple:
                    return true;
                default:
                    return false;
            }
        }
        
        private void StopAnalyticsTimer(Scene current) => Globals.Singleton<AnalyticsManager>.Instance.StopTimer(current.name);

        /// <summary>
        /// The sceneLoaded callback only starts a coroutine, so the timer starts at the end of the
        /// frame in which the scene loaded, while stopping on unload happens at once.
        /// </summary>
        private void StartAnalyticsTimer(Scene newScene, LoadSceneMode mode) => StartCoroutine(StartAnalyticsTimerDeferred(newScene.name));

        private IEnumerator StartAnalyticsTimerDeferred(string sceneName)
        {
            yield return new WaitForEndOfFrame();
            Globals.Singleton<AnalyticsManager>.Instance.StartTimer(sceneName);
        }
    }
}

/*
 * Serves as the base for every scene controller. Awake throws if any required global singleton is
 * missing, records the project's shadow distance the first time, stops queued sounds, hooks the
 * global Home/Exit button and applies the sensor settings for the current scene. Start resumes
 * game time if it is still paused and applies this scene's shadow distance. OnDestroy undoes the
 * button hook and the shadow change, saves PlayerPrefs and forces a garbage collection.
 */
using General;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Globals = General.Globals;

namespace SceneControllers
{
    /// <summary>
    ///     Mother class for any scene flow related controller.
    /// </summary>
    public class MonoBehaviourSceneController : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Static, so the value recorded by the first controller is shared by every scene that
        /// follows.
        /// </summary>
        public static float DefaultShadowDistance { get; private set; }

        /// <summary>
        /// Subclasses override this to set a per-scene shadow distance; it is applied in Start and
        /// reset to the default in OnDestroy.
        /// </summary>
        protected virtual float ShadowDistance => DefaultShadowDistance;

        [UsedImplicitly]
        protected override void Awake()
        {
            base.Awake();
            Debug.Log($"MonoBehaviourSceneController::Awake - {SceneManager.GetActiveScene().name}");

            // Each missing singleton throws here, so none of the setup below runs for a scene
            // whose globals are absent.
            if (Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance == null)
            {
                throw new System.Exception("GlobalBehaviour is null!");
            }

            if (Globals.Singleton<BrowserApp.BrowserAppCommunicator>.Instance == null)
            {
                throw new System.Exception("BrowserAppCommunicator is null!");
            }

            if (Globals.Singleton<WCF.PortalService>.Instance == null)
            {
                throw new System.Exception("PortalServiceManager is null!");
            }

            if (Globals.Singleton<SoundPlayer>.Instance == null)
            {
                throw new System.Exception("SoundPlayer is null!");
            }

            if (Globals.Singleton<SceneFlowManager>.Instance == null)
            {
                throw new System.Exception("SceneFlowManager is null!");
            }
            if (Globals.Singleton<InputValvotix.InputManager>.Instance == null)
            {
                throw new System.Exception("InputManager is null!");
            }



            //If first time entering scene make sure to record the default shadow distance
            if (Mathf.Approximately(DefaultShadowDistance, 0f))
            {
                // Recorded only while the stored value is still 0, so the value captured is the
                // one in force before any controller changed it.
                DefaultShadowDistance = QualitySettings.shadowDistance;
            }

            Globals.Singleton<General.SoundPlayer>.Instance.StopPlayingAndClearQueue();

            var globalButtonSet = Globals.Singleton<GlobalBehaviours.GlobalButtonSet>.Instance;

            if (globalButtonSet != null)
            {
                // Paired with the unsubscribe in OnDestroy, so that a destroyed controller's
                // handler is not left attached to the global button.
                globalButtonSet.HomeAndExitButton.OnPressed += OnExitButtonPressedEvent;
            }

            General.SensorRelatedSettings.SetSensorStateAndSettingsForCurrentScene();
        }

        protected override void Start()
        {
            base.Start();

            if (Globals.Singleton<GameTimeHelper>.Instance.Paused)
            {
                Debug.Log("Game in paused state from previous scene? Resuming...");
                // Game time paused in a previous scene would otherwise stay paused in this one.
                Globals.Singleton<GameTimeHelper>.Instance.Resume_All();
            }

            QualitySettings.shadowDistance = ShadowDistance;
        }

        [UsedImplicitly]
        protected virtual void OnDestroy()
        {
            var globalButtonSet = Globals.Singleton<GlobalBehaviours.GlobalButtonSet>.Instance;

            if (globalButtonSet != null)
            {
                globalButtonSet.HomeAndExitButton.OnPressed -= OnExitButtonPressedEvent;
            }

            QualitySettings.shadowDistance = DefaultShadowDistance;
            PlayerPrefs.Save();

            // Runs a full collection when each scene controller is torn down.
            ForceGarbageCollection();
        }

        private void ForceGarbageCollection()
        {
            System.GC.Collect();
        }

        protected virtual void OnExitButtonPressedEvent()
        {
            // StartupScript overrides this so the button quits the application instead.
            GlobalBehaviours.GlobalButtonSet.DoHomeButtonDefaultAction();
        }
    }
}

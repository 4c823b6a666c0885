/*
 * Base for components that pause game time through the GameTimeHelper singleton, each identified
 * by its SourceName so its pause can be checked and released on its own. It keeps a reference to
 * the scene's PauseScreenController, found on Awake and after every scene load. It shows or hides
 * that screen whenever the helper reports a state change. Subscriptions are made in OnEnable and
 * removed in OnDisable.
 */
using General;
using General.Globals;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.Pause
{
    public abstract class PauseController : ValvotixMonoBehaviour
    {
        protected PauseScreenController PauseScreenController;

        protected abstract string SourceName { get; }

        /// <summary>
        /// The pause screen is looked up here too, as a controller made after its scene loaded
        /// gets no sceneLoaded callback.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            FindObjectsInScene();
        }

        void FindObjectsInScene()
        {
            PauseScreenController = FindAnyObjectByType<PauseScreenController>();
        }

        protected bool GetPausedByThisSource()
        {
            // Asks about this SourceName only, not whether any pause is active.
            return Singleton<GameTimeHelper>.Instance.GetPausedBySource(SourceName);
        }

        protected void Pause()
        {
            Singleton<GameTimeHelper>.Instance.Pause(SourceName);
        }

        protected void Resume()
        {
            Singleton<GameTimeHelper>.Instance?.Resume(SourceName);
        }

        void HandleStateUpdate(bool paused, string[] pauseSources)
        {
            if (PauseScreenController == null) return;

            if (paused) PauseScreenController.SetVisible(true);
            else PauseScreenController.SetVisible(false);
        }

        protected virtual void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            Singleton<GameTimeHelper>.Instance.OnStateUpdate += HandleStateUpdate;
        }

        protected virtual void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // Unsubscribing is skipped when the helper instance is null, the same way Resume
            // tolerates a missing instance.
            if (Singleton<GameTimeHelper>.Instance != null)
                Singleton<GameTimeHelper>.Instance.OnStateUpdate -= HandleStateUpdate;
        }

        protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            FindObjectsInScene();
        }
    }
}

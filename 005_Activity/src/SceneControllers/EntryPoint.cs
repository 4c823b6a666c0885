/*
 * Scene controller that sets the quality level to index 0 on awake, then on every frame it runs
 * resets the global idle timer and asks the scene flow manager for the startup scene.
 */
using General;
using GlobalBehaviours;
using UnityEngine;
using Globals = General.Globals;

namespace SceneControllers
{
    public class EntryPoint : MonoBehaviourSceneController
    {
        protected override void Awake()
        {
            base.Awake();
            SetToDefaultQualityLevel();
        }

        private void Update()
        {
            Globals.Singleton<GlobalBehaviour>.Instance.IdleTimer.Kick();

            Globals.Singleton<SceneFlowManager>.Instance.GoToStartupScene();
        }

        private void SetToDefaultQualityLevel()
        {
            QualitySettings.SetQualityLevel(0);
        }
    }
}

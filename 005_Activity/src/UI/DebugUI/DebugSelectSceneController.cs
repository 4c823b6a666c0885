/*
 * A debug menu scene controller whose methods load the MoveNet performance debug scene or the
 * walk-input test scene by name.
 */
using JetBrains.Annotations;
using SceneControllers;
using UnityEngine.SceneManagement;

namespace UI.DebugUI
{
    public class DebugSelectSceneController : MonoBehaviourSceneController
    {
        [UsedImplicitly]
        public void GoToMoveNetDebugScene ()
        {
            // The names must match scenes included in the build.
            SceneManager.LoadScene ("MoveNetPerformanceDebug");
        }
        
        [UsedImplicitly]
        public void GoToWalkInPlaceInputTest ()
        {
            SceneManager.LoadScene ("WalkInputTestScene");
        }
    }
}

/*
 * Trigger volume that asks the scene controller to approach the puzzle at a set position the first
 * time the temple player's collision object enters it; leaving the volume sets the player's
 * XInputAllowed flag back to true.
 */
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.Temple
{
    [RequireComponent(typeof(Collider))]
    public class ApproachPuzzleTrigger : ValvotixMonoBehaviour
    {
        [FindInScene] private TempleSceneController _sceneController;

        [SerializeField] private Transform _puzzlePosition;
        
        private bool _triggered;

        private void OnTriggerEnter(Collider col)
        {
            // _triggered is never reset here, so the approach happens once and later entries are
            // ignored.
            if (_triggered)
            {
                return;
            }
            var template = col.GetComponent<TemplePlayerCollisionManager>();
            if (!template)
            {
                return;
            }
            
            _sceneController.ApproachPuzzle(_puzzlePosition);
            _triggered = true;
        }

        private void OnTriggerExit(Collider col)
        {
            var template = col.GetComponent<TemplePlayerCollisionManager>();
            if (!template)
            {
                return;
            }

            _sceneController.Player.XInputAllowed = true;
        }
    }
}

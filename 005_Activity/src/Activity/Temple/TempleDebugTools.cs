/*
 * Adds keyboard shortcuts that work only while the debug info mode is on. R reloads the scene with
 * the intro skipped. Holding Left Shift fast-forwards the player along the spline, and this stops
 * automatically inside a puzzle approach trigger.
 */
using System.Linq;
using General.Attributes;
using GlobalBehaviours;
using General.Globals;
using SceneControllers;
using UnityEngine;

namespace Activity.Temple
{
    public class TempleDebugTools : global::General.ValvotixMonoBehaviour
    {
        [FindInScene] private TempleSceneController _sceneController;
        
        private void Update()
        {
            if (!Singleton<GlobalBehaviour>.Instance.DebugHelper.EnableInfoMode)
            {
                return;
            }
            UpdateResetScene();
            UpdateZoomZoom();
        }

        private void UpdateResetScene()
        {
            if (Input.GetKeyDown(KeyCode.R))
            {
                Singleton<GlobalBehaviour>.Instance.DebugHelper.SkipIntro = true;
                SceneFlowManager.Instance.RefreshScene(false);
            }
        }

        private void UpdateZoomZoom()
        {
            // Searched every frame. Only chunks whose NavSpline is the spline being followed are
            // checked.
            var templeChunks = FindObjectsByType<TempleChunk>(FindObjectsSortMode.None);
            var player = _sceneController.Player;
            var splineFollower = player.SplineFollower;
            var playerPos = player.transform.position;
            // Holding Left Control makes stopPuzzle false, so fast-forward keeps going through
            // triggers.
            var stopPuzzle = !Input.GetKey(KeyCode.LeftControl) && templeChunks.Any(chunk =>
            {
                if (chunk.NavSpline != splineFollower.Spline)
                {
                    return false;
                }

                return chunk.PuzzleObjects.Any(puzzleObject =>
                {
                    if (!puzzleObject.isActiveAndEnabled) return false;
                    var triggerScale = puzzleObject.GetComponentInChildren<ApproachPuzzleTrigger>()?.GetComponent<SphereCollider>();
                    // The player counts as inside when its distance to the trigger's centre is
                    // below the sphere collider's radius value.
                    return triggerScale && Vector3.Distance(playerPos, triggerScale.transform.position) < triggerScale.radius;
                });
            });
            
            if (Input.GetKey(KeyCode.LeftShift) && !stopPuzzle)
            {
                // While Shift is held outside triggers, the follower speed is forced to 100.
                splineFollower.OverrideSpeed = 100;
            }
            else if (splineFollower.OverrideSpeed != 0 &&
                     (Input.GetKeyUp(KeyCode.LeftShift) || stopPuzzle))
            {
                // The override is cleared when Shift is released or a trigger is reached, but only
                // if an override is set.
                splineFollower.DisableOverride();
            }
        }
    }
}

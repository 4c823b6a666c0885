/*
 * Raises OnShakeTrigger when the device is shaken hard enough while exactly numTouches fingers
 * rest on the screen corners, each finger on a different corner. Awake computes the corner zones
 * once. Update checks the squared acceleration, then a half-second real-time cooldown, and only
 * then the touch test. Subscribers decide what the trigger does.
 */
using UnityEngine;

namespace GlobalBehaviours.Debugging
{
    public class ShakeTrigger : MonoBehaviour
    {
        public delegate void ShakeTriggerEvent();

        public event ShakeTriggerEvent OnShakeTrigger;
        
        /// <summary>
        /// With the default of 0, a shake triggers only when no finger touches the screen, because
        /// zero touches give zero matches. Values above 4 can never match, since there are only
        /// four corners.
        /// </summary>
        [Tooltip("The number of fingers the user must have on screen in the correct locations to set off the trigger")]
        public int numTouches = 0;
        
        [Tooltip("Acceleration (squared) above which to set off the trigger")]
        private readonly float shakeAcceleration = 3.0f;
        [Tooltip("Number of seconds that need to pass between visibility toggles. This threshold prevents setting off the trigger again while shaking to open.")]
        private readonly float toggleThresholdSeconds = 0.5f;

        /// <summary>
        /// Corner zones are the outer sixth of the screen on each axis.
        /// </summary>
        private static readonly float numScreenDivision = 6.0f;
        
        /// <summary>
        /// Corner zones are a sixth of the screen on each axis, e.g. 180x320 px on a 1080x1920
        /// screen. Screen size is read once, when the component awakes.
        /// </summary>
        private Vector2 bottomLeftCorner;
        private Vector2 bottomRightCorner;
        private Vector2 topRightCorner;
        private Vector2 topLeftCorner;
        
        /// <summary>
        /// Uses realtimeSinceStartup, so the cooldown ignores the time scale; it starts at 0, so no
        /// trigger can happen in the first half second.
        /// </summary>
        private float lastToggleTime;
        
        private void Awake()
        {
            bottomLeftCorner = new Vector2(Screen.width / numScreenDivision, Screen.height / numScreenDivision);
            bottomRightCorner = new Vector2(Screen.width - Screen.width / numScreenDivision, Screen.height / numScreenDivision);
            topRightCorner = new Vector2(Screen.width-Screen.width / numScreenDivision, Screen.height - Screen.height / numScreenDivision);
            topLeftCorner = new Vector2(Screen.width / numScreenDivision, Screen.height-Screen.height / numScreenDivision);
        }
        
        private void Update()
        {
            // && short-circuits, so the touch test runs only on frames that pass the shake and
            // cooldown checks.
            if ((Input.acceleration.sqrMagnitude > shakeAcceleration) && (Time.realtimeSinceStartup - lastToggleTime >= toggleThresholdSeconds)
                                                                       && TouchToggleSuccess())
            {
                OnShakeTrigger?.Invoke();
                lastToggleTime = Time.realtimeSinceStartup;
            }
        }
        
        /// <summary>
        /// Each corner can be claimed once. A touch that finds no free matching corner adds
        /// nothing, so the count falls short. For example, with numTouches 2, fingers in the
        /// bottom-left and top-right corners give 2 and succeed, while two fingers both in the
        /// bottom-left give 1 and fail.
        /// </summary>
        private bool TouchToggleSuccess()
        {
            var topLeftSuccess = false;
            var bottomLeftSuccess = false;
            var bottomRightSuccess = false;
            var topRightSuccess = false;

            var touches = Input.touches;
            
            if (touches.Length != numTouches)
                return false;
            
            var successCount = 0;
            
            foreach (var t in touches)
            {
                // The else-if order means a touch claims the first free corner zone that contains
                // it, trying bottom-left, then bottom-right, top-right and top-left.
                if (t.position.x <= bottomLeftCorner.x && t.position.y <= bottomLeftCorner.y && bottomLeftSuccess == false) // bottom left corner of screen
                {
                    bottomLeftSuccess = true;
                    successCount++;
                }
                else if (t.position.x >= bottomRightCorner.x && t.position.y <= bottomRightCorner.y && bottomRightSuccess == false) // bottom right corner of screen
                {
                    bottomRightSuccess = true;
                    successCount++;
                }
                else if (t.position.x >= topRightCorner.x && t.position.y >= topRightCorner.y && topRightSuccess == false) // top right 
                {
                    topRightSuccess = true;
                    successCount++;
                }
                else if (t.position.x <= topLeftCorner.x && t.position.y >= topLeftCorner.y && topLeftSuccess == false) // top left 
                {
                    topLeftSuccess = true;
                    successCount++;
                }
            }

            if (successCount == numTouches)
            {
                return true;
            }

            return false;
        }
    }
}

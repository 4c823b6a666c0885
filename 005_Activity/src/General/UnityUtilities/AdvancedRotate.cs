/*
 * Spins the object each frame by RotationDirection degrees per second on its local Euler axes,
 * using scaled or unscaled frame time.
 */
using UnityEngine;

namespace General.UnityUtilities
{
    public class AdvancedRotate : MonoBehaviour
    {
        public Vector3 RotationDirection;
        public bool UseUnscaledTime;

        void Update()
        {
            var deltaTime = UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            
            transform.localEulerAngles += RotationDirection * deltaTime;
        }
    }
}

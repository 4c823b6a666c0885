/*
 * Jitters the object's local position while a shake timer runs, then snaps it back to the position
 * recorded in Awake. ShakeCamera only adds time, and LateUpdate does all the moving.
 */
using UnityEngine;

namespace General.UnityUtilities
{
    public class CameraShakeController : MonoBehaviour
    {
        private const float ShakeAmount = 0.05f;
        private float _shakeTime;
        private Vector3 _startPosition;

        private void Awake()
        {
            _startPosition = transform.localPosition;
        }
        
        /// <summary>
        /// Calls add up rather than restart: two 0.5 s calls give 1 s of shake.
        /// </summary>
        public void ShakeCamera(float time)
        {
            _shakeTime += time;
        }
        
        private void LateUpdate()
        {
            if (_shakeTime > 0)
            {
                var insideUnitCircle = Random.insideUnitCircle * ShakeAmount;
                // Scaling by timeScale keeps the object still while time is frozen, but the timer
                // also stops counting down then.
                transform.localPosition = _startPosition + new Vector3(insideUnitCircle.x, insideUnitCircle.y, 0) * Time.timeScale;
                _shakeTime -= Time.deltaTime;
            }
            else
            {
                if (transform.localPosition != _startPosition)
                {
                    _shakeTime = 0;
                    transform.localPosition = _startPosition;
                }
            }
        }
    }
}

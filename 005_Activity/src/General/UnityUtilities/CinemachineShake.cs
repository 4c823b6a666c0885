/*
 * Shakes a Cinemachine virtual camera by setting its Perlin noise amplitude for a set span, then
 * setting it back to zero from a coroutine.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;

namespace General.UnityUtilities
{
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class CinemachineShake : MonoBehaviour
    {
        private CinemachineBasicMultiChannelPerlin _cameraNoise;
        private float _shakeTimer;

        private void Awake()
        {
            var virtualCamera = GetComponent<CinemachineVirtualCamera>();
            _cameraNoise = virtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            
            if (_cameraNoise == null)
            {
                Debug.LogError("CinemachineShake component requires CinemachineBasicMultiChannelPerlin");
            }
        }

        /// <summary>
        /// Each call starts its own coroutine and calls do not cancel each other, so whichever wait
        /// ends first sets the gain to zero.
        /// </summary>
        public void ShakeCamera(float intensity, float time)
        {
            StartCoroutine(CO_ShakeCamera(intensity, time));
        }

        private IEnumerator CO_ShakeCamera(float intensity, float time)
        {
            _cameraNoise.m_AmplitudeGain = intensity;
            // WaitForSeconds counts scaled time.
            yield return new WaitForSeconds(time);
            _cameraNoise.m_AmplitudeGain = 0;
            
        }
    }
}

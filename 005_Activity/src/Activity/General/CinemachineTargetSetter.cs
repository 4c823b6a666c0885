/*
 * Points this object's virtual camera at the scene's CinemachineTarget, copying Target to Follow
 * and LookTarget to LookAt once polling at each frame end finds one.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;

namespace Activity.General
{
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class CinemachineTargetSetter : MonoBehaviour
    {
        private CinemachineVirtualCamera _cvc;

        private void Awake()
        {
            _cvc = GetComponent<CinemachineVirtualCamera>();
            // Awake and OnEnable both start the poll, so on first enable two coroutines may run
            // and assign the same values.
            StartCoroutine(WaitForCameraTarget()); // in case of instant loaded level
        }

        private void OnEnable()
        {
            StartCoroutine(WaitForCameraTarget());
        }

        private IEnumerator WaitForCameraTarget()
        {
            var camTarget = FindAnyObjectByType<CinemachineTarget>();
            while (camTarget == null)
            {
                yield return new WaitForEndOfFrame();
                camTarget = FindAnyObjectByType<CinemachineTarget>();
            }
            
            _cvc.Follow = camTarget.Target;
            _cvc.LookAt = camTarget.LookTarget;
        }
    }
}

/*
 * Steers the cycling virtual camera from the player's path each frame. The path angle is mapped to
 * 0 to 1 and used to blend three offset points, low, mid and high, for both the follow offset and
 * the aim offset. The aim's sideways part is set from the path lean instead. Both offsets then
 * ease toward their targets, so changes in slope and lean show gradually.
 */
using General;
using General.Attributes;
using General.Utilities;
using UnityEngine;
using Cinemachine;

namespace Activity.Cycling
{
    using ValvotixMonoBehaviour = global::General.ValvotixMonoBehaviour;

    public class CyclingCameraController : ValvotixMonoBehaviour
    {
        [GetComponent]
        private CinemachineVirtualCamera _virtualCam;

        [FindInScene]
        private PlayerCycleInputController _playerCyclist;

        [SerializeField]
        private float _offsetSmoothing = 3;

        [SerializeField]
        private float _minAngle = -15;
        [SerializeField]
        private float _maxAngle = 15;

        [SerializeField]
        private Transform _lowCamOffset;
        [SerializeField]
        private Transform _midCamOffset;
        [SerializeField]
        private Transform _highCamOffset;

        [SerializeField]
        private Transform _lowCamAimOffset;
        [SerializeField]
        private Transform _midCamAimOffset;
        [SerializeField]
        private Transform _highCamAimOffset;

        [SerializeField]
        private float _maxLeanAimAmount = 0.3f;

        private void Update()
        {

            CinemachineTransposer t = _virtualCam.GetCinemachineComponent<CinemachineTransposer>();
            CinemachineComposer c = _virtualCam.GetCinemachineComponent<CinemachineComposer>();

            Vector3 initOffset = t.m_FollowOffset;
            Vector3 initAim = c.m_TrackedObjectOffset;

            CyclistController cyclist = _playerCyclist.GetComponent<CyclistController>();
            // Path angles from -15 to 15 map to 0 to 1, so a flat path at 0 gives 0.5.
            float progression = GameMath.ScaleRange(cyclist.GetCurrentPathAngle(), _minAngle, _maxAngle, 0, 1, true);

            Vector3 targetOffset = Lerp3(_lowCamOffset.localPosition, _midCamOffset.localPosition, _highCamOffset.localPosition, progression);
            Vector3 targetAim = Lerp3(_lowCamAimOffset.localPosition, _midCamAimOffset.localPosition, _highCamAimOffset.localPosition, progression);

            // The blended sideways aim is replaced, so the lean alone sets it; a lean of 1 gives
            // 0.3.
            targetAim.x = _maxLeanAimAmount * cyclist.GetCurrentPathLean();

            // Easing by deltaTime*3 closes about 5% of the gap per frame at 60 fps.
            t.m_FollowOffset = Vector3.Lerp(initOffset, targetOffset, Time.deltaTime * _offsetSmoothing);
            c.m_TrackedObjectOffset = Vector3.Lerp(initAim, targetAim, Time.deltaTime * _offsetSmoothing);
        }

        private Vector3 Lerp3(Vector3 a, Vector3 b, Vector3 c, float t)
        {
            // Two linear blends split at 0.5: 0 gives a, 0.5 gives b, 1 gives c. Example: t 0.75
            // gives the midpoint of b and c.
            if(t<0.5f) {return Vector3.Lerp(a, b, t * 2); }
            else { return Vector3.Lerp(b, c, (t-0.5f) * 2); }
        }
    }
}

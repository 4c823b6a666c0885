/*
 * Pans the player camera sideways in step with the player mover's local x position by changing the
 * transposer's follow offset.
 */
using Cinemachine;
using UnityEngine;

namespace Activity.Temple {
    public class TemplePlayerCamera : MonoBehaviour {
        [SerializeField]
        private CinemachineVirtualCamera _playerCamera;
        [SerializeField]
        private Transform _playerMover;

        private const float PanFactor = 0.6f;

        public void UpdateCameraPan() {
            var transposer = _playerCamera.GetCinemachineComponent<CinemachineTransposer>();
            var offset = transposer.m_FollowOffset;

            var moverX = _playerMover.localPosition.x;

            // Worked example: moverX 1.7 gives an offset of about 0.6, moverX -0.85 gives about
            // -0.3, and a centred mover gives 0.
            offset.x = (moverX / 1.6999999f) * PanFactor;

            transposer.m_FollowOffset = offset;
        }
    }
}

/*
 * A rig that jumps to the target's position every LateUpdate, eases its rotation toward the
 * target's, and pulls its child camera back as the player speeds up. SnapToRotation skips the
 * easing, which is used on resets.
 */
using UnityEngine;

namespace Activity.SlalomNew
{
    public class CameraSmoothFollow : MonoBehaviour
    {
        [SerializeField]
        private Transform _followTarget;
        [SerializeField]
        private PlayerControl _player;
        [SerializeField]
        private Camera _camera;

        private const float LerpSpeed = 2f;
        private const float MaxZ = -12f;
        private float _baseZ;
        private const float MaxSpeed = 25f;

        private void Awake()
        {
            _baseZ = _camera.transform.localPosition.z;
        }

        private void LateUpdate()
        {
            transform.position = _followTarget.position;
            RotateCamera();
            SetCameraDistance();
        }

        private void RotateCamera()
        {
            Quaternion targetRot = _followTarget.rotation;
            targetRot.z = 0;
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, LerpSpeed * Time.deltaTime);
        }

        private void SetCameraDistance()
        {
            // The speed ratio picks the camera's local Z between its starting value and -12. At
            // 12.5 of the 25 maximum speed the target Z is halfway; speeds of 25 or more clamp to
            // -12.
            float speedRatio = Mathf.Clamp01(_player.CurrentSpeed / MaxSpeed);
            Vector3 targetPos = _camera.transform.localPosition;
            targetPos.z = Mathf.Lerp(_baseZ, MaxZ, speedRatio);
            _camera.transform.localPosition = Vector3.Lerp(_camera.transform.localPosition, targetPos, LerpSpeed * Time.deltaTime);
        }

        public void SnapToRotation()
        {
            transform.rotation = _followTarget.rotation;
        }
    }
}

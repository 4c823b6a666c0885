/*
 * Lowers the camera as the player squats. Each frame the input's squat amount picks a height
 * between the resting local Y and 1.5 units below it, and the camera eases toward that height.
 */
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class CameraSquatMovement : ValvotixMonoBehaviour
    {
        [FindInScene]
        private SlalomEasyInput _input;

        private float _defaultY;
        private const float SquatCameraHeightDiff = 1.5f;
        private const float LerpSpeed = 3;

        protected override void Awake()
        {
            base.Awake();
            // The resting height is captured once here and used as the baseline from then on.
            _defaultY = transform.localPosition.y;
        }

        private void Update()
        {
            UpdateY();
        }

        private void UpdateY()
        {
            float squatAmount = _input.GetCurrentSquatAmount();
            float squatY = _defaultY - SquatCameraHeightDiff;
            Vector3 targetPos = new Vector3(transform.localPosition.x, Mathf.Lerp(_defaultY, squatY, squatAmount), transform.localPosition.z);

            // With LerpSpeed 3 at 60 fps, the camera covers about 5% of the remaining gap each
            // frame.
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, LerpSpeed * Time.deltaTime);
        }
    }
}

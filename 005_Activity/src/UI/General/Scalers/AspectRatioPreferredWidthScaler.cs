/*
 * Sets the LayoutElement's preferred width by interpolating linearly between a min and a max
 * according to where the aspect ratio falls between 4:3 and 16:9. It recalculates on Awake and on
 * each OnEnable only, not when the screen is resized.
 */
using UnityEngine;
using UnityEngine.UI;
using General;
using General.Attributes;

namespace UI.General.Scalers
{
    [RequireComponent(typeof(LayoutElement))]
    public class AspectRatioPreferredWidthScaler : ValvotixMonoBehaviour
    {
        [SerializeField] private float _minPreferredWidth = 300;
        [SerializeField] private float _maxPreferredWidth = 550;

        [GetComponent] private LayoutElement _layoutElement;

        private const float MinAspectRatio = 4f/3;
        private const float MaxAspectRatio = 16f/9;

        protected override void Awake()
        {
            base.Awake();
            
            UpdatePreferredWidth();
        }

        private void OnEnable()
        {
            UpdatePreferredWidth();
        }

        private void UpdatePreferredWidth()
        {
            var aspectRatio = (float)Screen.width / Screen.height;

            // Ensure in editor not to rely on screen's current aspect ratio, instead use the camera screeen size
            if (Application.isEditor && Camera.main)
            {
                aspectRatio = (float)Camera.main.pixelWidth / Camera.main.pixelHeight;
            }

            aspectRatio = Mathf.Clamp(aspectRatio, MinAspectRatio, MaxAspectRatio);
            // Example: an aspect ratio of 1.6 gives t = (1.6 - 1.333) / (1.778 - 1.333) = 0.6, so
            // the width is 300 + 0.6 × 250 = 450 with the defaults. A 21:9 screen is clamped to
            // 16:9 and gives 550.
            var t = (aspectRatio - MinAspectRatio) / (MaxAspectRatio - MinAspectRatio);

            _layoutElement.preferredWidth = Mathf.Lerp(_minPreferredWidth, _maxPreferredWidth, t);
        }
    }
}

/*
 * Interpolates a LayoutGroup's padding between two authored RectOffsets according to the screen
 * aspect ratio, then requests a layout rebuild. It runs on enable, including in edit mode. In the
 * editor it reads the main camera's pixel size instead of the Screen size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace General.UI
{
    [ExecuteInEditMode]
    public class PlatformAdjustedLayoutGroup : MonoBehaviour
    {
        [SerializeField]
        private LayoutGroup _targetLayout;

        [SerializeField]
        private RectOffset _minPadding = new();
        [SerializeField]
        private RectOffset _maxPadding = new();

        private const float MinAspectRatio = 16f / 12f; //marker between non-phone and phone, roughly 4:3
        private const float MaxAspectRatio = 16f / 9f; //marker between phone and large phone
        private readonly float _aspectDiff = MaxAspectRatio - MinAspectRatio;
        private float _lastAspect;

        private void OnEnable()
        {
            AdjustLayout();
        }

        private void AdjustLayout(bool onlyIfAspectChange = false)
        {
            float aspect = (float)Screen.width / Screen.height;
            if (Application.isEditor && Camera.main) //Camera.main check in case we switch to not having a camera
            {
                aspect = (float)Camera.main.pixelWidth / Camera.main.pixelHeight;
            }

            // Clamping keeps the interpolation inside the two authored paddings. A 2:1 screen gets
            // the max padding and 4:3 gets the min. A 1.5 aspect gives progress (1.5 - 1.333) /
            // 0.444 = 0.375.
            aspect = Mathf.Clamp(aspect, MinAspectRatio, MaxAspectRatio);

            // _lastAspect starts at zero and a clamped aspect is at least 4:3, so the first call
            // applies. With onlyIfAspectChange set, a later call at the same aspect writes
            // nothing.
            if (onlyIfAspectChange && Mathf.Approximately(aspect, _lastAspect))
            {
                return;
            }
            _lastAspect = aspect;

            float progress = (aspect - MinAspectRatio) / _aspectDiff;

            _targetLayout.padding.top = Mathf.RoundToInt(Mathf.Lerp(_minPadding.top, _maxPadding.top, progress));
            _targetLayout.padding.bottom = Mathf.RoundToInt(Mathf.Lerp(_minPadding.bottom, _maxPadding.bottom, progress));
            _targetLayout.padding.left = Mathf.RoundToInt(Mathf.Lerp(_minPadding.left, _maxPadding.left, progress));
            _targetLayout.padding.right = Mathf.RoundToInt(Mathf.Lerp(_minPadding.right, _maxPadding.right, progress));

            // Writing the padding fields directly does not mark the layout dirty, so the rebuild
            // is requested explicitly here.
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }
    }
}

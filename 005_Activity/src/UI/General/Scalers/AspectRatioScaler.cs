/*
 * Base for components that adapt their layout when the screen's width-to-height ratio goes past
 * 16:9. Awake applies the starting mode, and Update calls UpdateScaling only when the ratio
 * crosses the limit in either direction.
 */
using General;
using UnityEngine;

namespace UI.General.Scalers
{
    public abstract class AspectRatioScaler : ValvotixMonoBehaviour
    {
        /// <summary>
        /// 1.7777778 is 16 divided by 9.
        /// </summary>
        private const float MaxAspectRatio = 1.7777778f;

        private bool _overAspectRatioMode;

        protected override void Awake()
        {
            base.Awake();
            // For example, 2560x1080 gives about 2.37, which is over the limit; 1920x1080 gives
            // about 1.7778, which is not.
            var currentAspectRatio = (float)Screen.width / Screen.height;
            // Awake records the starting mode, so Update only reacts to later changes.
            _overAspectRatioMode = currentAspectRatio > MaxAspectRatio;
            UpdateScaling(_overAspectRatioMode);
        }

        private void Update()
        {
            var currentAspectRatio = (float)Screen.width / Screen.height;
            if (_overAspectRatioMode)
            {
                // Both comparisons are strict, so a ratio exactly equal to the limit never
                // triggers a switch and keeps the current mode.
                if (currentAspectRatio < MaxAspectRatio)
                {
                    UpdateScaling(false);
                    _overAspectRatioMode = false;
                }
                return;
            }

            if (currentAspectRatio > MaxAspectRatio)
            {
                UpdateScaling(true);
                _overAspectRatioMode = true;
            }
        }

        protected abstract void UpdateScaling(bool overAspectRatio);
    }
}

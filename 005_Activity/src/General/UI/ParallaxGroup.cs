/*
 * Moves a list of parallax images vertically away from their stored resting positions, in
 * proportion to one shared parallax value that is either set directly or tweened. LockParallax
 * records the current positions as the new resting points. UnlockParallax puts every image back at
 * its resting point.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace General.UI
{
    public class ParallaxGroup : MonoBehaviour
    {
        [SerializeField]
        [HideInInspector]
        private bool _parallaxLocked = false;

        public float ParallaxValue { get; private set; }
        public bool ParallaxLocked => _parallaxLocked;

        public List<ParallaxElement> ParallaxElements = new List<ParallaxElement>();

        private void Awake()
        {
            UpdateParallax(0);
        }

        public void LockParallax()
        {
            foreach (ParallaxElement element in ParallaxElements)
            {
                element.SetAnchorPos();
            }
            _parallaxLocked = true;
        }

        public void UnlockParallax()
        {
            UpdateParallax(0);
            _parallaxLocked = false;
        }

        public Tweener DoParallax(float startValue, float target, float duration)
        {
            UpdateParallax(startValue);
            // SetUpdate(true) runs the tween on unscaled time, so it still plays while
            // Time.timeScale is zero.
            return DOVirtual.Float(startValue, target, duration, UpdateParallax)
                .SetEase(Ease.InOutSine)
                .SetUpdate(true);
        }

        public void UpdateParallax(float parallax)
        {
            ParallaxValue = parallax;

            foreach (ParallaxElement element in ParallaxElements)
            {
                // For example, a value of 0.5 with a MaxParallaxPoint of 200 raises the image 100
                // units above its anchor.
                element.ImageRect.anchoredPosition = new Vector2(element.AnchorPos.x, element.AnchorPos.y + (parallax * element.MaxParallaxPoint));
            }
        }
    }
}

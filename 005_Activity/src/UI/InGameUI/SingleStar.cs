/*
 * Animates one star's fill and background toward a progress value. When progress reaches 1, it
 * swaps the star to the full sprite with a pop. UpdateStar tweens both images and checks the icon
 * when the fill tween completes. _hasPopped lets the pop run only once, and after that the icon
 * never changes.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.InGameUI
{
    /// <summary>
    /// A single star component that visualizes progress toward a full star.
    /// </summary>
    public class SingleStar : MonoBehaviour
    {
        [SerializeField]
        private Image _star;
        [SerializeField]
        private Image _starFill;
        [SerializeField]
        private Image _starBack;

        [SerializeField]
        private Sprite _starEmpty;
        [SerializeField]
        private Sprite _starFull;

        private bool _hasPopped = false;

        [SerializeField]
        private ParticleSystem _starParticles;

        public void UpdateStar(float starProgress, float duration = 0.2f) {
            // Killing the fill tween also drops its pending OnComplete, so only the latest call's
            // progress reaches UpdateStarIcon.
            _starFill.DOKill();

            // Fill the background opposite to the star.
            _starBack.DOFillAmount(1 - starProgress, duration).SetUpdate(true);
            
            // Update the star sprite to match its progress.
            _starFill.DOFillAmount(starProgress, duration).SetUpdate(true).OnComplete(() => {
                UpdateStarIcon(starProgress);
            });
        }

        private void UpdateStarIcon(float starProgress) {

            // Don't update the icon once the star has popped.
            if (_hasPopped) {
                return;
            }
            
            bool isEmpty = _star.sprite == _starEmpty;
            bool isFull = starProgress >= 1;

            // Partial progress on a full sprite resets the star to empty. A pop starts only when
            // the star moves from the empty sprite to full progress.
            if (!isFull && !isEmpty) {
                _star.sprite = _starEmpty;
            } else if (isEmpty && isFull) {
                _hasPopped = true;
                StartCoroutine(PopStar());
            }
        }

        /// <summary>
        /// The sprite switches to full at the 1.5 scale peak, after 0.25 seconds, and then settles
        /// back to 1.
        /// </summary>
        private IEnumerator PopStar() {
            _star.transform.DOScale(1.5f, 0.25f).SetUpdate(true).SetEase(Ease.OutSine);
            yield return new WaitForSecondsRealtime(0.25f);
            _star.sprite = _starFull;
            _star.transform.DOScale(1, 0.5f).SetUpdate(true).SetEase(Ease.InSine);

            if (_starParticles != null) {
                _starParticles.Play();
            }
        }
    }
}

/*
 * Drives a two-stage radial-fill cover over the background. Closing fills every image in the first
 * group to full, then the second group; opening empties the second group first, then the first.
 * Each stage takes half the given duration, runs linearly and ignores time scale
 * (SetUpdate(true)). Between stages, a coroutine polls the first image of the leading group.
 * Transition stops any coroutine still running, so only one direction proceeds at a time.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Agenda.Loading
{
    /// <summary>
    /// Filled image uses a 'radial 360' and 'clockwise' configurations
    /// </summary>
    public class LoadingBackgroundTransition : MonoBehaviour
    {
        [SerializeField] private List<Image> _firstGroup = new();
        [SerializeField] private List<Image> _secondGroup = new();
        private Coroutine _transitionCoroutine;

        /// <summary>
        /// Closed is judged only by the first image of the second group, the group that fills last.
        /// </summary>
        public bool IsFullyClosed => Mathf.Approximately(_secondGroup[0].fillAmount, 1);
        /// <summary>
        /// Open is judged only by the first image of the first group, the group that empties last.
        /// </summary>
        public bool IsFullyOpen => Mathf.Approximately(_firstGroup[0].fillAmount, 0);

        private void Awake()
        {
            foreach (var image in _firstGroup)
            {
                // Both groups start empty, so the background begins fully open.
                image.fillAmount = 0;
            }
            foreach (var image in _secondGroup)
            {
                image.fillAmount = 0;
            }
        }
        
        public void Transition(bool closeBackground, float duration = 0.75f)
        {
            // Stopping the earlier coroutine keeps its pending second stage from starting after a
            // reversal, e.g. an interrupted close will not later fill the second group.
            if(_transitionCoroutine != null) StopCoroutine(_transitionCoroutine);
            if(closeBackground)
                _transitionCoroutine = StartCoroutine(CloseBackground(duration));
            else
                _transitionCoroutine = StartCoroutine(OpenBackground(duration));
        }
        
        //From Half-Filled to Fully-Filled
        private System.Collections.IEnumerator CloseBackground(float duration)
        {
            var targetFill = 1;
            foreach (var image in _firstGroup)
            {
                // Killing any tween still on this image keeps an earlier transition from also
                // driving fillAmount.
                image.DOKill();
                image
                    .DOFillAmount(targetFill, duration / 2)
                    .SetEase(Ease.Linear)
                    .SetUpdate(true);
            }
            
            // With the default duration of 0.75, each stage lasts 0.375 seconds, so the second
            // group starts filling about 0.375 seconds in.
            while(_firstGroup[0].fillAmount < targetFill)
            {
                yield return null;
            }
            
            foreach (var image in _secondGroup)
            {
                image.DOKill();
                image
                    .DOFillAmount(targetFill, duration / 2)
                    .SetEase(Ease.Linear)
                    .SetUpdate(true);
            }
        }
        
        //From Half-Filled to Not-Filled
        private System.Collections.IEnumerator OpenBackground(float duration)
        {
            var targetFill = 0;
            foreach (var image in _secondGroup)
            {
                image.DOKill();
                image
                    .DOFillAmount(targetFill, duration / 2)
                    .SetEase(Ease.Linear)
                    .SetUpdate(true);
            }
            
            // This mirrors the close: the first group empties only once the second group's first
            // image reaches zero.
            while (_secondGroup[0].fillAmount > targetFill)
            {
                yield return null;
            }
            
            foreach (var image in _firstGroup)
            {
                image.DOKill();
                image
                    .DOFillAmount(targetFill, duration / 2)
                    .SetEase(Ease.Linear)
                    .SetUpdate(true);
            }
        }
    }
}

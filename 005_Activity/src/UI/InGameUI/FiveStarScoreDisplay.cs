/*
 * Shows a score as a row of partly filled stars. It can update every star at once over 0.2
 * seconds, or fill them one after another in a coroutine that plays a sound for each star with any
 * fill. Only one timed fill runs at a time, and a timed request made during a fill is dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.InGameUI
{
    public class FiveStarScoreDisplay : MonoBehaviour
    {
        [SerializeField]
        private List<SingleStar> _stars;

        [SerializeField]
        private AudioClip _starFillSfx;

        private Coroutine _fillCoroutine;

        public int TotalStars => _stars.Count;

        public bool FillInProgress => _fillCoroutine != null;

        public void SetStarDisplay(float totalProgress)
        {
            var amts = GetStarFillAmounts(totalProgress);

            for (var i = 0; i < _stars.Count; i++)
            {
                _stars[i].UpdateStar(amts[i], 0.2f);
            }
        }

        public void SetStarDisplay(float totalProgress, float duration)
        {
            if (FillInProgress)
            {
                return;
            }

            _fillCoroutine = StartCoroutine(ShowStarFill(totalProgress, duration));
        }

        private IEnumerator ShowStarFill(float totalProgress, float duration)
        {
            var amts = GetStarFillAmounts(totalProgress);
            // The total duration is split evenly across the stars: 2 seconds with 5 stars gives
            // each star 0.4 seconds of unscaled real time.
            duration /= _stars.Count;

            for (var i = 0; i < _stars.Count; i++)
            {
                _stars[i].UpdateStar(amts[i], duration);
                yield return new WaitForSecondsRealtime(duration);

                // The sound plays after the star's fill wait, and empty stars stay silent.
                if (amts[i] > 0 && _starFillSfx != null)
                {
                    AudioSource.PlayClipAtPoint(_starFillSfx, Camera.main.transform.position);
                }
            }

            _fillCoroutine = null;
        }

        private void OnDisable()
        {
            // Unity stops running coroutines when the object is disabled.
            _fillCoroutine = null;
        }

        /// <summary>
        /// Hands out one unit of progress per star: 2.5 with five stars gives 1, 1, 0.5, 0, 0. A
        /// negative total gives all zeros, and a total above the star count is clamped to it.
        /// </summary>
        private List<float> GetStarFillAmounts(float totalProgress)
        {
            var fills = new List<float>();
            foreach (var _ in _stars)
            {
                totalProgress = Mathf.Clamp(totalProgress, 0f, _stars.Count);
                var fill = Mathf.Clamp01(totalProgress);
                fills.Add(fill);
                totalProgress--;
            }

            return fills;
        }
    }
}

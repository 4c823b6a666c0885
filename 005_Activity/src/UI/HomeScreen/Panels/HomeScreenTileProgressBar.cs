using System.Collections.Generic;
using AssetKits.ParticleImage;
using General;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The track under a tile's story, filled from the left with a burst when it fills.
    /// </summary>
    /// <remarks>
    /// Two fills: the rear one runs slightly ahead of the front one while a segment is walked.
    /// </remarks>
    public class HomeScreenTileProgressBar : ValvotixMonoBehaviour
    {
        [Tooltip("The settled fill - where the bar was before whatever is being shown happened.")]
        [SerializeField]
        private Image _bar;

        [Tooltip("The leading fill, drawn behind. Runs ahead of the front bar during an animation.")]
        [SerializeField]
        private Image _barBehind;

        [Tooltip("The burst played when the track fills - a rung earned, a camp reached. Optional: a bar that is only ever set to a value has nothing to celebrate.")]
        [SerializeField]
        private ParticleImage _complete;

        protected override void Awake()
        {
            base.Awake();

            // The burst is played only on demand, never by itself.
            if (_complete == null)
            {
                return;
            }

            // PlayMode None stops the burst from starting on enable; Stop(true) also clears any
            // particles already emitted.
            _complete.PlayMode = AssetKits.ParticleImage.Enumerations.PlayMode.None;
            _complete.Stop(true);
        }

        /// <summary>
        /// Plays the completion burst.
        /// </summary>
        /// <remarks>
        /// Stopped and restarted rather than played outright, so a burst still playing starts over.
        /// </remarks>
        public void PlayComplete()
        {
            if (_complete == null)
            {
                return;
            }

            _complete.Stop(true);
            _complete.Play();
        }

        /// <summary>
        /// Puts both bars at <paramref name="fill"/>, with no motion.
        /// </summary>
        /// <remarks>
        /// <b>Hides the whole bar when there is no progress.</b>
        /// </remarks>
        public void SetImmediate(float? fill)
        {
            if (fill is { } value)
            {
                // Values outside 0 to 1 are clamped, so 1.3 draws a full bar.
                var clamped = Mathf.Clamp01(value);
                _bar.fillAmount = clamped;
                _barBehind.fillAmount = clamped;
            }

            // A null fill hides the bar and leaves both fill amounts where they were.
            gameObject.SetActive(fill != null);
        }

        /// <summary>
        /// Walks the bar through <paramref name="segments"/> one at a time, bursting whenever a segment crosses its goal.
        /// </summary>
        /// <remarks>
        /// An empty or absent sequence does nothing at all: the track keeps whatever it was showing.
        /// </remarks>
        public System.Collections.IEnumerator Walk(IReadOnlyList<WalkSegment> segments, float secondsPerSegment, System.Action onCrossed = null)
        {
            if (segments == null || segments.Count == 0)
            {
                yield break;
            }

            // Shown even when SetImmediate hid it, so the walk is never run on a bar nobody can see.
            gameObject.SetActive(true);

            foreach (var segment in segments)
            {
                // A segment reports its crossing only after its fill has finished, so the burst
                // plays on a full bar.
                yield return Fill(segment, secondsPerSegment);

                if (segment.Crosses)
                {
                    PlayComplete();
                    onCrossed?.Invoke();
                }
            }
        }

        /// <summary>
        /// Fills from <c>segment.From</c> to <c>segment.To</c> over <paramref name="seconds"/>, with the rear layer running ahead of the front one.
        /// </summary>
        private System.Collections.IEnumerator Fill(WalkSegment segment, float seconds)
        {
            var elapsed = 0f;

            while (elapsed < seconds)
            {
                // Unscaled rather than deltaTime, so a paused time scale does not freeze the walk mid-fill.
                elapsed += Time.unscaledDeltaTime;

                // With a duration of zero or less the loop never runs, and the bar jumps straight
                // to To.
                var t = Mathf.Clamp01(elapsed / seconds);
                // The rear fill leads by 0.12 of the segment's time; at t = 0.5 it is at 0.62, and
                // it reaches the end first.
                var rearT = Mathf.Clamp01(t + 0.12f);

                _barBehind.fillAmount = Mathf.Lerp(segment.From, segment.To, rearT);
                _bar.fillAmount = Mathf.Lerp(segment.From, segment.To, t);

                yield return null;
            }

            // The last frame can stop short of To, so both fills are set exactly here.
            _bar.fillAmount = segment.To;
            _barBehind.fillAmount = segment.To;
        }
    }
}

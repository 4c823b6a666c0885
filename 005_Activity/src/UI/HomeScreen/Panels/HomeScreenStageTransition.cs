using System;
using DG.Tweening;
using General;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Slides one stage view off and another on when the panel that has the stage changes.
    /// </summary>
    public class HomeScreenStageTransition : ValvotixMonoBehaviour
    {
        [SerializeField] private RectTransform _viewport;

        [SerializeField] private float _duration = 0.25f;

        [SerializeField] private Ease _ease = Ease.OutCubic;

        [Tooltip("How far off-stage a view travels, as a fraction of the viewport width. Below 1 the two views overlap, which "
            + "reads as one push rather than two slides.")]
        [Range(0.5f, 1f)]
        [SerializeField] private float _travelFraction = 1f;

        private HomeScreenStageView _outgoing;
        private HomeScreenStageView _incoming;
        private Action _onComplete;

        public void Play(HomeScreenStageView outgoing, HomeScreenStageView incoming, int direction, Action onComplete)
        {
            // A transition still running is finished first, so no view is left stranded
            // part-way off the stage.
            Complete();

            _outgoing = outgoing;
            _incoming = incoming;
            _onComplete = onComplete;

            // Travel is measured per play, so a resized viewport is used; e.g. 1080 wide at 0.8
            // gives 864.
            var travel = _viewport.rect.width * _travelFraction;

            // Switched on before anything moves it.
            incoming.Show();

            // Direction 1 brings the incoming view from the right and sends the outgoing one left;
            // -1 does the reverse.
            SetX(incoming, direction * travel);
            SetX(outgoing, 0f);

            TweenX(incoming, 0f);
            // Only the outgoing tween calls Complete; both share one duration and ease, so they
            // finish together.
            TweenX(outgoing, -direction * travel).OnComplete(Complete);
        }

        /// <summary>
        /// Settles at once: views home, incoming on, outgoing off. A no-op when nothing is
        /// running, so it is safe to call ahead of starting something new.
        /// </summary>
        public void Complete()
        {
            if (_incoming == null && _outgoing == null)
                return;

            // Fields are copied and cleared before the callbacks run, so a Play started from
            // onComplete is not wiped by this call.
            var outgoing = _outgoing;
            var incoming = _incoming;
            var onComplete = _onComplete;

            _outgoing = null;
            _incoming = null;
            _onComplete = null;

            if (incoming != null)
            {
                // Killing the tweens first keeps a late OnComplete from settling again and stops
                // them overwriting the reset.
                incoming.RectTransform.DOKill();
                SetX(incoming, 0f);
            }

            if (outgoing != null)
            {
                outgoing.RectTransform.DOKill();
                // The outgoing view is returned home before it is hidden, so it comes back in
                // place next time it is shown.
                SetX(outgoing, 0f);
                outgoing.Hide();
            }

            onComplete?.Invoke();
        }

        private void OnDisable()
        {
            // A transition is not left running while disabled.
            Complete();
        }

        private Tweener TweenX(HomeScreenStageView view, float x)
            => view.RectTransform.DOAnchorPosX(x, _duration).SetEase(_ease).SetUpdate(true);

        // Only the horizontal position is owned by this; the rest of the layout is the prefab's.
        private static void SetX(HomeScreenStageView view, float x)
        {
            var rt = view.RectTransform;
            var position = rt.anchoredPosition;
            rt.anchoredPosition = new Vector2(x, position.y);
        }
    }
}

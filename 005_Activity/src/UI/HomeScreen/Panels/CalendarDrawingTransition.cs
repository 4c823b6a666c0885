using DG.Tweening;
using General;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Carries the calendar's drawing off in one direction before the month it moves to is drawn,
    /// and back in from the other direction once it has been.
    ///
    /// One move, half of it leaving and half arriving, with the redraw in between while the drawing
    /// is off the page. Fades with the move. Easing out and easing in, so the two halves read as a
    /// single throw from one month to the next.
    ///
    /// Unscaled time, so a transition does not wait on Time.timeScale.
    /// </summary>
    public class CalendarDrawingTransition : ValvotixMonoBehaviour
    {
        public const int Forward = 1;
        public const int Back = -1;

        [Tooltip("The clipping window the drawing travels through. Its width is how far the drawing moves, so it always clears the window whatever screen it is on.")]
        [SerializeField] private RectTransform _viewport;

        [Tooltip("The drawing itself, faded and moved as one thing.")]
        [SerializeField] private CanvasGroup _drawing;

        [Tooltip("The whole move, out and back in. Half of it is spent leaving.")]
        [SerializeField] private float _duration = 0.34f;

        [Tooltip("Leaving accelerates away and arriving decelerates in, so the two halves read as one throw rather than two slides that happen to meet.")]
        [SerializeField] private Ease _outEase = Ease.InCubic;
        [SerializeField] private Ease _inEase = Ease.OutCubic;

        [Tooltip("How far off-page the drawing travels, as a fraction of the viewport width.")]
        [SerializeField, Range(0.5f, 1.5f)] private float _travelFraction = 1f;

        /// <summary>
        /// The month to redraw, held between the two halves of a play.
        /// </summary>
        private System.Action _pendingRedraw;

        private float _restX;
        private bool _playing;

        /// <summary>
        /// True from the start of Play until landing, including the gap where only the redraw is
        /// still owed.
        /// </summary>
        public bool IsPlaying => _pendingRedraw != null || _playing;

        protected override void Awake()
        {
            base.Awake();
            // The rest position is read once, so a transition killed halfway cannot leave a
            // shifted spot as the new rest.
            if (_drawing != null) _restX = Rect.anchoredPosition.x;
        }

        /// <summary>
        /// Carries the drawing off in <paramref name="direction"/>, draws the month via
        /// <paramref name="redraw"/> once it is off, and brings it back in - on unscaled time.
        ///
        /// <paramref name="direction"/> is <see cref="Forward"/> or <see cref="Back"/>.
        /// </summary>
        public void Play(int direction, System.Action redraw)
        {
            if (_drawing == null || _viewport == null || redraw == null) return;

            // A transition already running is finished at once, its redraw included.
            Complete();

            _pendingRedraw = redraw;
            _playing = true;

            float travel = _viewport.rect.width * _travelFraction;
            // A negative duration is treated as zero; each half then completes at once.
            float half = Mathf.Max(_duration, 0f) * 0.5f;

            // No input during the move: it would act on a month that is not there. Restored where
            // the drawing lands.
            _drawing.blocksRaycasts = false;

            // Forward leaves to the left and, in Arrive, comes in from the right; Back is the
            // mirror.
            MoveX(_restX - direction * travel, half, _outEase);
            Fade(0f, half, _outEase).OnComplete(() => Arrive(direction, travel, half));
        }

        /// <summary>
        /// Finishes a running transition at once: any pending redraw is made and the drawing is
        /// put back in place.
        /// </summary>
        public void Complete()
        {
            if (!_playing && _pendingRedraw == null) return;

            // Tweens are killed before the redraw, so no leftover OnComplete can call Arrive and
            // redraw a second time.
            Kill();
            System.Action redraw = _pendingRedraw;
            _pendingRedraw = null;
            _playing = false;
            redraw?.Invoke();
            Park();
        }

        /// <summary>
        /// Drops any running transition without its redraw and puts the drawing back in place.
        /// </summary>
        public void ShowInstantly()
        {
            if (_drawing == null) return;

            Kill();
            _pendingRedraw = null;
            _playing = false;
            Park();
        }

        private void Arrive(int direction, float travel, float half)
        {
            // Cleared before invoking, so a redraw that starts another Play does not run this one
            // again.
            System.Action redraw = _pendingRedraw;
            _pendingRedraw = null;
            redraw?.Invoke();

            // Parked on the other side, to come in from there.
            Rect.anchoredPosition = new Vector2(_restX + direction * travel, Rect.anchoredPosition.y);

            MoveX(_restX, half, _inEase);
            Fade(1f, half, _inEase).OnComplete(Land);
        }

        private void Land()
        {
            _playing = false;
            Park();
        }

        /// <summary>
        /// Where a drawing is left with no transition standing on it: over its page, fully shown,
        /// and taking input again.
        /// </summary>
        private void Park()
        {
            if (_drawing == null) return;

            Rect.anchoredPosition = new Vector2(_restX, Rect.anchoredPosition.y);
            _drawing.alpha = 1f;
            _drawing.blocksRaycasts = true;
        }

        private void OnDisable()
        {
            // A disable mid-move still draws the pending month and leaves the drawing visible and
            // taking input.
            Complete();
        }

        /// <summary>
        /// The drawing's own rect, which the move works on.
        /// </summary>
        private RectTransform Rect => (RectTransform)_drawing.transform;

        private void Kill()
        {
            if (_drawing == null) return;

            // Both the transform's move and the group's fade are tweens, and both must be killed.
            _drawing.transform.DOKill();
            _drawing.DOKill();
        }

        private Tweener MoveX(float x, float duration, Ease ease)
        {
            return Rect.DOAnchorPosX(x, duration).SetEase(ease).SetUpdate(true);
        }

        private Tweener Fade(float alpha, float duration, Ease ease)
        {
            return _drawing.DOFade(alpha, duration).SetEase(ease).SetUpdate(true);
        }
    }
}

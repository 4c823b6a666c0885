using DG.Tweening;
using General;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The base for a screen of the home hub that takes the whole stage rather than one tile of it.
    /// </summary>
    public class HomeScreenStageView : ValvotixMonoBehaviour
    {
        [SerializeField]
        private HomePanelId _panelId;

        [Tooltip("Whether the stage's frosted plate is drawn behind this view. Off for a panel that plays against the home screen's backdrop instead - the mountain, whose art sits behind the whole screen and would otherwise read through the plate.")]
        [SerializeField]
        private bool _drawsStagePanel = true;

        public HomePanelId PanelId => _panelId;
        public bool DrawsStagePanel => _drawsStagePanel;

        /// <summary>
        /// Whether this view is the one currently on the stage.
        /// </summary>
        public bool IsShown { get; private set; }

        /// <summary>
        /// Plays this view's arrival animation. The default does nothing.
        /// </summary>
        public virtual void PlayArrival() { }

        /// <summary>
        /// The sub-page this view is currently showing, or <see cref="HomeSubPageId.None"/> when it has no sub-pages.
        /// </summary>
        public virtual HomeSubPageId CurrentSubPage => HomeSubPageId.None;

        /// <summary>
        /// Attempts to put <paramref name="page"/> on view.
        /// </summary>
        /// <returns><c>true</c> when this panel has that page; <c>false</c> when it does not, in which case nothing moves.</returns>
        public virtual bool TryFocusSubPage(HomeSubPageId page)
        {
            // None is the page every panel has, so asking for it succeeds without moving anything.
            if (page == HomeSubPageId.None)
            {
                return true;
            }

            // The warning names the panel and is attached to this object, so the log entry selects
            // it in the editor.
            Debug.LogWarning(
                $"The {PanelId} panel was asked for {page}, which is not one of its pages.",
                this);

            return false;
        }

        /// <summary>
        /// The cast holds only while the view sits under a Canvas; on a plain Transform it throws.
        /// </summary>
        public RectTransform RectTransform => (RectTransform)transform;

        /// <summary>
        /// Describes a sub-page for a story. The default returns an empty string.
        /// </summary>
        public virtual string Describe(HomeSubPageId page) => string.Empty;

        /// <summary>
        /// Registers this view's work with <paramref name="gathering"/>. The default registers nothing.
        /// </summary>
        public virtual void Contribute(HomeProgressGathering gathering) { }

        /// <summary>
        /// The object is activated even when the view already counts as shown, so a view switched
        /// off from outside comes back without OnShown firing twice.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);

            // A repeat Show returns here, keeping OnShown to one call per hide-show cycle.
            if (IsShown)
            {
                return;
            }

            IsShown = true;
            OnShown();
        }

        /// <summary>
        /// OnHidden runs before deactivation, so an override still sees the view active while it
        /// tidies up.
        /// </summary>
        public void Hide()
        {
            if (IsShown)
            {
                IsShown = false;
                OnHidden();
            }

            // The object is deactivated even when the view was never marked shown, so Hide always
            // leaves it inactive.
            gameObject.SetActive(false);
        }

        protected virtual void OnShown() { }

        protected virtual void OnHidden() { }
    }

    /// <summary>
    /// Moves one sub-page out and another in when the user steps between two pages of the same panel.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A linear-feeling slide with a fade: the caller hands over which page is leaving, which is arriving, and the direction, so this owns no state of any panel's beyond the transition in flight.
    /// </para>
    /// <para>
    /// <b>Direction.</b> Step one deeper and the old page leaves upward while the new one enters from below; step back and it reverses.
    /// </para>
    /// </remarks>
    public class HomeScreenSubPageTransition : ValvotixMonoBehaviour
    {
        /// <summary>
        /// <see cref="Play"/>'s direction: the new page arrives from below.
        /// </summary>
        public const int Deeper = 1;

        /// <summary>
        /// <see cref="Play"/>'s direction: the new page arrives from above.
        /// </summary>
        public const int Back = -1;

        /// <summary>
        /// Both the slide and the fade use this duration, so the two halves of a step finish
        /// together.
        /// </summary>
        [SerializeField]
        private float _duration = 0.3f;

        [SerializeField]
        private Ease _ease = Ease.OutCubic;

        [Tooltip("The clipping window the pages travel through. Its height is how far a page moves, so a page always clears the window whatever the screen it is on.")]
        [SerializeField]
        private RectTransform _viewport;

        /// <summary>
        /// At 0.5 the page moves half the window height, so the leaving and arriving pages overlap
        /// for most of the move.
        /// </summary>
        [Tooltip("How far off-page a view travels, as a fraction of the viewport height. Below 1 the two pages overlap, which reads as one push rather than two slides.")]
        [SerializeField, Range(0.5f, 1f)]
        private float _travelFraction = 1f;

        private CanvasGroup _outgoing;
        private CanvasGroup _incoming;
        private System.Action _onComplete;

        /// <summary>
        /// A transition is in flight only between Play and Complete; Complete clears both fields
        /// before it settles the pages.
        /// </summary>
        public bool IsPlaying => _incoming != null || _outgoing != null;

        /// <summary>
        /// Slides <paramref name="incoming"/> in from one side of the window while <paramref name="outgoing"/> leaves through the other, fading between them, then settles both.
        /// </summary>
        /// <remarks>
        /// A transition already playing is completed first, so a rapid double step collapses into its second half instead of two stacked animations.
        /// </remarks>
        public void Play(CanvasGroup outgoing, CanvasGroup incoming, int direction, System.Action onComplete = null)
        {
            // Missing or identical pages would leave one object being both shown and hidden, so
            // the call does nothing and the callback is not invoked.
            if (outgoing == null || incoming == null || outgoing == incoming)
            {
                return;
            }

            // Finishing the earlier transition first snaps its pages and fires its callback, so
            // that callback is never lost when it is replaced.
            Complete();

            _outgoing = outgoing;
            _incoming = incoming;
            _onComplete = onComplete;

            // The incoming page must be active before it is parked and tweened, because the tweens
            // need a live transform to run on.
            incoming.gameObject.SetActive(true);

            // For example, a 1200-unit viewport at 0.75 gives a 900-unit travel.
            var height = _viewport.rect.height * _travelFraction;

            // With Deeper (1) the incoming page starts at minus the height, so it rises from
            // below; Back mirrors this.
            Park(incoming, -direction * height, 0f, false);
            // Neither page takes raycasts during the move, so a tap mid-slide cannot reach either
            // of them.
            Park(outgoing, 0f, 1f, false);

            TweenY(incoming, 0f);
            Fade(incoming, 1f);

            TweenY(outgoing, direction * height);
            // Only the outgoing fade ends the transition; the other tweens share its duration and
            // ease, so they finish with it.
            Fade(outgoing, 0f).OnComplete(Complete);
        }

        /// <summary>
        /// Ends any transition now, leaving both pages in their resting state and invoking the callback.
        /// </summary>
        /// <remarks>
        /// The targets are snapped rather than left to the motions being killed, so a page is never left half-way. Called from <see cref="OnDisable"/> as well, and from the start of the next <see cref="Play"/>.
        /// </remarks>
        public void Complete()
        {
            if (_incoming == null && _outgoing == null)
            {
                return;
            }

            // The state is copied and cleared before the pages settle or the callback runs, so a
            // callback that starts a new Play does not see the old transition.
            var incoming = _incoming;
            var outgoing = _outgoing;
            var onComplete = _onComplete;

            _outgoing = null;
            _incoming = null;
            _onComplete = null;

            if (incoming != null)
            {
                // Snapping kills the running tweens, so the pages end at rest and DOTween does not
                // fire Complete a second time.
                ShowInstantly(incoming);
            }

            if (outgoing != null)
            {
                HideInstantly(outgoing);
            }

            onComplete?.Invoke();
        }

        /// <summary>
        /// Puts <paramref name="page"/> where a sub-page sits when nothing is transitioning, and shows it.
        /// </summary>
        public void ShowInstantly(CanvasGroup page)
        {
            if (page == null)
            {
                return;
            }

            Kill(page);
            page.gameObject.SetActive(true);
            Park(page, 0f, 1f, true);
        }

        public void HideInstantly(CanvasGroup page)
        {
            if (page == null)
            {
                return;
            }

            Kill(page);
            Park(page, 0f, 1f, true);
            page.gameObject.SetActive(false);
        }

        /// <summary>
        /// A disabled component would leave its tweens stranded, so the transition is settled at
        /// once instead.
        /// </summary>
        private void OnDisable()
        {
            Complete();
        }

        private static void Park(CanvasGroup page, float y, float alpha, bool blocksRaycasts)
        {
            var rect = (RectTransform)page.transform;
            // Only Y moves; the page keeps its horizontal anchoring.
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, y);

            page.alpha = alpha;
            page.blocksRaycasts = blocksRaycasts;
        }

        // By the page's transform as well as its CanvasGroup: the position tween runs on the one, the fade on the other.
        private static void Kill(CanvasGroup page)
        {
            page.transform.DOKill();
            page.DOKill();
        }

        private Tweener TweenY(CanvasGroup page, float y)
        {
            return ((RectTransform)page.transform)
                .DOAnchorPosY(y, _duration)
                .SetEase(_ease)
                .SetUpdate(true);
        }

        private Tweener Fade(CanvasGroup page, float alpha)
        {
            return page.DOFade(alpha, _duration)
                .SetEase(_ease)
                .SetUpdate(true);
        }
    }
}

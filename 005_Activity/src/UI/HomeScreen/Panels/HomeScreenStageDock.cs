using System.Collections.Generic;
using DG.Tweening;
using General;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The middle region of the home screen: the view that currently has the stage.
    ///
    /// The view that has the stage is shown and every other one is put away. The plate behind
    /// the stage and the backdrop tint fade with the views that ask for them.
    /// </summary>
    public class HomeScreenStageDock : ValvotixMonoBehaviour
    {
        [Tooltip("Leave empty to swap instantly.")]
        [SerializeField] private HomeScreenStageTransition _transition;

        [Tooltip("The frosted plate the stage is drawn on. Faded out for views that ask to play against the backdrop instead. Leave empty for "
            + "a stage with no plate.")]
        [SerializeField] private CanvasGroup _stagePanel;

        [Tooltip("The tint over the screen backdrop. Follows the plate, and hides while the home screen is off, since it sits "
            + "outside it. Leave empty for no tint.")]
        [SerializeField] private CanvasGroup _backdropOverlay;

        [SerializeField] private List<HomeScreenStageView> _views = new();

        [Tooltip("Seconds the plate takes to fade. Matched to the mountain path's fade, since the two cross-fade against each other.")]
        [SerializeField] private float _stagePanelFadeDuration = 0.3f;

        public IReadOnlyList<HomeScreenStageView> Views => _views;

        public HomeScreenStageView ShownView { get; private set; }

        private void OnEnable()
        {
            // The overlay sits outside the home screen, so it is set here rather than left
            // where it was while the screen was off.
            if (_backdropOverlay == null)
                return;

            _backdropOverlay.DOKill();
            // The alpha is set without a tween, since a fade started while inactive would not have
            // run.
            _backdropOverlay.alpha = StagePanelAlphaFor(ShownView);
        }

        private void OnDisable()
        {
            if (_backdropOverlay == null)
                return;

            _backdropOverlay.DOKill();

            // Hidden outright while the home screen is off.
            _backdropOverlay.alpha = 0f;
        }

        public void Show(HomePanelId id)
        {
            var incoming = FindView(id);

            // Re-asking for the stage while on it - a panel focused twice in a row - must not
            // re-enter the displayed panel or replay its entry work.
            if (incoming == ShownView && ShownView != null)
                return;

            var outgoing = ShownView;
            ShownView = incoming;

            // The plate fades at once, in parallel with the slide, rather than waiting for it.
            ApplyStagePanel(incoming);

            // Every view other than the two in play is put away.
            foreach (var view in _views)
            {
                if (view != incoming && view != outgoing)
                    view.Hide();
            }

            // Any missing piece, or an inactive dock, swaps at once, since tweens on an inactive
            // dock would not advance.
            if (_transition == null || outgoing == null || incoming == null || !isActiveAndEnabled
                || !gameObject.activeInHierarchy)
            {
                if (outgoing != null)
                    outgoing.Hide();
                if (incoming != null)
                    incoming.Show();
                return;
            }

            _transition.Play(outgoing, incoming, DirectionBetween(outgoing, incoming), null);
        }

        private void ApplyStagePanel(HomeScreenStageView incoming)
        {
            var target = StagePanelAlphaFor(incoming);

            FadeTo(_stagePanel, target);
            FadeTo(_backdropOverlay, target);
        }

        // No view at all reads as a plate too.
        private static float StagePanelAlphaFor(HomeScreenStageView view)
            => view == null || view.DrawsStagePanel ? 1f : 0f;

        private void FadeTo(CanvasGroup group, float target)
        {
            if (group == null)
                return;

            group.DOKill();

            // While inactive no tween would advance, so the plate jumps straight to its target;
            // the overlay is left for OnEnable to set.
            if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            {
                // The overlay is left alone here because OnEnable sets its alpha from the shown
                // view.
                if (group != _backdropOverlay)
                    group.alpha = target;
                return;
            }

            // Independent of time scale so the fade still runs while the game is paused.
            group.DOFade(target, _stagePanelFadeDuration).SetUpdate(true);
        }

        /// <summary>
        /// Whether there is a view for this panel.
        /// </summary>
        public bool HasView(HomePanelId id) => FindView(id) != null;

        public HomeScreenStageView ViewFor(HomePanelId id) => FindView(id);

        private HomeScreenStageView FindView(HomePanelId id)
        {
            foreach (var view in _views)
            {
                // The first view with a matching id wins; a null entry here would throw.
                if (view.PanelId == id)
                    return view;
            }

            return null;
        }

        // Towards the later panel in the enum is towards the right of the dock, and a
        // panel already on the stage travels away the same way.
        private static int DirectionBetween(HomeScreenStageView outgoing, HomeScreenStageView incoming)
            => incoming.PanelId > outgoing.PanelId ? 1 : -1;
    }
}

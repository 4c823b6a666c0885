using System;
using General;
using General.UI;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The home screen, wired up as the tile dock that picks a panel and the stage dock that
    /// shows it.
    ///
    /// The default panel is focused each time the home screen is enabled, after which the
    /// story director, if there is one, is asked to choose the stage.
    /// </summary>
    public class HomeScreenRootPanel : ValvotixMonoBehaviour
    {
        [SerializeField] private HomeScreenTileDock _tileDock;

        [SerializeField] private HomeScreenStageDock _stageDock;

        [Tooltip("Panel focused when the home screen is shown and no story scores above the floor. The screen opens on this "
            + "and the director moves it, so this is what a user with nothing to be told keeps looking at.")]
        [SerializeField] private HomePanelId _defaultPanel;

        [Tooltip("Chooses the opening panel from what the six have to say. Optional: without one the screen simply opens on "
            + "the default panel every time.")]
        [SerializeField] private HomeStoryDirector _director;

        // Whether a panel has been focused yet, so a repeat focus of the same panel is a no-op.
        // OnEnable forces the default panel regardless.
        private bool _hasFocused;

        public event Action<HomePanelId> PanelFocused;

        public HomePanelId FocusedPanel { get; private set; }

        /// <summary>
        /// Where the user is right now: the focused panel, and the sub-page of the shown view.
        /// </summary>
        public HomeRoute CurrentRoute => new(FocusedPanel,
            _stageDock.ShownView == null ? HomeSubPageId.None : _stageDock.ShownView.CurrentSubPage);

        /// <summary>
        /// The view on the stage right now.
        /// </summary>
        public HomeScreenStageView ShownStage => _stageDock.ShownView;

        /// <summary>
        /// The default panel is forced on every enable, even if it was already focused, so the
        /// tile, stage and listeners are set again each time.
        /// </summary>
        void OnEnable()
        {
            _tileDock.TileSelected += FocusPanel;
            ApplyFocus(_defaultPanel, force: true);

            // Runs after the default is applied, so a director that picks nothing leaves the
            // default showing.
            if (_director != null)
                _director.ChooseTheStage();
        }

        void OnDisable()
        {
            _tileDock.TileSelected -= FocusPanel;
        }

        /// <summary>
        /// Takes the stage for one panel. Driven by the tile dock's selection.
        /// </summary>
        public void FocusPanel(HomePanelId id) => Navigate(new HomeRoute(id, HomeSubPageId.None));

        /// <summary>
        /// Goes to a place in the hierarchy: one panel, and on it one of that panel's own pages.
        /// </summary>
        public bool Navigate(HomeRoute route)
        {
            // Focus moves even when the route then fails, so the panel can change while the
            // sub-page does not.
            ApplyFocus(route.Panel, force: false);

            var view = _stageDock.ViewFor(route.Panel);

            if (view == null)
            {
                // Reaching the panel itself still counts; a page on a panel with no view does not.
                if (!route.IsPanelItself)
                    Debug.LogWarning($"Cannot reach {route}: the {route.Panel} panel has no stage view yet.", this);

                // Returning true for the panel itself means a tile tap counts as reached even
                // before the panel has a view.
                return route.IsPanelItself;
            }

            // A movement and a span are only meaningful on a badge's view.
            if (view is BadgeStageView badges)
            {
                // Movement and span are applied before the page switch, so the page opens already
                // on them.
                if (route.HasMovement)
                    badges.ShowMovement(route.Movement, route.Range);

                if (route.HasSpan)
                    badges.OpenOnSpan(route.Span);
            }

            return view.TryFocusSubPage(route.Page);
        }

        private void ApplyFocus(HomePanelId id, bool force)
        {
            // Without force, a repeat focus of the same panel raises no PanelFocused, so listeners
            // run once per change.
            if (!force && _hasFocused && FocusedPanel == id)
                return;

            FocusedPanel = id;
            _hasFocused = true;

            _tileDock.SetSelected(id);
            _stageDock.Show(id);

            PanelFocused?.Invoke(id);
        }
    }
}

using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using General.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// A stage view for a panel that has sub-pages behind its main content, with a breadcrumb
    /// naming the open page and a title and back button leading back to the panel.
    /// </summary>
    public abstract class HomeScreenPanelStageView : HomeScreenStageView
    {
        [Header("Sub pages")]
        [Tooltip("The panel itself. The page the panel opens on, and the one the breadcrumb comes back to.")]
        [SerializeField] private CanvasGroup _mainContent;

        [Tooltip("How a page swap looks. Without one the swap is instant.")]
        [SerializeField] private HomeScreenSubPageTransition _transition;

        [Tooltip("The crumb naming the open page. Hidden while the panel itself is showing.")]
        [SerializeField] private GameObject _breadCrumb;

        [Tooltip("The crumb's label. Its term is set per page rather than authored in the scene.")]
        [SerializeField] private Localize _breadCrumbTitle;

        [Tooltip("The panel's title, which is the way back while a page is open and plain text otherwise.")]
        [SerializeField] private Button _titleButton;

        [Tooltip("The way back out of a page, beside the breadcrumb. Shown only while a page is open, and does the same "
            + "thing as tapping the panel's title.")]
        [SerializeField] private Button _backButton;

        [Tooltip("The pages that live behind the panel. One entry per page; a page with no content built yet is left out "
            + "rather than pointed at nothing.")]
        [SerializeField] private List<SubPageEntry> _subPages = new();

        private HomeSubPageId _currentSubPage = HomeSubPageId.None;

        public override HomeSubPageId CurrentSubPage => _currentSubPage;


        protected override void Awake()
        {
            base.Awake();

            // Title and back button both close the page, which is why the title's interactable
            // state tracks whether a page is open.
            _titleButton.onClick.AddListener(CloseSubPage);
            _backButton.onClick.AddListener(CloseSubPage);
        }

        public override bool TryFocusSubPage(HomeSubPageId page)
        {
            // Asking for the open page again, None included, succeeds without replaying a
            // transition.
            if (page == CurrentSubPage)
                return true;

            // A sub-page with nothing behind it is a panel the build failed to wire up, and the
            // breadcrumb would be promising a page that does not exist.
            var incoming = ContentFor(page);

            if (incoming == null)
            {
                Debug.LogWarning($"The {PanelId} panel has no content for {page}.", this);
                return false;
            }

            var outgoing = ContentFor(CurrentSubPage);

            // The crumb and current page change before the swap starts, so the state reads as the
            // new page while the animation runs.
            ShowCrumbFor(page);
            _currentSubPage = page;

            // With no outgoing content there is nothing to slide out, so the incoming one is
            // simply shown.
            if (_transition == null || outgoing == null)
            {
                // Nothing to animate: swap at once.
                Park(outgoing, shown: false);
                Park(incoming, shown: true);
                return true;
            }

            // Going back to the panel slides with direction -1, any page opens with 1.
            _transition.Play(outgoing, incoming, direction: page == HomeSubPageId.None ? -1 : 1, null);
            return true;
        }

        protected override void OnShown()
        {
            // The panel always comes back up on its main content rather than on the page an
            // earlier visit left open.
            ResetToPanel();
        }

        /// <summary>
        /// Returns to the panel's own main content; the way back out of a sub-page. Wired to both
        /// the panel's title and the back button.
        /// </summary>
        protected void CloseSubPage() => TryFocusSubPage(HomeSubPageId.None);

        /// <summary>
        /// Parks every page and the panel's own content back at once, with none of it animating,
        /// so the panel comes up on its main content.
        /// </summary>
        protected void ResetToPanel()
        {
            // A running swap is settled first so its end cannot show a page after the reset.
            _transition?.Complete();

            foreach (var entry in _subPages)
            {
                // Null entries are skipped here as they are in lookups.
                if (entry != null)
                    Park(entry.Content, shown: false);
            }

            Park(_mainContent, shown: true);
            _currentSubPage = HomeSubPageId.None;
            ShowCrumbFor(HomeSubPageId.None);
        }

        /// <summary>Called whenever a page is brought up, or the panel is parked back in front
        /// of.</summary>
        protected virtual void OnSubPageChanged(bool pageOpen)
        {
        }

        private void ShowCrumbFor(HomeSubPageId page)
        {
            var inSubPage = page != HomeSubPageId.None;

            // The title is the way back out, so it is only live while there is somewhere to go.
            _titleButton.interactable = inSubPage;

            _breadCrumb.SetActive(inSubPage);
            _backButton.SetShown(inSubPage);
            // Called on every crumb update, including when the panel is reset while already on its
            // main content.
            OnSubPageChanged(inSubPage);

            if (!inSubPage)
                return;

            var term = EntryFor(page)?.CrumbTerm;

            // A page with no term leaves the crumb reading what it already reads.
            if (!string.IsNullOrEmpty(term))
                _breadCrumbTitle.SetTerm(term);
        }

        private void Park(CanvasGroup content, bool shown)
        {
            if (content == null)
                return;

            // With a transition present, parking goes through it so its own state stays in step
            // with the content.
            if (_transition == null)
            {
                content.SetShown(shown);
                return;
            }

            if (shown)
                _transition.ShowInstantly(content);
            else
                _transition.HideInstantly(content);
        }

        private CanvasGroup ContentFor(HomeSubPageId page)
            => page == HomeSubPageId.None ? _mainContent : EntryFor(page)?.Content;

        /// <summary>
        /// The first entry for a page wins when a page is listed twice.
        /// </summary>
        private SubPageEntry EntryFor(HomeSubPageId page)
            => _subPages.FirstOrDefault(entry => entry != null && entry.Page == page);

        [System.Serializable]
        private class SubPageEntry
        {
            [Tooltip("Which page this content is.")]
            public HomeSubPageId Page;

            [Tooltip("The content. Slid and faded as one thing, so it needs its own CanvasGroup.")]
            public CanvasGroup Content;

            [Tooltip("The localization term the breadcrumb reads while this page is open.")]
            public string CrumbTerm = "";
        }

    }
}

using System;
using System.Collections.Generic;
using General;
using General.Attributes;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One tile of the home screen dock.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The dock knows which tiles exist and which is selected; each panel owns what the tile says.
    /// </para>
    /// <para>
    /// The <b>headline</b> is fixed per page; only <see cref="_title"/> can be re-termed. The <b>story</b> under it arrives rather than being typed: <see cref="Arrive"/> walks the progress track through its segments and settles on the new story.
    /// </para>
    /// </remarks>
    [RequireComponent(typeof(Button))]
    public class HomeScreenTile : ValvotixMonoBehaviour
    {
        [SerializeField]
        private HomePanelId _panelId;

        [SerializeField]
        private GameObject _selectedBackground;

        [SerializeField]
        private Color _normalColor = Color.white;

        [SerializeField]
        private Color _highlightedColor = Color.white;

        [Header("Story")]
        [Tooltip("The tile's name. Fixed in the prefab for most panels; the mountain re-terms it to the peak being climbed.")]
        [SerializeField]
        private Localize _title;

        [SerializeField]
        private TMP_Text _message;

        [Tooltip("The track under the headline. Optional: a panel whose story is never a distance has none at all, and the activity tile draws a week of dots in its place.")]
        [SerializeField]
        private HomeScreenTileProgressBar _progressBar;

        [Header("News")]
        [Tooltip("Second background, drawn only while the tile is carrying something earned rather than a distance. The same treatment the mountain card gives a finished climb.")]
        [SerializeField]
        private GameObject _highlightBackground;

        [SerializeField]
        private Image _primaryBackground;

        [GetComponent]
        private Button _button;

        /// <summary>
        /// This flag lets Awake keep a story set before the tile woke instead of clearing it.
        /// </summary>
        private bool _hasStory;
        private Coroutine _arrival;

        public event Action<HomeScreenTile> Clicked;
        public HomePanelId PanelId => _panelId;

        /// <summary>
        /// Whether the dock has the user parked on this tile's own page.
        /// </summary>
        public bool IsSelected { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            if (!_hasStory)
            {
                // A tile with no story starts blank: no message, no bar and no highlight.
                ClearStory();
            }

            _button.onClick.AddListener(HandleClick);
        }

        private void OnDestroy()
        {
            if (_button)
            {
                _button.onClick.RemoveListener(HandleClick);
            }
        }

        /// <summary>
        /// Re-terms the tile's name.
        /// </summary>
        /// <remarks>
        /// No change means no work: re-assigning the term re-resolves it.
        /// </remarks>
        public void SetTitleTerm(string term)
        {
            // Skipping an unchanged term avoids a needless re-localisation.
            if (_title.Term == term)
            {
                return;
            }

            _title.SetTerm(term);
        }

        /// <summary>
        /// Sets what the tile is saying and whether it is carrying something earned, without motion.
        /// </summary>
        public void SetStory(string message, float? progress, bool highlighted)
        {
            // A walk still in progress would overwrite this story when it lands, so it is stopped
            // first.
            StopArrival();
            Say(message, highlighted);
            SetProgress(progress);
        }

        private void Say(string message, bool highlighted)
        {
            _hasStory = true;

            _message.text = message;
            _message.gameObject.SetActive(true);

            SetHighlighted(highlighted);
        }

        /// <summary>
        /// Brings a new story in, its track being walked there in steps.
        /// </summary>
        /// <remarks>
        /// <para>
        /// With no walk, or while the tile is not active, the result is told at once.
        /// </para>
        /// <para>
        /// Otherwise the tile first shows <paramref name="wasSaying"/> and <paramref name="wasShowing"/>, so the walk starts from what was on screen, and turns over to the new story when the last crossing is reached.
        /// </para>
        /// </remarks>
        public void Arrive(
            string wasSaying,
            float? wasShowing,
            string message,
            float? progress,
            bool highlighted,
            IReadOnlyList<WalkSegment> walk,
            float secondsPerStep,
            Action onLanded = null)
        {
            // A coroutine cannot start on an inactive object, so the tile lands at once and still
            // reports through onLanded.
            if (walk == null || walk.Count == 0 || !isActiveAndEnabled)
            {
                SetStory(message, progress, highlighted);
                onLanded?.Invoke();
                return;
            }

            StopArrival();
            // The old story goes up unhighlighted, so the highlight appears only when the tile
            // turns over.
            SetStory(wasSaying, wasShowing, false);

            _arrival = StartCoroutine(Walking(message, progress, highlighted, walk, secondsPerStep, onLanded));
        }

        private System.Collections.IEnumerator Walking(
            string message,
            float? progress,
            bool highlighted,
            IReadOnlyList<WalkSegment> walk,
            float secondsPerStep,
            Action onLanded)
        {
            // The tile turns over only at the last crossing; with three crossing segments it
            // changes on the third.
            var remaining = Crossings(walk);
            var turnedOver = false;

            if (_progressBar != null)
            {
                yield return _progressBar.Walk(
                    walk,
                    secondsPerStep,
                    onCrossed: () =>
                    {
                        remaining--;

                        if (remaining > 0)
                        {
                            return;
                        }

                        // The progress value is not set here, because the bar is still walking; it
                        // is settled after the walk ends.
                        turnedOver = true;
                        Say(message, highlighted);
                        onLanded?.Invoke();
                    });
            }

            _arrival = null;
            // The final state is always re-applied, which covers a walk with no crossings and a
            // missing bar.
            SetStory(message, progress, highlighted);

            // onLanded is invoked once, either at the last crossing or here at the end.
            if (!turnedOver)
            {
                onLanded?.Invoke();
            }
        }

        private static int Crossings(IReadOnlyList<WalkSegment> walk)
        {
            var count = 0;

            foreach (var segment in walk)
            {
                if (segment.Crosses)
                {
                    count++;
                }
            }

            return count;
        }

        private void StopArrival()
        {
            if (_arrival == null)
            {
                return;
            }

            StopCoroutine(_arrival);
            _arrival = null;
        }

        private void OnDisable()
        {
            StopArrival();
        }

        /// <summary>
        /// Clears the story without motion.
        /// </summary>
        public void ClearStory()
        {
            _message.gameObject.SetActive(false);
            SetProgress(null);
            SetHighlighted(false);
        }

        private void SetProgress(float? progress)
        {
            if (_progressBar != null)
            {
                _progressBar.SetImmediate(progress);
            }
        }

        private void SetHighlighted(bool highlighted)
        {
            // Both highlight references are required; a tile without them throws here.
            _highlightBackground.SetActive(highlighted);
            _primaryBackground.color = highlighted ? _highlightedColor : _normalColor;
        }

        public void SetSelected(bool selected)
        {
            IsSelected = selected;
            _selectedBackground.SetActive(selected);
        }

        private void HandleClick()
        {
            Clicked?.Invoke(this);
        }
    }
}

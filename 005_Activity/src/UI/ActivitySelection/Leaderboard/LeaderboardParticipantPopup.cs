/*
 * Lets the player pick or create the leaderboard participant for a run. The search panel lists
 * participants from LeaderboardRun.Store that match the trimmed query, with today's score and
 * rank. Its rows are rebuilt on every keystroke, and on every sync end while the popup is open.
 * The create panel adds a new participant to the store. Choosing a row, pressing Enter on an exact
 * name, or creating a name all reach Select, which hides the popup and passes the participant to
 * the callback given to Show. Show must run first to set that callback and to subscribe to
 * OnSyncEnded; Hide and OnDestroy remove the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activity.Pickleball.Leaderboard;
using Activity.Pickleball.Leaderboard.Model;
using General.UI;
using TMPro;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.Leaderboard
{
    public class LeaderboardParticipantPopup : MonoBehaviour
    {
        [SerializeField]
        private Modal _modal;

        [Header("Search panel")]
        [SerializeField]
        private GameObject _searchPanel;

        [SerializeField]
        private TMP_InputField _searchInput;

        [SerializeField]
        private ScrollRect _resultsScroll;

        [SerializeField]
        private Button _scrollUpButton;

        [SerializeField]
        private Button _scrollDownButton;

        [SerializeField]
        private RectTransform _resultsRoot;

        [SerializeField]
        private LeaderboardParticipantRow _rowPrefab;

        [SerializeField]
        private Button _createButton;

        [SerializeField]
        private TextMeshProUGUI _createButtonText;

        [SerializeField]
        private TextMeshProUGUI _emptyText;

        [Header("Create panel")]
        [SerializeField]
        private GameObject _createPanel;

        [SerializeField]
        private TMP_InputField _nameInput;

        [SerializeField]
        private TMP_InputField _organizationInput;

        [SerializeField]
        private Button _continueButton;

        [SerializeField]
        private Button _backButton;

        /// <summary>
        /// Rows now on screen, in display order. RefreshResults replaces all of them; ScrollRows
        /// uses them to measure row spacing, and SubmitSearch uses them to find an exact name.
        /// </summary>
        private readonly List<LeaderboardParticipantRow> _rows = new List<LeaderboardParticipantRow>();

        private Action<CompetitionParticipant> _onSelected;

        private void Awake()
        {
            // Listeners are wired once here and stay for the popup's lifetime.
            _searchInput.onValueChanged.AddListener(_ => RefreshResults());
            _searchInput.onSubmit.AddListener(_ => SubmitSearch());
            // Enter in either create field acts like Continue; CreateAndContinue ignores a blank
            // name.
            _nameInput.onSubmit.AddListener(_ => CreateAndContinue());
            _organizationInput.onSubmit.AddListener(_ => CreateAndContinue());
            _createButton.onClick.AddListener(ShowCreatePanel);
            _scrollUpButton.onClick.AddListener(() => ScrollRows(-1));
            _scrollDownButton.onClick.AddListener(() => ScrollRows(1));
            _nameInput.onValueChanged.AddListener(_ => RefreshContinueButton());
            _continueButton.onClick.AddListener(CreateAndContinue);
            _backButton.onClick.AddListener(ShowSearchPanel);
        }

        public void Show(Action<CompetitionParticipant> onSelected)
        {
            _onSelected = onSelected;
            _modal.Open();
            // Clears the query without firing onValueChanged; ShowSearchPanel then does the one
            // refresh.
            _searchInput.SetTextWithoutNotify(string.Empty);
            ShowSearchPanel();
            _searchInput.ActivateInputField();
            
            // Removing before adding keeps repeated Show calls from subscribing RefreshResults
            // more than once.
            LeaderboardSync.OnSyncEnded -= RefreshResults;
            LeaderboardSync.OnSyncEnded += RefreshResults;
        }

        public void Hide()
        {
            LeaderboardSync.OnSyncEnded -= RefreshResults;
            _modal.Close();
        }

        private void OnDestroy()
        {
            LeaderboardSync.OnSyncEnded -= RefreshResults;
        }

        private void ShowSearchPanel()
        {
            _createPanel.SetActive(false);
            _searchPanel.SetActive(true);
            RefreshResults();
        }

        private void ShowCreatePanel()
        {
            _searchPanel.SetActive(false);
            _createPanel.SetActive(true);
            // Fills the name with the trimmed search text, so a name that was searched for and not
            // found carries over into create.
            _nameInput.text = _searchInput.text.Trim();
            _organizationInput.text = string.Empty;
            RefreshContinueButton();
            // Turning off select-all on focus, then moving the caret to the end, lets typing
            // continue after the prefilled name rather than replace it.
            _nameInput.onFocusSelectAll = false;
            _nameInput.ActivateInputField();
            _nameInput.caretPosition = _nameInput.text.Length;
        }

        private void RefreshResults()
        {
            var query = _searchInput.text.Trim();
            var store = LeaderboardRun.Store;
            var shown = store.SearchParticipants(query);
            // Maps today's ranking by participant id. ToDictionary throws on a duplicate id, so
            // each participant must appear at most once in the ranking.
            var todayByParticipant = store.GetRanking(LeaderboardPeriod.Today)
                .ToDictionary(e => e.Participant.ParticipantId);

            // Every old row is destroyed before new ones are made; Destroy takes effect at the end
            // of the frame.
            foreach (var row in _rows)
                Destroy(row.gameObject);
            _rows.Clear();

            foreach (var participant in shown)
            {
                var row = Instantiate(_rowPrefab, _resultsRoot);
                // A participant with no entry today gets null, and the row hides its standing.
                todayByParticipant.TryGetValue(participant.ParticipantId, out var today);
                row.Bind(participant, today, Select);
                _rows.Add(row);
            }

            // After a rebuild the list stops any scroll motion and returns to its top.
            _resultsScroll.StopMovement();
            _resultsRoot.anchoredPosition = Vector2.zero;

            // Keeps the empty message after the rows just added to its parent.
            _emptyText.transform.SetAsLastSibling();
            _emptyText.gameObject.SetActive(shown.Count == 0);
            _emptyText.text = string.IsNullOrEmpty(query)
                ? "No players yet. Be the first!"
                : $"No player named \"{query}\"";

            // A case-insensitive exact match changes the label. For example, the query "ann" with
            // "Ann" listed gives "Add Another Name"; the query "ann" with only "Anna" listed gives
            // "Add My Name".
            var exactMatch = shown.Any(m =>
                string.Equals(m.DisplayName, query, StringComparison.OrdinalIgnoreCase));
            _createButtonText.text = exactMatch ? "Add Another Name" : "Add My Name";
        }

        /// <summary>
        /// Moves the content by whole rows, using the vertical gap between the first two rows; it
        /// needs at least two rows. With rows at y -40 and -140 the spacing is 100, so the down
        /// button (rows = 1) adds 100 to the content's y and the up button subtracts 100.
        /// </summary>
        private void ScrollRows(int rows)
        {
            if (_rows.Count < 2)
                return;

            var spacing = _rows[0].transform.localPosition.y - _rows[1].transform.localPosition.y;
            _resultsScroll.StopMovement();
            _resultsRoot.anchoredPosition += new Vector2(0f, rows * spacing);
        }

        private void SubmitSearch()
        {
            var query = _searchInput.text.Trim();
            // Enter selects the first row whose name equals the query, ignoring case, by clicking
            // it. Otherwise it opens create with the query prefilled.
            var exactRow = _rows.FirstOrDefault(r =>
                string.Equals(r.DisplayName, query, StringComparison.OrdinalIgnoreCase));
            if (exactRow != null)
                exactRow.Click();
            else
                ShowCreatePanel();
        }

        private void RefreshContinueButton()
        {
            // A name made only of whitespace leaves Continue disabled.
            _continueButton.interactable = !string.IsNullOrWhiteSpace(_nameInput.text);
        }

        private void CreateAndContinue()
        {
            var name = _nameInput.text.Trim();
            if (string.IsNullOrEmpty(name))
                return;

            // The organization is passed as typed, untrimmed and possibly empty.
            var participant = LeaderboardRun.Store.AddParticipant(name, _organizationInput.text);
            Select(participant);
        }

        private void Select(CompetitionParticipant participant)
        {
            // Hides first, so the sync subscription is gone before the callback runs.
            Hide();
            _onSelected?.Invoke(participant);
        }
    }
}

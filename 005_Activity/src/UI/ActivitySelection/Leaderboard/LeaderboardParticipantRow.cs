/*
 * Shows one participant in the search list: name, organization and today's standing, each hidden
 * when it has no value. Bind replaces the button's runtime listeners, so a tap calls only the
 * latest callback with the latest participant. Click lets the popup fire the same selection from
 * code.
 */
using System;
using Activity.Pickleball.Leaderboard;
using Activity.Pickleball.Leaderboard.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.Leaderboard
{
    public class LeaderboardParticipantRow : MonoBehaviour
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private TextMeshProUGUI _nameText;

        [SerializeField]
        private TextMeshProUGUI _organizationText;

        [SerializeField]
        private TextMeshProUGUI _standingText;

        public string DisplayName { get; private set; }

        public void Bind(CompetitionParticipant participant, LeaderboardEntry today, Action<CompetitionParticipant> onSelected)
        {
            DisplayName = participant.DisplayName;
            _nameText.text = participant.DisplayName;
            _organizationText.text = participant.Organization ?? string.Empty;
            _organizationText.gameObject.SetActive(!string.IsNullOrEmpty(participant.Organization));
            // N0 uses the current culture's grouping; a score of 12345 at rank 3 shows as "12,345
            // pts · #3 today" in English cultures.
            _standingText.text = today != null ? $"{today.Score:N0} pts · #{today.Rank} today" : string.Empty;
            _standingText.gameObject.SetActive(today != null);

            // RemoveAllListeners clears only listeners added in code; listeners set in the
            // inspector stay.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => onSelected(participant));
        }

        public void Click()
        {
            _button.onClick.Invoke();
        }
    }
}

using Activity.Pickleball;
using Activity.Pickleball.Leaderboard;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.InGameUI
{
    /// <summary>
    /// In-game HUD for Virtual Pickleball's leaderboard mode.  Shows the
    /// patient's running score and hit streak during the session.
    /// No-ops outside leaderboard mode so it can be added unconditionally
    /// to the activity prefab.
    /// </summary>
    public class LeaderboardHud : MonoBehaviour
    {
        [SerializeField]
        private GameObject _fiveStarArea;

        [SerializeField]
        private GameObject _leaderboardArea;

        [SerializeField]
        private TextMeshProUGUI _timeText;

        [SerializeField]
        private TextMeshProUGUI _scoreText;

        [SerializeField]
        private TextMeshProUGUI _streakText;

        [SerializeField]
        private Color _timeTextColor = new Color(0f, 0f, 0.34f, 1);

        private PickleballController _controller;

        /// <summary>
        /// Starting at -1 means the first real values never match, so the first Update always
        /// renders.
        /// </summary>
        private int _shownScore = -1;
        private int _shownStreak = -1;
        private float _shownMultiplier = -1f;

        private void Start()
        {
            _controller = Object.FindAnyObjectByType<PickleballController>();

            // Hide unconditionally when not in leaderboard mode so this HUD can live on the
            // shared prefab and still work for free-play and five-star sessions.
            bool show = _controller != null && _controller.IsLeaderboardMode;
            _leaderboardArea.SetActive(show);
            // Disabling the component stops Update, so outside leaderboard mode it never polls the
            // scorer.
            enabled = show;
            
            if (!show) {
                return;
            }

            // Leaderboard mode replaces the star rating, so the five-star area is hidden only when
            // this HUD is shown.
            _fiveStarArea.SetActive(false);

            _timeText.gameObject.SetActive(true);
            _timeText.color = _timeTextColor;

            Render(0, 0, 1f);
        }

        private void Update()
        {
            LeaderboardScorer scorer = _controller?.LeaderboardScorer;
            if (scorer == null) {
                return;
            }

            int score = scorer.Score;
            int streak = scorer.CurrentStreak;
            float multiplier = scorer.CurrentStreakMultiplier;

            // Text is rebuilt only when a value changes, avoiding a TextMeshPro layout pass every
            // frame; Approximately avoids float noise re-rendering.
            if (score == _shownScore && streak == _shownStreak && Mathf.Approximately(multiplier, _shownMultiplier)) {
                return;
            }

            Render(score, streak, multiplier);
        }

        private void Render(int score, int streak, float multiplier)
        {
            _shownScore = score;
            _shownStreak = streak;
            _shownMultiplier = multiplier;

            // N0 adds group separators with no decimals, so 12345 shows as "12,345 pts" under an
            // English culture.
            _scoreText.text = $"{score:N0} pts";

            // A streak of 0 or 1 shows nothing; the multiplier suffix appears only above 1, e.g. 5
            // and 1.25 gives "5 in a row!  ×1.25".
            if (streak < 2) {
                _streakText.text = string.Empty;
            } else {
                _streakText.text = multiplier > 1f
                    ? $"{streak} in a row!  ×{multiplier:0.00}"
                    : $"{streak} in a row!";
            }
        }
    }
}

/*
 * Fills a modal with one play's results and keeps it current. Show stores the play, participant
 * and callbacks, renders once, then renders again on every LeaderboardSync.OnSyncEnded until the
 * modal closes. Render reads today's ranking from LeaderboardRun.Store for the total and rank,
 * picks the title and subtitle, and builds the share panel and sync line. Closing calls the
 * play-again or done callback depending on the button used, and the decoded QR texture is reused
 * across renders.
 */
using System;
using System.Linq;
using Activity.Pickleball.Leaderboard;
using Activity.Pickleball.Leaderboard.Model;
using TMPro;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.Leaderboard
{
    // The round debrief: the player's score for the round, where it ranked for today, and a QR code to
    // carry it home. Public sharing is optional, so when it is off there is no share panel, just the score.
    public class LeaderboardResultsPopup : MonoBehaviour
    {
        [SerializeField] private Modal _modal;

        [SerializeField] private TextMeshProUGUI _titleText;
        [SerializeField] private TextMeshProUGUI _subtitleText;
        [SerializeField] private TextMeshProUGUI _sessionScoreText;
        [SerializeField] private TextMeshProUGUI _volleysText;
        [SerializeField] private TextMeshProUGUI _bestStreakText;
        [SerializeField] private TextMeshProUGUI _totalText;
        [SerializeField] private TextMeshProUGUI _rankText;

        [SerializeField] private GameObject _sharePanel;
        [SerializeField] private RawImage _qrImage;
        [SerializeField] private TextMeshProUGUI _publicUrlText;
        [SerializeField] private Button _publicUrlButton;
        /// <summary>
        /// Set by RenderShare. The link button does nothing while it is null or empty.
        /// </summary>
        private string _publicUrl;

        [SerializeField] private TextMeshProUGUI _syncText;

        [SerializeField] private Button _playAgainButton;
        [SerializeField] private Button _doneButton;

        private CompetitionPlay _play;
        private CompetitionParticipant _participant;
        private Action _onPlayAgain;
        private Action _onDone;
        private Texture2D _qrTexture;
        /// <summary>
        /// The Base64 string last decoded into _qrTexture, so a render with the same QR skips
        /// decoding.
        /// </summary>
        private string _qrSource;
        /// <summary>
        /// Set only by the play-again button and cleared in OnClose, so any other close, including
        /// Hide called from outside, ends in _onDone.
        /// </summary>
        private bool _playingAgain;

        private void Awake()
        {
            _publicUrlButton.onClick.AddListener(() =>
            {
                if (!string.IsNullOrEmpty(_publicUrl))
                {
                    Application.OpenURL(_publicUrl);
                }
            });

            _doneButton.onClick.AddListener(Hide);

            _playAgainButton.onClick.AddListener(() =>
            {
                _playingAgain = true;
                Hide();
            });

            _modal.OnClose += () =>
            {
                // Stops sync events from rendering a closed popup.
                LeaderboardSync.OnSyncEnded -= Render;

                if (_playingAgain)
                {
                    _playingAgain = false;
                    _onPlayAgain?.Invoke();
                }
                else
                {
                    _onDone?.Invoke();
                }
            };
        }

        private void OnDestroy()
        {
            // Releases the static event's hold on this component and frees the texture this code
            // created.
            LeaderboardSync.OnSyncEnded -= Render;

            if (_qrTexture != null)
            {
                Destroy(_qrTexture);
            }
        }

        public void Show(CompetitionPlay play, CompetitionParticipant participant,
            Action onPlayAgain, Action onDone)
        {
            _play = play;
            _participant = participant;
            _onPlayAgain = onPlayAgain;
            _onDone = onDone;

            Render();

            // Removing before adding keeps a repeated Show from subscribing Render twice.
            LeaderboardSync.OnSyncEnded -= Render;
            LeaderboardSync.OnSyncEnded += Render;

            _modal.Open();
        }

        public void Hide()
        {
            _modal.Close();
        }

        private void Render()
        {
            var store = LeaderboardRun.Store;
            // Zero volleys means nothing was recorded, whatever Score holds.
            var hasScore = _play.SuccessfulVolleys > 0;

            // The player's own row, from the store as it stands now.
            var rows = store.GetRanking(LeaderboardPeriod.Today);
            var own = rows.FirstOrDefault(e => e.Participant.ParticipantId == _participant.ParticipantId);
            // With no row for this participant today, the total shows 0 and the rank shows "-".
            var total = own != null ? own.Score : 0;
            var name = _participant.DisplayName;
            var notCounted = LeaderboardSync.NotCounted.ContainsKey(_play.PlaySessionId);

            _titleText.text = !hasScore ? "No Volleys This Time"
                : _play.EndedEarly ? "Stopped Early" : "Great Game!";

            // Checks run in order: no volleys, then not counted, then ended early. An early stop
            // with 3 volleys that was not counted gets "Nice round", not the early-stop line.
            _subtitleText.text = !hasScore ? $"Nothing was recorded, {name}. Give it another go!"
                : notCounted ? $"Nice round, {name}."
                : _play.EndedEarly ? $"Your {Volleys(_play.SuccessfulVolleys)} still count, {name}."
                : $"Every volley added to your total, {name}.";
            _subtitleText.gameObject.SetActive(true);

            _sessionScoreText.text = _play.Score.ToString("N0");
            _volleysText.text = _play.SuccessfulVolleys.ToString("N0");
            _bestStreakText.text = _play.BestVolleyStreak.ToString("N0");
            _totalText.text = total.ToString("N0");
            // Rank is out of every row for today, e.g. "3 of 12".
            _rankText.text = own != null ? $"{own.Rank} of {rows.Count}" : "-";

            RenderShare(store.Competition);

            _syncText.text = SyncMessage(store, _play.PlaySessionId);
            _syncText.gameObject.SetActive(!string.IsNullOrEmpty(_syncText.text));
        }

        private static string Volleys(int count)
        {
            return count == 1 ? "1 volley" : $"{count} volleys";
        }

        private void RenderShare(global::Activity.Pickleball.Leaderboard.Model.Competition competition)
        {
            var url = competition?.PublicUrl;
            _publicUrl = url;
            // The panel depends on the QR data, not the URL, so a URL without QR data hides it.
            var enabled = !string.IsNullOrEmpty(competition?.PublicUrlQrPngBase64);
            _sharePanel.SetActive(enabled);

            // The scheme is removed only for display, and the button still opens the full URL.
            _publicUrlText.text = "<u>" + (url ?? string.Empty).Replace("https://", string.Empty)
                                                                  .Replace("http://", string.Empty) + "</u>";

            _qrImage.gameObject.SetActive(enabled);
            // competition is non-null past this point, because enabled requires its QR string.
            if (!enabled || _qrSource == competition.PublicUrlQrPngBase64) return;

            try
            {
                // The 2×2 size is only initial, since LoadImage resizes the texture to the PNG's
                // dimensions.
                _qrTexture ??= new Texture2D(2, 2);
                _qrTexture.LoadImage(Convert.FromBase64String(competition.PublicUrlQrPngBase64));
                // Point filtering keeps the QR blocks sharp when scaled.
                _qrTexture.filterMode = FilterMode.Point;
                _qrImage.texture = _qrTexture;
                _qrSource = competition.PublicUrlQrPngBase64;
            }
            catch (Exception e)
            {
                // _qrSource stays unchanged, so the next render tries the decode again.
                Debug.LogWarning("[Leaderboard] Could not decode the QR image: " + e.Message);
                _qrImage.gameObject.SetActive(false);
            }
        }

        // Pending work is not an error: it is what is owed once the booth is back online.
        private static string SyncMessage(ICompetitionStore store, string playSessionId)
        {
            // A not-counted reason takes priority over the pending and freshness messages.
            if (LeaderboardSync.NotCounted.TryGetValue(playSessionId, out var reason))
            {
                return $"<b>This score was not counted:</b> {reason}. Please ask the booth staff.";
            }

            var pending = store.PendingPlays.Any(p => p.PlaySessionId == playSessionId);

            if (pending)
            {
                // Pending plays are described by staff sign-in first, then by whether a sync is
                // running.
                if (!LeaderboardSync.IsStaffSignedIn())
                {
                    return "Your score is saved. Booth staff will post it to the leaderboard.";
                }

                return LeaderboardSync.IsBusy
                    ? "Sending your score to the leaderboard…"
                    : "Your score is saved here and will post when the booth is back online.";
            }

            // No timestamp gives an empty message, and Render then hides _syncText.
            if (!store.AsOfUtc.HasValue) return string.Empty;

            // Judged against server time, so a clock set in the past cannot make fresh data look stale.
            var age = store.ServerUtcNow - store.AsOfUtc.Value;
            // Data under a minute old shows no line. Beyond that, whole units are truncated: 59
            // min 50 s shows "59 min ago" and 2 h 40 min shows "2 h ago".
            if (age < TimeSpan.FromMinutes(1)) return string.Empty;

            return age < TimeSpan.FromHours(1)
                ? $"Leaderboard as of {(int)age.TotalMinutes} min ago."
                : $"Leaderboard as of {(int)age.TotalHours} h ago.";
        }
    }
}

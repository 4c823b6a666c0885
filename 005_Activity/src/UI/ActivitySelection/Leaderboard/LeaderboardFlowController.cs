/*
 * Runs pickleball leaderboard play from the activity selection screen. From Start it calls
 * LeaderboardSync.Refresh at once and then every two minutes. When a launch is for the pickleball
 * tile in leaderboard sub-mode, it shows a participant popup, stores the chosen participant on
 * LeaderboardRun and only then runs the launch it was given. When the scene starts with a pending
 * result and a participant, it shows the results popup once, offering play again or done. Both
 * popups are spawned on first use, inactive, under _popupParent, and are then reused.
 */
using System;
using Activity.Pickleball.Leaderboard;
using General;
using General.Configuration;
using UI.ActivitySelection.GameModes;
using UnityEngine;

namespace UI.ActivitySelection.Leaderboard
{
    public class LeaderboardFlowController : MonoBehaviour
    {
        [SerializeField]
        private ActivityDataList _dataList;

        [SerializeField]
        private LeaderboardParticipantPopup _participantPopupPrefab;

        [SerializeField]
        private LeaderboardResultsPopup _resultsPopupPrefab;

        [SerializeField]
        private Transform _popupParent;

        /// <summary>
        /// Looked up again on each access, so it follows any change to _dataList.
        /// </summary>
        private ActivityTileData PickleballData => _dataList.GetDataForModule(ModuleType.Pickleball);

        private LeaderboardParticipantPopup _participantPopup;

        public Action<ActivityTileData> LaunchActivity { get; set; }

        /// <summary>
        /// With the zero start delay in Start, the first refresh happens on the first frame and
        /// later ones every 120 seconds.
        /// </summary>
        private const float RefreshIntervalSeconds = 120f;

        /// <summary>
        /// Created the first time it is read and cached after that; Spawn leaves the new instance
        /// inactive.
        /// </summary>
        private LeaderboardParticipantPopup ParticipantPopup =>
            _participantPopup ?? (_participantPopup = Spawn(_participantPopupPrefab));

        private LeaderboardResultsPopup ResultsPopup =>
            _resultsPopup ?? (_resultsPopup = Spawn(_resultsPopupPrefab));

        private LeaderboardResultsPopup _resultsPopup;

        private void Awake()
        {
            // Only logs: Spawn still runs with a null parent, and Instantiate then places the
            // popup at the scene root.
            if (_popupParent == null)
            {
                Debug.LogError("[Leaderboard] LeaderboardFlow has no popup parent; its popups " +
                               "would spawn outside any canvas");
            }
        }

        private void Start()
        {
            InvokeRepeating(nameof(RefreshSync), 0f, RefreshIntervalSeconds);

            // A pending result is shown only if a participant is also set; otherwise it stays in
            // LeaderboardRun untouched.
            if (LeaderboardRun.PendingResult == null || !LeaderboardRun.HasParticipant)
                return;

            var competition = LeaderboardRun.PendingResult;
            // Cleared before Show so the same result is not shown again the next time this
            // controller starts.
            LeaderboardRun.PendingResult = null;
            ResultsPopup.Show(competition, LeaderboardRun.Participant, PlayAgain, Done);
        }

        /// <summary>
        /// Returns true when it takes over the launch; the caller must then not launch itself. The
        /// launch delegate runs only once a participant has been picked or created in the popup.
        /// </summary>
        public bool TryInterceptLaunch(ActivityTileData data, Action launch)
        {
            if (!IsLeaderboardLaunch(data))
                return false;

            // Starts a fresh sync; the open popup reruns its search when LeaderboardSync raises
            // OnSyncEnded.
            LeaderboardSync.Refresh();
            ParticipantPopup.Show(participant =>
            {
                LeaderboardRun.Participant = participant;
                // Records the competition that was current at launch, or 0 when there is none.
                LeaderboardRun.LaunchedCompetitionId = LeaderboardRun.Competition?.CompetitionId ?? 0;
                launch();
            });
            
            return true;
        }

        private void RefreshSync()
        {
            LeaderboardSync.Refresh();
        }

        private static void Done()
        {
            LeaderboardRun.Participant = null;
        }

        private void PlayAgain()
        {
            // Clears the participant first, then asks the owner to launch the pickleball tile
            // again; nothing happens if LaunchActivity is unset.
            Done();
            LaunchActivity?.Invoke(PickleballData);
        }

        /// <summary>
        /// True only for the pickleball tile, with the leaderboard sub-mode selected, while the run
        /// is open for play. If the leaderboard mode is selected but closed, the selection is
        /// switched to volley and false is returned, so the caller goes on with its normal launch.
        /// </summary>
        private static bool IsLeaderboardLaunch(ActivityTileData data)
        {
            if (data == null || data.Type != ModuleType.Pickleball)
                return false;

            if (SingletonC<GameModeManager>.Instance.GetModeForModule(data).SubType !=
                ModuleType.Pickleball_Leaderboard)
                return false;

            if (LeaderboardRun.IsOpenForPlay)
                return true;

            SingletonC<GameModeManager>.Instance.SetSelectedMode(ModuleType.Pickleball,
                ModuleType.Pickleball_Volley);

            return false;
        }

        private T Spawn<T>(T prefab) where T : Component
        {
            var instance = Instantiate(prefab, _popupParent);
            instance.gameObject.SetActive(false);
            return instance;
        }
    }
}

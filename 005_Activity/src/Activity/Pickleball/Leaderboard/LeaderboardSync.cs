using System;
using System.Collections.Generic;
using System.Linq;
using GlobalBehaviours;
using UI.Login;
using UnityEngine;

namespace Activity.Pickleball.Leaderboard
{
    /// <summary>
    /// Keeps the local leaderboard copy in step with the portal: push the booth's pending plays, read back the authoritative
    /// snapshot. A play stays in the local copy as pending until the portal confirms it.
    ///
    /// Triggers: sign-in, and any caller of Refresh.
    /// </summary>
    public static class LeaderboardSync
    {
        internal static ILeaderboardPortal Portal { get; set; } = new PortalServiceAdapter();

        /// <summary>
        /// Staff means signed in and flagged admin; both are needed before anything is sent.
        /// </summary>
        internal static Func<bool> IsStaffSignedIn { get; set; } = () =>
            GlobalBehaviours.Global.UserSettings?.LoggedInUser != null && GlobalBehaviours.Global.UserSettings.LoggedInUserIsAdmin;

        internal static Func<string> SignedInUserId { get; set; } =
            () => GlobalBehaviours.Global.UserSettings?.LoggedInUser?.ID.ToString();

        /// <summary>
        /// A refresh started while one is already running is noted here and run again as soon as the first one finishes.
        /// </summary>
        private static bool _busy;
        /// <summary>
        /// Set only while busy; Finish consumes it and starts one more pass, so any number of calls
        /// during a run fold into a single rerun.
        /// </summary>
        private static bool _runAgain;

        public static bool IsBusy => _busy;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void HookLogin()
        {
            LoginFlow.OnSuccessfulLogin -= Refresh;
            LoginFlow.OnSuccessfulLogin += Refresh;
        }

        /// <summary>
        /// Pushes pending plays and, once nothing is pending, reads back the authoritative snapshot. A no-op when the operator
        /// isn't a signed-in staff, or when a refresh is already running — the running one carries on and a note is kept to run
        /// another as soon as it finishes.
        /// </summary>
        public static void Refresh()
        {
            if (!IsStaffSignedIn()) return;
            if (_busy)
            {
                _runAgain = true;
                return;
            }

            _busy = true;
            // Step runs one play per round trip and calls itself from the portal callbacks until
            // the queue is empty or a failure stops it.
            Step();
        }

        private static void Step()
        {
            try
            {
                // Any throw here ends the run through Finish, so _busy is always cleared and a
                // later Refresh can start.
                StepCore();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Leaderboard] Sync step failed: {ex}");
                Finish(reachedPortal: false);
            }
        }

        private static void StepCore()
        {
            var store = LeaderboardRun.Store;

            /* Only plays recorded by the signed-in user, or by nobody in particular, are sent. */
            var owner = SignedInUserId();
            // Plays of other users stay queued untouched; they are skipped, not dropped, and wait
            // for their owner to sign in.
            var play = store.PendingPlays.FirstOrDefault(p => string.IsNullOrEmpty(p.OwnerUserId) || p.OwnerUserId == owner);

            if (play == null)
            {
                /* Nothing of our own left to send. */
                Portal.GetCompetitionSnapshot(OnSnapshot);
                return;
            }

            var participant = store.GetParticipant(play.ParticipantId);
            if (participant == null)
            {
                /* Cannot be sent without its participant. Left in place it would block every play queued behind it, so it is dropped. */
                Debug.LogError($"[Leaderboard] Pending play {play.PlaySessionId} has no participant, dropping it");
                store.RemovePendingPlay(play.PlaySessionId);
                // Recursion moves on to the next play; each round removes one play, so it ends.
                Step();
                return;
            }

            // The id is captured rather than the play object, since the reply handler removes by
            // id.
            Portal.PostCompetitionPlay(CompetitionWire.ToWire(play, participant), (status, response) => OnPlayPosted(play.PlaySessionId, status, response));
        }

        private static void OnPlayPosted(string playSessionId, WCF.Status status,
            OBTENEX.Portal.Contract.WCFModels.WCFCompetitionPlayResponse response)
        {
            // A call that completed but reports Success false is handled like a transport failure
            // unless it carries the validation code.
            var reachedPortal = status == WCF.Status.Success && response?.Success == true;

            if (!reachedPortal)
            {
                if (response != null && response.ErrorCode == OBTENEX.Portal.Contract.WCFModels.WCFResponse.ErrorCodes.VAILDATION_ERROR)
                {
                    /* The portal could not read this one at all. Keeping it would block every play queued behind it, so it is dropped. */
                    Debug.LogError($"[Leaderboard] Play {playSessionId} rejected as malformed, dropping it");
                    LeaderboardRun.Store.RemovePendingPlay(playSessionId);
                    // Recorded so the booth can show why the play never counted.
                    _notCounted[playSessionId] = "the portal did not accept it";
                    Step();
                    return;
                }

                Debug.Log($"[Leaderboard] Play {playSessionId} not uploaded ({status}), kept for next time");
                // Stops the whole run, keeping this play and all behind it, to avoid retrying in a
                // loop while the portal is down.
                Finish(reachedPortal: false);
                return;
            }

            try
            {
                // A throw from the reply leaves the play pending, so it is sent again later; the
                // portal reports a repeat as "Replay".
                ApplyPlayReply(playSessionId, response);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Leaderboard] Could not apply the reply for play {playSessionId}: {ex}");
                Finish(reachedPortal: false);
                return;
            }

            // When the queue is empty the reply's snapshot is already applied, so no separate
            // snapshot call is needed.
            if (LeaderboardRun.Store.PendingPlays.Count == 0)
            {
                Finish(reachedPortal: true);
                return;
            }

            Step();
        }

        private static void ApplyPlayReply(string playSessionId, OBTENEX.Portal.Contract.WCFModels.WCFCompetitionPlayResponse response)
        {
            ICompetitionStore store = LeaderboardRun.Store;
            // Removed before the snapshot is applied, so ApplySnapshot no longer treats this
            // play's participant as queued.
            store.RemovePendingPlay(playSessionId);
            store.ApplySnapshot(CompetitionWire.ToModel(response));

            // Only Created and Replay count; any other outcome still removes the play and records
            // a reason.
            switch (response.Outcome)
            {
                case "Created":
                case "Replay":
                    Debug.Log($"[Leaderboard] Play {playSessionId}: {response.Outcome}");
                    return;

                default:
                    _notCounted[playSessionId] = Explain(response.Outcome, response.RefusalReason);
                    Debug.LogWarning($"[Leaderboard] Play {playSessionId} dropped by the portal: {response.Outcome} {response.RefusalReason}");
                    return;
            }
        }

        private static void OnSnapshot(WCF.Status status, OBTENEX.Portal.Contract.WCFModels.WCFCompetitionSnapshotResponse response)
        {
            if (status != WCF.Status.Success || response == null || !response.Success)
            {
                Debug.Log($"[Leaderboard] Snapshot not refreshed ({status}), keeping the local copy");
                Finish(reachedPortal: false);
                return;
            }

            try
            {
                LeaderboardRun.Store.ApplySnapshot(CompetitionWire.ToModel(response));
                Finish(reachedPortal: true);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Leaderboard] Could not apply the snapshot: {ex}");
                Finish(reachedPortal: false);
            }
        }

        /// <summary>
        /// Reasons per play session for plays the portal did not count. Session-only.
        /// </summary>
        private static readonly Dictionary<string, string> _notCounted = new Dictionary<string, string>();

        public static IReadOnlyDictionary<string, string> NotCounted => _notCounted;

        private static string Explain(string outcome, string reason)
        {
            // The reason is checked first; outcome only decides the fallback text.
            switch (reason)
            {
                case "OutsideWindow":
                    return "the competition is not open right now";
                case "NotAvailable":
                    return "the leaderboard is switched off";
                case "PatientCaller":
                    return "the booth is not signed in as staff";
                case "UnknownCompetition":
                    return "the competition has ended";
                case "InvalidParticipant":
                    return "the player name was not accepted";
            }

            return outcome == "Conflict" ? "it was already recorded differently" : "the portal did not accept it";
        }

        private static void Finish(bool reachedPortal)
        {
            // Cleared before the rerun check, since Refresh would otherwise just set _runAgain
            // again and return.
            _busy = false;

            if (_runAgain)
            {
                _runAgain = false;

                // A sign-out during the run drops the rerun, and OnSyncEnded fires instead.
                if (IsStaffSignedIn())
                {
                    Refresh();
                    return;
                }
            }

            // Not raised when a rerun starts; listeners hear once, at the end of the last run.
            OnSyncEnded?.Invoke();
        }

        public static event Action OnSyncEnded;

        /// <summary>
        /// A thin front for the static PortalService singleton, so the portal can be stood in for.
        /// </summary>
        private sealed class PortalServiceAdapter : ILeaderboardPortal
        {
            public void GetCompetitionSnapshot(Action<WCF.Status, OBTENEX.Portal.Contract.WCFModels.WCFCompetitionSnapshotResponse> onComplete)
            {
                global::General.Globals.Singleton<WCF.PortalService>.Instance.GetCompetitionSnapshot(onComplete);
            }

            public void PostCompetitionPlay(OBTENEX.Portal.Contract.WCFModels.WCFCompetitionPlayRequest request,
                Action<WCF.Status, OBTENEX.Portal.Contract.WCFModels.WCFCompetitionPlayResponse> onComplete)
            {
                global::General.Globals.Singleton<WCF.PortalService>.Instance.PostCompetitionPlay(request, onComplete);
            }
        }
    }
}

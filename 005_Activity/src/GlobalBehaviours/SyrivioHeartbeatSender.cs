using System;
using System.Threading;
using Branding;
using Cysharp.Threading.Tasks;
using General;
using General.Debugging;
using General.Globals;
using UnityEngine;
using WCF;

namespace GlobalBehaviours
{
    /// <summary>
    /// Sends a periodic heartbeat to VALVOTIX portal, for SYRIVIO only
    /// Always sends the heartbeat upon user change, resetting it's timer
    /// </summary>
    public class SyrivioHeartbeatSender : MonoBehaviour
    {
        /// <summary>
        /// Seconds between heartbeats when no user switch happens.
        /// </summary>
        private const float HeartbeatTimer = 60f;

        private bool _userSwitched;
        private readonly CancellationTokenSource _cancellation = new();

        private void Awake()
        {
            Global.UserSettings.SwitchedPlayingUserEvent += OnSwitchedPlayingUser;
        }

        private void Start()
        {
            // Only the BraleRix brand keeps this object; any other brand destroys it before the
            // loop starts, and OnDestroy then unsubscribes and cancels.
            if (DebugUtils.Brand != Brand.BraleRix)
            {
                Destroy(gameObject);
                return;
            }

            // dont await this as we want it to run throughout the app's lifecycle
            RunHeartbeatLoop().Forget();
        }

        private void OnDestroy()
        {
            if (Global.HasUserSettings)
            {
                Global.UserSettings.SwitchedPlayingUserEvent -= OnSwitchedPlayingUser;
            }

            _cancellation.Cancel();
            _cancellation.Dispose();
        }

        private void OnSwitchedPlayingUser() => _userSwitched = true;

        private async UniTaskVoid RunHeartbeatLoop()
        {
            var token = _cancellation.Token;
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Cleared before each wait so a switch raised during the previous send doesn't
                    // end the next wait at once.
                    _userSwitched = false;

                    // wait until either the user switches or the timer elapses, which ever comes first
                    using var cycleCancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
                    var userSwitchedTask = UniTask.WaitUntil(() => _userSwitched, cancellationToken: cycleCancellation.Token);
                    var timerTask = UniTask.Delay(TimeSpan.FromSeconds(HeartbeatTimer), cancellationToken: cycleCancellation.Token);

                    // Whichever task finishes first ends the wait; the other is then cancelled
                    // through the per-cycle token, which is also linked to OnDestroy's cancellation.
                    await UniTask.WhenAny(userSwitchedTask, timerTask);
                    cycleCancellation.Cancel();

                    // Cleared again so a switch that arrives while the timer wins doesn't carry
                    // into the next cycle twice.
                    _userSwitched = false;

                    SendHeartbeat();
                }
            }
            catch (OperationCanceledException) { }
        }

        private void SendHeartbeat()
        {

            // Without a valid API token the heartbeat is skipped quietly, and the loop keeps
            // running and tries again next cycle.
            if (AppSettings.Instance.HasValidApiToken)
            {
                PortalService.Instance.SyrivioHeartbeat();
            }
        }
    }
}

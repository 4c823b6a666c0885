using System.Collections.Generic;
using General.Globals;
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;
using WCF;

namespace AIAgent
{
    public partial class AIAgentManager : Singleton<AIAgentManager>
    {
        /// <summary>
        /// Status of the last conversation-log send that failed, or null once a send goes through.
        /// </summary>
        public string LastConversationLogError { get; private set; }

        /// <summary>
        /// Pulls the user's persistent memory slots from the portal into the memory store. Without
        /// a sign-in the pull waits for one (HandleUserContextChanged asks again once a token is
        /// there). One pull per user is in flight at a time; a reply for a user who is no longer
        /// playing is dropped.
        /// </summary>
        private void RequestServerMemories (int userId) {
            if (userId == -1) {
                ClearMemoryFetchPending();
                _memoryPullAwaitingSignIn = false;
                return;
            }
            if (!Singleton<General.AppSettings>.Instance.HasValidApiToken) {
                _memoryPullAwaitingSignIn = true;
                return;
            }
            if (_memoryFetchPending && _memoryFetchUserId == userId) return;
            PortalService portal = Singleton<PortalService>.Instance;
            if (portal == null) {
                Debug.LogWarning("[AIAgent] PortalService unavailable; memories not pulled.");
                return;
            }

            _memoryPullAwaitingSignIn = false;
            _memoryFetchPending = true;
            _memoryFetchUserId = userId;
            portal.GetAIMemories((status, response) => {
                // A newer pull (or a user change) owns the pending state now.
                if (!_memoryFetchPending || _memoryFetchUserId != userId) return;
                ClearMemoryFetchPending();
                if (status != Status.Success || response == null || !response.Success) {
                    // An expired token is retried after the next sign-in.
                    if (IsTokenExpired(response)) _memoryPullAwaitingSignIn = true;
                    LogPortalFailure(status, response, $"[AIAgent] Memory pull failed for user {userId}: {response?.Message ?? status.ToString()}");
                    return;
                }
                if (CurrentPlayingUserIdOrInvalid() != userId) return;

                var rows = new List<(int slots_id, string memories_id, string memory)>();
                if (response.Memories != null) {
                    foreach (WCFAIMemory row in response.Memories) {
                        rows.Add((row.SlotId, row.MemoryId, row.Data));
                    }
                }
                Memory.ApplyServerMemories(rows);
            });
        }
    }
}

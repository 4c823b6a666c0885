using System;
using System.Collections.Generic;
using General.Configuration;
using General.Globals;
using WCF;
using UnityEngine;

namespace General.Pain
{
    // The user's pain log: loaded from the portal, backed by the local cache while the
    // live fetch is in flight, and recorded as the user reports. Reset on user change,
    // so switching accounts can't leak one user's pain log to another.
    public class PainManager
    {
        // The portal fetch and the device-local cache around it. Injectable so tests can
        // pass in-memory versions; the default constructor uses the portal and PainLocalCache.
        readonly Func<Action<Status, OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse>, bool> _fetch;
        readonly Func<List<PainLogEntry>>                                                       _loadCache;
        readonly Action<List<PainLogEntry>>                                                     _saveCache;

        List<PainLogEntry> _painLog = new List<PainLogEntry>();

        /// <summary>
        /// -1 stands for no user; guests map to it as well, so going from guest to guest does not
        /// reset.
        /// </summary>
        int _currentUserId = -1;

        public IReadOnlyList<PainLogEntry> PainLog => _painLog;

        // The level and area of the most recent pain observation.
        public int    CurrentPainLevel { get; private set; }
        public string CurrentPainArea  { get; private set; } = "";

        // True once the current user's pain data has been settled — loaded from the
        // local cache, fetched from the portal, or confirmed unavailable.
        public bool PainDataReady { get; private set; }

        // Fired after pain data has settled, so subscribers can recompute state that
        // depends on it.
        public event Action DataReady;

        // Fires when the pain log and the current pain level have changed, either from
        // the portal or from a newly recorded observation.
        public event Action PainChanged;

        // Fires if the portal fetch fails while there was no local cache to fall back on.
        public event Action FetchFailed;

        public PainManager() : this(FetchFromPortal, PainLocalCache.LoadPainLog, PainLocalCache.SavePainLog) {}

        public PainManager(
            Func<Action<Status, OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse>, bool> fetch,
            Func<List<PainLogEntry>> loadCache,
            Action<List<PainLogEntry>> saveCache)
        {
            _fetch     = fetch;
            _loadCache = loadCache;
            _saveCache = saveCache;
        }

        static bool FetchFromPortal(
            Action<Status, OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse> onFetched)
        {
            // No fetch is possible without the portal service.
            if (Singleton<PortalService>.Instance == null) return false;
            Singleton<PortalService>.Instance.GetPainData(onFetched);
            return true;
        }

        // Called when the current user changes; reloads that user's pain data.
        public void HandleUserChanged(User user)
        {
            int newUserId = (user != null && user.HasValidID) ? user.ID : -1;
            // A repeated notice for the same user keeps the loaded log and does not start a second
            // fetch.
            if (newUserId == _currentUserId) return; // same user — no reload needed
            _currentUserId = newUserId;

            // Always wipe in-memory state when the tracked user changes, including
            // when becoming a guest, so one user's pain log can never attribute to
            // another on a shared device.
            _painLog           = new List<PainLogEntry>();
            CurrentPainLevel   = 0;
            CurrentPainArea    = "";
            PainDataReady      = false;

            // Guest or logged-out: there is no user to fetch for, so settle now.
            if (user == null || !user.HasValidID)
            {
                PainDataReady = true;
                return;
            }

            // The device-local cache first, synchronously, so a known pain log is
            // available before the live fetch lands.
            List<PainLogEntry> cached = _loadCache();
            // PainLocalCache never returns an empty list, so index 0 exists; a substituted
            // loadCache must keep to that.
            if (cached != null)
            {
                _painLog = cached;
                PainLogEntry latest = _painLog[0];
                for (int i = 1; i < _painLog.Count; i++)
                {
                    // Strictly later wins, so among equal timestamps the earliest in the list is
                    // kept.
                    if (_painLog[i].TimestampUtc > latest.TimestampUtc) latest = _painLog[i];
                }
                CurrentPainLevel = latest.PainLevel;
                CurrentPainArea  = latest.PainArea ?? "";

                PainDataReady = true;
            }

            // Runs even when the cache settled the data, so the portal can still replace the
            // cached log.
            int requestUserId = _currentUserId;
            bool fetchStarted = _fetch((status, response) =>
            {
                // A reply for a user who is no longer current is dropped.
                if (requestUserId != _currentUserId) return;
                OnPainDataFetched(status, response);
            });

            if (!fetchStarted)
            {
                Debug.LogWarning("[Pain] PortalService not available, skipping backend sync");
                PainDataReady = true;
                NotifyDataReady();
            }
        }

        void OnPainDataFetched(Status status, OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse response)
        {
            // An empty response does not clear the log, so a cached log stays on display when the
            // server reports nothing.
            if (response?.Data != null && response.Data.Length > 0)
            {
                // Rebuild the whole log from the live response, so entries the server
                // no longer has are dropped.
                _painLog = new List<PainLogEntry>(response.Data.Length);
                foreach (var data in response.Data)
                    _painLog.Add(new PainLogEntry
                    {
                        PainLevel    = data.PainLevel,
                        PainArea     = data.PainArea ?? "",
                        TimestampUtc = data.DateTimeUTC,
                    });

                // Picks the newest entry by timestamp, not by position, since the response order
                // is not relied on.
                var latest = response.Data[0];
                for (int i = 1; i < response.Data.Length; i++)
                {
                    if (response.Data[i].DateTimeUTC > latest.DateTimeUTC)
                        latest = response.Data[i];
                }
                CurrentPainLevel = latest.PainLevel;
                CurrentPainArea  = latest.PainArea ?? "";

                // Replace the cached copy with the live log.
                _saveCache(_painLog);

                PainChanged?.Invoke();
                Debug.Log($"[Pain] Pain data loaded from backend: {response.Data.Length} entries, latest level={CurrentPainLevel} area={CurrentPainArea}");
            }
            else
            {
                // Success with no entries counts as resolved and settles the data with whatever
                // log is already held.
                bool unresolved = status != Status.Success;

                // A failed fetch with no cached log leaves the data unsettled and is
                // reported as a failure.
                if (unresolved && !PainDataReady)
                {
                    Debug.LogError($"[Pain] Pain fetch failed and no local cache (status={status}, msg={response?.Message})");
                    FetchFailed?.Invoke();
                    return;
                }

                Debug.Log($"[Pain] Pain data from backend: status={status}, {(response?.Success == true ? "0 entries" : $"error: {response?.Message}")}");
            }

            // Reached after a successful load and after a non-failing empty result, so DataReady
            // can fire again when a cache already settled the data.
            PainDataReady = true;
            NotifyDataReady();
        }

        void NotifyDataReady() => DataReady?.Invoke();

        // Record a pain observation: added to the log, cached locally and sent to the
        // portal. Negative levels mean no level was selected and are ignored.
        public void RecordPain(int painLevel, string painArea,
            string userStatement = null, List<string> conversationContext = null)
        {
            if (painLevel < 0)
            {
                Debug.Log("[Pain] Pain recording ignored: no pain level selected");
                return;
            }

            var entry = new PainLogEntry
            {
                PainLevel           = painLevel,
                PainArea            = painArea ?? "",
                TimestampUtc        = DateTime.UtcNow,
                UserStatement       = userStatement,
                ConversationContext = conversationContext,
            };

            // Appended at the end, so the log is not kept in time order; the current values come
            // from this entry, not from a scan.
            _painLog.Add(entry);
            CurrentPainLevel = entry.PainLevel;
            // An empty area keeps the previous area while the level still updates.
            if (!string.IsNullOrEmpty(entry.PainArea))
                CurrentPainArea = entry.PainArea;

            _saveCache(_painLog);

            string statement = string.IsNullOrEmpty(entry.UserStatement) ? "Manual report" : entry.UserStatement;
            // Skipped silently when the portal service is absent; the entry then exists only
            // locally, and the next successful fetch replaces the log.
            Singleton<PortalService>.Instance?.LogPainData(entry.PainLevel, entry.PainArea, entry.TimestampUtc, statement);

            Debug.Log($"[Pain] Pain logged: level={entry.PainLevel}, area={entry.PainArea}");
            PainChanged?.Invoke();
        }
    }
}

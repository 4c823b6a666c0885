using System;
using System.Collections.Generic;
using General;
using General.PlayHistory;
using UnityEngine;
using Jaltador.Serializable;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The home panel's load of the play-history report.
    ///
    /// Loading it parses the whole player file, and several home loads need it, so the first of
    /// them to ask pays for the parse and the rest borrow the result.
    ///
    /// The result is dropped when it stops being right: fresh data on the manager
    /// (<see cref="PlayHistoryManager.OnNewData"/>), or the active player's id on global user
    /// settings changing.
    /// </summary>
    public static class HomePlayHistory
    {
        /// <summary>
        /// Null means not yet parsed or dropped; the getter refills it on the next read.
        /// </summary>
        private static IReadOnlyList<HomeResult> _results;
        private static bool _listening;
        /// <summary>
        /// Starts at -1, the same value used when there are no user settings, so a first read with
        /// no settings keeps whatever is cached.
        /// </summary>
        private static int _owner = -1;

        /// <summary>
        /// Every home result of the active player.
        /// </summary>
        public static IReadOnlyList<HomeResult> Results
        {
            get
            {
                var manager = global::General.Globals.Singleton<PlayHistoryManager>.Instance;
                if (manager == null)
                {
                    // With no manager an empty list is returned and nothing is cached, so a later
                    // read with a manager still parses.
                    return Array.Empty<HomeResult>();
                }

                // Subscribes only once for the process; the flag is never reset, so a replaced
                // manager would not be hooked again.
                Listen(manager);
                // Checked before the cache is returned so a player switch never hands back the
                // previous player's results.
                EnsureOwner();
                return _results ??= new PlayHistoryData(manager).GetAllActivityResults();
            }
        }

        /// <summary>
        /// Drops the cached result so the next <see cref="Results"/> read parses afresh.
        /// </summary>
        public static void Forget()
        {
            // Also the handler for the manager's new-data event, so it must stay parameterless and
            // cheap.
            _results = null;
        }

        private static void Listen(PlayHistoryManager manager)
        {
            if (_listening)
            {
                return;
            }

            manager.OnNewData += Forget;
            _listening         = true;
        }

        private static void EnsureOwner()
        {
            var playingUserID = GlobalBehaviours.Global.HasUserSettings
                                    ? GlobalBehaviours.Global.UserSettings.PlayingUser.ID
                                    : -1;
            if (playingUserID == _owner)
            {
                return;
            }

            _owner   = playingUserID;
            _results = null;
        }
    }
}

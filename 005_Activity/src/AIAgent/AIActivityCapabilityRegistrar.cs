/*
 * Turns the playable activity tiles of an activity list into AI-callable capabilities named
 * "open_" plus the tile's activity key, and each capability calls the start callback with its own
 * tile. Register begins by calling Unregister, so only the most recently registered list stays in
 * the agent manager. Every capability it adds is kept in a static list so that Unregister can
 * remove exactly those entries later.
 */
using System;
using System.Collections.Generic;
using General;
using General.Configuration;
using UI.ActivitySelection;
using UnityEngine;
using Globals = General.Globals;

namespace AIAgent
{
    public static class AIActivityCapabilityRegistrar
    {
        private static readonly List<AIAgentCapability> _registered = new();

        public static void Register(ActivityDataList dataList, bool isPremium, Action<ActivityTileData> onStart)
        {
            if (dataList == null || onStart == null)
            {
                return;
            }

            if (Globals.Singleton<AIAgentManager>.Instance == null)
            {
                return;
            }

            // Removing the earlier set first keeps repeated Register calls from stacking duplicate
            // capabilities in the manager.
            Unregister();

            var seenCapabilities = new HashSet<string>();

            foreach (var tile in dataList.TileDataList)
            {
                if (tile == null)
                {
                    continue;
                }

                if (!tile.IsPlayable(isPremium))
                {
                    continue;
                }

                if (!ModuleTypeHelper.IsActivity(tile.Type))
                {
                    continue;
                }

                var key = AIScreenContext.GetActivityKey(tile.Type);
                if (string.IsNullOrEmpty(key))
                {
                    // Without an activity key the activity cannot become an AI-callable capability, so it is skipped.
                    Debug.LogError($"[AIActivityCapabilityRegistrar] No AIScreenContext.ActivityKeys entry for {tile.Type}. " +
                                   "Add one so this activity becomes AI-callable from ActivitySelect.");
                    continue;
                }

                var capability = $"open_{key}";
                // Two tiles that map to the same key would give the same capability name, so only
                // the first such tile in list order is registered.
                if (!seenCapabilities.Add(capability))
                {
                    continue;
                }

                var capturedTile = tile;
                var added = Globals.Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                    capability,
                    tile.DisplayName,
                    _ => onStart(capturedTile));
                // A null result is neither configured nor tracked, so Unregister never tries to
                // remove it.
                if (added != null)
                {
                    // Hidden while a popup is open, and changes to the set reset the AI context.
                    added.HideWhenPopupOpen = true;
                    added.ContextChanging = true;
                    _registered.Add(added);
                }
            }
        }

        public static void Unregister()
        {
            if (Globals.Singleton<AIAgentManager>.Instance != null)
            {
                foreach (var capability in _registered)
                {
                    Globals.Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(capability);
                }
            }

            // The list is cleared even when the manager is gone, so a later Register starts from
            // an empty record.
            _registered.Clear();
        }
    }
}

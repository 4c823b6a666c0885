/*
 * Builds and manages the list of activity tiles on the play screen. Prepare asks an ActivitySorter
 * for the ordered tiles. If the same activities appear in the same order, it refreshes the
 * existing ActivityButton tiles in place; otherwise it destroys and recreates them and picks a
 * recommended tile from the daily program. Selection flows both ways: a tile calls
 * SetSelectedButton when pressed, and the panel records it as ActiveButton and deselects the rest.
 * Whether each activity counts as played before comes from play history, using a one-minute
 * threshold.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using GlobalBehaviours;
using UI.ActivitySelection.ActivityProgram;
using General.Badges;
using General.Configuration;
using General.Globals;
using General.PlayHistory;

namespace UI.ActivitySelection.PlayScreen
{
    public class ActivitySelectPanel : global::General.ValvotixMonoBehaviour
    {
        /// <summary>
        /// The last tile passed to SetSelectedButton; null before any selection.
        /// </summary>
        private ActivityButton ActiveButton { get; set; }
        public ModuleType PlayScreenSelectedActivity
        {
            get
            {
                if (ActiveButton != null) return ActiveButton.ModuleType;
                return ModuleType.None;
            }
        }

        [global::General.Attributes.FindInScene] private GameListScrollController _scrollControl = default;

        [SerializeField] private ActivityDataList _activityData = default;
        [SerializeField] private Transform _activityTileRoot = default;
        [SerializeField] private ActivityButton _activityTilePrefab = default;

        /// <summary>
        /// NumVisibleButtons is how many tiles the scroll view is treated as showing when scrolling
        /// to the recommendation. MinTimeForValid is in minutes.
        /// </summary>
        private const int NumVisibleButtons = 3;
        private const int MinTimeForValid = 1;
        /// <summary>
        /// Set after a full rebuild and cleared by ClearTiles. The in-place refresh path is
        /// considered only while it is true.
        /// </summary>
        private bool _prepared;

        private readonly List<ActivityButton> _buttons = new List<ActivityButton>();

        public void Prepare(ActivityDataList data, ModuleType selectedModule = ModuleType.None)
        {
            var tiles = GetSortedTiles(data);
            var playHistory = new PlayHistoryData(Singleton<PlayHistoryManager>.Instance);

            // Reusing tiles keeps the current selection and Recommended label. A rebuild picks a
            // new recommendation, which also selects it.
            if (_prepared && TileSetUnchanged(tiles))
            {
                UpdateTileContent(tiles, playHistory);
            }
            else
            {
                ClearTiles();
                CreateTiles(tiles, playHistory);
                _prepared = true;
                SetRecommendedActivity();
            }

            // An explicit module overrides the recommended selection. SetSelectedButton throws if
            // no tile has that module type.
            if (selectedModule != ModuleType.None)
                SetSelectedButton(selectedModule);
        }

        private List<ActivityTileData> GetSortedTiles(ActivityDataList data)
        {
            var stance = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance;
            var playingSide = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedPlayingSide;

            // The sort depends on stance, playing side, info mode and premium status. Changing any
            // of these can reorder or change the tiles and force a rebuild on the next Prepare.
            var sorter = new ActivitySorter(
                data,
                stance,
                playingSide,
                Singleton<GlobalBehaviour>.Instance.DebugHelper.EnableInfoMode,
                Singleton<GlobalBehaviour>.Instance.IAPManager.IsPremium);

            return sorter.GetTilesToGenerate().ToList();
        }

        private bool TileSetUnchanged(List<ActivityTileData> tiles)
        {
            // The comparison runs index by index, so the same activities in a different order
            // count as changed.
            if (tiles.Count != _buttons.Count)
                return false;

            for (int i = 0; i < tiles.Count; ++i)
            {
                if (tiles[i].Type != _buttons[i].ModuleType) return false;
            }
            return true;
        }

        private void UpdateTileContent(List<ActivityTileData> tiles, PlayHistoryData playHistory)
        {
            for (int i = 0; i < _buttons.Count; ++i)
            {
                // Example: 45 seconds of history gives false, so a new activity keeps its New
                // label; one minute or more gives true.
                var timeSpent = playHistory.GetTotalTimeSpentInActivity(tiles[i].Type);
                _buttons[i].SetContent(tiles[i], timeSpent >= TimeSpan.FromMinutes(MinTimeForValid));
            }
        }

        private void ClearTiles()
        {
            // Unity finishes Destroy at the end of the frame, but the list is cleared right away
            // so later lookups only see the new tiles.
            foreach (Transform child in _activityTileRoot)
            {
                Destroy(child.gameObject);
            }

            _buttons.Clear();
            _prepared = false;
        }

        private void CreateTiles(List<ActivityTileData> tiles, PlayHistoryData playHistory)
        {
            foreach (var tileData in tiles)
            {
                var timeSpent = playHistory.GetTotalTimeSpentInActivity(tileData.Type);
                var tile = CreateTile(tileData, timeSpent >= TimeSpan.FromMinutes(MinTimeForValid));
                _buttons.Add(tile);
            }
        }

        private ActivityButton CreateTile(ActivityTileData tileData, bool hasPlayedPreviously)
        {
            var newTile = Instantiate(_activityTilePrefab, _activityTileRoot);
            newTile.SetContent(tileData, hasPlayedPreviously);
            return newTile;
        }

        public void SetSelectedButton(ModuleType moduleType)
        {
            // Matches by module type, taking the first tile found.
            var button = _buttons.FirstOrDefault(b => b.ModuleType == moduleType);

            if (button == null)
                throw new Exception("No activity button found for " + moduleType);

            SetSelectedButton(button);
        }

        public void SetSelectedButton(ActivityButton activeButton)
        {
            activeButton.SetSelected();
            ActiveButton = activeButton;

            // Every other tile is deselected, including the previously active one.
            foreach (var button in _buttons.Where(b => b != activeButton))
            {
                button.Deselect();
            }
        }

        private void SetRecommendedActivity()
        {
            ModuleType recommended;

            var stance = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance;
            var dailyChallengeManager = new DailyProgramManager(_activityData, stance);

            // The first activity still left in today's program is recommended. When none remain,
            // the first activity of a new daily program is used.
            List<ModuleType> movements = dailyChallengeManager.GetRemainingActivitiesForToday();

            if (movements.Count > 0)
            {
                recommended = movements[0];
            }
            else
            {
                var newActivities = dailyChallengeManager.GetNewDailyProgram();
                recommended = newActivities.Activities[0];
            }
            

            var button = _buttons.FirstOrDefault(b => b.ModuleType == recommended);

            // If the sorted tiles do not include that activity, nothing is labelled or selected.
            if (button == null)
                return;

            SetActivityAsRecommended(button);
        }

        private bool IsActivityPlayable(ActivityButton button)
        {
            return button.Data.IsPlayable(Singleton<GlobalBehaviour>.Instance.IAPManager.IsPremium);
        }

        private void SetActivityAsRecommended(ActivityButton recommended)
        {
            recommended.SetRecommended();

            for (int i = 0; i < _buttons.Count; ++i)
            {
                if (_buttons[i] != recommended) continue;

                // The scroll position is derived from the tile's index. With 10 tiles,
                // percentPerView is 3/10 = 0.3. Index 6 gives 6/9 ≈ 0.667 and a scroll amount of
                // about 0.333. Index 2 gives 2/9 ≈ 0.222, which is below 0.3, so it snaps to 0 and
                // the amount becomes 1.
                var percentPerView = (float)NumVisibleButtons / _buttons.Count;
                var positionalPercent = i / (float)(_buttons.Count - 1);

                // Scroll all the way to top if button would end up leaving an empty row on bottom.
                if (positionalPercent < percentPerView)
                {
                    positionalPercent = 0f;
                }

                _scrollControl.SetStartingScrollAmount(1 - positionalPercent);

                break;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using General;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.UI;
using General.PlayHistory;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Draws the Exercise History panel's table - one <see cref="ExerciseHistoryRowView"/> per
    /// activity, in the order the two toggles choose.
    ///
    /// Rows come from the report's entries (<see cref="ExerciseHistory"/>) and are told the
    /// activity's model (<see cref="ActivityTileData"/>) from the activity data list - the report's
    /// <see cref="ExerciseHistoryEntry.Module"/> is the join key.
    /// </summary>
    public class ExerciseHistoryView : ValvotixMonoBehaviour
    {
        [Tooltip("Most played first. One of a pair in a toggle group - whichever is on decides the order, and the group is what stops both being off.")]
        [SerializeField] private Toggle _mostPlayedToggle;

        [Tooltip("Most recently played first.")]
        [SerializeField] private Toggle _recentToggle;

        [Tooltip("One row per activity, made as they are needed and kept for the next draw.")]
        [SerializeField] private ExerciseHistoryRowView _rowPrefab;

        [Tooltip("Where the rows are made. Anything already authored under it - the column labels - stays above them, because a new child is added at the end.")]
        [SerializeField] private RectTransform _rowsParent;

        private readonly List<ExerciseHistoryRowView> _rows = new List<ExerciseHistoryRowView>();

        private ActivityDataList _activityData;
        private ActivityPlayTotals _played;
        private DateTime _today;
        private CultureInfo _culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Only the recent toggle is read; any state where it is off means most played, including
        /// both toggles off.
        /// </summary>
        private ExerciseSort Sort => _recentToggle.isOn ? ExerciseSort.Recent : ExerciseSort.MostPlayed;

        protected override void Awake()
        {
            base.Awake();
            // Both toggles share one handler; switching fires it once for the toggle turning off
            // and once for the one turning on.
            _mostPlayedToggle.onValueChanged.AddListener(OnSortChanged);
            _recentToggle.onValueChanged.AddListener(OnSortChanged);
        }

        /// <summary>
        /// Feeds the panel the catalogue of activities and the play report it should order and fill
        /// the rows from, then redraws the table.
        /// </summary>
        public void Set(ActivityDataList activityData, ActivityPlayTotals played, DateTime today, CultureInfo culture)
        {
            _activityData = activityData;
            _played       = played;
            _today        = today;
            // A null culture falls back to invariant so number formatting in the rows never sees
            // null.
            _culture      = culture ?? CultureInfo.InvariantCulture;
            Draw();
        }

        private void OnSortChanged(bool isOn)
        {
            // Only the toggle turning on redraws, so a switch between the two draws once rather
            // than twice.
            if (isOn)
            {
                Draw();
            }
        }

        /// <summary>
        /// One row per entry, in the order the toggle picks. The entries already arrive in that
        /// order - <see cref="ExerciseHistory"/> does the sorting - so a row is taken from the pool
        /// only for an entry that has a model, and whatever rows are left over stay hidden.
        /// </summary>
        private void Draw()
        {
            var activities = Catalogue();
            // Keyed by module type; a later tile with the same type overwrites an earlier one, so
            // one model per type.
            var tiles      = new Dictionary<global::General.Configuration.ModuleType, ActivityTileData>();
            foreach (var data in activities)
            {
                tiles[data.Type] = data;
            }

            var entries = ExerciseHistory.Entries(activities.Select(data => data.Type), _played, Sort);

            var rowsUsed = 0;
            foreach (var entry in entries)
            {
                // An entry whose module has no tile gets no row and takes no pool slot, so the
                // rows stay packed from the top.
                if (!tiles.TryGetValue(entry.Module, out var data))
                {
                    continue;
                }

                var row = RowAt(rowsUsed);
                row.Set(data, entry, _today, _culture);
                row.Show();
                rowsUsed++;
            }

            // Rows beyond this draw's count are hidden rather than destroyed so the next draw can
            // reuse them.
            for (var index = rowsUsed; index < _rows.Count; index++)
            {
                _rows[index].Hide();
            }
        }

        /// <summary>
        /// Every activity the panel should name a row for: the tiles shown in the UI, leaving out
        /// debug-only ones, plus the tile of any played activity that this filter left out.
        /// </summary>
        private List<ActivityTileData> Catalogue()
        {
            // No catalogue yet gives an empty list, which hides every row on the draw.
            if (_activityData == null)
            {
                return new List<ActivityTileData>();
            }

            var tiles = _activityData.TileDataList;
            var activities = tiles.Where(data => data != null && data.AutoAddToUI && !data.DebugModeOnly).ToList();

            // Without a report there is nothing played to add back, so the UI-visible tiles are
            // the whole list.
            if (_played == null)
            {
                return activities;
            }

            // The table's order is its entries' business, not this list's.
            foreach (var play in _played.MostPlayedFirst)
            {
                // Already listed by the filter; adding it again would give the activity a second
                // entry.
                if (activities.Any(data => data.Type == play.Module))
                {
                    continue;
                }

                // Searched in the unfiltered list so a played debug-only or hidden tile still gets
                // its row.
                var tile = tiles.FirstOrDefault(data => data != null && data.Type == play.Module);
                if (tile != null)
                {
                    activities.Add(tile);
                }
            }

            return activities;
        }

        /// <summary>
        /// The row at <paramref name="index"/>, made under the rows' parent if the pool hasn't
        /// reached it before.
        /// </summary>
        private ExerciseHistoryRowView RowAt(int index)
        {
            // Grows the pool one row at a time up to the index, so every lower index exists too.
            while (_rows.Count <= index)
            {
                var row = Instantiate(_rowPrefab, _rowsParent);
                // The suffix is the row's pool index, e.g. the third row made is named with "(2)".
                row.name = $"{_rowPrefab.name} ({_rows.Count})";
                _rows.Add(row);
            }

            return _rows[index];
        }
    }
}

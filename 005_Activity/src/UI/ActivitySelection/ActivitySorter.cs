/*
 * Filters and orders the activity tiles the selection screen should build. It uses the tile list
 * plus the stance, playing side, debug mode and subscription status captured at construction. The
 * result is a deferred LINQ query, so it is evaluated only when enumerated and reflects the tile
 * list as it is at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using General.Globals;

namespace UI.ActivitySelection
{
    public class ActivitySorter
    {
        private readonly ActivityDataList _activityDataList;
        private readonly SimpleStance _stance;
        private readonly Side _playingSide;
        private readonly bool _debugMode;
        private readonly bool _isSubscribed;

        public ActivitySorter(ActivityDataList activityDataList, SimpleStance stance, Side playingSide, bool debugMode, bool isSubscribed)
        {
            _activityDataList = activityDataList;
            _stance = stance;
            _playingSide = playingSide;
            _debugMode = debugMode;
            _isSubscribed = isSubscribed;
        }

        public IEnumerable<ActivityTileData> GetTilesToGenerate()
        {
            // Select all tiles in data list
            var tlist = _activityDataList.TileDataList;
            IEnumerable<ActivityTileData> resultanttileslist = tlist;

            // Remove any tiles that can't be used for the current configuration
            resultanttileslist = resultanttileslist.Where((t) => t && t.AutoAddToUI && (!t.DebugModeOnly || _debugMode));
            // Any side other than Both hides tiles marked Unavailable, while NotApplicable tiles
            // stay.
            if (_playingSide != Side.Both)
            {
                resultanttileslist = resultanttileslist.Where((t) => t.AvailableInSingleArm != ActivityTileData.ActivitySingleArmState.Unavailable);
            }


            if (!_isSubscribed)
            {
                resultanttileslist = resultanttileslist.OrderBy((t) => t.IsFreeToPlay ? 0 : 1); // Free activities sort to the top
            }

            // OrderBy is stable, so when both orderings apply, seated-available tiles lead and
            // free tiles lead within each of those groups.
            if (_stance == SimpleStance.Sitting)
            {
                resultanttileslist = resultanttileslist.OrderBy((t) => t.AvailableInSitting ? 0 : 1); // Seated activities sort to the top when sitting
            }

            return resultanttileslist;
        }
    }
}

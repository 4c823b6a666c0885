/*
 * Stores activity tile data as a Unity asset and finds the tile for a module type: a direct Type
 * match first, then a tile listing it as a submodule, else the first tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using General;
using General.Configuration;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace UI.ActivitySelection
{
    [CreateAssetMenu(menuName = "Jaltador/ActivitySelect/ActivityDataList")]
    public class ActivityDataList : ScriptableObject
    {
        [SerializeField] private List<ActivityTileData> _activityTileData = new List<ActivityTileData>();

        public List<ActivityTileData> TileDataList { get=> _activityTileData; set=> _activityTileData = value; }
        public ActivityTileData GetDataForModule(ModuleType moduleType)
        {
            var result = _activityTileData.FirstOrDefault(d => d.Type == moduleType);
            if (result == null)
            {
                // Checked only when no tile's own Type matches.
                result = _activityTileData.FirstOrDefault(d => d.SubmoduleData.Any(s => s.SubType==moduleType));
                if (result == null)
                {
                    Debug.LogErrorFormat("No Activity data for {0}", moduleType.ToString());
                    // Logs but still returns the first tile, or null when the list is empty.
                    return _activityTileData.FirstOrDefault();
                }
            }
            return result;
        }
    }
}

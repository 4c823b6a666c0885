/*
 * Holds the module type, scene name and stance of one module as serialized fields exposed
 * read-only. A Module is built empty, from explicit values, or from activity tile data. For tile
 * data with submodules, the type comes from the game mode manager and not from the tile.
 */
using JetBrains.Annotations;
using UnityEngine;
using UI.ActivitySelection;
using UI.ActivitySelection.GameModes;

namespace General.Configuration
{
    [System.Serializable]
    public class Module
    {
        [SerializeField, UsedImplicitly] private ModuleType _type;
        [SerializeField, UsedImplicitly] private string _moduleScene;
        [SerializeField, UsedImplicitly] private General.Globals.SimpleStance _stance;

        /// <summary>
        /// Gives an empty module: type None, an empty scene string and the standing stance.
        /// </summary>
        public Module()
        {
            _type = ModuleType.None;
            _moduleScene = string.Empty;
            _stance = General.Globals.SimpleStance.Standing;
        }

        public Module(ActivityTileData moduleInfo, General.Globals.SimpleStance stance)
        {
            // The tile's own type is only a starting value, and the submodule branch below
            // overwrites it with the matching game mode's SubType.
            _type = moduleInfo.Type;
            if (moduleInfo.HasSubmodules)
            {
                // Submodules need their module type to be inferred from the game mode data
                _type = SingletonC<GameModeManager>.Instance.GetModeForModule(moduleInfo).SubType;
            }

            _moduleScene = moduleInfo.ActivityScene;
            _stance = stance;
        }

        /// <summary>
        /// The arguments are stored exactly as given, with no lookup through the game mode manager.
        /// </summary>
        public Module(ModuleType type, string moduleScene, General.Globals.SimpleStance stance)
        {
            _type = type;
            _moduleScene = moduleScene;
            _stance = stance;
        }

        public ModuleType Type => _type;

        public string ModuleScene => _moduleScene;

        public General.Globals.SimpleStance Stance => _stance;
    }
}

/*
 * Reads and writes the chosen game mode for each module in the synced user save data, keying the
 * Modes dictionary by the module type's name.
 */
using System.Collections.Generic;
using General.Configuration;
using General.Save;
using Jaltador.Serializable;

namespace UI.ActivitySelection.GameModes
{
    public class ModeSelectSaveData
    {
        private UserSaveData.GameModeSaveData Data
        {
            get => GlobalBehaviours.Global.SyncedUserSaveData.Data.ModeSelect;
            set => GlobalBehaviours.Global.SyncedUserSaveData.Data.ModeSelect = value;
        }

        public GameModeContainer LoadGameMode(ModuleType module)
        {
            // Gives the default, null for a missing key, when the module has no stored choice.
            return Data.Modes.GetValueOrDefault(module.ToString());
        }
        
        public void SaveGameMode(GameModeContainer gameModeContainer)
        {
            // Replaces any earlier choice for the same module.
            Data.Modes[gameModeContainer.ModuleType.ToString()] = gameModeContainer;
        }
    }
}

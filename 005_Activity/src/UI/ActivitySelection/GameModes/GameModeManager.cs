/*
 * A singleton that remembers which submodule the player picked for each module type. It stores the
 * choice through ModeSelectSaveData and fires OnModeChanged after every save.
 */
using General.Configuration;
using Jaltador.Serializable;
using System;

namespace UI.ActivitySelection.GameModes
{
    public class GameModeManager : SingletonC<GameModeManager>
    {
        public Action OnModeChanged = () => { };
        private ModeSelectSaveData _saveData;
        private ModeSelectSaveData SaveData => _saveData ??= new ModeSelectSaveData();


        public void SetSelectedMode(ModuleType mainType, ModuleType subType)
        {
            SaveData.SaveGameMode(new GameModeContainer(mainType, subType));
            OnModeChanged.Invoke();
        }

        public SubmoduleData GetModeForModule(ActivityTileData data)
        {
            GameModeContainer gameModeContainer = SaveData.LoadGameMode(data.Type);

            // With no saved choice for this module, the first entry of data.SubmoduleData becomes
            // the default. It is saved, which also raises OnModeChanged, so the list must hold at
            // least one submodule.
            if (gameModeContainer == null)
            {
                gameModeContainer = new GameModeContainer(data.Type, data.SubmoduleData[0].SubType);
                SetSelectedMode(data.Type, gameModeContainer.SelectedSubmodule);
            }

            return data.GetSubmoduleDataForType(gameModeContainer.SelectedSubmodule);
        }
    }
}

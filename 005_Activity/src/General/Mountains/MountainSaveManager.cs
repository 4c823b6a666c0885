/*
 * Exposes the mountain section of the synced user save data; Save persists the whole user save,
 * not just mountains.
 */
using static General.Save.UserSaveData;

namespace General.Mountains
{
    public class MountainSaveManager : IMountainSaveManager
    {
        public MountainSaveData SaveData => GlobalBehaviours.Global.SyncedUserSaveData.Data.Mountains;

        public void Save()
        {
            GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();
        }
    }
}

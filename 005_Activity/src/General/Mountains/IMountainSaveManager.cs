/*
 * Exposes mountain save data and a call to persist it.
 */
namespace General.Mountains
{
    public interface IMountainSaveManager
    {
        General.Save.UserSaveData.MountainSaveData SaveData { get; }

        void Save();
    }
}

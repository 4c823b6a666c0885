/*
 * Reads the voice mute flag, stored under the "Audio" group, from system save data once, when the
 * object is constructed. It can write a new value back later.
 */
using General.Save;

namespace GlobalBehaviours
{
    public class VoiceMuteSetting
    {
        private readonly SaveData _saveData;
        private readonly string AudioSettingKeyGroup = "Audio";
        private readonly string IsMutedSettingKey = "IsMuted";

        /// <summary>
        /// Fixed at construction, so SaveSetting does not change it; a new instance reads the saved
        /// value.
        /// </summary>
        public bool IsMuted { get; }

        public VoiceMuteSetting()
        {
            _saveData = SaveData.GetSystemSaveData();
            IsMuted = LoadSetting();
        }

        private bool LoadSetting()
        {
            // Falls back to false (not muted) when nothing has been saved.
            return _saveData.Load(AudioSettingKeyGroup, IsMutedSettingKey, false);
        }

        public void SaveSetting(bool isMuted)
        {
            _saveData.Save(AudioSettingKeyGroup, IsMutedSettingKey, isMuted, true);
        }
    }
}

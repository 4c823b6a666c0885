using System.Linq;
using General.Avatars.Options;
using GlobalBehaviours;
using UnityEngine;

namespace General.Avatars
{
    /// <summary>
    /// Persistent data to store and load the user's avatar settings
    /// </summary>
    public class AvatarSaveData
    {
        private static AvatarSettings Data
        {
            // Reads through the synced user save, so remote sync can replace this value.
            get => Global.SyncedUserSaveData.Data.Avatar;
            set => Global.SyncedUserSaveData.Data.Avatar = value;
        }

        /// <summary>
        /// Tests if there are saved avatar settings
        /// </summary>
        public static bool HasSavedData()
        {
            return Data != null;
        }

        /// <summary>
        /// Gets the user's avatar settings if they exist, otherwise returns a default avatar
        /// </summary>
        public static AvatarSettings GetAvatarSettings(AvatarOptions avatarOptions)
        {
            if (!HasSavedData())
            {
                // The default is only returned here and never saved, so HasSavedData stays false
                // until the user confirms.
                return GetDefaultAvatar(avatarOptions);
            }

            return Data;
        }

        public static void SaveAvatarSettings(AvatarSettings settings)
        {
            Data = settings; 
        }

        private static AvatarSettings GetDefaultAvatar(AvatarOptions avatarOptions)
        {
            var bodyType = GetDefaultBodyType(avatarOptions);
            // Prefers the third skin tone and falls back to the first when the list has two or
            // fewer entries. For example, with 5 tones it picks index 2, and with 2 tones it picks
            // index 0.
            var skinTone = (bodyType.SkinTones.Count > 2 ? bodyType.SkinTones[2] : null) ?? bodyType.SkinTones[0];

            var defaultAvatarSettings = new AvatarSettings
            {
                BodyType = bodyType.BodyType,
                SkinToneColor = skinTone.Color
            };

            return defaultAvatarSettings;
        }

        private static BodyTypeOption GetDefaultBodyType(AvatarOptions avatarOptions)
        {
            // First throws if the options hold no Female body type.
            return avatarOptions.BodyTypes.First(bodyType => bodyType.BodyType == AvatarBodyType.Female);
        }
    }
}

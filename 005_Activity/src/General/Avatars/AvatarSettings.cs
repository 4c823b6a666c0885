using System;
using UnityEngine;

namespace General.Avatars
{
    /// <summary>
    /// Holds the user's chosen avatar settings for saving and loading the user's preferences
    /// and for easy passing between classes/layers without exposing classes with additional data/logic
    /// (referred to as a "Data Transfer Object" - https://en.wikipedia.org/wiki/Data_transfer_object)
    /// </summary>
    [Serializable]
    public class AvatarSettings
    {
        /// <summary>
        /// Male is only the field initializer; defaults from AvatarSaveData use Female.
        /// </summary>
        public AvatarBodyType BodyType = AvatarBodyType.Male;
        /// <summary>
        /// Must exactly equal a SkinToneOption color, or lookups fall back to the first tone or to
        /// no material.
        /// </summary>
        public Color SkinToneColor;
    }
}

using System;
using System.Linq;
using General.Avatars.Options;
using General.Extensions;
using UnityEngine;

namespace General.Avatars
{
    /// <summary>
    /// The AvatarModifier holds data about the state of an AvatarSelectMenu. It handles setting body type and
    /// skin color and ensuring these are valid settings.
    /// </summary>
    public class AvatarModifier
    {
        private readonly AvatarOptions _avatarOptions;
        public BodyTypeOption SelectedBodyType { get; private set; }
        public SkinToneOption SelectedSkinTone { get; private set; }
        /// <summary>
        /// Builds a fresh AvatarSettings on every read, so callers get a copy; it throws if no body
        /// type or skin tone has been set yet.
        /// </summary>
        public AvatarSettings Settings => new ()
        {
            BodyType = SelectedBodyType.BodyType,
            SkinToneColor = SelectedSkinTone.Color
        };

        /// <summary>
        /// The modifier starts with nothing selected, so SetBodyType or SetAvatarSettings must run
        /// before Settings or SetSkinToneColor is used.
        /// </summary>
        public AvatarModifier(AvatarOptions avatarOptions)
        {
            _avatarOptions = avatarOptions;
        }

        public void SetAvatarSettings(AvatarSettings avatarSettings)
        {
            // Set the body type without changing the skin tone so that when we set the skin tone explicitly
            // we don't do unneeded computation to find the nearest skin tone
            SetBodyType(avatarSettings.BodyType, false);
            // An unknown color here falls back to the first skin tone of the body type rather than
            // throwing.
            SetSkinToneColor(avatarSettings.SkinToneColor);
        }

        /// <summary>
        /// Throws for a body type not listed in the options. With updateSkinTone, the skin tone
        /// moves to the nearest tone that this body type offers.
        /// </summary>
        public void SetBodyType(AvatarBodyType bodyType, bool updateSkinTone = true)
        {
            var newBodyType = _avatarOptions.BodyTypes.Find(type => type.BodyType == bodyType);

            if (newBodyType == null)
            {
                throw new Exception($"Cannot change body type to unknown type: {bodyType}");
            }

            SelectedBodyType = newBodyType;
            
            // Each body type has its own list of skin tone assets, so the old tone object may not
            // belong to the new body type.
            if (updateSkinTone) SelectedSkinTone = NearestSkinToneToSetting(newBodyType); 
        }

        public void SetSkinToneColor(Color color)
        {
            if (SelectedBodyType == null)
            {
                throw new Exception("Cannot change skin tone without first setting body type");
            }
            
            // Exact Color equality, so a saved color that drifted even slightly from the asset
            // value will not match.
            var skinTone = SelectedBodyType.SkinTones.Find(skinTone => skinTone.Color == color);

            if (skinTone == null)
            {
                Debug.LogError($"Cannot change skin tone to unknown color: {color}");
                // Assumes every body type has at least one skin tone; an empty list throws here.
                SelectedSkinTone = SelectedBodyType.SkinTones[0];
            }
            else
            {
                SelectedSkinTone = skinTone;
            }
        }

        /// <summary>
        /// Gets the sprite of the nearest skin tone to show in AvatarSelectMenu avatar previews.
        /// </summary>
        public Sprite GetAvatarPreviewForBodyType(AvatarBodyType bodyType)
        {
            var bodyTypeOption = _avatarOptions.BodyTypes.Find(option => option.BodyType == bodyType);

            if (bodyTypeOption == null)
            {
                throw new Exception($"Cannot find matching body type to update avatar preview: {bodyType}");
            }
            
            var nearestSkinTone = NearestSkinToneToSetting(bodyTypeOption);
            return nearestSkinTone.Sprite;
        }

        /// <summary>
        /// For a given body type, find the skin tone option that is closest to the avatar's currently
        /// selected skin tone.
        /// </summary>
        private SkinToneOption NearestSkinToneToSetting(BodyTypeOption bodyTypeOption)
        {
            // Before any tone is chosen there is nothing to compare against, so the first tone is
            // used.
            if (SelectedSkinTone == null)
            {
                return bodyTypeOption.SkinTones[0];
            }
            
            // The nearest tone is the one whose color difference ranks lowest under ColorComparer.
            // A tie keeps whichever MinBy picks, which depends on list order.
            return bodyTypeOption.SkinTones.MinBy(
                skinTone => SelectedSkinTone.Color - skinTone.Color,
                new ColorComparer()
            );
        }
    }
}

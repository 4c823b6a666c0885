using System;
using System.Linq;
using UnityEngine;

namespace General.Avatars
{
    /// <summary>
    /// Handles activating the correct body type for the user, and setting their material to their
    /// chosen skin tone. Supports gameplay controllers referencing the player's animator.
    /// </summary>
    public class PlayerAvatarManager : ValvotixMonoBehaviour
    {
        /// <summary>
        /// The options model holds all available body types and skin-tones
        /// </summary>
        [SerializeField] private Options.AvatarOptions _avatarOptions;
        
        /// <summary>
        /// A prefab for each body type with solid material components
        /// </summary>
        [SerializeField] private PlayerAvatar[] _avatarPrefabs;

        /// <summary>
        /// When true, the prefab entries are scene objects that get toggled on or off, not
        /// instantiated; only the matching one stays active.
        /// </summary>
        [SerializeField] private bool _activateAvatarsDontSpawn;
        
        /// <summary>
        /// Selects the transparent material variant of the chosen skin tone.
        /// </summary>
        [SerializeField] private bool _useTransparentSkinMaterial;
        
        private bool _initialized;

        /// <summary>
        /// The active player avatar
        /// </summary>
        public PlayerAvatar Avatar { get; private set; }

        /// <summary>
        /// The animator of the spawned player avatar
        /// </summary>
        public Animator AvatarAnimator { get; private set; }
        
        /// <summary>
        /// Action to invoke when the avatar has been spawned
        /// </summary>
        public event Action OnAvatarSpawned;

        protected override void Start()
        {
            base.Start();
            
            Initialize();
        }

        /// <summary>
        /// Initialize the avatar if it's not already initialized.
        /// Useful for deferring first-time setup from earlier execution cycles to match other components.
        /// </summary>
        public void Initialize()
        {
            if (!_initialized)
            {
                // Guarded so that a caller invoking Initialize before Start does not spawn a
                // second avatar.
                SpawnAvatar(AvatarSaveData.GetAvatarSettings(_avatarOptions));
                _initialized = true;
            }
        }

        /// <summary>
        /// Perform first-time setup when not run by default in script lifecycle
        /// Useful for previewing avatar options
        /// </summary>
        public void ForceInitialize()
        {
            // Always respawns. In instantiate mode, the earlier spawned avatar is destroyed first.
            if (!_activateAvatarsDontSpawn && Avatar != null)
            {
                Destroy(Avatar.gameObject);
            }
            SpawnAvatar(AvatarSaveData.GetAvatarSettings(_avatarOptions));
            _initialized = true;
        }

        private void SpawnAvatar(AvatarSettings avatarSettings)
        {
            Avatar = null;
            if (_activateAvatarsDontSpawn)
            {
                foreach (var avatarPrefab in _avatarPrefabs)
                {
                    if (avatarPrefab.BodyType == avatarSettings.BodyType)
                    {
                        // If no entry matches, Avatar stays null and the material step below
                        // throws.
                        Avatar = avatarPrefab;
                        avatarPrefab.gameObject.SetActive(true);
                    }
                    else avatarPrefab.gameObject.SetActive(false);
                }
            }
            else
            {
                // From the configured avatar prefabs, find the one that we want to spawn.
                var matchingAvatarPrefab = _avatarPrefabs.FirstOrDefault(avatar =>
                    avatar.BodyType == avatarSettings.BodyType
                );

                if (matchingAvatarPrefab == null)
                {
                    // Thrown when no configured prefab has the saved body type.
                    throw new ArgumentOutOfRangeException($"No prefab for body type {avatarSettings}");
                }

                Avatar = Instantiate(matchingAvatarPrefab, transform);
            }

            // Get the solid material for the skin-tone and update the material of the character to match
            var material = FindMatchingMaterial(avatarSettings);
            // A missing option or material keeps the prefab's own material; an error has already
            // been logged.
            if (material != null)
            {
                Avatar.SkinnedMeshRenderer.material = material;
            }
            
            // Consumers read AvatarAnimator from OnAvatarSpawned, so it is set before the event
            // fires.
            AvatarAnimator = Avatar.GetComponentInChildren<Animator>();
            OnAvatarSpawned?.Invoke();
        }

        private Material FindMatchingMaterial(AvatarSettings avatarSettings)
        {
            // Find the body type option that matches the spawned body
            var bodyTypeOption = _avatarOptions.BodyTypes.Find(type => type.BodyType == avatarSettings.BodyType);

            if (bodyTypeOption == null)
            {
                Debug.LogError($"Unable to find matching body type option for {avatarSettings.BodyType}");
                return null;
            }

            // From the bodyTypeOption, find the skinToneOption that matches the chosen color
            var skinToneOption =
                bodyTypeOption.SkinTones.Find(skinTone => skinTone.Color == avatarSettings.SkinToneColor);

            if (skinToneOption == null)
            {
                Debug.LogError($"Unable to find matching skin tone option for {avatarSettings.BodyType}");
                return null;
            }
            
            // Get the material associated with the selected skinToneOption
            var material = skinToneOption.GetMaterial(_useTransparentSkinMaterial);
            return material;
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position + Vector3.up * 0.5f, "avatar", true);
        }
    }
}

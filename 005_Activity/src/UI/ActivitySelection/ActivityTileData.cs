/*
 * Holds the editor-authored configuration for one activity: type, images, availability flags,
 * scene name, duration limit and optional submodules. Text and video are not stored but resolved
 * through localization keys. These keys are built from the module type and, where terms exist,
 * from the current user's stance and clinician role, both read from global user settings on every
 * access. GetKey and GetTutorialVideo try the most specific key first and fall back to broader
 * ones when the localization manager has no term for it.
 */
using System.Collections.Generic;
using System.Linq;
using General.Configuration;
using General.Extensions;
using General.Globals;
using GlobalBehaviours;
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Serialization;

namespace UI.ActivitySelection
{
    [global::UnityEngine.CreateAssetMenu(menuName = "Jaltador/ActivitySelect/ActivityTileData")]
    public class ActivityTileData : ScriptableObject
    {
        public enum ActivitySingleArmState
        {
            Unavailable,
            Available,
            NotApplicable
        }

        /// <summary>
        /// A tile counts as having submodules when this list is non-empty, and
        /// GetSubmoduleDataForType searches it by subtype.
        /// </summary>
        [Header("Submodules")]
        [SerializeField] private List<SubmoduleData> _subModules = new();
        public bool HasSubmodules => _subModules.Count > 0;
        public List<SubmoduleData> SubmoduleData => _subModules;

        [Header("Core Info")]
        [SerializeField] private ModuleType _type;
        [SerializeField] private Sprite _activityIcon;
        [SerializeField] private Sprite _activityTileImage;

        [SerializeField] private float _activityButtonImageOffset;

        [SerializeField] private Sprite _activityPreviewIcon;

        [Header("Parameters")]
        [SerializeField] private bool _autoAddToUI = true;
        public bool AutoAddToUI { get => _autoAddToUI; set => _autoAddToUI = value; }
        [SerializeField] private bool _isNewActivity;
        public bool IsNewActivity => _isNewActivity;
        [SerializeField] private bool _availableInSitting = true;
        public bool AvailableInSitting => _availableInSitting;
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name when assets load.
        /// </summary>
        [FormerlySerializedAs("_singleArmAvailable")]
        [SerializeField] private ActivitySingleArmState _availableInSingleArm = ActivitySingleArmState.Available;
        public ActivitySingleArmState AvailableInSingleArm => _availableInSingleArm;
        [SerializeField] private bool _debugModeOnly;

        public bool DebugModeOnly { get => _debugModeOnly; set => _debugModeOnly = value; }
        [SerializeField] private bool _isFreeToPlay;

        public bool IsFreeToPlay { get => _isFreeToPlay; set => _isFreeToPlay = value; }

        /// <summary>
        /// Only clinician users get the _Clinician suffix, and only keys built with withSuffix true
        /// use it, which here means the goal key.
        /// </summary>
        private bool UseClinicianKey => Global.UserSettings.LoggedInUser.Type == UserType.Clinician;
        private const string ClinicianKeySuffix = "_Clinician";

        private string KeySuffix => !UseClinicianKey ? string.Empty : ClinicianKeySuffix;

        private const string TitleKey = "GameInfo/{0}Title";
        /// <summary>
        /// Formats the enum name into the key, e.g. a Type named X gives GameInfo/XTitle.
        /// </summary>
        public string DisplayNameKey => string.Format(TitleKey, Type);
        public string DisplayName => DisplayNameKey.GetLocalizedText();

        private const string MovementKey_Stance = "GameInfo/{0}Movement_{1}";
        private const string MovementKey_NoStance = "GameInfo/{0}Movement";
        public string MovementDescriptorKey => GetMovementDescriptorKey(Stance);
        public string MovementDescriptor => MovementDescriptorKey.GetLocalizedText();

        private const string GoalKey_Stance = "GameInfo/{0}Goal_{1}";
        private const string GoalKey_NoStance = "GameInfo/{0}Goal";
        /// <summary>
        /// Goal keys take the clinician suffix after the stance, e.g.
        /// GameInfo/XGoal_Sitting_Clinician, falling back to GameInfo/XGoal_Clinician when that
        /// term is missing.
        /// </summary>
        public string GoalDescriptorKey => GetKey(Stance, GoalKey_Stance, GoalKey_NoStance, true);
        public string GoalDescriptor => GoalDescriptorKey.GetLocalizedText();

        private const string ActionKeyFormat = "GameInfo/{0}Action";
        public string ActionKey => string.Format(ActionKeyFormat, Type);
        public ModuleType Type => _type;
        public Sprite ActivityIcon => _activityIcon;
        public Sprite ActivityTileImage => _activityTileImage;
        public float ActivityButtonImageOffset => _activityButtonImageOffset;
        public Sprite ActivityPreviewIcon => _activityPreviewIcon;

        /// <summary>
        /// The inspector slider limits this to 1 through 10, and the default is 10.
        /// </summary>
        [SerializeField] [Range(1, 10)] private int _maxDuration = 10;
        
        [HideInInspector]
        [SerializeField] private string _activityScene = "Scene";
        public string ActivityScene => _activityScene;

        private const string VideoKey_Stance = "GameGeneral/TutorialVideos/{0}_{1}";
        private const string VideoKey_NoStance = "GameGeneral/TutorialVideos/{0}";
        /// <summary>
        /// Tries three keys in order: type plus current stance, type alone, then type plus the
        /// other stance. The third is used with an error log because it shows the wrong stance. If
        /// even that term is missing, it logs an error and returns null, so callers must handle a
        /// null clip.
        /// </summary>
        public VideoClip GetTutorialVideo()
        {
            SimpleStance stanceToUse = Stance;

            var videoKey = string.Format(VideoKey_Stance, Type, stanceToUse);
            if (LocalizationManager.GetTermData(videoKey) != null)
            {
                return videoKey.GetLocalizedObject<VideoClip>();
            }

            var noStanceKey = string.Format(VideoKey_NoStance, Type);
            if (LocalizationManager.GetTermData(noStanceKey) != null)
            {
                return noStanceKey.GetLocalizedObject<VideoClip>();
            }

            var otherStanceVideoKey = string.Format(VideoKey_Stance, Type, stanceToUse.Other());
            var missingVideo = LocalizationManager.GetTermData(otherStanceVideoKey) == null;
            if (missingVideo)
            {
                Debug.LogError($"No tutorial video for {_type} + {stanceToUse}");
                return null;
            }

            Debug.LogError($"Missing tutorial video for {_type} in {stanceToUse}, using 'Other' stance video");
            return otherStanceVideoKey.GetLocalizedObject<VideoClip>();
        }


        private const string SubtitleKey_Stance = "GameInfo/{0}Subtitles_{1}";
        private const string SubtitleKey_NoStance = "GameInfo/{0}Subtitles";
        /// <summary>
        /// Subtitle keys never take the clinician suffix.
        /// </summary>
        public string SubtitleKey => GetKey(Stance, SubtitleKey_Stance, SubtitleKey_NoStance, false);

        public int MaxDuration => _maxDuration;

        public string GetMovementDescriptorKey(SimpleStance stance)
        {
            return GetKey(stance, MovementKey_Stance, MovementKey_NoStance, false);
        }

        /// <summary>
        /// Builds the stance-specific key and the stance-free key, optionally suffixing both, and
        /// returns the first unless the localization manager has no term for it. The stance-free
        /// key is returned without its own existence check. Example: Type X, stance Sitting and no
        /// suffix give GameInfo/XMovement_Sitting, or GameInfo/XMovement if that term is missing.
        /// </summary>
        private string GetKey(SimpleStance stance, string key, string noStanceKey, bool withSuffix)
        {
            var keyToUse = string.Format(key, Type, stance);
            if (withSuffix) keyToUse += KeySuffix;

            noStanceKey = string.Format(noStanceKey, Type);
            if (withSuffix) noStanceKey += KeySuffix;

            if (LocalizationManager.GetTermData(keyToUse) == null)
            {
                keyToUse = noStanceKey;
            }

            return keyToUse;
        }

        /// <summary>
        /// Read on every access, so keys follow stance changes without rebuilding the asset.
        /// </summary>
        private SimpleStance Stance => Global.UserSettings.Stance;

        /// <summary>
        /// Free activities are playable by anyone, while the rest need a subscription.
        /// </summary>
        public bool IsPlayable(bool isSubscribed) => IsFreeToPlay || isSubscribed;

        /// <summary>
        /// Returns the first submodule whose SubType matches. It throws instead of returning null
        /// when none matches, so callers must only ask for subtypes the asset lists.
        /// </summary>
        public SubmoduleData GetSubmoduleDataForType(ModuleType submoduleType)
        {
            var matchingSubmodule = _subModules.FirstOrDefault(d => d.SubType == submoduleType);

            if (matchingSubmodule == null)
                throw new System.Exception($"No submodule data found in {Type} for subtype {submoduleType}");

            return matchingSubmodule;
        }
    }
}

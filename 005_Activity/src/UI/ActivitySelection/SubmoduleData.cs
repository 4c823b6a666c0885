/*
 * Inspector-created asset for one selectable activity submodule: its type, an availability flag
 * and an image, plus localization keys built from the type name.
 */
using Activity.Pickleball.Leaderboard;
using General.Configuration;
using UnityEngine;

namespace UI.ActivitySelection
{
    [CreateAssetMenu(menuName = "Jaltador/ActivitySelect/SubmoduleData")]
    public class SubmoduleData : ScriptableObject
    {
        [SerializeField] private ModuleType _subType;
        [SerializeField] private bool _isAvailable;
        [SerializeField] private Sprite _modeImage;

        public ModuleType SubType => _subType;

        /// <summary>
        /// Pickleball_Leaderboard also needs LeaderboardRun.IsOpenForPlay; every other type depends
        /// only on the flag.
        /// </summary>
        public bool IsAvailable => _isAvailable && (_subType != ModuleType.Pickleball_Leaderboard || LeaderboardRun.IsOpenForPlay);

        public Sprite ModeImage => _modeImage;

        private const string ModeKeyFormat = "GameInfo/{0}_Name";
        /// <summary>
        /// Pickleball_Leaderboard gives "GameInfo/Pickleball_Leaderboard_Name"; DescriptionKey
        /// follows the same pattern with "_Description".
        /// </summary>
        public string ModeNameKey => string.Format(ModeKeyFormat, SubType);

        private const string DescriptionKeyFormat = "GameInfo/{0}_Description";
        public string DescriptionKey => string.Format(DescriptionKeyFormat, SubType);
    }
}

using UnityEngine;

namespace General.Avatars.Options
{
    /// <summary>
    /// A reference to components of a toggle associated with a body type
    /// </summary>
    public class BodyTypeToggle : AvatarOptionToggle
    {
        /// <summary>
        /// The body type to update the avatar body to. 
        /// </summary>
        [SerializeField] private AvatarBodyType _bodyType;

        /// <summary>
        /// Compared with AvatarSettings.BodyType to decide which toggle starts on.
        /// </summary>
        public AvatarBodyType BodyType => _bodyType;
    }
}

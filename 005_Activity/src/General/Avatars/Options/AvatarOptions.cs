using System.Collections.Generic;
using UnityEngine;

namespace General.Avatars.Options
{
    /// <summary>
    /// Holds all body type options, and through them the skin tones, that the user can choose from
    /// </summary>
    [CreateAssetMenu(fileName = "AvatarOptions", menuName = "Jaltador/Avatar/AvatarOptions", order = 0)]
    public class AvatarOptions : ScriptableObject
    {
        /// <summary>
        /// The order sets defaults: the first skin tone is the fallback elsewhere.
        /// </summary>
        [SerializeField] private List<BodyTypeOption> _bodyTypes;
        public List<BodyTypeOption> BodyTypes
        {
            get => _bodyTypes;
            set => _bodyTypes = value;
        }
    }
}

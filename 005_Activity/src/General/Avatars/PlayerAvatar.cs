using UnityEngine;

namespace General.Avatars
{
    /// <summary>
    /// An avatar body of a given body type, with the renderer whose material shows the chosen skin tone
    /// </summary>
    public class PlayerAvatar : ValvotixMonoBehaviour
    {
        [SerializeField] private SkinnedMeshRenderer _skinnedMeshRenderer;

        /// <summary>
        /// Matched against AvatarSettings.BodyType to choose which prefab is spawned or activated.
        /// </summary>
        [SerializeField] private AvatarBodyType _bodyType = AvatarBodyType.Male;

        public AvatarBodyType BodyType => _bodyType;

        public SkinnedMeshRenderer SkinnedMeshRenderer => _skinnedMeshRenderer;
    }
}

using UnityEngine;

namespace General.Avatars.Options
{
    /// <summary>
    /// Holds the solid and transparent material render versions of the skin tone color
    /// and a sprite for avatar preview images
    /// </summary>
    [CreateAssetMenu(fileName = "SkinTone", menuName = "Jaltador/Avatar/SkinToneOption", order = 0)]
    public class SkinToneOption : ScriptableObject
    {
        /// <summary>
        /// Acts as the identity key: saved settings match a tone by exact equality with this color.
        /// </summary>
        [SerializeField] private Color _color;
        [SerializeField] private Material _material;
        [SerializeField] private Material _transparentMaterial;
        [SerializeField] private Sprite _sprite;

        public Color Color
        {
            get => _color;
            set => _color = value;
        }
        public Sprite Sprite => _sprite;

        /// <summary>
        /// Either material may be unassigned, in which case this returns null.
        /// </summary>
        public Material GetMaterial(bool getTransparentMaterial)
        {
            return getTransparentMaterial ? _transparentMaterial : _material; 
        }
    }
}

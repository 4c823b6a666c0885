using General.Debugging;
using UnityEngine;

namespace Branding
{
    /// <summary>
    /// A ScriptableObject that holds different sprites for each brand
    /// </summary>
    [CreateAssetMenu(menuName = "Jaltador/Branding/BrandedSprite")]
    public class BrandedSprite : ScriptableObject
    {
        public Sprite Default;
        public Sprite Syrivio;

        /// <summary>
        /// Uses the brand currently set in DebugUtils.
        /// </summary>
        public Sprite GetSprite()
        {
            return GetSprite(DebugUtils.Brand);
        }
        
        public Sprite GetSprite(Brand brand)
        {
            Sprite sprite;

            // Brand.BraleRix maps to the Syrivio field. Any brand without a case here falls back
            // to Default.
            switch (brand)
            {
                case Brand.Default:
                    sprite = Default;
                    break;
                case Brand.BraleRix:
                    sprite = Syrivio;
                    break;
                default:
                    sprite = Default;
                    break;
            }

            return sprite;
        }
    }
}

using General.Debugging;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Branding
{
    /// <summary>
    /// A ScriptableObject that holds different strings for each brand
    /// </summary>
    [CreateAssetMenu(menuName = "Jaltador/Branding/BrandedString")]
    public class BrandedString : ScriptableObject
    {
        public string Default;
        public string Syrivio;

        /// <summary>
        /// Uses the brand currently set in DebugUtils.
        /// </summary>
        public string GetString()
        {
            return GetString(DebugUtils.Brand);
        }

        public string GetString(Brand brand)
        {
            string str;

            // Brand.BraleRix maps to the Syrivio field. Any unlisted brand falls back to Default,
            // which may be null or empty when not set in the asset.
            switch (brand)
            {
                case Brand.Default:
                    str = Default;
                    break;
                case Brand.BraleRix:
                    str = Syrivio;
                    break;
                default:
                    str = Default;
                    break;
            }

            return str;
        }
    }
}

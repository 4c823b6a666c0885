using General.Debugging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Branding
{
    /// <summary>
    /// A MonoBehaviour that applies a BrandedString to a Text on Awake
    /// </summary>
    public class BrandedText : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private BrandedString _brandedString;
        
        public TMP_Text Text => _text;
        public BrandedString BrandedString => _brandedString;

        /// <summary>
        /// The text is applied once at Awake, so later brand changes are not reflected. Both
        /// serialized fields must be assigned, or this throws.
        /// </summary>
        public void Awake()
        {
            _text.text = _brandedString.GetString();
        }
    }
}

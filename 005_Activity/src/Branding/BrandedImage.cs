using General.Debugging;
using UnityEngine;
using UnityEngine.UI;

namespace Branding
{
    /// <summary>
    /// A MonoBehaviour that applies a BrandedSprite to an Image on Awake
    /// </summary>
    public class BrandedImage : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private BrandedSprite _brandedSprite;
        
        public Image Image => _image;
        public BrandedSprite BrandedSprite => _brandedSprite;

        /// <summary>
        /// The sprite is applied once at Awake, so changing the brand after that does not update
        /// this image. Both serialized fields must be assigned, or this throws.
        /// </summary>
        public void Awake()
        {
            _image.sprite = _brandedSprite.GetSprite();
        }
    }
}

// Stand-in for Unity's UI package (UnityEngine.UI): the drawable UI elements Graphic, Image, RawImage and
// Text, written from the callers in this repository. Their properties keep what is set; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        // Fades are drawn over time by the renderer: no effect here; `color` itself is left as it is.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        private float _fillAmount = 1f;
        private Sprite _overrideSprite;

        public Sprite sprite { get; set; }

        public Sprite overrideSprite
        {
            get => _overrideSprite != null ? _overrideSprite : sprite;
            set => _overrideSprite = value;
        }

        public Type type { get; set; }

        /// <summary>Kept between 0 and 1.</summary>
        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public virtual string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public int fontSize { get; set; } = 14;
    }
}

using General;
using General.Badges;
using JoshH.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One badge's medal.
    ///
    /// <c>_face</c>, when set, is a gradient recoloured with the badge's light and dark
    /// medal colours; left unset, the medal is shown by swapping its sprite.
    /// </summary>
    public class BadgeMedalView : ValvotixMonoBehaviour
    {
        [Tooltip("The medal itself. What sits on it in the prefab is a mock-up - bronze " +
                 "and silver, the pair every month opens on - and the first draw " +
                 "overwrites it.")]
        [SerializeField] private Image _medal;

        [Tooltip("The tinted face of a medal drawn as a circle rather than a picture. When there is " +
                 "one, a badge is shown by recolouring it and the sprite is left alone; when there " +
                 "is not, the sprite is swapped as before.")]
        [SerializeField] private UIGradient _face;

        /// <summary>
        /// Shows the badge - its tint where there is a face to tint, its picture where there is not.
        /// </summary>
        public void Show(BadgeData badge)
        {
            // With a face only the gradient is recoloured and the sprite stays as authored;
            // without one the sprite is replaced instead.
            if (_face != null)
            {
                _face.LinearColor1 = badge.MedalLight;
                _face.LinearColor2 = badge.MedalDark;
            }
            else
            {
                _medal.sprite = badge.Sprite;
            }

            gameObject.SetActive(true);
        }

        /// <summary>Shows the given picture as the medal.</summary>
        public void Show(Sprite badge)
        {
            // This overload always swaps the sprite, even on a medal that has a face.
            _medal.sprite = badge;
            gameObject.SetActive(true);
        }

        public void Hide() => gameObject.SetActive(false);

        public void SetShown(bool shown) => gameObject.SetActive(shown);
    }
}

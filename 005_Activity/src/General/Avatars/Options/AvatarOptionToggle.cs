using UnityEngine;
using UnityEngine.UI;

namespace General.Avatars.Options
{
    /// <summary>
    /// A reference to the Image and Toggle components of a button. Useful for storing in collections so the
    /// parent avatar state can control and update sibling components
    /// </summary>
    public class AvatarOptionToggle : MonoBehaviour
    {
        /// <summary>
        /// Indicates visually if this option is selected
        /// </summary>
        [SerializeField] private Image _image;

        /// <summary>
        /// The toggle button component which handles value change events
        /// </summary>
        [SerializeField] private Toggle _toggle;

        /// <summary>
        /// Exposed so the owning group can recolor or re-sprite this toggle and drive its state.
        /// </summary>
        public Image Image => _image;
        public Toggle Toggle => _toggle;

        public void Hide()
        {
            // Hidden before the deferred Destroy so it disappears in the same frame.
            gameObject.SetActive(false);
        }
    }
}

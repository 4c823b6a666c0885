using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.ExerciseOptions
{
    /// <summary>
    /// The figure beside the advanced range of motion toggles: one sprite for each of the four
    /// full/limited pairs of the left and right side.
    /// </summary>
    public class RangeOfMotionImage : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private Sprite _fullBoth;
        [SerializeField] private Sprite _fullLeftOnly;
        [SerializeField] private Sprite _fullRightOnly;
        [SerializeField] private Sprite _limitedBoth;

        public void UpdateAdvancedRomImage(bool fullLeft, bool fullRight)
        {
            _image.sprite = fullLeft
                ? (fullRight ? _fullBoth : _fullLeftOnly)
                : (fullRight ? _fullRightOnly : _limitedBoth);
        }
    }
}

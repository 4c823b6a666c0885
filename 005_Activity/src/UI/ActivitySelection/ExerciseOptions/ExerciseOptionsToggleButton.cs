/*
 * Shows one option of a choice group as selected or not. The menu calls SetState on every option
 * of the group, and the selected one becomes non-interactable and takes the selected colors on its
 * text, border and any listed icons.
 */
using General;
using General.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.ExerciseOptions
{
    [RequireComponent(typeof(Button))]
    public class ExerciseOptionsToggleButton : ValvotixMonoBehaviour
    {
        #region Inspector Fields

        [SerializeField] private Color _selectedColor = Color.green;
        [SerializeField] private Color _selectedIconColor = Color.blue;
        [SerializeField] private Color _deselectedBorderColor = Color.gray;
        [SerializeField] private Color _deselectedGraphicColor = Color.gray;

        #endregion


        [GetComponent] private Button _button;

        public Button Button => _button;

        /** Update color for this button based on selection state */
        public void SetState(bool selected)
        {
            // A selected option cannot be clicked again, so its onClick fires only for a different
            // option.
            _button.interactable = !selected;
            _text.color          = selected ? _selectedColor : _deselectedGraphicColor;
            _border.color        = selected ? _selectedColor : _deselectedBorderColor;

            // A null array skips the icons, and an empty one loops zero times.
            if (_coloredIcons != null)
            {
                var color = selected ? _selectedIconColor : _deselectedGraphicColor;
                foreach (var icon in _coloredIcons)
                {
                    icon.color = color;
                }
            }
        }

        [SerializeField] private Image          _border;
        [SerializeField] private Image[]        _coloredIcons; // icons that color to the main text color (empty if none)
        [SerializeField] private TextMeshProUGUI _text;
    }
}

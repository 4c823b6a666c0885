/*
 * Test button that cycles four helper modes: none, direction arrow, path arrows and both. Awake
 * starts on Direction (1). Each click adds one and wraps from 3 back to 0. SetMode turns on the
 * direction arrow for modes 1 and 3 and the path arrows for modes 2 and 3, and shows the enum name
 * on the label.
 */
using Activity.Pickleball.Usability;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.Pickleball
{
    public class PathHelperTestButton : MonoBehaviour
    {
        private enum HelperMode
        {
            None,
            Direction,
            Arrows,
            Both
        }

        [SerializeField] private PlayerDirectionArrow _directionArrow;
        [SerializeField] private PlayerPathArrows _pathArrows;
        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI _label;

        /// <summary>
        /// Index 0–3 in HelperMode order, which the label casts back to the enum.
        /// </summary>
        private int _currentMode;

        private void Awake()
        {
            _button.onClick.AddListener(ToggleMode);

            SetMode(1);
        }

        private void ToggleMode()
        {
            _currentMode++;
            if (_currentMode > 3)
            {
                _currentMode = 0;
            }
            
            SetMode(_currentMode);
        }

        private void SetMode(int mode)
        {
            _currentMode = mode;
            _directionArrow.gameObject.SetActive(_currentMode == 1 || _currentMode == 3);
            _pathArrows.gameObject.SetActive(_currentMode == 2 || _currentMode == 3);

            _label.text = ((HelperMode) _currentMode).ToString();
        }
    }
}

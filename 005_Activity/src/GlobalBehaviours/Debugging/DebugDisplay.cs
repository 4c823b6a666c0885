/*
 * Each frame, shows or hides a debug dropdown and text field according to the global debug-visible
 * flag. While they are shown, it fills the text with the string property that the dropdown
 * selects. Other code writes those strings; this component only reads them.
 */
using General;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace GlobalBehaviours.Debugging
{
    public class DebugDisplay : ValvotixMonoBehaviour
    {
        public const int NumLines = 18;
        private const int NoneDropdownValue = 0;
        /// <summary>
        /// The dropdown indices are chained from zero, so they must match the option order in the
        /// dropdown: 0 none, 1 weight shift, 2 consecutive stance, 3 ignored stance check.
        /// </summary>
        private const int WeightShiftDropdownValue = NoneDropdownValue + 1;
        private const int ConsecutiveStanceDropdownValue = WeightShiftDropdownValue + 1;
        private const int IgnoredStanceCheck = ConsecutiveStanceDropdownValue + 1;
        [SerializeField] private Dropdown _dropdown;
        [SerializeField] private Text _text;

        private void Update()
        {
            // The flag is checked every frame, so toggling it takes effect on the next Update.
            if (!Visible)
            {
                SetEnabled(false);
                return;
            }

            SetEnabled(true);

            switch (_dropdown.value)
            {
                case NoneDropdownValue:
                    _text.text = string.Empty;
                    break;

                case WeightShiftDropdownValue:
                    _text.text = WeightShiftDebugText;
                    break;

                case ConsecutiveStanceDropdownValue:
                    _text.text = ConsecutiveStanceDebugText;
                    break;

                case IgnoredStanceCheck:
                    _text.text = IgnoredStanceCheckText;
                    break;

                // Any index past 3, such as a fifth dropdown option, prints its number instead.
                default:
                    _text.text = $"No text specified for dropdown value: { _dropdown.value}";
                    break;
            }
        }

        public bool Visible
        {
            get => Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.DebugVisible;
        }

        private void SetEnabled(bool isEnabled)
        {
            _text.gameObject.SetActive(isEnabled);
            _dropdown.gameObject.SetActive(isEnabled);
        }

        public string WeightShiftDebugText { get; set; }
        public string ConsecutiveStanceDebugText { get; set; }
        public string IgnoredStanceCheckText { get; set; }
    }
}

/*
 * Toggle group whose members report their index into Value and recolour a ProceduralImage child to
 * show selection. Initialize must run before Value is read. It binds each toggle to this group and
 * attaches a listener that captures the toggle's index. It then switches on the default toggle,
 * which fires those listeners.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace UI.Admin.EditAddPatient
{
    public class ValvotixToggleGroup : ToggleGroup
    {
        [SerializeField] private Toggle[] _toggles = default;

        [SerializeField] private Color32 _selectedColor = new Color32(49, 64, 220, 255);
        [SerializeField] private Color32 _unselectedColor = new Color32(133, 140, 155, 255);

        /// <summary>
        /// Holds the index of the last toggle turned on, and stays 0 until a toggle's listener sets
        /// it.
        /// </summary>
        protected int Value { get; private set; }

        public void Initialize(int defaultValue)
        {
            for (int i = 0; i < _toggles.Length; i++)
            {
                Assert.IsNotNull(_toggles[i].GetComponentInChildren<UnityEngine.UI.ProceduralImage.ProceduralImage>());

                _toggles[i].group = this;
                // Copying i into a local gives each lambda its own index instead of sharing the
                // loop variable.
                var index = i;
                _toggles[i].onValueChanged.AddListener(isOn => OnToggleValueChanged(isOn, index));
            }
            // A defaultValue outside the array bounds throws IndexOutOfRangeException here.
            _toggles[defaultValue].isOn = true;
        }

        private void OnToggleValueChanged(bool isOn, int value)
        {
            if (isOn)
            {
                Value = value;
            }
            // Recolouring runs on both on and off events, so when the selection moves, the old
            // toggle takes the unselected colour and the new one the selected colour.
            SetBackgroundColor(value);
        }

        private void SetBackgroundColor(int value)
        {
            _toggles[value].GetComponentInChildren<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = _toggles[value].isOn ? _selectedColor : _unselectedColor;
        }
    }
}

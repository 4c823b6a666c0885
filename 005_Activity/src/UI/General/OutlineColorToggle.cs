/*
 * A toggle that colors a procedural image outline from its state: the selected color with border
 * width 3 when on, the unselected color with width 2 when off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.General
{
    public class OutlineColorToggle : Toggle
    {
        [SerializeField] private UnityEngine.UI.ProceduralImage.ProceduralImage _outline;
        [SerializeField] private Color _unselectedColor = Color.gray;
        [SerializeField] private Color _selectedColor = Color.green;

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(UpdateColors);
            // Applying the current state once makes the outline correct before any value change
            // fires.
            UpdateColors(isOn);
        }

        private void UpdateColors(bool toggleOn)
        {
            Color colorToApply = toggleOn ? _selectedColor : _unselectedColor;
            _outline.color = colorToApply;
            _outline.BorderWidth = toggleOn ? 3 : 2;
        }
    }
}

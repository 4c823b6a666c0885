/*
 * A toggle that sets its outline to the palette's selected or unselected color, with border width
 * 3 when on and 2 when off, and shows its shadow only while off. Awake applies the current state
 * once, and each value change reapplies it.
 */
using LeTai.TrueShadow;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General
{
    public class OutlineToggle : Toggle
    {
        [SerializeField] private UnityEngine.UI.ProceduralImage.ProceduralImage _outline;
        [SerializeField] private TrueShadow _shadow;
        [SerializeField] private UIColors.UIColor _unselectedColor = UIColors.UIColor.BlueGrey;
        [SerializeField] private UIColors.UIColor _selectedColor = UIColors.UIColor.VividBlue;

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(UpdateColors);
            UpdateColors(isOn);
        }

        private void UpdateColors(bool toggleOn)
        {
            UIColors.UIColor colorToApply = toggleOn ? _selectedColor : _unselectedColor;
            _outline.color = UIColors.GetColorForUI(colorToApply);
            _outline.BorderWidth = toggleOn ? 3 : 2;
            // The shadow is optional; it is switched only when one is assigned.
            if (_shadow) _shadow.enabled = !isOn;
        }
    }
}

/*
 * A Toggle that keeps a dark blue label and white background and colours its outline green when on
 * and grey when off. Setup joins it to a toggle group and refreshes the colours.
 */
using TMPro;
using UI.General;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PreActivity
{
    public class PreActivityPopupStrengthTest : Toggle
    {
        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private Image _background;
        [SerializeField] private Image _outline;

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(UpdateColors);
            UpdateColors(isOn);
        }

        public void Setup(ToggleGroup toggleGroup)
        {
            group = toggleGroup;
            UpdateColors(isOn);
        }

        private void UpdateColors(bool toggleOn)
        {
            // If any of the three graphics is unassigned or destroyed, no colour is changed at
            // all.
            if (!_label || !_background || !_outline)
            {
                return;
            }

            _label.color = UIColors.DarkBlueText;
            _background.color = Color.white;
            _outline.color = toggleOn ? UIColors.NicerGreen : UIColors.Grey;
        }
    }
}

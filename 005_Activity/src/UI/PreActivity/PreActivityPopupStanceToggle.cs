/*
 * A Toggle that colours its optional border green when on and light grey when off. Besides the
 * onValueChanged listener, Update compares isOn with last frame's value. Changes that raise no
 * event, such as SetIsOnWithoutNotify, are therefore recoloured on the next frame.
 */
using UI.General;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PreActivity
{
    public class PreActivityPopupStanceToggle : Toggle
    {
        [SerializeField] private Image _border;

        private bool _wasOnLastFrame;

        /// <summary>
        /// These properties build a new Color on each read.
        /// </summary>
        private Color EnabledColor => new Color(0.2f, 0.6431373f, 0.282353f);
        private Color DisabledColor => new Color(0.8784314f, 0.8784314f, 0.8784314f);

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(UpdateColors);

            UpdateColors(isOn);
            // Seeding the last-frame value here stops the first Update from recolouring
            // needlessly.
            _wasOnLastFrame = isOn;
        }

        private void Update()
        {
            if (_wasOnLastFrame != isOn)
            {
                UpdateColors(isOn);
            }

            _wasOnLastFrame = isOn;
        }

        private void UpdateColors(bool toggleOn)
        {
            Color backgroundAndOutlineColor = toggleOn ? EnabledColor : DisabledColor;

            if (_border != null)
                _border.color = backgroundAndOutlineColor;
        }
    }
}

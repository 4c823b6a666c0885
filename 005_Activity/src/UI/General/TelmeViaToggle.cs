using System.Collections.Generic;
using JetBrains.Annotations;
using TMPro;
using UnityEngine.UI.ProceduralImage;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General
{
    /// <summary>
    /// Toggle that recolours its background, optional border, check mark and listed graphics from
    /// its on state, using fill colour when on and off colour when off.
    /// </summary>
    public class TelmeViaToggle : Toggle
    {
        public bool UseOrangeGradient => (_fillColor == UIColors.UIColor.OrangeGradient) || (_offColor == UIColors.UIColor.OrangeGradient);

        [SerializeField] private List<Graphic> _coloredGraphics = new();
        [SerializeField] [CanBeNull] private CanvasGroup _checkMarkGroup = new();

        [SerializeField] private UIColors.UIColor _fillColor = UIColors.UIColor.Green;
        [SerializeField] private UIColors.UIColor _offColor = UIColors.UIColor.VeryLightGrey;
        [SerializeField] private bool _setBorderColor = true;

        [SerializeField] private ProceduralImage _background;
        [SerializeField] private ProceduralImage _border;

        private bool _wasOnLastFrame;

        /// <summary>
        /// Colours are applied once here so the initial state is correct before any value change
        /// fires.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(UpdateColors);
            UpdateColors(isOn);
            _wasOnLastFrame = isOn;
        }

        /// <summary>
        /// Polling catches being switched off by a group, which the existing comment notes does not
        /// raise onValueChanged.
        /// </summary>
        private void Update()
        {
            // the ToggleGroup doesn't call onValueChanged when the toggle is turned off, so we need to check manually
            if (_wasOnLastFrame != isOn) UpdateColors(isOn);
            _wasOnLastFrame = isOn;
        }

        private void UpdateColors(bool toggleOn)
        {
            _background.color = toggleOn ? ColorFor(_fillColor) : ColorFor(_offColor);
            if (_border != null)
            {
                // The border shows only while off; when on, the filled background takes its place.
                _border.enabled = !toggleOn;
                if (_setBorderColor) _border.color = ColorFor(_fillColor);
            }

            if (_checkMarkGroup != null) _checkMarkGroup.alpha = isOn ? 1 : 0;

            // Colours invert: graphics go white on the fill when on, and take the fill colour over
            // the off background when off.
            Color colorToApply = toggleOn ? UIColors.GetColorForUI(UIColors.UIColor.White) : ColorFor(_fillColor);
            foreach (Graphic graphic in _coloredGraphics) graphic.color = colorToApply;
        }

        /// <summary>
        /// The palette has no single colour for the orange gradient and the toggle draws no
        /// gradient, so it is shown in the gradient's dark orange.
        /// </summary>
        private static Color ColorFor(UIColors.UIColor color)
        {
            return color == UIColors.UIColor.OrangeGradient ? UIColors.DarkOrange : UIColors.GetColorForUI(color);
        }
    }
}

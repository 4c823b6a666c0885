/*
 * A numbered toggle for a toggle group with an optional locked state. Setup stores the number and
 * shows it as the label. A locked button is made non-interactable and drawn grey whether on or
 * off. SetRoundedEdge rounds one edge of both background and outline with radius 15. Colours are
 * refreshed from Awake, Setup and every value change.
 */
using General.UI;
using TMPro;
using UI.General;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PreActivity
{
    public class PreActivityPopupToggleButton : Toggle
    {
        private static readonly Color DisabledBackgroundColor = new Color(0.427f, 0.427f, 0.427f);

        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private Image _background;
        [SerializeField] private OnlyOneEdgeModifier _backgroundModifier;
        [SerializeField] private Image _outline;
        [SerializeField] private OnlyOneEdgeModifier _outlineModifier;
        [SerializeField] private Image _lockImage;

        private bool _locked;

        /// <summary>
        /// Holds the number given to Setup, which is also shown as the label.
        /// </summary>
        public int Value { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(UpdateColors);
            UpdateColors(isOn);
        }

        public void Setup(int value, ToggleGroup toggleGroup, bool locked = false, bool lockIcon = false)
        {
            Value = value;
            _label.text = value.ToString();
            _locked = locked;
            interactable = !locked;
            // The lock icon is independent of locked, so a button can show the icon while still
            // interactable, or be locked with no icon.
            _lockImage.gameObject.SetActive(lockIcon);

            group = toggleGroup;
            UpdateColors(isOn);
        }

        public void SetRoundedEdge(OnlyOneEdgeModifier.ProceduralImageEdge side)
        {
            _backgroundModifier.Side = side;
            // The same side and 15-unit radius go to both modifiers so outline and background stay
            // the same shape.
            _backgroundModifier.Radius = 15f;
            _outlineModifier.Side = side;
            _outlineModifier.Radius = 15f;
        }

        private void UpdateColors(bool toggleOn)
        {
            // If any of the three graphics is unassigned or destroyed, no colour is changed at
            // all.
            if (!_label || !_background || !_outline)
            {
                return;
            }

            _label.color = _locked ? UIColors.MediumGrey : UIColors.DarkBlueText;
            _background.color = _locked ? DisabledBackgroundColor : Color.white;
            // A locked button that is on still gets the grey outline, so the selection is not
            // shown while locked.
            _outline.color = _locked ? DisabledBackgroundColor :  toggleOn ? UIColors.NicerGreen : UIColors.Grey;
        }
    }
}

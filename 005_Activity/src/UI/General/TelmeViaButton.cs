/*
 * Extends Unity's Button so that its outline, fill, text and icon colours follow the selection
 * state, taking colours from UIColors entries set in the Inspector. A disabled button triggers no
 * graphic update, so Update polls currentSelectionState every frame and recolours only when it
 * differs from the saved State. An OrangeGradient fill uses the UIGradient with fixed orange
 * pairs; other fills colour the procedural images directly. Clicks are raised as a C# OnClick
 * event. Loading swaps the content for a loader and blocks interaction, and disabling the button
 * clears Loading and resets to Normal colours.
 */
using JoshH.UI;
using UnityEngine;
using UnityEngine.UI;
using System;
using JetBrains.Annotations;
using General.Extensions;
using TMPro;

namespace UI.General
{
    public class TelmeViaButton : Button
    {
        public UnityEngine.UI.ProceduralImage.ProceduralImage ButtonOutline;
        public UnityEngine.UI.ProceduralImage.ProceduralImage InnerImage;
        public GameObject ButtonContent;
        public TMP_Text ButtonText;
        [CanBeNull] public Image ButtonIcon;
        public Image Loader;

        [SerializeField] private UIColors.UIColor _fillColor = UIColors.UIColor.VividBlue;
        [SerializeField] private UIColors.UIColor _outlineColor = UIColors.UIColor.LightBlue;
        /// <summary>
        /// Transparent means no override; the check in UpdateColors skips it.
        /// </summary>
        [SerializeField] private UIColors.UIColor _textColorOverride;
        
        public UIGradient UiGradient;
        
        // we need to save off the state as there is no event fired to the graphic component when in disabled state
        protected SelectionState State;
        
        private bool _loading;
        /// <summary>
        /// Set in Awake, so only an icon that was active at start is hidden and shown with Loading,
        /// and an icon that is deliberately hidden stays hidden.
        /// </summary>
        private bool _hasIcon;

        private bool HasGradient =>
            _fillColor == UIColors.UIColor.OrangeGradient;
        private bool FillButton => _fillColor != UIColors.UIColor.Transparent;
        private bool HasOutline => _outlineColor != UIColors.UIColor.Transparent;

        public event Action OnClick;

        public bool Loading
        {
            get => _loading;
            set
            {
                // The equality guard makes HandleLoadingChange run only on a real change.
                if (_loading == value) return;

                _loading = value;
                HandleLoadingChange();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            
            onClick.AddListener(OnButtonClick);
            
            UpdateColors();
            
            _hasIcon = ButtonIcon != null && ButtonIcon.gameObject.activeSelf;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            // A button disabled mid-load comes back showing its content, not the loader.
            Loading = false;
            // Colours are reset to Normal while disabled; once the button is active again, Update
            // recolours on the first frame whose state differs.
            State = SelectionState.Normal;
            UpdateColors();
        }

        protected virtual void Update()
        {
            if (State != currentSelectionState)
            {
                State = currentSelectionState;
                UpdateColors();
            }
        }

        // we have to do special logic because when we are in a disabled state there is not an graphic update call that gets triggered. 
        // because of this we cannot know when to set the disabled colors
        private void UpdateColors()
        {
            ButtonOutline.enabled = HasOutline;
            // The inner image and the gradient are mutually exclusive, so only one of them draws
            // the fill.
            InnerImage.enabled = !HasGradient;
            UiGradient.enabled = HasGradient;
            
            if (HasGradient)
            {
                UpdateGradientColors();
                return;
            }

            var outlineColor = UIColors.GetColorForUI(_outlineColor);

            switch (State)
            {
                case SelectionState.Disabled:
                {
                    // Disabled ignores the configured palette and always uses fixed greys.
                    ButtonOutline.color = UIColors.Grey;
                    InnerImage.color = UIColors.Grey;
                    ButtonText.color = UIColors.DarkGrey;
                    if (ButtonIcon != null)
                        ButtonIcon.color = UIColors.DarkGrey;
                    break;
                }
                case SelectionState.Normal:
                {
                    ButtonOutline.color = outlineColor;
                    
                    // set inner and text colors
                    if (FillButton)
                    {
                        var fillColor = UIColors.GetColorForUI(_fillColor);
                        InnerImage.color = fillColor;
                        ButtonText.color = UIColors.GetTextColor(_fillColor);
                    }
                    else
                    {
                        InnerImage.color = UIColors.Transparent;
                        // An unfilled button takes its text colour from the outline.
                        ButtonText.color = outlineColor;
                    }
                    // set icon color
                    if (ButtonIcon != null)
                        ButtonIcon.color = FillButton ? Color.white : outlineColor;
                    break;
                }
                case SelectionState.Highlighted:
                case SelectionState.Pressed:
                case SelectionState.Selected:
                {
                    // With an outline, both images get the outline colour; without one, both get
                    // the fill colour passed through Darken(0.15f).
                    var darkenedOutline = (_outlineColor != UIColors.UIColor.Transparent) ? 
                        outlineColor : 
                        UIColors.GetColorForUI(_fillColor).Darken(0.15f);
                    
                    ButtonOutline.color = darkenedOutline;
                    InnerImage.color = darkenedOutline;

                    var textColor =
                        UIColors.GetTextColor(_outlineColor != UIColors.UIColor.Transparent
                            ? _outlineColor
                            : _fillColor);
                    ButtonText.color = textColor;
                    if (ButtonIcon != null)
                        ButtonIcon.color = Color.white;
                    break;
                }
            }
            
            // we want to use the normal logic for disabled buttons
            if (_textColorOverride != UIColors.UIColor.Transparent && State != SelectionState.Disabled) 
                ButtonText.color = UIColors.GetColorForUI(_textColorOverride);
        }

        private void UpdateGradientColors()
        {
            // Gradient buttons always have white text; the early return in UpdateColors skips the
            // override.
            ButtonText.color = Color.white;
            
            switch (State)
            {
                // Disabled uses the same pair as Normal, so a disabled gradient button looks
                // unchanged.
                case SelectionState.Disabled:
                {
                    UiGradient.LinearColor1 = UIColors.LightOrange;
                    UiGradient.LinearColor2 = UIColors.DarkOrange;
                    break;
                }
                case SelectionState.Normal:
                {
                    UiGradient.LinearColor1 = UIColors.LightOrange;
                    UiGradient.LinearColor2 = UIColors.DarkOrange;
                    break;
                }
                case SelectionState.Highlighted:
                case SelectionState.Pressed:
                case SelectionState.Selected:
                {
                    UiGradient.LinearColor1 = UIColors.LighterOrange;
                    UiGradient.LinearColor2 = UIColors.LighterDarkOrange;
                    break;
                }
            }
        }

        private void OnButtonClick()
        {
            OnClick?.Invoke();
        }

        private void HandleLoadingChange()
        {
            // Setting interactable to false moves currentSelectionState to Disabled, so on the
            // next frame Update recolours the button grey while it loads.
            interactable = !Loading;
            Loader.gameObject.SetActive(Loading);
            // Falls back to the text object when no ButtonContent container is assigned.
            var content = ButtonContent != null ? ButtonContent : ButtonText.gameObject;
            content.SetActive(!Loading);
            if (_hasIcon && ButtonIcon != null)
            {
                ButtonIcon.gameObject.SetActive(!Loading);
            }
        }
    }
}

/*
 * Draws one standing figure card of the Activity stage from an ActivityStat. The stage matches
 * each view to its figure through Kind, then calls Set with the stat and the current language's
 * culture. Set translates the title and unit terms, swaps the number group for the no-value
 * placeholder when there is no value, shows the second number only beside a first, and hides the
 * subtitle when it has no term. Cards flagged to light up are repainted from one of two palettes
 * on every Set.
 */
namespace UI.HomeScreen.Panels
{
    using System;
    using System.Globalization;
    using global::General;
    using global::General.UI;
    using I2.Loc;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// One standing figure of the Activity stage.
    ///
    /// Stats carry a title, and either a number with a unit or, when there is nothing to
    /// state, an explanation in the value's place rather than a zero. A subtitle is shown
    /// only when the stat has something to add.
    /// </summary>
    public class ActivityStatView : ValvotixMonoBehaviour
    {
        [Tooltip("Which figure this instance draws. The stage fills each view by its kind rather than by its place in a list, so reordering the row cannot swap two numbers over.")]
        [SerializeField] private ActivityStatKind _kind;

        [SerializeField] private TMP_Text _title;

        [Header("Value")]
        [Tooltip("Drawn instead of the number when there is nothing to state. Not a zero.")]
        [SerializeField] private GameObject _noValue;

        [Tooltip("The number and its unit together, so the pair is shown and hidden as one thing.")]
        [SerializeField] private GameObject _valueGroup;
        [SerializeField] private TMP_Text _value;
        [SerializeField] private TMP_Text _unit;

        [Tooltip("The second number and its unit, for a figure that takes two to state - the minutes beside the hours in \"4 h 21 min\". Hidden for every figure that is one number, which is most of them.")]
        [SerializeField] private TMP_Text _value2;
        [SerializeField] private TMP_Text _unit2;

        [Header("Subtitle")]
        [Tooltip("Hidden when the stat has nothing to add, rather than left blank.")]
        [SerializeField] private TMP_Text _subtitle;

        [Header("Lit while the figure stands")]
        [Tooltip("Off for a card whose colours never change. On for the streak, which is lit while a run is alive and plain once it has broken.")]
        [SerializeField] private bool _litWhenValued;

        [SerializeField] private Graphic _background;
        [SerializeField] private Outline _backgroundOutline;
        [SerializeField] private Graphic _iconBackground;
        [SerializeField] private Graphic _icon;

        [SerializeField] private CardPalette _lit;

        [Tooltip("The plain card's background and outline, with the icon turned inside out: its plate takes the lit card's background and the icon takes the lit plate's colour.")]
        [SerializeField] private CardPalette _unlit;

        public ActivityStatKind Kind => _kind;

        /// <summary>
        /// Fills the stat from what the stage read for it: the title, the value or its absence,
        /// an optional second value, and an optional subtitle.
        /// </summary>
        public void Set(
            ActivityStat stat,
            CultureInfo culture)
        {
            // Translated again on every Set. The stage calls Set from its refresh, which also runs
            // on the localize event, so a language change retitles the card.
            _title.text = LocalizationManager.GetTranslation(stat.TitleTerm, true, 0, true);

            var hasValue = stat.HasValue;
            // The placeholder and the number group are always toggled opposite each other, so
            // exactly one of them is on.
            _noValue.SetActive(!hasValue);
            _valueGroup.SetActive(hasValue);

            if (_litWhenValued)
            {
                // Painting runs both ways on every call. A streak that loses its value goes back
                // to the unlit palette instead of keeping the lit colours.
                Paint(hasValue ? _lit : _unlit);
            }

            if (hasValue)
            {
                // Reached only when HasValue is true, so Value is not null here. The number is
                // formatted in the given culture.
                _value.text = stat.Value.Value.ToString(culture);
                _unit.text = LocalizationManager.GetTranslation(stat.UnitTerm, true, 0, true);
            }

            // A second value without a first is dropped. A stat with no Value and a SecondValue of
            // 21 hides both second fields.
            var hasSecond = hasValue && stat.HasSecondValue;

            // Both second fields are set on every call, whether shown or hidden. A figure that no
            // longer takes two numbers therefore loses the minutes it drew before.
            _value2.SetShown(hasSecond);
            _unit2.SetShown(hasSecond);

            if (hasSecond)
            {
                _value2.text = stat.SecondValue.Value.ToString(culture);
                _unit2.text = LocalizationManager.GetTranslation(stat.SecondUnitTerm, true, 0, true);
            }

            // A null or empty subtitle term counts as nothing to add. SubtitleArgs is never null,
            // because the stat's constructor turns null into an empty array.
            _subtitle.SetShown(stat.HasSubtitle);

            if (stat.HasSubtitle)
            {
                _subtitle.text = PanelStoryText.Format(stat.SubtitleTerm, stat.SubtitleArgs);
            }
        }

        private bool IsLightingWired(bool litWhenValued)
        {
            if (!litWhenValued)
            {
                return true;
            }

            return _background != null
                   && _backgroundOutline != null
                   && _iconBackground != null
                   && _icon != null
                   && _lit.IsFilledIn
                   && _unlit.IsFilledIn;
        }

        private void Paint(CardPalette palette)
        {
            // Each target is checked on its own. An unassigned graphic is skipped while the rest
            // still take the palette.
            if (_background != null)
            {
                _background.color = palette.Background;
            }

            if (_backgroundOutline != null)
            {
                _backgroundOutline.effectColor = palette.Outline;
            }

            if (_iconBackground != null)
            {
                _iconBackground.color = palette.IconBackground;
            }

            if (_icon != null)
            {
                _icon.color = palette.Icon;
            }
        }

        /// <summary>
        /// One appearance of the card - the plate's fill and outline, the icon's plate and the
        /// icon - taken together, since they are only ever set together.
        /// </summary>
        [Serializable]
        private struct CardPalette
        {
            public Color Background;
            public Color Outline;
            public Color IconBackground;
            public Color Icon;

            /// <summary>
            /// True only when all four colours have an alpha above zero. A single fully transparent
            /// colour makes the palette count as not filled in.
            /// </summary>
            public bool IsFilledIn => Background.a > 0f
                                      && Outline.a > 0f
                                      && IconBackground.a > 0f
                                      && Icon.a > 0f;
        }
    }
}

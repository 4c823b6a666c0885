/*
 * A form field that maps three toggles to an optional GenderV2 value and never reports a
 * validation error.
 */
using UnityEngine;
using UnityEngine.UI;
using OBTENEX.Portal.Lib;

namespace UI.ActivitySelection.UserPanel.AccountInfo
{
    public class GenderToggles : Form.FormField
    {
        [SerializeField] private Toggle _maleToggle = default;
        [SerializeField] private Toggle _femaleToggle = default;
        [SerializeField] private Toggle _otherToggle = default;

        public GenderV2? Value { set => SetSelectedGender(value); get => GetSelectedGender(); }

        /// <summary>
        /// Clears all toggles first, so a null gender leaves none selected.
        /// </summary>
        private void SetSelectedGender(GenderV2? gender)
        {
            Clear();
            _maleToggle.isOn = gender == GenderV2.Male;
            _femaleToggle.isOn = gender == GenderV2.Female;
            _otherToggle.isOn = gender == GenderV2.Other;
        }

        /// <summary>
        /// Toggles are checked in male, female, other order, so if several are on, the first match
        /// is returned. With none on, the result is null.
        /// </summary>
        private GenderV2? GetSelectedGender()
        {
            if (_maleToggle.isOn) return GenderV2.Male;
            if (_femaleToggle.isOn) return GenderV2.Female;
            if (_otherToggle.isOn) return GenderV2.Other;
            return null;
        }

        private void Clear()
        {
            _maleToggle.isOn = false;
            _femaleToggle.isOn = false;
            _otherToggle.isOn = false;
        }

        public override bool Validate()
        {
            return true;
        }
    }
}

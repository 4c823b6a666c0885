/*
 * A form field that edits a date as separate day, month and year text inputs. SetDate writes a
 * date into the fields, and Validate parses them back into Value, showing a localized message on
 * failure. UpdateDateOrder reorders the fields for the user's language on enable and whenever
 * localization changes.
 */
using I2.Loc;
using UnityEngine;
using TMPro;
using General.Extensions;
using System;
using System.Globalization;
using GlobalBehaviours;

namespace UI.ActivitySelection.UserPanel.AccountInfo
{
    public class DateInput : Form.FormField
    {
        [SerializeField] private TMP_InputField _dayInput = default;
        [SerializeField] private TMP_InputField _monthInput = default;
        [SerializeField] private TMP_InputField _yearInput = default;

        private DateTime? _value;
        public DateTime? Value
        {
            get => _value;
            set => SetDate(value);
        }

        private const string DateTimeFormat = "{0}/{1}/{2}";
        protected const string IncompleteDateKey = "AccountSettings/Date/Incomplete";
        protected const string InvalidDateKey = "AccountSettings/Date/Invalid";

        private void OnEnable()
        {
            UpdateDateOrder();
            LocalizationManager.OnLocalizeEvent += UpdateDateOrder;
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= UpdateDateOrder;
        }

        /// <summary>
        /// Clears the fields first, so a null date leaves all three empty. Values are written
        /// without zero padding: 5 July 2020 becomes 5, 7 and 2020.
        /// </summary>
        public void SetDate(DateTime? date)
        {
            Clear();

            _value = date;
            if (!date.HasValue) return;

            var dateVal = date.Value;
            _dayInput.text = dateVal.Day.ToString();
            _monthInput.text = dateVal.Month.ToString();
            _yearInput.text = dateVal.Year.ToString();
        }

        private void Clear()
        {
            _dayInput.text = string.Empty;
            _monthInput.text = string.Empty;
            _yearInput.text = string.Empty;
        }

        public override bool Validate()
        {
            var day = _dayInput.text;
            var month = _monthInput.text;
            var year = _yearInput.text;

            var dayEntered = day != "" && day != string.Empty;
            var monthEntered = month != "" && month != string.Empty;
            var yearEntered = year != "" && year != string.Empty;

            // No date was provided
            if (!dayEntered && !monthEntered && !yearEntered)
            {
                // An empty date is accepted only when the field is optional; Value is reset to
                // null either way.
                _value = null;

                if (!IsRequired) return true;

                ShowValidator(IncompleteDateKey.GetLocalizedText());
                return false;
            }

            // A date with only some fields filled always fails as incomplete.
            if (!dayEntered || !monthEntered || !yearEntered)
            {
                ShowValidator(IncompleteDateKey.GetLocalizedText());
                return false;
            }

            // The text is assembled as month/day/year and parsed with the invariant culture,
            // whatever the display order. Day 31, month 2, year 2020 gives 2/31/2020, which fails
            // to parse. Year 20 is rejected by the length check even if parsing succeeds. On any
            // failure, Value keeps its earlier content.
            if (DateTime.TryParse(string.Format(DateTimeFormat, month, day, year), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result)
                && year.Length == 4)
            {
                _value = result;
                return true;
            }

            ShowValidator(InvalidDateKey.GetLocalizedText());
            return false;
        }

        private void UpdateDateOrder()
        {
            // Falls back to English when there is no playing user. French puts the day field
            // first; every other language puts the month first.
            global::General.Localization.Language language = GlobalBehaviours.Global.UserSettings.PlayingUser?.Language ?? global::General.Localization.Language.English;
            if (language == global::General.Localization.Language.French)
            {
                _dayInput.transform.SetAsFirstSibling();
                return;
            }

            _monthInput.transform.SetAsFirstSibling();
        }
    }
}

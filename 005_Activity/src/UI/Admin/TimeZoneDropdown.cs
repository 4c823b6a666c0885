/*
 * Builds the time-zone options at Start and selects the option whose text matches the display
 * value of the preset TimeZone key.
 */
using System;
using UnityEngine;
using TMPro;
using General.Utilities;

namespace UI.Admin
{
    public class TimeZoneDropdown : MonoBehaviour
    {
        [HideInInspector]
        public string TimeZone;

        public TMP_Dropdown Dropdown;

        [HideInInspector] public TimeZoneListProvider TimeZoneListProvider;

        private void Start()
        {
            String tmpTimeZone = TimeZone;
            // Kept in a public field so EditUserPanel can map the selected text back to a key.
            TimeZoneListProvider = new TimeZoneListProvider();
            Dropdown.options = TimeZoneListProvider.LazyGetTimeZoneOptions(tmpTimeZone);
            String timeZone = TimeZoneListProvider.GetTimeZoneValueFromKey(tmpTimeZone);
            // FindIndex returns -1 when no option text matches the looked-up value.
            Dropdown.value = Dropdown.options.FindIndex(option => option.text == timeZone);
        }
    }
}

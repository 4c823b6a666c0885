/*
 * Adds two localized language options to the dropdown at Start.
 */
using System.Collections.Generic;
using General.Extensions;
using TMPro;
using UnityEngine;

namespace UI.Admin
{
    public class LanguageDropdown : MonoBehaviour
    {
        public TMP_Dropdown Dropdown;

        private void Start()
        {
            List<TMP_Dropdown.OptionData> dataOptionDatas = new List<TMP_Dropdown.OptionData>();
            // EditUserPanel casts the selected index to Culture, so the order of these options is
            // read as the Culture value.
            dataOptionDatas.Add(new TMP_Dropdown.OptionData("Options/Language/English".GetLocalizedText()));
            dataOptionDatas.Add(new TMP_Dropdown.OptionData("Options/Language/French".GetLocalizedText()));

            Dropdown.AddOptions(dataOptionDatas);
        }
    }
}

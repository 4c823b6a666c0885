/*
 * Adds four localized assessment-frequency options to the dropdown at Start.
 */
using System.Collections.Generic;
using General.Extensions;
using TMPro;
using UnityEngine;

namespace UI.Admin
{
    public class AssessmentFrequencyDropdown : MonoBehaviour
    {
        public TMP_Dropdown Dropdown;

        private void Start()
        {
            List<TMP_Dropdown.OptionData> dataOptionDatas = new List<TMP_Dropdown.OptionData>();
            // EditUserPanel uses the dropdown index directly as the assessment frequency, so the
            // order of these options defines that mapping.
            dataOptionDatas.Add(new TMP_Dropdown.OptionData("Admin/UserList/AssessmentFrequencyOption1".GetLocalizedText()));
            dataOptionDatas.Add(new TMP_Dropdown.OptionData("Admin/UserList/AssessmentFrequencyOption2".GetLocalizedText()));
            dataOptionDatas.Add(new TMP_Dropdown.OptionData("Admin/UserList/AssessmentFrequencyOption3".GetLocalizedText()));
            dataOptionDatas.Add(new TMP_Dropdown.OptionData("Admin/UserList/AssessmentFrequencyOption4".GetLocalizedText()));

            Dropdown.AddOptions(dataOptionDatas);
        }
    }
}

/*
 * A form field over a TMP dropdown that exposes the selected option's trimmed text or its index
 * and always validates.
 */
using TMPro;
using UnityEngine;

namespace UI.Form
{
    public class DropdownFormField : FormField
    {
        [SerializeField]
        private TMP_Dropdown _dropdown;

        public string Value => _dropdown.options[_dropdown.value].text.Trim();

        public int IntValue => _dropdown.value;

        public override bool Validate ()
        {
            return true;
        }
    }
}

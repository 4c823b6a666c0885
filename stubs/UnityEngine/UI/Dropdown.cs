// Stand-in for Unity's UI package (UnityEngine.UI): Dropdown, written from the callers in this repository.
// The options list and the chosen index are real: value is kept within the options and fires onValueChanged
// when it changes.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        private int _value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => _value;
            set
            {
                if (value == _value || options.Count == 0) return;
                _value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(_value);
            }
        }
    }
}

// Stand-in for Unity's TextMeshPro package (TMPro): TMP_Dropdown, written from the callers in this repository.
// The options list, the chosen index and the open state are real: value is kept within the options and fires
// onValueChanged when it changes (SetValueWithoutNotify does not); the caption shows the chosen option's text.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        private int _value;

        public TMP_Text captionText { get; set; }
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded { get; private set; }

        public int value
        {
            get => _value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            if (input == _value || options.Count == 0) return;
            _value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(_value);
        }

        public void RefreshShownValue()
        {
            if (captionText == null) return;
            captionText.text = options.Count > 0 && _value >= 0 && _value < options.Count ? options[_value].text ?? string.Empty : string.Empty;
        }

        public void AddOptions(List<OptionData> newOptions)
        {
            options.AddRange(newOptions);
            RefreshShownValue();
        }

        public void AddOptions(List<string> newOptions)
        {
            foreach (var option in newOptions) options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void Show()
        {
            // Show only sets IsExpanded here. TextMeshPro also builds the list of option items
            // from its template when it opens. In this stub no list object is created, and Hide
            // closes the dropdown at once rather than after a fade.
            if (IsActive() && IsInteractable()) IsExpanded = true;
        }

        public void Hide() => IsExpanded = false;

        protected override void OnDisable()
        {
            IsExpanded = false;
            base.OnDisable();
        }
    }
}

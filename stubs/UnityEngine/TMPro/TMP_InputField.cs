// Stand-in for Unity's TextMeshPro package (TMPro): TMP_InputField, written from the callers in this repository.
// The text is kept and changes fire onValueChanged (SetTextWithoutNotify does not);
// focus follows ActivateInputField and selection. There is no keyboard, so nothing is typed.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType
        {
            Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom,
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = string.Empty;
        private int _caretPosition;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public TMP_Text textComponent { get; set; }
        public ContentType contentType { get; set; }
        public char asteriskChar { get; set; } = '*';
        public bool onFocusSelectAll { get; set; } = true;
        public bool isFocused { get; private set; }

        public string text
        {
            get => _text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>Kept between 0 and the length of the text.</summary>
        public int caretPosition
        {
            get => Math.Min(_caretPosition, _text.Length);
            set => _caretPosition = Mathf.Clamp(value, 0, _text.Length);
        }

        private void SetText(string input, bool sendCallback)
        {
            var value = input ?? string.Empty;
            if (value == _text) return;
            _text = value;
            if (_caretPosition > _text.Length) _caretPosition = _text.Length;
            ForceLabelUpdate();
            if (sendCallback) onValueChanged.Invoke(_text);
        }

        /// <summary>Shows the text (masked for passwords and pins) on the text component.</summary>
        public void ForceLabelUpdate()
        {
            if (textComponent == null) return;
            var masked = contentType == ContentType.Password || contentType == ContentType.Pin;
            textComponent.text = masked ? new string(asteriskChar, _text.Length) : _text;
        }

        public void ActivateInputField()
        {
            // isFocused becomes true here, straight away. TextMeshPro's ActivateInputField only
            // asks for activation, and focus starts on the next LateUpdate.
            if (!IsActive() || !IsInteractable()) return;
            isFocused = true;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            isFocused = false;
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            onSubmit.Invoke(_text);
        }
    }
}

/*
 * Wraps a serialized Unity Button so that callers subscribe to a plain C# OnClick event instead of
 * the UnityEvent, and adds helpers that set its label and interactable flag. Awake connects the
 * Button's onClick to that event.
 */
using System;
using General;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General
{
    public class ButtonValvotix : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Starts as an empty delegate, so Invoke never needs a null check.
        /// </summary>
        public event Action OnClick = () => {};
        
        [SerializeField] private Button _button;
        
        /// <summary>
        /// May be unassigned; SetText then logs a warning and changes nothing.
        /// </summary>
        [CanBeNull][SerializeField] private TextMeshProUGUI _text;

        protected override void Awake()
        {
            base.Awake();
            
            _button.onClick.AddListener(OnButtonClicked);
        }

        public void SetText(string text)
        {
            if (_text == null)
            {
                Debug.LogWarningFormat("No Text element on {0}", gameObject.name);
                return;
            }
            _text.text = text;
        }

        public void SetInteractable(bool interactable)
        {
            _button.interactable = interactable;
        }

        private void OnButtonClicked()
        {
            OnClick.Invoke();
        }
    }
}

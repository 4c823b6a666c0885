/*
 * Forwards a dialog's yes, no and close buttons as the OnYesClick, OnNoClick and OnCancelClick
 * events. Pressing Escape while this component is active also raises OnCancelClick.
 */
using System;
using General;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General
{
    public class DialogBox : ValvotixMonoBehaviour
    {
        public event Action OnYesClick;
        public event Action OnNoClick;
        public event Action OnCancelClick;

        [SerializeField] private TelmeViaButton _yesButton;
        [SerializeField] private TelmeViaButton _noButton;
        [SerializeField] private Button _xCancelButton;

        protected override void Awake()
        {
            base.Awake();
            
            _yesButton.OnClick += OnYesButtonClicked;
            _noButton.OnClick += OnNoButtonClicked;
            _xCancelButton.onClick.AddListener(OnCancelButtonClicked);
        }

        private void Update()
        {
            // Update runs only while the component is enabled and active, so Escape cancels only a
            // dialog that is showing.
            if (Input.GetKeyDown(KeyCode.Escape))
                OnCancelButtonClicked();
        }

        private void OnYesButtonClicked()
        {
            // The events have no default subscriber, hence the null-conditional invoke.
            OnYesClick?.Invoke();
        }

        private void OnNoButtonClicked()
        {
            OnNoClick?.Invoke();
        }

        private void OnCancelButtonClicked()
        {
            OnCancelClick?.Invoke();
        }
    }
}

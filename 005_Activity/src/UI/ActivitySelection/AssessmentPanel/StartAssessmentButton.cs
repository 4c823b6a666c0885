/*
 * Relays clicks on the Button in _button to the OnClick event, which starts with an empty handler
 * so Invoke works before anyone subscribes.
 */
using System;
using General;
using General.Attributes;
using UnityEngine.UI;

namespace UI.ActivitySelection.AssessmentPanel {
    public class StartAssessmentButton : ValvotixMonoBehaviour {
        public event Action OnClick = () => { };
        
        [GetComponent] private Button _button;

        protected override void Awake() {
            base.Awake();
            _button.onClick.AddListener(OnButtonClick);
        }

        private void OnButtonClick()
        {
            OnClick.Invoke();
        }

        public void SetVisible(bool visible) => gameObject.SetActive(visible);
    }
}

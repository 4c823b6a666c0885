/*
 * Wraps a Button that forwards clicks to the OnClick delegate. While Loading is true, the button
 * is not interactable and its icon is swapped for a spinner.
 */
using General;
using General.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General
{
    [RequireComponent(typeof(Button))]
    public class SimpleLoadingButton : ValvotixMonoBehaviour
    {
        [GetComponent] private Button _button;

        [SerializeField] private Image _icon;
        [SerializeField] private Image _loadingSpinner;

        private bool _loading;

        public System.Action OnClick = () => { };

        public bool Loading
        {
            get => _loading;
            set
            {
                // Ignores sets that change nothing. Because _loading starts false, the icon and
                // spinner keep their scene state until Loading is first set to true.
                if (_loading == value)
                    return;

                _loading = value;
                HandleLoadingChange();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _button.onClick.AddListener(HandleClick);
        }

        private void HandleLoadingChange()
        {
            _button.interactable = !_loading;
            _loadingSpinner.gameObject.SetActive(_loading);
            _icon.gameObject.SetActive(!_loading);
        }

        private void HandleClick()
        {
            OnClick();
        }
    }
}

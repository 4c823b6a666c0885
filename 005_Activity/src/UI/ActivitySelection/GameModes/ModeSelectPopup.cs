/*
 * Lists one GameModeButton for each submodule of an activity tile so the player can pick a mode.
 * ShowPopupForData rebuilds the buttons every time it opens. Pressing one saves the choice through
 * GameModeManager and then hides the popup, as the close button and a background click also do.
 */
using General.Configuration;
using System.Collections.Generic;
using General.Debugging;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.GameModes
{
    public class ModeSelectPopup : MonoBehaviour
    {
        [SerializeField] private RectTransform _buttonsRoot;
        [SerializeField] private GameModeButton _modeButtonPrefab;
        [SerializeField] private Button _xButton;
        [SerializeField] private Button _backgroundCloseButton;

        private List<GameModeButton> _buttons = new();
        
        private void Awake()
        {
            _xButton.onClick.AddListener(Hide);
            _backgroundCloseButton.onClick.AddListener(Hide);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ShowPopupForData(ActivityTileData data)
        {
            // Buttons from an earlier opening are destroyed first, so reopening for another tile
            // does not stack entries.
            ClearButtons();

            foreach (SubmoduleData modeData in data.SubmoduleData)
            {
                GameModeButton newModeButton = Instantiate(_modeButtonPrefab, _buttonsRoot);
                newModeButton.SetInfo(modeData, data.Type);
                _buttons.Add(newModeButton);

                // The lambda captures this iteration's modeData, so each button saves its own
                // submodule.
                newModeButton.OnButtonPressed += () =>
                {
                    GameModeManager.Instance.SetSelectedMode(data.Type, modeData.SubType);
                };

                // Delegates run in subscription order, so the selection is saved before Hide
                // deactivates the popup.
                newModeButton.OnButtonPressed += Hide;
            }

            gameObject.SetActive(true);
        }

        private void ClearButtons()
        {
            foreach (GameModeButton button in _buttons)
            {
                Destroy(button.gameObject);
            }

            _buttons = new List<GameModeButton>();
        }
    }
}

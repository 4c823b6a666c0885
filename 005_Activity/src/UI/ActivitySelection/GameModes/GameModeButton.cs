/*
 * Shows one submodule's localized name, description and image on a button, and passes presses on
 * through OnButtonPressed. SetInfo fills it in. Unavailable modes get a non-interactable button, a
 * visible coming-soon label and a tinted image.
 */
using System;
using General.Configuration;
using Jaltador.Serializable;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

namespace UI.ActivitySelection.GameModes
{
    public class GameModeButton : MonoBehaviour
    {
        [SerializeField] private Button _selectModeButton;
        [SerializeField] private Localize _modeNameDisplay;
        [SerializeField] private Image _modeImage;
        [SerializeField] private Localize _description;
        [SerializeField] private TMPro.TextMeshProUGUI _comingSoonText;
        [SerializeField] private Color _unavailableTint = Color.gray;
        /// <summary>
        /// Starts as an empty delegate, so Invoke needs no null check and subscribers can simply
        /// append with +=.
        /// </summary>
        public Action OnButtonPressed = () => { };

        private ModuleType _subModuleType;
        private ModuleType _mainType;

        private void Awake()
        {
            _selectModeButton.onClick.AddListener(ModeButtonPressed);
        }

        public void SetInfo(SubmoduleData modeData, ModuleType mainType)
        {
            _mainType = mainType;
            _subModuleType = modeData.SubType;
            _modeNameDisplay.Term = modeData.ModeNameKey;
            _description.Term = modeData.DescriptionKey;
            _modeImage.sprite = modeData.ModeImage;
            _selectModeButton.interactable = modeData.IsAvailable;
            _comingSoonText.enabled = !modeData.IsAvailable;
            // White leaves the sprite's own colours, while the tint (gray by default) marks modes
            // that cannot be picked.
            _modeImage.color = modeData.IsAvailable ? Color.white : _unavailableTint;
        }

        private void ModeButtonPressed()
        {
            OnButtonPressed.Invoke();
        }
    }
}

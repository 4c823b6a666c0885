/*
 * A button that shows a submodule's localized name through SetName and forwards clicks to
 * OnButtonPressed, an empty-by-default delegate that needs no null check.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.GameModes
{
    public class ModeSelectButton : MonoBehaviour
    {
        [SerializeField] private Localize _modeNameDisplay;
        [SerializeField] private Button _button;

        public Action OnButtonPressed = () => { };
        private void Awake()
        {
            _button.onClick.AddListener(ModeSelectPressed);
        }

        public void SetName(SubmoduleData modeData)
        {
            _modeNameDisplay.Term = modeData.ModeNameKey;
        }

        private void ModeSelectPressed()
        {
           OnButtonPressed.Invoke(); 
        }
    }
}

/*
 * Manages the row of challenge-level buttons for one activity. Awake numbers the child buttons
 * from 1 in hierarchy order. SetUpButtons loads the selected and highest unlocked levels for a
 * module and gives each button a state. A button click calls SetSelectedLevel, which moves the
 * selected state and saves the choice through ChallengeLevelManager. While enabled, changes to the
 * playing user's data rebuild the buttons for the last module set.
 */
using System;
using System.Linq;
using General.ChallengeLevel;
using General.Configuration;
using GlobalBehaviours;
using UnityEngine;

namespace UI.ActivitySelection.PlayScreen
{
    public class ChallengeLevelSelect : MonoBehaviour
    {
        public int CurrentSelectedLevel { get; private set; }

        private ModuleType _currentModule = ModuleType.None;
        private int _maxUnlockedLevel;
        private System.Collections.Generic.List<ChallengeLevelButton> _buttons = new System.Collections.Generic.List<ChallengeLevelButton>();

        private void Awake()
        {
            // Hierarchy order defines the level numbers: the first child button is level 1.
            _buttons = GetComponentsInChildren<ChallengeLevelButton>().ToList();

            for (int i = 0; i < _buttons.Count; i++)
                _buttons[i].SetLevel(i + 1);
        }

        private void OnEnable()
        {
            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent += HandleUserDataChanged;
        }

        private void OnDisable()
        {
            // Unsubscribes only while user settings still exist.
            if (GlobalBehaviours.Global.HasUserSettings)
                GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent -= HandleUserDataChanged;
        }

        private void HandleUserDataChanged()
        {
            if (_currentModule != ModuleType.None)
            {
                SetUpButtons(_currentModule);
            }
        }

        public void SetUpButtons(ModuleType moduleType)
        {
            // Stores the main module type, which SetSelectedLevel later saves the level against.
            _currentModule = ModuleTypeHelper.GetMainModuleType(moduleType);
            var levelData = SingletonC<ChallengeLevelManager>.Instance.GetChallengeLevelForModule(moduleType);

            CurrentSelectedLevel = levelData.GetSelectedDifficulty(GlobalBehaviours.Global.UserSettings.LoggedInUser.Type);
            _maxUnlockedLevel = levelData.MaxUnlockedDifficulty;

            // Example with 10 buttons, max unlocked 3 and selected 2: levels 1 and 3 are
            // Unselected, 2 is Selected, 4 is LockedWithIcon and 5 to 10 are Locked. The selected
            // check runs first, so it wins over the lock states.
            for(int i = 0; i < _buttons.Count; i++)
            {
                int buttonLevel = i + 1;
                var buttonState = buttonLevel <= _maxUnlockedLevel 
                    ? ChallengeButtonState.Unselected
                    : ChallengeButtonState.Locked;

                if (buttonLevel == CurrentSelectedLevel)
                {
                    buttonState = ChallengeButtonState.Selected;
                }
                else if (buttonLevel == _maxUnlockedLevel + 1)
                {
                    buttonState = ChallengeButtonState.LockedWithIcon;
                }

                _buttons[i].SetButtonState(buttonState);
            }
        }

        public void SetSelectedLevel(int selectedLevel)
        {
            if (selectedLevel < 1 || selectedLevel > 10)
                throw new ArgumentOutOfRangeException($"{selectedLevel} is not a valid level number");

            if (_currentModule == ModuleType.None)
                throw new Exception("Trying to set the selected level without setting the module first!");

            // Buttons are indexed by level minus one, so level 1 maps to the first child button.
            _buttons[CurrentSelectedLevel - 1].SetButtonState(ChallengeButtonState.Unselected);
            CurrentSelectedLevel = selectedLevel;
            _buttons[CurrentSelectedLevel - 1].SetButtonState(ChallengeButtonState.Selected);

            SingletonC<ChallengeLevelManager>.Instance.SetSelectedLevel(_currentModule, selectedLevel, GlobalBehaviours.Global.UserSettings.LoggedInUser.Type);
        }
    }
}

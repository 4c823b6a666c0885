/*
 * Binds a button's click to open an exercise options menu, choosing the LowRom variant when
 * DebugUtils.LowRomEnabled is on and that menu is assigned.
 */
using General;
using General.Attributes;
using General.Debugging;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.ExerciseOptions
{
    public class ExerciseOptionsButton : ValvotixMonoBehaviour
    {
        [GetComponent]
        private Button _button;
        
        [SerializeField]
        private ExerciseOptionsMenu _exerciseOptionsMenu;

        [SerializeField]
        private ExerciseOptionsMenu _exerciseOptionsMenuLowRom;

        private ExerciseOptionsMenu ExerciseOptionsMenu =>
            DebugUtils.LowRomEnabled && _exerciseOptionsMenuLowRom != null
                ? _exerciseOptionsMenuLowRom
                : _exerciseOptionsMenu;

        protected override void Awake()
        {
            base.Awake();
            // The menu is chosen once, here, so changing DebugUtils.LowRomEnabled later does not
            // change which menu the button opens.
            _button.onClick.AddListener(ExerciseOptionsMenu.OpenMenu);
        }
    }
}

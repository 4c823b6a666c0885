/*
 * Test dropdown that switches among five presets for the swing controller's debug size and the
 * ball's slow amount. Awake fills the dropdown with the labels Test 1 to Test 5 in enum order,
 * hooks the value-changed event and applies the first preset. Each preset passes outer X, inner X
 * and Z sizes to SetDebugSize and one slow amount to the ball.
 */
using System.Collections.Generic;
using General;
using General.Attributes;
using TMPro;
using UnityEngine;

namespace Activity.Pickleball
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class InputTestDropdown : ValvotixMonoBehaviour
    {
        private enum Mode
        {
            Test1_Default,
            Test2_MoreSlow,
            Test3_MoreZ,
            Test4_MoreX,
            Test5_EvenMoreSlow,
        }
        
        [GetComponent] private TMP_Dropdown _dropdown;
        [SerializeField] private PickleballSwingController _playerSwingController;
        [SerializeField] private Ball _ball;

        private Mode _mode;

        /// <summary>
        /// Level1 and Level2 are the smaller and larger settings. Outer and inner X always switch
        /// level together.
        /// </summary>
        private const float OuterXLevel1 = 0.4f;
        private const float OuterXLevel2 = 0.7f;
        private const float InnerXLevel1 = 0.8f;
        private const float InnerXLevel2 = 1.3f;
        private const float ZLevel1 = 0.65f;
        private const float ZLevel2 = 0.9f;
        /// <summary>
        /// Slow amounts for the ball. Each preset uses exactly one, stepping from 0.5 to 0.35 to
        /// 0.2.
        /// </summary>
        private const float Slowdown1 = 0.5f;
        private const float Slowdown2 = 0.35f;
        private const float Slowdown3 = 0.2f;

        protected override void Awake()
        {
            base.Awake();
            
            // Options are added in enum order, so a dropdown index equals the Mode value that
            // SetArea(int) casts to.
            List<string> options = new List<string>();
            options.Add(GetText(Mode.Test1_Default));
            options.Add(GetText(Mode.Test2_MoreSlow));
            options.Add(GetText(Mode.Test3_MoreZ));
            options.Add(GetText(Mode.Test4_MoreX));
            options.Add(GetText(Mode.Test5_EvenMoreSlow));
            
            _dropdown.AddOptions(options);
            _dropdown.onValueChanged.AddListener(SetArea);

            // Applies Test 1 at startup, so the controller and ball get known values before the
            // user picks anything.
            SetArea(Mode.Test1_Default);
        }

        private string GetText(Mode mode)
        {
            // Numbers start at 1: Test3_MoreZ (value 2) is shown as "Test 3".
            return string.Format("Test {0}", (int) mode + 1);
        }

        /// <summary>
        /// Dropdown callback. The index is cast straight to Mode, which relies on the option order
        /// set in Awake.
        /// </summary>
        private void SetArea(int value)
        {
            SetArea((Mode) value);
        }
        
        /// <summary>
        /// Each case changes one setting from the case before it. Test 2 lowers the slow amount to
        /// 0.35, Test 3 raises Z to 0.9, Test 4 raises X to 0.7/1.3, and Test 5 lowers the slow
        /// amount to 0.2.
        /// </summary>
        private void SetArea(Mode mode)
        {
            switch (mode)
            {
                case Mode.Test1_Default:
                    _playerSwingController.SetDebugSize(OuterXLevel1, InnerXLevel1, ZLevel1);
                    _ball.SetSlowAmount(Slowdown1);
                    break;
                case Mode.Test2_MoreSlow:
                    _playerSwingController.SetDebugSize(OuterXLevel1, InnerXLevel1, ZLevel1);
                    _ball.SetSlowAmount(Slowdown2);
                    break;
                case Mode.Test3_MoreZ:
                    _playerSwingController.SetDebugSize(OuterXLevel1, InnerXLevel1, ZLevel2);
                    _ball.SetSlowAmount(Slowdown2);
                    break;
                case Mode.Test4_MoreX:
                    _playerSwingController.SetDebugSize(OuterXLevel2, InnerXLevel2, ZLevel2);
                    _ball.SetSlowAmount(Slowdown2);
                    break;
                case Mode.Test5_EvenMoreSlow:
                    _playerSwingController.SetDebugSize(OuterXLevel2, InnerXLevel2, ZLevel2);
                    _ball.SetSlowAmount(Slowdown3);
                    break;
            }
            // Updates the shown selection without raising onValueChanged, so a call from the
            // listener does not re-enter SetArea.
            _dropdown.SetValueWithoutNotify((int) mode);
        }
    }
}

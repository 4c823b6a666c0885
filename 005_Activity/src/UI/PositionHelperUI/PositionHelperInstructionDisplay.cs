/*
 * Shows the localized instruction text and banner colour for the position helper.
 * SetTextForInstruction appends a short per-instruction key to the instructions directory and
 * assigns the result as the I2 Localization term, so the Localize component supplies the text.
 * SetBannerColor sets the background image directly.
 */
using General;
using General.Attributes;
using I2.Loc;
using UI.PositionHelperUI.Conditions;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PositionHelperUI
{
    public class PositionHelperInstructionDisplay : ValvotixMonoBehaviour
    {
        #region Cached References

        [SerializeField]
        private Localize _instructionText;
        
        [SerializeField]
        private Image _bannerBackground;

        #endregion

        #region Locals

        private const string KeyDirectory = "PosHelper/Instructions/";
        
        #endregion

        public void SetTextForInstruction(Instruction instruction)
        {
            string key = KeyDirectory + GetKeyForInstructions(instruction);
            // Invalid maps to an empty key, which leaves the bare directory as the term.
            _instructionText.Term = key;
        }

        public void SetBannerColor(Color color)
        {
            _bannerBackground.color = color;
        }

        private string GetKeyForInstructions(Instruction instruction)
        {
            // Several instructions share a term, such as standing and seated head-X, and the two
            // low-height intros. FailedPassableHeadMinY uses one term on every device, while
            // FailedOptimalHeadMinY switches on laptop. Values not listed throw.
            string key = instruction switch
            {
                Instruction.Invalid => string.Empty,
                Instruction.InPosition => "InPosition",
                Instruction.InPosition_Sitting => "InPositionSeated",
                Instruction.FailedWidth => "MoveBack",
                Instruction.FailedWidth_FirstTime => "StandUpMoveBack",
                Instruction.FailedWidth_Sitting => "SitDownMoveBack",
                Instruction.FailedHeadX => "MoveTowardsCenter",
                Instruction.FailedHeadX_Sitting => "MoveTowardsCenter",
                Instruction.FailedPassableHeadMaxY => "AlignWithShape",
                Instruction.FailedHeadY_Sitting => "SitDownAlignShape",
                Instruction.FailedPassableHeadMinY => "TiltDown",
                Instruction.FailedOptimalHeadMinY => ApplicationValvotix.IsLaptop
                    ? "SlightTiltDown"
                    : "TabletUpright",
                Instruction.FailedOptimalHeadMaxY => "NoHead",
                Instruction.FailedOptimalKneesVisible => "NoKnees",
                Instruction.FailedOptimalHipsVisible => "NoHips",
                Instruction.IpadLowHeight => "Intro_Ipad_Low",
                Instruction.IpadLowHeightToMarch => "Intro_Ipad_Low",
                Instruction.IpadNormalHeight => "Intro_Ipad_Normal",
                _ => throw new System.ArgumentOutOfRangeException(nameof(instruction), instruction, null)
            };
            return key;
        }
    }
}

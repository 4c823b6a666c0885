/*
 * Position rule for scenes where both knees must be visible. Passable width, horizontal head
 * position and coarse head-height limits come from the shared passable check. The optimal check
 * here tests head height plus the position and tracking confidence of both knees. The flags it
 * writes and the passable result are read together by GetCurrentInstruction, so both checks must
 * run first, as the base class does.
 */
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;

namespace UI.PositionHelperUI.Conditions
{
    public class KneesRequiredInPositionLogic : InPositionLogic
    {
        private const float OptimalHeadMaxY = 1f;
        /// <summary>
        /// 1 × 1.05 = 1.05, the head-max limit while already optimal.
        /// </summary>
        private const float OptimalHeadMaxY_Hysteresis = OptimalHeadMaxY * 1.05f;
        private const float OptimalHeadMinY = 0f;
        /// <summary>
        /// 0 − 0.05 = −0.05, the head-min limit while already optimal.
        /// </summary>
        private const float OptimalHeadMinY_Hysteresis = OptimalHeadMinY - 0.05f;
        /// <summary>
        /// Both knee y values must be at or above this. While already optimal, the limit relaxes to
        /// −0.995.
        /// </summary>
        private const float OptimalKneesMinY = -0.985f;
        private const float OptimalKneesMinY_Hysteresis = OptimalKneesMinY - 0.01f;

        private bool _isOptimalForHeadMaxY;
        private bool _isOptimalForHeadMinY;
        /// <summary>
        /// Written by CheckForOptimalPosition and read by GetCurrentInstruction.
        /// </summary>
        private bool _isOptimalForKnees;

        private bool _firstTimeFailedWidthInstructionTriggered;

        private Instruction _prevInstruction;
        /// <summary>
        /// Width and horizontal head instructions come only from this passable result.
        /// </summary>
        private SharedAlgorithmResult _passableResult = new SharedAlgorithmResult();

        public KneesRequiredInPositionLogic(SimpleStance stance, bool isLaptop) : base(stance, isLaptop)
        {
        }

        protected override bool CheckForOptimalPosition()
        {
            if (!HasActivePose)
            {
                // With no pose, all flags are cleared so GetCurrentInstruction does not act on
                // values left over from an earlier frame.
                _isOptimalForHeadMaxY = false;
                _isOptimalForHeadMinY = false;
                _isOptimalForKnees = false;
                return false;
            }

            // The confidence a knee needs depends on the sensor type: 0.1 for a MoveNetSensor, 0.2
            // otherwise.
            var kneeConfidenceThreshold = InputManager.Instance.Sensor is MoveNetSensor
                ? 0.1f
                : 0.2f;
            // Hysteresis limits apply while the base state is optimal or optimal-but-unstable.
            var optimalHeadMaxY = InOptimalPositionIncludingUnstable
                ? OptimalHeadMaxY_Hysteresis
                : OptimalHeadMaxY;
            var optimalHeadMinY = InOptimalPositionIncludingUnstable
                ? OptimalHeadMinY_Hysteresis
                : OptimalHeadMinY;
            var optimalKneesMinY = InOptimalPositionIncludingUnstable
                ? OptimalKneesMinY_Hysteresis
                : OptimalKneesMinY;
            if (Stance.IsSitting())
            {
                // When sitting, only the head-min limit moves down by HipMaxDeltaY. The knee and
                // head-max limits stay the same.
                optimalHeadMinY -= InPositionManager.HipMaxDeltaY;
            }

            _isOptimalForHeadMaxY = HeadPos.y <= optimalHeadMaxY;
            _isOptimalForHeadMinY = HeadPos.y >= optimalHeadMinY;
            // Both knees must be high enough and confidently tracked. Either knee failing, in
            // position or confidence, fails the whole test.
            _isOptimalForKnees = KneeLeftPos.y >= optimalKneesMinY && KneeRightPos.y >= optimalKneesMinY &&
                                 KneeLeftConfidence >= kneeConfidenceThreshold &&
                                 KneeRightConfidence >= kneeConfidenceThreshold;

            return _isOptimalForHeadMaxY && _isOptimalForHeadMinY && _isOptimalForKnees;
        }

        protected override bool CheckForPassablePosition()
        {
            // Uses the default passable boxes chosen by stance.
            _passableResult = DefaultCheckForPassablePosition();
            return _passableResult.IsInPosition;
        }

        protected override Instruction GetCurrentInstruction()
        {
            Instruction instruction;

            // Priority runs from coarse to fine: width, passable head-max, passable head-min,
            // optimal head-min, knees, optimal head-max, horizontal head position, and finally in
            // position.
            if (!_passableResult.SatisfiedWidth)
            {
                // The first width failure gets the first-time wording and sets the flag. Later
                // failures get the plain wording, unless the last instruction returned was
                // FailedWidth_FirstTime.
                if (!_firstTimeFailedWidthInstructionTriggered ||
                    _prevInstruction == Instruction.FailedWidth_FirstTime)
                {
                    instruction = Stance.IsStanding()
                        ? Instruction.FailedWidth_Standing_FirstTime
                        : Instruction.FailedWidth_Sitting;
                    _firstTimeFailedWidthInstructionTriggered = true;
                }
                else
                {
                    instruction = Stance.IsStanding()
                        ? Instruction.FailedWidth_Standing
                        : Instruction.FailedWidth_Sitting;
                }
            }
            else if (!_passableResult.SatisfiedHeadMaxY)
            {
                instruction = Stance.IsStanding()
                    ? Instruction.FailedHeadY_Standing
                    : Instruction.FailedHeadY_Sitting;
            }
            else if (!_passableResult.SatisfiedHeadMinY)
            {
                // Passable head-min failed, so a standing player is told the head is too low.
                instruction = Stance.IsStanding()
                    ? Instruction.FailedHeadY_StandingTooLow
                    : Instruction.FailedHeadY_Sitting;
            }
            else if (!_isOptimalForHeadMinY)
            {
                // Unlike the hips logic, a failed optimal head-min gives a stance-specific
                // instruction. Standing gets the too-high wording, and sitting reuses the one
                // sitting head instruction.
                instruction = Stance.IsStanding()
                    ? Instruction.FailedHeadY_StandingTooHigh
                    : Instruction.FailedHeadY_Sitting;
            }
            else if (!_isOptimalForKnees)
            {
                // Head limits pass but a knee is too low or not confidently tracked.
                instruction = Instruction.FailedOptimalKneesVisible;
            }
            else if (!_isOptimalForHeadMaxY)
            {
                instruction = Instruction.FailedOptimalHeadMaxY;
            }
            else if (!_passableResult.SatisfiedHeadPosX)
            {
                instruction = Stance.IsStanding()
                    ? Instruction.FailedHeadX_Standing
                    : Instruction.FailedHeadX_Sitting;
            }
            else
            {
                instruction = Stance.IsStanding()
                    ? Instruction.InPosition_Standing
                    : Instruction.InPosition_Sitting;
            }

            // Stored so the next call can compare against it in the width branch.
            _prevInstruction = instruction;
            return instruction;
        }
    }
}

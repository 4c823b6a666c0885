/*
 * Position rule for scenes where both hips must be visible. Width, horizontal head position and
 * the coarse head-height limits come from the shared passable check. The optimal check is done
 * directly here: it tests head height plus the position and tracking confidence of both hips.
 * CheckForOptimalPosition writes three flags and CheckForPassablePosition writes a result.
 * GetCurrentInstruction then reads all of them in a fixed priority order, so both checks must run
 * before an instruction is requested.
 */
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;

namespace UI.PositionHelperUI.Conditions
{
    public class HipsRequiredInPositionLogic : InPositionLogic
    {
        /// <summary>
        /// Optimal head y must stay at or below 1, widened to 1.05 while already optimal.
        /// </summary>
        private const float OptimalHeadMaxY = 1f;
        private const float OptimalHeadMaxY_Hysteresis = OptimalHeadMaxY * 1.05f;
        private const float OptimalHeadMinY = 0f;
        /// <summary>
        /// 0 − 0.05 = −0.05, used as the head-min limit while already optimal.
        /// </summary>
        private const float OptimalHeadMinY_Hysteresis = OptimalHeadMinY - 0.05f;
        /// <summary>
        /// Both hip y values must be at or above this. While already optimal, the limit relaxes to
        /// −0.995.
        /// </summary>
        private const float OptimalHipsMinY = -0.985f;
        public const float OptimalHipsMinY_Hysteresis = OptimalHipsMinY - 0.01f;

        /// <summary>
        /// Written by CheckForOptimalPosition and read by GetCurrentInstruction to choose the more
        /// specific optimal-failure hints.
        /// </summary>
        private bool _isOptimalForHeadMaxY;
        private bool _isOptimalForHeadMinY;
        private bool _isOptimalForHips;

        private bool _firstTimeFailedWidthInstructionTriggered;
        private Instruction _prevInstruction;
        /// <summary>
        /// Passable flags from the shared algorithm. Width and horizontal head instructions come
        /// only from here.
        /// </summary>
        private SharedAlgorithmResult _passableResult = new SharedAlgorithmResult();

        public HipsRequiredInPositionLogic(SimpleStance stance, bool isLaptop) : base(stance, isLaptop)
        {
        }

        protected override bool CheckForOptimalPosition()
        {
            // With no pose, all flags are cleared so GetCurrentInstruction never acts on values
            // left over from an earlier frame.
            if (!HasActivePose)
            {
                _isOptimalForHeadMaxY = false;
                _isOptimalForHeadMinY = false;
                _isOptimalForHips = false;
                return false;
            }

            // The confidence a hip needs depends on the sensor type: 0.1 for a MoveNetSensor, 0.2
            // otherwise.
            var hipConfidenceThreshold = InputManager.Instance.Sensor is MoveNetSensor
                ? 0.1f
                : 0.2f;
            // While the base state is optimal or optimal-but-unstable, the looser hysteresis
            // limits apply, so small movement does not drop the player out of optimal.
            var maxHeadY = InOptimalPositionIncludingUnstable
                ? OptimalHeadMaxY_Hysteresis
                : OptimalHeadMaxY;
            var minHeadY = InOptimalPositionIncludingUnstable
                ? OptimalHeadMinY_Hysteresis
                : OptimalHeadMinY;
            var hipMinY = InOptimalPositionIncludingUnstable
                ? OptimalHipsMinY_Hysteresis
                : OptimalHipsMinY;
            if (Stance.IsSitting())
            {
                // When sitting, only the head-min limit moves down by HipMaxDeltaY. Example: while
                // already optimal it becomes −0.05 − HipMaxDeltaY.
                minHeadY -= InPositionManager.HipMaxDeltaY;
            }

            _isOptimalForHeadMaxY = HeadPos.y <= maxHeadY;
            _isOptimalForHeadMinY = HeadPos.y >= minHeadY;
            // Both hips must be high enough and both must be tracked with at least the threshold
            // confidence. A low-confidence hip fails even if its position is fine.
            _isOptimalForHips =
                HipLeftPos.y >= hipMinY && HipRightPos.y >= hipMinY &&
                HipLeftConfidence >= hipConfidenceThreshold && HipRightConfidence >= hipConfidenceThreshold;

            // The horizontal head position is not part of the optimal test here. It enters only
            // through the passable result.
            return _isOptimalForHeadMaxY && _isOptimalForHeadMinY && _isOptimalForHips;
        }

        protected override bool CheckForPassablePosition()
        {
            // Uses the default passable boxes chosen by stance, the same ones
            // DefaultInPositionLogic uses.
            _passableResult = DefaultCheckForPassablePosition();
            return _passableResult.IsInPosition;
        }

        protected override Instruction GetCurrentInstruction()
        {
            Instruction instruction;

            // Priority runs from coarse to fine: width, passable head-max, passable head-min,
            // optimal head-min, hips, optimal head-max, horizontal head position, and finally in
            // position.
            if (!_passableResult.SatisfiedWidth)
            {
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
                // Separate from the head-max branch so a standing player is told the head is too
                // low. Sitting reuses the one sitting head instruction.
                instruction = Stance.IsStanding()
                    ? Instruction.FailedHeadY_StandingTooLow
                    : Instruction.FailedHeadY_Sitting;
            }
            else if (!_isOptimalForHeadMinY)
            {
                // Passable height is met but the tighter optimal head-min is not. This instruction
                // does not depend on stance.
                instruction = Instruction.FailedOptimalHeadMinY;
            }
            else if (!_isOptimalForHips)
            {
                // Everything about the head is acceptable but a hip is too low or not confidently
                // tracked.
                instruction = Instruction.FailedOptimalHipsVisible;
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

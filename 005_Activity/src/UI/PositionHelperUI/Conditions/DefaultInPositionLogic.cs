/*
 * Decides whether the tracked player is in an optimal or passable position for any scene without a
 * dedicated rule, and picks the on-screen instruction. Both checks go through the base class's
 * shared algorithm: the optimal check uses thresholds fixed by stance at construction, and the
 * passable check uses this class's public passable thresholds. The two checks store their results
 * in fields, and GetCurrentInstruction reads those results afterwards, so the base class must run
 * both checks before asking for an instruction.
 */
using General.Globals;
using JetBrains.Annotations;

namespace UI.PositionHelperUI.Conditions
{
    internal class DefaultInPositionLogic : InPositionLogic
    {
        /// <summary>
        /// Standing optimal box: head y from 0 to 1 and shoulder width up to 0.5. While already
        /// optimal, the box widens to head y from -0.1 to 1.1 and width up to 0.6.
        /// </summary>
        private static readonly SharedAlgorithmThreshold OptimalStanding = new SharedAlgorithmThreshold
        {
            MaxHeadY = HeadMaxY,
            MaxHeadY_Hysteresis = HeadMaxY_Hysteresis,
            MinHeadY = OptimalMinHeadY,
            MinHeadY_Hysteresis = OptimalMinHeadY_Hysteresis,
            Width = OptimalWidth,
            Width_Hysteresis = OptimalWidth_Hysteresis,
        };

        /// <summary>
        /// Static fields initialise in text order, so OptimalStanding must stay declared above this
        /// line or the copy would read null. The sitting box lowers both head-min limits by
        /// HipMaxDeltaY and adds 0.15 to both widths, giving 0.65 and 0.75.
        /// </summary>
        private static readonly SharedAlgorithmThreshold OptimalSitting =
            new SharedAlgorithmThreshold(OptimalStanding, -InPositionManager.HipMaxDeltaY, 0.15f);

        /// <summary>
        /// Public because the base class's DefaultCheckForPassablePosition uses this box and
        /// PassableSitting for every logic type except sit-to-stand.
        /// </summary>
        public static readonly SharedAlgorithmThreshold PassableStanding = new SharedAlgorithmThreshold
        {
            MaxHeadY = HeadMaxY,
            MaxHeadY_Hysteresis = HeadMaxY_Hysteresis,
            MinHeadY = PassableMinHeadY,
            MinHeadY_Hysteresis = PassableMinHeadY_Hysteresis,
            Width = PassableWidth,
            Width_Hysteresis = PassableWidth_Hysteresis,
        };

        public static readonly SharedAlgorithmThreshold PassableSitting =
            new SharedAlgorithmThreshold(PassableStanding, -InPositionManager.HipMaxDeltaY, 0.15f);

        public const float OptimalWidth = 0.5f;
        /// <summary>
        /// 0.5 × 1.2 = 0.6.
        /// </summary>
        public const float OptimalWidth_Hysteresis = OptimalWidth * 1.2f;
        public const float OptimalMinHeadY = 0f; // Top of hips
        private const float OptimalMinHeadY_Hysteresis = -0.1f; // Top of knees
        public const float PassableWidth = 0.6f;
        /// <summary>
        /// 0.6 + 0.1 = 0.7.
        /// </summary>
        public const float PassableWidth_Hysteresis = PassableWidth + 0.1f;
        private const float PassableMinHeadY = 0f; // Top of hips
        private const float PassableMinHeadY_Hysteresis = -0.1f; // Top of knees
        public const float HeadMaxY = 1f;
        /// <summary>
        /// 1 × 1.1 = 1.1.
        /// </summary>
        public const float HeadMaxY_Hysteresis = HeadMaxY * 1.1f;

        /// <summary>
        /// Last instruction returned. The width branch reads it to decide whether to repeat the
        /// first-time wording.
        /// </summary>
        private Instruction _prevInstruction;
        private bool _firstTimeFailedWidthInstructionTriggered;

        private SharedAlgorithmResult _optimalResult = new SharedAlgorithmResult();
        private SharedAlgorithmResult _passableResult = new SharedAlgorithmResult();
        private readonly SharedAlgorithmThreshold _optimalThreshold;

        public DefaultInPositionLogic(SimpleStance stance, bool isLaptop) : base(stance, isLaptop)
        {
            // Stance is fixed for the object's lifetime, so the optimal box is chosen once here.
            _optimalThreshold = stance.IsStanding() ? OptimalStanding : OptimalSitting;
        }

        /// <summary>
        /// Standing and laptop setups share 0.8. Only a sitting, non-laptop setup lowers the
        /// silhouette head to 0.30.
        /// </summary>
        public override float HeadY_ForSilhouette => Stance.IsStanding() ? 0.8f : IsLaptop ? 0.8f : 0.30f;

        protected override bool CheckForOptimalPosition()
        {
            // Kept in a field because GetCurrentInstruction reads the individual flags after this
            // call.
            _optimalResult = CheckPositionWithSharedAlgorithm(_optimalThreshold);
            return _optimalResult.IsInPosition;
        }

        protected override bool CheckForPassablePosition()
        {
            _passableResult = DefaultCheckForPassablePosition();
            return _passableResult.IsInPosition;
        }

        protected override Instruction GetCurrentInstruction()
        {
            Instruction instruction;

            // Width is checked first, so a player too close always gets a width instruction before
            // any head hint. Either box failing is enough to reach this branch.
            if (!_optimalResult.SatisfiedWidth || !_passableResult.SatisfiedWidth)
            {
                // The first width failure gets the first-time wording and sets the flag. Later
                // failures get the plain wording, unless the last instruction returned was
                // FailedWidth_FirstTime.
                if (!_firstTimeFailedWidthInstructionTriggered ||
                    _prevInstruction == Instruction.FailedWidth_FirstTime)
                {
                    // Sitting has no first-time variant, so both branches give FailedWidth_Sitting
                    // when sitting.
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
            else if (!_optimalResult.SatisfiedHeadMaxY || !_optimalResult.SatisfiedHeadMinY ||
                     !_passableResult.SatisfiedHeadMaxY || !_passableResult.SatisfiedHeadMinY)
            {
                // Reached only when width passes in both boxes. Any head-height limit failing in
                // either box gives the same instruction.
                instruction = Stance.IsStanding()
                    ? Instruction.FailedHeadY_Standing
                    : Instruction.FailedHeadY_Sitting;
            }
            else if (!_optimalResult.SatisfiedHeadPosX || !_passableResult.SatisfiedHeadPosX)
            {
                // Horizontal head position is checked last, so a player who is both off-centre and
                // at the wrong height is told about height first.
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

/*
 * Position rule for the sit-to-stand assessment. It uses its own optimal and passable boxes in the
 * shared algorithm, both allowing the head down to −1, and it always gives sitting instructions
 * whatever the stance. Both checks store their results, which GetCurrentInstruction combines, so
 * the checks must run before the instruction is requested.
 */
using General.Globals;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.PositionHelperUI.Conditions
{
    public class SitToStandInPositionLogic : InPositionLogic
    {
        /// <summary>
        /// The silhouette width uses the passable width of 0.6, not the base default of 0.5.
        /// </summary>
        public override float WidthForSilhouette => PassableWidth;
        public override float HeadY_ForSilhouette => 0.4f;
        
        private const float OptimalWidth = 0.5f;
        /// <summary>
        /// 0.5 × 1.2 = 0.6.
        /// </summary>
        private const float OptimalWidth_Hysteresis = OptimalWidth * 1.2f;
        public const float OptimalHeadMaxY = 0.5f;
        /// <summary>
        /// 0.5 × 1.2 = 0.6, also reused as the passable head-max hysteresis below.
        /// </summary>
        public const float OptimalHeadMaxY_Hysteresis = OptimalHeadMaxY * 1.2f;
        private const float OptimalHeadMinY = -1f;
        /// <summary>
        /// −1 − 0.1 = −1.1.
        /// </summary>
        private const float OptimalHeadMinY_Hysteresis = OptimalHeadMinY - 0.1f;

        private SharedAlgorithmResult _optimalResult = new SharedAlgorithmResult();

        /// <summary>
        /// Optimal box: head y from −1 to 0.5 and width up to 0.5. While already optimal: head y
        /// from −1.1 to 0.6 and width up to 0.6.
        /// </summary>
        private readonly SharedAlgorithmThreshold _optimalThreshold = new SharedAlgorithmThreshold
        {
            MaxHeadY = OptimalHeadMaxY,
            MaxHeadY_Hysteresis = OptimalHeadMaxY_Hysteresis,
            MinHeadY = OptimalHeadMinY,
            MinHeadY_Hysteresis = OptimalHeadMinY_Hysteresis,
            Width = OptimalWidth,
            Width_Hysteresis = OptimalWidth_Hysteresis,
        };
        
        private const float PassableWidth = 0.6f;
        /// <summary>
        /// 0.6 + 0.1 = 0.7.
        /// </summary>
        private const float PassableWidth_Hysteresis = PassableWidth + 0.1f;
        public const float PassableHeadMinY = -1f;
        private const float PassableHeadMinY_Hysteresis = PassableHeadMinY - 0.1f;
        public const float PassableHeadMaxY = 1f;
        /// <summary>
        /// While the player is optimal, the passable head-max becomes 0.6 instead of 1.
        /// </summary>
        public const float PassableHeadMaxY_Hysteresis = OptimalHeadMaxY_Hysteresis;

        private SharedAlgorithmResult _passableResult = new SharedAlgorithmResult();

        /// <summary>
        /// Passable box: head y from −1 to 1 and width up to 0.6. While already optimal: head y
        /// from −1.1 to 0.6 and width up to 0.7.
        /// </summary>
        private readonly SharedAlgorithmThreshold _passableThreshold = new SharedAlgorithmThreshold
        {
            MaxHeadY = PassableHeadMaxY,
            MaxHeadY_Hysteresis = PassableHeadMaxY_Hysteresis,
            MinHeadY = PassableHeadMinY,
            MinHeadY_Hysteresis = PassableHeadMinY_Hysteresis,
            Width = PassableWidth,
            Width_Hysteresis = PassableWidth_Hysteresis,
        };

        public SitToStandInPositionLogic(SimpleStance stance, bool isLaptop) : base(stance, isLaptop)
        {
        }
        

        protected override bool CheckForOptimalPosition()
        {
            _optimalResult = CheckPositionWithSharedAlgorithm(_optimalThreshold);
            return _optimalResult.IsInPosition;
        }

        protected override bool CheckForPassablePosition()
        {
            _passableResult = CheckPositionWithSharedAlgorithm(_passableThreshold);
            return _passableResult.IsInPosition;
        }

        protected override Instruction GetCurrentInstruction()
        {
            Instruction instruction;
            // A failure in either box counts. Width comes first, then head height, then horizontal
            // position.
            if (!_optimalResult.SatisfiedWidth || !_passableResult.SatisfiedWidth)
            {
                instruction = Instruction.FailedWidth_Sitting;
            }
            else if (!_optimalResult.SatisfiedHeadMaxY || !_optimalResult.SatisfiedHeadMinY ||
                     !_passableResult.SatisfiedHeadMaxY || !_passableResult.SatisfiedHeadMinY)
            {
                instruction = Instruction.FailedHeadY_Sitting;
            }
            else if (!_optimalResult.SatisfiedHeadPosX || !_passableResult.SatisfiedHeadPosX)
            {
                instruction = Instruction.FailedHeadX_Sitting;
            }
            else
            {
                instruction = Instruction.InPosition_Sitting;
            }
            // There is no previous-instruction tracking here, so no first-time width variant
            // exists.
            return instruction;
        }
    }
}

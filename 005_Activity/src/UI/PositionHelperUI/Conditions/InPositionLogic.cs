/*
 * Base class that turns skeleton data into an in-position state (optimal, optimal but unstable,
 * passable or out of position) and a matching player instruction. On each call to
 * DetermineIsInPosition it reads joint values from the input skeleton, feeds the shoulders to a
 * stability checker, and runs the subclass's optimal and passable checks. It then updates the
 * state and, through the instruction hook, the instruction. State and instruction changes are each
 * held for at least one second. The current state also switches every threshold to its hysteresis
 * value while the player is optimal.
 */
using System;
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.PositionHelperUI.Conditions
{
    /// <summary>
    /// Subclasses supply the two position checks and the instruction choice. GetCurrentInstruction
    /// may rely on fields the two checks wrote earlier in the same call.
    /// </summary>
    public abstract class InPositionLogic
    {
        /// <summary>
        /// Every flag starts false. IsInPosition needs all four, so a new, unfilled result counts
        /// as out of position.
        /// </summary>
        public class SharedAlgorithmResult
        {
            public bool IsInPosition => SatisfiedWidth && SatisfiedHeadPosX && SatisfiedHeadMaxY && SatisfiedHeadMinY;

            public bool SatisfiedWidth { get; set; }
            public bool SatisfiedHeadPosX { get; set; }
            public bool SatisfiedHeadMaxY { get; set; }
            public bool SatisfiedHeadMinY { get; set; }
        }

        /// <summary>
        /// Each limit has a hysteresis twin that is used instead of it while the player is already
        /// optimal.
        /// </summary>
        public class SharedAlgorithmThreshold
        {
            public SharedAlgorithmThreshold()
            {
                
            }

            public SharedAlgorithmThreshold(SharedAlgorithmThreshold copy)
            {
                Width_Hysteresis = copy.Width_Hysteresis;
                Width = copy.Width;
                MinHeadY_Hysteresis = copy.MinHeadY_Hysteresis;
                MinHeadY = copy.MinHeadY;
                MaxHeadY_Hysteresis = copy.MaxHeadY_Hysteresis;
                MaxHeadY = copy.MaxHeadY;
            }

            /// <summary>
            /// Shifts only the head-min pair and the width pair. The head-max pair stays as copied,
            /// and each pair moves by the same amount so the gap between a limit and its hysteresis
            /// value is kept.
            /// </summary>
            public SharedAlgorithmThreshold(SharedAlgorithmThreshold copy, float deltaMinY, float deltaWidth) : this(copy)
            {
                MinHeadY_Hysteresis += deltaMinY;
                MinHeadY += deltaMinY;
                Width_Hysteresis += deltaWidth;
                Width += deltaWidth;
            }
            
            public float Width_Hysteresis { get; set; }
            public float Width { get; set; }
            public float MinHeadY_Hysteresis { get; set; }
            public float MinHeadY { get; set; }
            public float MaxHeadY_Hysteresis { get; set; }
            public float MaxHeadY { get; set; }
        }
        /// <summary>
        /// Constant from which the width threshold is subtracted when sizing the horizontal buffer
        /// below.
        /// </summary>
        private const float ImageWidth = 2f;
        private const float DistanceFactorForWiggleBufferX = 0.05f;
        private const float WiggleRoomX = 0.2f;
        private const float WiggleRoomX_Hysteresis = 0.25f;

        /// <summary>
        /// Keeps its own history of shoulder samples and is fed on every call, even during the
        /// cooldown, so stability reflects recent motion.
        /// </summary>
        private readonly StabilityChecker _stabilityChecker = new StabilityChecker();
        /// <summary>
        /// Minimum time a state is held before it may change again.
        /// </summary>
        private readonly TimeSpan _minTimeInState = TimeSpan.FromSeconds(1);
        private readonly TimeSpan _minTimeForInstruction = TimeSpan.FromSeconds(1);
        private InPositionState _inPositionState;
        /// <summary>
        /// MinValue lets the very first call pass both cooldowns.
        /// </summary>
        private DateTime _lastStateChangeTime = DateTime.MinValue;
        private DateTime _lastInstructionChangeTime = DateTime.MinValue;

        /// <summary>
        /// Starts as a no-op so it can be invoked without a null check. It is raised only when the
        /// instruction actually changes.
        /// </summary>
        public Action<Instruction> InstructionStateChangedEvent = _ => { };

        protected InPositionLogic(SimpleStance stance, bool isLaptop)
        {
            Stance = stance;
            IsLaptop = isLaptop;
        }

        protected SimpleStance Stance { get; }
        protected bool IsLaptop { get; }

        /// <summary>
        /// Updated only by UpdateInstruction, so it keeps its last value while either cooldown
        /// blocks.
        /// </summary>
        public Instruction Instruction { get; private set; }

        public virtual float WidthForSilhouette => 0.5f;
        public virtual float HeadY_ForSilhouette => 0.8f;

        /// <summary>
        /// Reads the state from the previous decision, so hysteresis applies only after optimal has
        /// been reached.
        /// </summary>
        protected bool InOptimalPositionIncludingUnstable =>
            _inPositionState == InPositionState.InPosition_Optimal ||
            _inPositionState == InPositionState.InPosition_OptimalButUnstable;


        /// <summary>
        /// Analyzes the data and returns the current in-position state (optimal, passable or out of position).
        /// </summary>
        public InPositionState DetermineIsInPosition()
        {
            // Inputs are refreshed before the cooldown check, so the stability checker sees every
            // frame.
            UpdateInputValues();
            _stabilityChecker.Update(ShoulderPosition, ShoulderWidth, DataTimestamp);

            // Don't allow state change if cooldown since last state change has not passed
            if (DateTime.Now - _lastStateChangeTime < _minTimeInState)
            {
                // During the cooldown neither the checks nor the instruction run, and the cached
                // state is returned.
                return _inPositionState;
            }

            // Both checks run every time, optimal first, because subclasses store per-check
            // results that GetCurrentInstruction reads afterwards.
            var optimalResult = CheckForOptimalPosition();
            var passableResult = CheckForPassablePosition();

            // Determine current state
            InPositionState newState;
            if (optimalResult && passableResult)
            {
                // Optimal is always more strict than passable. If a position fits the optimal position "square",
                // it will also fit the passable position "square".
                newState = _stabilityChecker.IsPlayerStable()
                    ? InPositionState.InPosition_Optimal
                    : InPositionState.InPosition_OptimalButUnstable;
            }
            else if (passableResult)
            {
                // Passable alone maps here. Optimal without passable falls to out of position.
                newState = InPositionState.InPosition_Passable;
            }
            else
            {
                newState = InPositionState.OutOfPosition;
            }

            // Register state change if there has been one
            var hasStateChanged = newState != _inPositionState;
            if (hasStateChanged)
            {
                // Restarts the one-second hold on the new state.
                _lastStateChangeTime = DateTime.Now;
                _inPositionState = newState;
            }

            // A state change forces an instruction refresh even inside the instruction cooldown.
            UpdateInstruction(hasStateChanged);

            return _inPositionState;
        }

        private void UpdateInstruction(bool hasInPosStateChanged)
        {
            // The instruction may change once a second, or right away when the state has just
            // changed.
            if (DateTime.Now - _lastInstructionChangeTime < _minTimeForInstruction && !hasInPosStateChanged)
            {
                return;
            }

            // This is the only call to GetCurrentInstruction, and it always comes after both
            // checks in DetermineIsInPosition.
            var newInstruction = GetCurrentInstruction();
            if (newInstruction != Instruction)
            {
                _lastInstructionChangeTime = DateTime.Now;
                Instruction = newInstruction;
                InstructionStateChangedEvent(Instruction);
            }
        }

        protected abstract bool CheckForOptimalPosition();
        protected abstract bool CheckForPassablePosition();
        protected abstract Instruction GetCurrentInstruction();

        /// <summary>
        /// Tests shoulder width, horizontal head offset and head height against one threshold box.
        /// It chooses normal or hysteresis limits from the current state.
        /// </summary>
        protected SharedAlgorithmResult CheckPositionWithSharedAlgorithm(SharedAlgorithmThreshold threshold)
        {
            var newResult = new SharedAlgorithmResult();

            // If nobody is in the frame, the checks can't pass.
            if (!InputManager.Instance.Skeleton.HasActivePose)
            {
                // Nobody tracked means every flag fails.
                newResult.SatisfiedWidth = false;
                newResult.SatisfiedHeadPosX = false;
                newResult.SatisfiedHeadMaxY = false;
                newResult.SatisfiedHeadMinY = false;
                return newResult;
            }


            // When in optimal range, we apply hysteresis to prevent accidental jitter with early enter / late exit of optimal position

            var widthThreshold =InOptimalPositionIncludingUnstable
                ? threshold.Width_Hysteresis
                : threshold.Width;
            // The head-min, head-max and width limits all switch together with the same state
            // flag.
            var minHeadYThreshold = InOptimalPositionIncludingUnstable
                ? threshold.MinHeadY_Hysteresis
                : threshold.MinHeadY;
            var maxHeadYThreshold = InOptimalPositionIncludingUnstable
                ? threshold.MaxHeadY_Hysteresis
                : threshold.MaxHeadY;

            // Determine checks
            newResult.SatisfiedWidth = ShoulderWidth <= widthThreshold;

            // We need to take width into account for head position x.
            // If the player is further back, a certain head position x deviation will be smaller.
            // So the head limit decreases linearly with increasing width.
            var wiggleBufferForWidth = (ImageWidth - widthThreshold) * DistanceFactorForWiggleBufferX;
            // Worked example with Width 0.5 and not yet optimal: buffer (2 − 0.5) × 0.05 = 0.075,
            // so the room is 0.2 + 0.075 = 0.275. While optimal with width hysteresis 0.6: (2 −
            // 0.6) × 0.05 = 0.07, so the room is 0.25 + 0.07 = 0.32.
            var wiggleRoomThreshold = InOptimalPositionIncludingUnstable
                ? WiggleRoomX_Hysteresis
                : WiggleRoomX;
            wiggleRoomThreshold += wiggleBufferForWidth;

            // Symmetric test: the head may be off-centre by the same amount to the left or right.
            newResult.SatisfiedHeadPosX = Mathf.Abs(HeadPos.x) <= wiggleRoomThreshold;
            newResult.SatisfiedHeadMaxY = HeadPos.y <= maxHeadYThreshold;
            newResult.SatisfiedHeadMinY = HeadPos.y >= minHeadYThreshold;

            return newResult;
        }

        #region Input Values

        /// <summary>
        /// These values are refreshed only by UpdateInputValues at the start of
        /// DetermineIsInPosition. The subclass checks read them later in the same call.
        /// </summary>
        protected Vector2 HeadPos { get; private set; }
        protected float KneeLeftConfidence { get; private set; }
        protected float KneeRightConfidence { get; private set; }
        protected Vector2 KneeLeftPos { get; private set; }
        protected Vector2 KneeRightPos { get; private set; }
        protected float HipLeftConfidence { get; private set; }
        protected float HipRightConfidence { get; private set; }
        protected Vector2 HipLeftPos { get; private set; }
        protected Vector2 HipRightPos { get; private set; }
        protected Vector2 ShoulderLeftPos { get; private set; }
        protected Vector2 ShoulderRightPos { get; private set; }
        protected float ShoulderWidth { get; private set; }
        protected Vector2 ShoulderPosition { get; private set; }
        protected float DataTimestamp { get; private set; }
        /// <summary>
        /// Read live from the skeleton rather than cached with the other inputs.
        /// </summary>
        protected bool HasActivePose => InputManager.Instance.Skeleton.HasActivePose;

        private void UpdateInputValues()
        {
            var skeleton = InputManager.Instance.Skeleton;
            HeadPos = skeleton.GetHeadPosition();
            KneeLeftPos = skeleton.GetPosition(BodyPart.KneeLeft);
            KneeRightPos = skeleton.GetPosition(BodyPart.KneeRight);
            KneeLeftConfidence = skeleton.GetConfidence(BodyPart.KneeLeft);
            KneeRightConfidence = skeleton.GetConfidence(BodyPart.KneeRight);
            HipLeftPos = skeleton.GetPosition(BodyPart.HipLeft);
            HipRightPos = skeleton.GetPosition(BodyPart.HipRight);
            HipLeftConfidence = skeleton.GetConfidence(BodyPart.HipLeft);
            HipRightConfidence = skeleton.GetConfidence(BodyPart.HipRight);
            ShoulderLeftPos = skeleton.GetPosition(BodyPart.ShoulderLeft);
            ShoulderRightPos = skeleton.GetPosition(BodyPart.ShoulderRight);
            // Straight-line distance between the two shoulders, not just the horizontal gap.
            ShoulderWidth = Vector2.Distance(ShoulderLeftPos, ShoulderRightPos);
            ShoulderPosition = skeleton.GetShoulderCenterPosition();
            // Handed to the stability checker, which records a new sample only when this timestamp
            // changes.
            DataTimestamp = skeleton.Timestamp;
        }

        #endregion
        
        /// <summary>
        /// Shared passable check used by the default, hips and knees logic. It picks
        /// DefaultInPositionLogic's public passable box by stance.
        /// </summary>
        protected SharedAlgorithmResult DefaultCheckForPassablePosition()
        {
            var threshold = Stance.IsStanding() 
                ? DefaultInPositionLogic.PassableStanding 
                : DefaultInPositionLogic.PassableSitting;

            return CheckPositionWithSharedAlgorithm(threshold);
        }
    }
}

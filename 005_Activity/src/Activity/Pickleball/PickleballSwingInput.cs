/*
 * Turns per-frame pose skeleton data into pickleball swings for each hand the user's playing side
 * allows. Each UpdateInput call stores the ball trigger states and feeds the shoulder-width and
 * wrist rolling buffers and the ready checkers. It then advances a per-hand Idle/Ready/Swing state
 * machine and pushes the ready poses to the character animator. When a hand reaches Swing, it
 * plays the swing animation and raises OnSwing. A swing needs the wrist's largest travel in the
 * buffer to reach a multiple of the largest shoulder width, and the multiple is smaller while the
 * ball is entering or inside that side's trigger.
 */
using System;
using General.Avatars;
using General.Globals;
using GlobalBehaviours;
using InputValvotix.MoveNet;
using TMPro;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Pickleball
{
    public class PickleballSwingInput : MonoBehaviour
    {
        [SerializeField] private PickleballSwingController _swingController;
        [SerializeField] private TextMeshProUGUI _debugText;
        [SerializeField] private PlayerAvatarManager _avatarManager;

        /// <summary>
        /// Set only by the avatar-spawned callback; while it is null, UpdateInput returns before
        /// touching any buffer.
        /// </summary>
        public PickleballCharacterAnimator Animator { get; private set; }

        private bool DebugVisible => Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.DebugVisible;

        /// <summary>
        /// Swing lasts only within one update: CheckForSwingInput sets both hands back to Idle in
        /// the same call that reaches it, so UpdateHandState treats a stored Swing as unexpected.
        /// </summary>
        private enum HandState
        {
            Idle,
            Ready,
            Swing
        }

        private HandState _leftHandState;
        private HandState _rightHandState;

        /// <summary>
        /// Disabled hands skip buffer and ready-checker updates in UpdateSkeleton, but their state
        /// machine is still evaluated each call.
        /// </summary>
        private bool _leftEnabled;
        private bool _rightEnabled;

        /// <summary>
        /// Multipliers of MaxShoulderWidth that the wrist's largest travel must reach. The Outside
        /// pair applies when the ball is not in this side's trigger, the Inside pair when it is
        /// entering or inside. For example, with a shoulder width of 0.4, X travel must reach 0.4
        /// outside but only 0.14 inside.
        /// </summary>
        private const float SwingOutsideTriggerMinDistX = 1.0f;
        private const float SwingOutsideTriggerMinDistY = 1.25f;
        private const float SwingInsideTriggerMinDistX = 0.35f;
        private const float SwingInsideTriggerMinDistY = 0.35f;
        private const float InTriggerOldDataTimeThreshold = 0.5f; // Any data older than 0.5 seconds when detecting ball entering the position ring should be deleted
        /// <summary>
        /// Overwritten by DetermineSwingThresholds on every swing check, so they hold the
        /// multipliers of the side checked last; the debug text reads them from here.
        /// </summary>
        private float _triggerDistX;
        private float _triggerDistY;

        Input.ShoulderWidthRollingData _shoulderWidthData;
        Input.JointRollingData _leftWristData;
        Input.JointRollingData _rightWristData;
        Input.ReadyChecker _leftReadyChecker;
        Input.ReadyChecker _rightReadyChecker;

        #region DEBUG

        private int _leftSwingCounter;
        private float _leftSwingTime;
        private BallTriggerState _leftSwingLastTriggerState;
        private int _rightSwingCounter;
        private float _rightSwingTime;
        private BallTriggerState _rightSwingLastTriggerState;

        #endregion

        /// <summary>
        /// One skeleton instance is shared by every rolling buffer and ready checker built in
        /// Awake.
        /// </summary>
        private InputValvotix.Skeleton.PoseSkeleton _skeleton;

        private BallTriggerState _leftTriggerState;
        private BallTriggerState _rightTriggerState;

        private void Awake()
        {
            _skeleton = InputValvotix.InputManager.Instance.Skeleton;

            // Animator stays null until this callback runs, which keeps UpdateInput inert before
            // an avatar exists.
            _avatarManager.OnAvatarSpawned += GetCharacterAnimator;

            var validSides = Global.UserSettings.PlayingSide;
            _leftEnabled = validSides.IncludesLeft();
            _rightEnabled = validSides.IncludesRight();

            _shoulderWidthData = new Input.ShoulderWidthRollingData(_skeleton);
            _leftWristData = new Input.JointRollingData(_skeleton, BodyPart.WristLeft);
            _rightWristData = new Input.JointRollingData(_skeleton, BodyPart.WristRight);
            _leftReadyChecker = new Input.ReadyChecker(_skeleton, Globals.Side.Left);
            _rightReadyChecker = new Input.ReadyChecker(_skeleton, Globals.Side.Right);

            UpdateDebugText();
        }

        public event Action<Globals.Side> OnSwing;

        // Call this frequently, whether or not there's actual input from the skeleton.
        public void UpdateInput(BallTriggerState leftBallTrigger, BallTriggerState rightBallTrigger)
        {
            if (Animator == null)
                return;

            // 1. Store the current ball trigger states
            UpdateBallTrigger(leftBallTrigger, rightBallTrigger);

            // 2. Throw new skeleton data into queues
            UpdateSkeleton();

            // 3. Evaluate current state (LeftReady, RightReady, Swing, etc)
            CheckForReadyState();

            // 4. Send this info to the animator
            UpdateAnimator();

            // 5. Did the player actually swing?
            CheckForSwingInput();
            
            // 6. Update debug text
            UpdateDebugText();
        }

        /// <summary>
        /// While the ball is entering, wrist samples older than 0.5 s are dropped, so MaxDeltaX and
        /// MaxDeltaY only measure movement around the ball's arrival.
        /// </summary>
        private void UpdateBallTrigger(BallTriggerState leftTrigger, BallTriggerState rightTrigger)
        {
            _leftTriggerState = leftTrigger;
            _rightTriggerState = rightTrigger;

            if (_leftTriggerState == BallTriggerState.Entering)
                _leftWristData.RemoveDataOlderThan(InTriggerOldDataTimeThreshold);
            if (_rightTriggerState == BallTriggerState.Entering)
                _rightWristData.RemoveDataOlderThan(InTriggerOldDataTimeThreshold);
        }

        private void UpdateSkeleton()
        {
            // Shoulder width is sampled whatever the playing side, because both hands' thresholds
            // scale with it.
            _shoulderWidthData.Update();

            if (_leftEnabled)
            {
                _leftWristData.Update();
                _leftReadyChecker.Update();
            }

            if (_rightEnabled)
            {
                _rightWristData.Update();
                _rightReadyChecker.Update();
            }
        }

        private void CheckForReadyState()
        {
            // Order matters: a right hand going Idle to Ready with no ball in range clears every
            // buffer, including the left wrist's, before the left hand is evaluated.
            _rightHandState = UpdateHandState(Globals.Side.Right);
            _leftHandState = UpdateHandState(Globals.Side.Left);
        }

        private HandState UpdateHandState(Globals.Side side)
        {
            var currentHandState = GetCurrentHandState(side);

            switch (currentHandState)
            {
                case HandState.Idle: return CheckIdleStateChange(side);
                case HandState.Ready: return CheckReadyStateChange(side);
                case HandState.Swing:
                    Debug.LogWarning("Unexpected Swing state, was it not reset to Idle?");
                    return HandState.Idle;
                default: throw new ArgumentOutOfRangeException("currentHandState", currentHandState, null);
            }
        }

        /// <summary>
        /// From Idle, a swing only counts while the ball is in this side's area, which also selects
        /// the smaller Inside thresholds. Reaching the ready pose with no ball in range wipes all
        /// rolling data and both ready checkers, so travel is then measured from the ready pose
        /// onward.
        /// </summary>
        private HandState CheckIdleStateChange(Globals.Side side)
        {
            bool inRange = IsBallInSwingArea(side);

            if (inRange && CheckSwingDetected(side))
            {
                return HandState.Swing;
            }

            if (GetReadyChecker(side).ShouldGoToReady())
            {
                if (!inRange)
                {
                    ResetHandSwingParameters();
                }

                return HandState.Ready;
            }

            return HandState.Idle;
        }

        /// <summary>
        /// From Ready, a swing can be detected without the ball in range; the Outside thresholds
        /// then apply. Returning to Idle takes priority over swing detection.
        /// </summary>
        private HandState CheckReadyStateChange(Globals.Side side)
        {
            var readyChecker = GetReadyChecker(side);
            if (readyChecker.ShouldReturnToIdle())
                return HandState.Idle;

            bool isAnySwingGestureDetected = CheckSwingDetected(side);

            if (!isAnySwingGestureDetected)
                return HandState.Ready;

            return HandState.Swing;
        }

        /// <summary>
        /// Resets both hands and the shoulder-width buffer, not only the side being evaluated.
        /// </summary>
        private void ResetHandSwingParameters()
        {
            _shoulderWidthData.Clear();
            _leftWristData.Clear();
            _rightWristData.Clear();

            _leftReadyChecker.Reset();
            _rightReadyChecker.Reset();
        }

        /// <summary>
        /// The X test accepts travel away from the wrist's starting half: a start at x &lt; 0 needs
        /// positive X movement and yields Left, otherwise it needs negative movement and yields
        /// Right. The Y test accepts only positive Y movement and takes its side from the sign of
        /// the start x. For example, shoulder width 0.4 with the ball inside gives 0.14 thresholds;
        /// MaxDeltaX 0.2 from start x -0.1 moving positive returns true with _swingSide Left.
        /// Travel that meets a threshold in the wrong direction clears only this wrist's buffer.
        /// </summary>
        private bool CheckSwingDetected(Globals.Side side)
        {
            DetermineSwingThresholds(side);
            var wristData = GetWristData(side);
            // The largest shoulder width in the buffer scales both thresholds with the player's
            // apparent body size.
            float shoulderWidth = _shoulderWidthData.MaxShoulderWidth;

            float deltaX = wristData.MaxDeltaX;
            bool swingDetectedX = deltaX >= (shoulderWidth * _triggerDistX);

            float deltaY = wristData.MaxDeltaY;
            bool swingDetectedY = deltaY >= (shoulderWidth * _triggerDistY);

            if (swingDetectedX)
            {
                if (wristData.XSwingStartPos.x < 0)
                {
                    if (wristData.PositiveDirectionForDeltaX)
                    {
                        _swingSide = Globals.Side.Left;
                        return true;
                    }
                }
                else
                {
                    if (!wristData.PositiveDirectionForDeltaX)
                    {
                        _swingSide = Globals.Side.Right;
                        return true;
                    }
                }

                // If we detected a swing, but it was in the wrong direction, reset the queues
                wristData.Clear();
            }

            if (swingDetectedY)
            {
                if (wristData.PositiveDirectionForDeltaY)
                {
                    bool isLeft = wristData.XSwingStartPos.x < 0;
                    _swingSide = isLeft ? Globals.Side.Left : Globals.Side.Right;
                    return true;
                }
                
                wristData.Clear();
            }
            

            return false;
        }

        private void DetermineSwingThresholds(Globals.Side side)
        {
            if (IsBallInSwingArea(side))
            {
                _triggerDistX = SwingInsideTriggerMinDistX;
                _triggerDistY = SwingInsideTriggerMinDistY;
            }
            else
            {
                _triggerDistX = SwingOutsideTriggerMinDistX;
                _triggerDistY = SwingOutsideTriggerMinDistY;
            }
        }

        /// <summary>
        /// Only the trigger state of the requested side is consulted; any other side value returns
        /// false.
        /// </summary>
        private bool IsBallInSwingArea(Globals.Side side)
        {
            bool LeftCheck = side == Globals.Side.Left && _leftTriggerState.IsEnteringOrInside();
            bool RightCheck = side == Globals.Side.Right && _rightTriggerState.IsEnteringOrInside();
            return LeftCheck || RightCheck;
        }

        /// <summary>
        /// The animator holds the ready pose for both Ready and Swing; the raised side comes from
        /// each ready checker.
        /// </summary>
        private void UpdateAnimator()
        {
            Globals.Side leftSide = _leftReadyChecker.GetHandRaisedSide();
            Globals.Side rightSide = _rightReadyChecker.GetHandRaisedSide();

            Animator.SetReady(Globals.Side.Right, rightSide,
                _rightHandState is HandState.Ready or HandState.Swing);
            Animator.SetReady(Globals.Side.Left, leftSide,
                _leftHandState is HandState.Ready or HandState.Swing);
        }

        /// <summary>
        /// Written as a side effect of a positive CheckSwingDetected and read by Animator.Swing and
        /// the debug text.
        /// </summary>
        private Globals.Side _swingSide;

        /// <summary>
        /// The ball distance comes from the swing controller for the swinging hand. After any
        /// swing, both hands return to Idle and every buffer and checker is reset, so the next
        /// swing needs fresh movement.
        /// </summary>
        private void CheckForSwingInput()
        {
            bool isLeftSwing = _leftHandState == HandState.Swing;
            bool isRightSwing = _rightHandState == HandState.Swing;
            if (isLeftSwing || isRightSwing)
            {
                // Necessary movement to actually go through with a swing
                // confirmed, clear away our stored data
                if (isLeftSwing)
                {
                    // DEBUG
                    _leftSwingCounter += 1;
                    // Timestamp used by GetDebugText to highlight the counter for 0.5 s.
                    _leftSwingTime = Time.timeSinceLevelLoad;
                    _leftSwingLastTriggerState = _leftTriggerState;

                    float distFromBall = _swingController.GetSideDistFromBall(Globals.Side.Left);
                    Animator.Swing(_swingSide, Globals.Side.Left, distFromBall);
                    OnSwing?.Invoke(Globals.Side.Left);
                }

                if (isRightSwing)
                {
                    // DEBUG
                    _rightSwingCounter += 1;
                    _rightSwingTime = Time.timeSinceLevelLoad;
                    _rightSwingLastTriggerState = _rightTriggerState;

                    float distFromBall = _swingController.GetSideDistFromBall(Globals.Side.Right);
                    Animator.Swing(_swingSide, Globals.Side.Right, distFromBall);
                    OnSwing?.Invoke(Globals.Side.Right);
                }

                _leftHandState = HandState.Idle;
                _rightHandState = HandState.Idle;
                ResetHandSwingParameters();
            }
        }

        private void UpdateDebugText()
        {
            _debugText.enabled = DebugVisible;
            // The debug panel shows only the right hand's details.
            _debugText.text = DebugVisible ? GetDebugText(Globals.Side.Right) : String.Empty;
        }

        private HandState GetCurrentHandState(Globals.Side side)
        {
            // Any side other than Left maps to the right-hand data; the same holds for the two
            // selectors below.
            return side == Globals.Side.Left ? _leftHandState : _rightHandState;
        }

        private Input.JointRollingData GetWristData(Globals.Side side)
        {
            return side == Globals.Side.Left ? _leftWristData : _rightWristData;
        }

        private Input.ReadyChecker GetReadyChecker(Globals.Side side)
        {
            return side == Globals.Side.Left ? _leftReadyChecker : _rightReadyChecker;
        }

        private void GetCharacterAnimator()
        {
            // Searched only among this object's children; if no animator is found, Animator stays
            // null and input is ignored.
            Animator = GetComponentInChildren<PickleballCharacterAnimator>();
        }

        private string GetDebugText(Globals.Side side)
        {
            bool isLeft = (side == Globals.Side.Left);

            string sideString = isLeft ? "L" : "R";

            string swingSideString = _swingSide == Globals.Side.Left ? "L" : "R";

            const float showTextTime = 0.5f;
            var lastDetectTime = isLeft ? _leftSwingTime : _rightSwingTime;
            // The counter turns green for 0.5 s after that hand's last swing; e.g. a swing at 10.0
            // s is highlighted until 10.5 s.
            bool showText = (lastDetectTime + showTextTime) > Time.timeSinceLevelLoad;
            var swingCounter = isLeft ? _leftSwingCounter.ToString() : _rightSwingCounter.ToString();
            string swingCounterString = showText ? $"<color=green>{swingCounter}</color>" : $"{swingCounter}";

            var lastSwingBallTrigger = isLeft ? _leftSwingLastTriggerState : _rightSwingLastTriggerState;
            var currentHandState = GetCurrentHandState(side);
            
            var wristData = GetWristData(side);
            float maxDeltaX = wristData.MaxDeltaX;
            float maxDeltaY = wristData.MaxDeltaY;
            int numData = wristData.NumData;
            string directionForX = wristData.PositiveDirectionForDeltaX ? "+1" : "-1";
            string directionForY = wristData.PositiveDirectionForDeltaY ? "+1" : "-1";

            // Trigger names are padded to 8 characters so the columns stay aligned; green marks
            // entering or inside.
            string leftTrigger = _leftTriggerState.IsEnteringOrInside()
                ? $"<color=green>{_leftTriggerState,-8}</color>"
                : $"<color=red>{_leftTriggerState,-8}</color>";
            string rightTrigger = _rightTriggerState.IsEnteringOrInside()
                ? $"<color=green>{_rightTriggerState,-8}</color>"
                : $"<color=red>{_rightTriggerState,-8}</color>";

            float shoulderWidth = _shoulderWidthData.MaxShoulderWidth;
            
            string debugText = $"[{sideString}] #:{swingCounterString} | " +
                               $"{currentHandState,-5} | " +
                               $"LastTrigger: {lastSwingBallTrigger,-8} | " +
                               $"SwingSide:{swingSideString}{Environment.NewLine}" +
                               $"MaxDeltaX: {maxDeltaX:F2} | " +
                               $"MaxDeltaY: {maxDeltaY:F2} | " +
                               $"MaxShldrWidth: {shoulderWidth:F2}{Environment.NewLine}" +
                               $"InTriggerL: {leftTrigger} | " +
                               $"InTriggerR: {rightTrigger}" +
                               $"{Environment.NewLine}" +
                               $"X_Threshold: {(shoulderWidth * _triggerDistX):F2} | " +
                               $"Y_Threshold: {(shoulderWidth * _triggerDistY):F2} | " +
                               $"NumData {numData,3}{Environment.NewLine}" +
                               $"DirX: {directionForX} | DirY: {directionForY}{Environment.NewLine}";
            return debugText;
        }
    }
}

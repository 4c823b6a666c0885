/*
 * Wraps a character's Animator for pickleball: ready stances, swings, celebrate and sad triggers,
 * and a movement-speed parameter. SetReady raises one side's ready bool and backhand flag and
 * clears the swing triggers. Swing sets backhand and accuracy, fires the hand's trigger and clears
 * both ready bools, so stance and swing alternate. SwingLeft and SwingRight forward to the parent
 * PickleballSwingController that Awake looks up, and they carry UsedImplicitly because nothing
 * here calls them. LateUpdate turns each frame's X movement into the MoveSpeed value.
 */
using General;
using General.Globals;
using JetBrains.Annotations;
using UnityEngine;

namespace Activity.Pickleball
{
    public class PickleballCharacterAnimator : MonoBehaviour
    {
        private const string IdleState = "Idle";
        
        [SerializeField] private Animator _animator;

        private const string ReadyLeftName = "ReadyLeft";
        private const string ReadyRightName = "ReadyRight";
        private const string ReadyLeftIsBackhandName = "ReadyLeftIsBackhand";
        private const string ReadyRightIsBackhandName = "ReadyRightIsBackhand";
        private const string SwingLeftName = "SwingLeft";
        private const string SwingRightName = "SwingRight";
        private const string MoveSpeedName = "MoveSpeed";
        private const string CelebrateName = "Celebrate";
        private const string SadName = "Sad";
        private const string BackhandName = "Backhand";
        private const string SwingAccuracyName = "SwingAccuracy";
        
        /// <summary>
        /// Parameter hashes are computed once; every Animator write here uses these ids.
        /// </summary>
        private static readonly int ReadyLeftId = Animator.StringToHash("ReadyLeft");
        private static readonly int ReadyRightId = Animator.StringToHash("ReadyRight");
        private static readonly int ReadyLeftIsBackhandId = Animator.StringToHash("ReadyLeftIsBackhand");
        private static readonly int ReadyRightIsBackhandId = Animator.StringToHash("ReadyRightIsBackhand");
        private static readonly int SwingLeftId = Animator.StringToHash("SwingLeft");
        private static readonly int SwingRightId = Animator.StringToHash("SwingRight");
        private static readonly int MoveSpeedId = Animator.StringToHash("MoveSpeed");
        private static readonly int CelebrateId = Animator.StringToHash("Celebrate");
        private static readonly int SadId = Animator.StringToHash("Sad");
        private static readonly int BackhandId = Animator.StringToHash("Backhand");
        private static readonly int AccuracyId = Animator.StringToHash("SwingAccuracy");
        
        private PickleballSwingController _swingController;
        /// <summary>
        /// Starts at 0, so the first frame measures movement from X = 0 before clamping.
        /// </summary>
        private float _xPosLastFrame;

        [SerializeField] private AnimationCurve _evalCurve = new AnimationCurve();
        /// <summary>
        /// When set, negates the movement value before it goes to the animator.
        /// </summary>
        [SerializeField] private bool _flipMovement;

        private const float MoveSpeedMult = 0.5f;
        
        private void Awake()
        {
            _swingController = GetComponentInParent<PickleballSwingController>();
        }

        /// <summary>
        /// readySide picks the ready bool; backhand is true when the hand differs from the side,
        /// such as ready on Left with the Right hand. Swing triggers are reset so a leftover
        /// trigger cannot fire into the new stance.
        /// </summary>
        public void SetReady(Side readySide, Side readyHand, bool ready)
        {
            SideHelper.AssertIsLeftOrRight(readySide, nameof(readySide));
            SideHelper.AssertIsLeftOrRight(readyHand, nameof(readyHand));
            
            bool readySideIsLeft = readySide == Side.Left;
            
            int readyId = readySide == Side.Left ? ReadyLeftId : ReadyRightId;
            int isBackHandId = readySideIsLeft ? ReadyLeftIsBackhandId : ReadyRightIsBackhandId;
            bool isBackhand = readySide != readyHand;
            _animator.SetBool(isBackHandId, isBackhand);
            _animator.SetBool(readyId, ready);
            ResetSwingTriggers();
        }

        /// <summary>
        /// The trigger follows the hand, not the swing side. ResetReady then clears both ready
        /// bools, so the stance ends as the swing starts.
        /// </summary>
        public void Swing(Side swingSide, Side handSide, float accuracy)
        {
            SideHelper.AssertIsLeftOrRight(swingSide, nameof(swingSide));
            SideHelper.AssertIsLeftOrRight(handSide, nameof(handSide));
            
            bool isBackhand = swingSide != handSide;
            int swingId = handSide == Side.Left ? SwingLeftId : SwingRightId;

            _animator.SetBool(BackhandId, isBackhand);
            _animator.SetFloat(AccuracyId, accuracy);
            _animator.SetTrigger(swingId);

            ResetReady();
        }

        public bool IsInIdleState()
        {
            // Checks animator layer index 1, not the base layer, for a state named Idle.
            return _animator.GetCurrentAnimatorStateInfo(1).IsName(IdleState);
        }

        [UsedImplicitly]
        public void SwingLeft()
        {
            _swingController.SwingOnSide(Side.Left);
        }

        [UsedImplicitly]
        public void SwingRight()
        {
            _swingController.SwingOnSide(Side.Right);
        }

        public void PlayCelebrate()
        {
            _animator.SetTrigger(CelebrateId);
        }

        public void PlaySad()
        {
            _animator.SetTrigger(SadId);
        }
        
        private void LateUpdate()
        {
            UpdateMoveSpeed();
        }
        
        /// <summary>
        /// Divides the X change by deltaTime, halves it, clamps it to ±1, maps its magnitude
        /// through _evalCurve and restores the sign. For example, moving 0.04 in a 0.02 s frame
        /// gives 2, halved to 1.0, so the curve is read at 1. A frame with zero or negative
        /// deltaTime is skipped and the stored X is not updated.
        /// </summary>
        private void UpdateMoveSpeed()
        {
            float deltaTime = Time.deltaTime;
            if (deltaTime <= 0)
            {
                return;
            }

            float newXPos = transform.position.x;
            float diff = newXPos - _xPosLastFrame;

            diff /= deltaTime;
            diff *= MoveSpeedMult;

            //Clamp between -1 and 1 to play nice with jittery mediapipe values 
            diff = Mathf.Clamp(diff, -1f, 1f);
            
            if (_flipMovement)
            {
                diff = -diff;
            }

            // The curve only sees values from 0 to 1, so both directions are shaped the same way.
            float amt = _evalCurve.Evaluate(Mathf.Abs(diff));
            if (diff < 0)
            {
                amt = -amt;
            }
            
            _animator.SetFloat(MoveSpeedId, amt);
            _xPosLastFrame = newXPos;
        }

        /// <summary>
        /// Clears both ready stances; Swing calls this as it fires.
        /// </summary>
        public void ResetReady()
        {
            _animator.SetBool(ReadyLeftId, false);
            _animator.SetBool(ReadyRightId, false);
        }

        /// <summary>
        /// Clears any pending swing trigger on both sides; SetReady calls this.
        /// </summary>
        public void ResetSwingTriggers()
        {
            _animator.ResetTrigger(SwingLeftId);
            _animator.ResetTrigger(SwingRightId);
        }
    }
}

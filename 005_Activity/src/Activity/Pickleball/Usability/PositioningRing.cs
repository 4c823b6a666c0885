/*
 * Shows a ring on the court marking where the player should stand to return an incoming ball. When
 * the ball turns toward the player, the ring fades in beside the ball's predicted x at the ring's
 * depth, offset on the player's side by the side-hit offset. Each visible frame it may hide once
 * the ball passes or jump sides if the player crosses over. It fades with distance and turns green
 * when the player is close. During the swing tutorial it pauses the ball and shows localized text.
 */
using DG.Tweening;
using General;
using General.Attributes;
using I2.Loc;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Pickleball.Usability
{
   public class PositioningRing : ValvotixMonoBehaviour
   {
      [SerializeField] private Color _defaultColor = Color.yellow;
      [SerializeField] private Color _correctColor = Color.green;

      [FindInScene] private PickleballController _gameController;
      [FindInScene] private Ball _ball;
      [FindInScene] private BallTrajectoryController _trajectoryController;
      [FindInScene] private PickleballPlayerController _player;

      [SerializeField] private PickleballSwingController _swingController;

      [SerializeField] private Renderer _ringRenderer;
      [SerializeField] private SpriteRenderer _feetIcon;
      [SerializeField] private SpriteRenderer _teardropSprite;
      [SerializeField] private Localize _tutorialText;

      private bool _visible;
      /// <summary>
      /// Cleared when the opposite side would fall outside ±2.6, so the ring then stays on the one
      /// in-bounds side.
      /// </summary>
      private bool _canFlip = true;
      private bool _isFading;
      private bool _inRange;

      private const float FadeSpeed = 0.9f;
      private const float MaxDistFromPlayer = 1.5f;
      private const float MinDistFromPlayer = 0.35f;
      /// <summary>
      /// Once in range the threshold grows from 0.35 to 0.45, so the color does not flicker at the
      /// edge.
      /// </summary>
      private const float RangeStickiness = 0.1f;

      /// <summary>
      /// Predicted ball x at the ring's depth, set in SetPosition.
      /// </summary>
      private float _ballTargetX;
      private const float FlipDist = 0.75f;

      private float _alpha;
      /// <summary>
      /// The ring material and teardrop use 75% of the icon's alpha.
      /// </summary>
      private const float MaterialAlphaMult = 0.75f;
      private const float MinAlpha = 0.75f;
      private TutorialState _currentState;
      /// <summary>
      /// The tutorial fires while ball z is below ring z + 0.1. This is reached before ball z ≤
      /// ring z makes CheckForDisappear hide the ring.
      /// </summary>
      private const float _tutorialStopBuffer = 0.1f;
      private const string MoveHereKey = "Pickleball/MoveHere";
      private const string SwingKey = "Pickleball/Swing";

      private float Offset => _swingController.SideHitOffset;

      protected override void Start()
      {
         base.Start();
         _ball.OnTargetChanged += OnTargetChanged;
         // Starts hidden with the tutorial text off until the ball targets the player.
         SetVisible(false, 0, 0);
         SetTutorialState(TutorialState.Disabled);
      }

      private void Update()
      {
         if (!_visible)
            return;

         // CheckForDisappear runs first. If it hides the ring, the rest of this frame still runs,
         // and later frames return early.
         CheckForDisappear();
         CheckForFlip();

         float distRatio = GetDistRatioFromPlayer(out bool inRange, out bool inCloseRange);
         // Alpha goes from 0.75 near the player to 1 when far.
         float alphaTarget = Mathf.Lerp(MinAlpha, 1, distRatio);
         UpdateAlpha(alphaTarget);
         UpdateColor(inRange);
         UpdateTutorialState(inCloseRange);
      }

      public void OnTargetChanged(BallTargeting target)
      {
         // Shows with a 0.5 second fade after a 0.5 second delay, and hides instantly otherwise.
         bool show = target == BallTargeting.Player;
         float duration = show ? 0.5f : 0;
         float delay = show ? 0.5f : 0;
         SetVisible(show, duration, delay);

         if (target == BallTargeting.Opponent)
            _gameController.ShowSwingTutorial = false;
      }

      private void SetVisible(bool visible, float duration, float delay)
      {
         _visible = visible;
         float alpha = visible ? 1 : 0;
         SetAlpha(alpha, duration, delay);
         if (visible)
         {
            SetPosition();
         }
         else
         {
            SetTutorialState(TutorialState.Disabled);
         }
      }

      public float GetPositionX() => transform.position.x;

      private void SetPosition()
      {
         // With no trajectory the ring keeps its previous position.
         if (_trajectoryController.CurrentTrajectory == null)
            return;

         Vector3 position = transform.position;
         _ballTargetX = _trajectoryController.CurrentTrajectory.GetXForZ(position.z);
         float ballX = _ballTargetX;
         float playerX = _player.transform.position.x;

         float leftGreenZoneX = ballX - Offset;
         float rightGreenZoneX = ballX + Offset;

         // With Offset 0.5, ball x 1.0 and player x 1.2 put the ring at 1.5 and allow flips. With
         // ball x 2.3, the right side would be 2.8 > 2.6, so the ring goes left to 1.8 and flips
         // are locked.
         Globals.Side desiredSide;
         if (playerX >= _ballTargetX)
         {
            if (rightGreenZoneX > 2.6f)
            {
               desiredSide = Globals.Side.Left;
               _canFlip = false;
            }
            else
            {
               desiredSide = Globals.Side.Right;
               _canFlip = true;
            }
         }
         else
         {
            if (leftGreenZoneX < -2.6f)
            {
               desiredSide = Globals.Side.Right;
               _canFlip = false;
            }
            else
            {
               desiredSide = Globals.Side.Left;
               _canFlip = true;
            }
         }

         ballX = desiredSide == Globals.Side.Right ? rightGreenZoneX : leftGreenZoneX;
         transform.position = new Vector3(ballX, position.y, position.z);
         _ringRenderer.transform.localEulerAngles = new Vector3(-90, 0, desiredSide == Globals.Side.Right ? -90 : 90);
      }

      private void SetAlpha(float alpha, float duration, float delay)
      {
         // Killing running tweens lets a new fade replace an old one. _isFading blocks UpdateAlpha
         // until the feet icon's tween completes. _alpha is set to the target at once, so
         // per-frame fading starts from it.
         _isFading = true;
         _feetIcon.DOKill();
         _teardropSprite.DOKill();
         _alpha = alpha;
         _feetIcon.DOFade(alpha, duration).SetDelay(delay).OnComplete(() => { _isFading = false; });
         _teardropSprite.DOFade(alpha, duration).SetDelay(delay);
         _ringRenderer.material.DOKill();
         _ringRenderer.material.DOFade(alpha * MaterialAlphaMult, duration).SetDelay(delay);
      }

      private float GetDistRatioFromPlayer(out bool inRange, out bool inCloseRange)
      {
         float xPosition = transform.position.x;
         float playerPosition = _player.transform.position.x;
         float dist = Mathf.Abs(xPosition - playerPosition);
         // A distance of 0.35 gives ratio 0, 1.0833 gives 0.5, and 1.5833 or more gives 1. Close
         // range is 70% of the threshold: 0.245, or 0.315 once in range.
         float distFromPlayer = _inRange ? MinDistFromPlayer + RangeStickiness : MinDistFromPlayer;
         inRange = dist <= distFromPlayer;
         inCloseRange = dist <= distFromPlayer * 0.7f;
         return Mathf.Clamp01(dist - 0.23333333f - MinDistFromPlayer);
      }

      private void UpdateAlpha(float alpha)
      {
         if (_isFading)
            return;

         // Moves 0.9 alpha per second, so going from 0.75 to 1 takes about 0.28 seconds.
         float speed = FadeSpeed * Time.deltaTime;
         _alpha = Mathf.MoveTowards(_alpha, alpha, speed);
         Color feetColor = _feetIcon.color;
         feetColor.a = _alpha;
         _feetIcon.color = feetColor;
         Color materialColor = _ringRenderer.material.color;
         materialColor.a = _alpha * MaterialAlphaMult;
         _ringRenderer.material.color = materialColor;
         _teardropSprite.color = materialColor;
      }

      private void UpdateColor(bool inRange)
      {
         // Only a change of range recolors, and the current alpha is kept.
         if (inRange == _inRange)
            return;

         _inRange = inRange;
         Color color = inRange ? _correctColor : _defaultColor;
         color.a = _alpha * MaterialAlphaMult;
         _ringRenderer.material.color = color;
         _teardropSprite.color = color;
      }

      private void CheckForFlip()
      {
         if (!_canFlip)
            return;

         float xPosition = transform.position.x;
         float playerPosition = _player.transform.position.x;
         // Nothing happens while the ring and the player are on the same side of the ball's x.
         if ((xPosition < _ballTargetX && playerPosition < _ballTargetX) ||
             (xPosition > _ballTargetX && playerPosition > _ballTargetX))
         {
            return;
         }

         // When they are more than 0.75 apart on opposite sides, SetPosition picks the player's
         // side again and the ring shows at full alpha without a fade.
         if (Mathf.Abs(playerPosition - xPosition) > FlipDist)
         {
            SetPosition();
            SetVisible(true, 0, 0);
         }
      }

      private void CheckForDisappear()
      {
         if (_ball.transform.position.z <= transform.position.z)
         {
            SetVisible(false, 0.5f, 0.5f);
            return;
         }
      }

      /// <summary>
      /// Runs each frame while visible, so the text switches between Move Here and Swing as the
      /// player moves.
      /// </summary>
      private void UpdateTutorialState(bool inCloseRange)
      {
         if(!_gameController.ShowSwingTutorial)
            return;
         
         if (_ball.transform.position.z < transform.position.z + _tutorialStopBuffer)
         {
            TutorialState newState = inCloseRange ? TutorialState.Swing : TutorialState.MoveHere;
            SetTutorialState(newState);
            _ball.SetBallPaused(true);
            return;
         }
      }

      private void SetTutorialState(TutorialState state)
      {
         _currentState = state;
         bool active = state != TutorialState.Disabled;
         _tutorialText.gameObject.SetActive(active);
         if (!active)
            return;

         string key = state == TutorialState.Swing ? SwingKey : MoveHereKey;
         _tutorialText.Term = key;
         // Move Here text sits over the ring, and Swing text sits over the ball's predicted x.
         float x = state == TutorialState.MoveHere ? transform.position.x : _ballTargetX;
         Vector3 position = _tutorialText.transform.position;
         position.x = x;
         _tutorialText.transform.position = position;
      }

      private enum TutorialState
      {
         Disabled,
         MoveHere,
         Swing
      }
   }
}

/*
 * Moves a ball along a Curvy spline through volleys between player and opponent, handling speed,
 * bounce detection, sounds, trail effects and slow motion. Serve and HitBall ask
 * BallTrajectoryController for a new path, rewind the spline to its start and set its speed.
 * FixedUpdate then reshapes that speed with drag or slow motion, while LateUpdate moves the fake
 * shadow and fires the bounce once the ball passes the trajectory's mid point. Reaching the
 * spline's end counts as a miss, reported through OnBallMissed and OnVolleyComplete before the
 * object is deactivated.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FluffyUnderware.Curvy.Controllers;
using General;
using General.Attributes;
using UnityEngine;
using Random = UnityEngine.Random;
using Globals = General.Globals;

namespace Activity.Pickleball {
  public class Ball : ValvotixMonoBehaviour {
    #region Component references

    [FindInScene] private BallTrajectoryController _trajectoryController;
    [FindInScene] private OpponentController _opponent;
    [FindInScene] private PickleballPlayerController _player;

    #endregion

    [SerializeField] private SplineController _splineController;

    [SerializeField] private Transform _fakeShadow;
    [SerializeField] private TrailRenderer _trailRenderer;

    [SerializeField] private List<AudioClip> _hitSounds = new List<AudioClip>();
    [SerializeField] private List<AudioClip> _bounceSounds = new List<AudioClip>();

    public Action<BallTargeting> OnTargetChanged = _ => { };
    public Action<BallTargeting> OnBallHit = _ => { };
    public Action<BallTargeting> OnBallMissed = _ => { };

    public float DifficultyFactor { get; set; }

    public Trajectory CurrentTrajectory => _trajectoryController.CurrentTrajectory;
    public Vector3 Position => transform.position;
    public int HitsThisVolley { get; private set; }

    #region Serve speed & Speeding up ball

    private const float MinServeSpeed = 3.75f;
    private const float MaxServeSpeed = 7f;
    private const float MaxSpeedMultiplier = 2.1f;
    /// <summary>
    /// Equals MaxServeSpeed times MaxSpeedMultiplier, 7 × 2.1 = 14.7, the top speed at
    /// DifficultyFactor 1, and the upper end of the LastPlayerHitDifficulty scale.
    /// </summary>
    private const float AbsoluteMaxSpeed = 14.699999f; // Max theoretically possible speed (ServeSpeed * MaxMultiplier)

    /// <summary>
    /// DifficultyFactor picks a point between the serve bounds, and Mathf.Lerp clamps it to 0..1;
    /// at 0.5 this gives 5.375 and a MaxSpeed of 11.2875.
    /// </summary>
    private float ServeSpeed => Mathf.Lerp(MinServeSpeed, MaxServeSpeed, DifficultyFactor);
    private float MaxSpeed => ServeSpeed * MaxSpeedMultiplier;

    /// <summary>
    /// Set in HitBall from the speed of the shot that reached the player, mapped onto 0..1 between
    /// MinServeSpeed and AbsoluteMaxSpeed.
    /// </summary>
    public float LastPlayerHitDifficulty { get; private set; } // Used to talk about the ball at the end

    /// <summary>
    /// Base speed from the last serve or hit, before good/super bonuses and drag; each hit builds
    /// on this value, so bonuses and drag never carry into the next hit.
    /// </summary>
    private float _lastHitSpeed;

    private const float MinHitAddedSpeed = 0.05f;
    private const float MaxHitAddedSpeed = 0.2f;

    private float HitAddedSpeed => Mathf.Lerp(MinHitAddedSpeed, MaxHitAddedSpeed, DifficultyFactor);

    #endregion

    #region Drag

    /// <summary>
    /// Floor for the speed set by ApplyDrag and HitBall; the slow-motion path sets speed without
    /// it, so slowed speed can drop below 2.8.
    /// </summary>
    private const float MinSpeed = 2.8f;

    private const float AirDrag = 0.15f;
    private const float GravityFactor = 0.05f;
    /// <summary>
    /// Scales the speed gained while falling, so climbing costs more speed than the same drop gives
    /// back.
    /// </summary>
    private const float DownGravityModifier = 0.35f;

    /// <summary>
    /// Ball height at the previous FixedUpdate, giving the per-step vertical change that drives the
    /// gravity term.
    /// </summary>
    private float _lastBallY;

    #endregion

    #region Shadow

    private const float MaxShadowSize = 0.1f;
    private const float MinShadowSize = 0.05f;

    private const float ShadowGroundOffset = 0.0001f;
    private const float ShadowMaxHeightSize = 2f;

    #endregion

    #region Markers / Arrows

    [SerializeField] private BallBounceMarker _bounceMarkerPrefab;

    private BallBounceMarker _currentMarker;

    #endregion

    #region Sounds

    /// <summary>
    /// Guards CheckForBounce so each path bounces, plays a sound and drops a marker at most once;
    /// cleared on serve and hit.
    /// </summary>
    private bool _hasBounced;

    [GetComponent] private AudioSource _audioSource;
    [SerializeField] private AudioClip _superHitSound;

    #endregion

    #region Good hits

    private const float GoodHitSpeedBonus = 0.5f;
    private const float SuperHitSpeedBonus = 1.5f;

    [SerializeField] private Material _defaultTrailMat;
    [SerializeField] private Material _goodTrailMat;
    [SerializeField] private Material _superTrailMat;

    [SerializeField] private ParticleSystem _superHitParticles;

    #endregion

    #region Slowmo
    private bool _inSlowMo;
    
    private const float SlowMoFactor = 0.35f;
    /// <summary>
    /// Fraction of the pre-slow-motion speed kept at full slow motion; SetSlowAmount replaces the
    /// default 0.35.
    /// </summary>
    private float _currentSlowmo = SlowMoFactor;
    
    /// <summary>
    /// Spline speed captured when slow motion starts; both the slowed speed and the recovery
    /// afterwards are measured from it.
    /// </summary>
    private float _speedBeforeSlowMo;
    private const float SlowMoStartZ = 0.2f;
    private const float SlowMoFullZ = 0.65f;
    /// <summary>
    /// Recovery closes 2 × the pre-slow speed per second, so any gap is closed within half a
    /// second.
    /// </summary>
    private const float AfterSlowAccelFactor = 2f;

    #endregion

    public void SetSlowAmount(float slowFactor) {
      _currentSlowmo = slowFactor;
    }

    /// <summary>
    /// Counts hits made toward the opponent, which are the player's returns; reported through
    /// OnVolleyComplete.
    /// </summary>
    private int _playerHitsThisVolley;
    public Action<int, BallTargeting> OnVolleyComplete;

    public BallTargeting CurrentTarget { get; private set; }

    public bool Paused { get; private set; }
    /// <summary>
    /// Spline speed saved by SetBallPaused and restored on unpause.
    /// </summary>
    private float _pausedSpeed;

    protected override void Start() {
      base.Start();

      // The spline reaching its end means the ball was not returned in time.
      _splineController.OnEndReached.AddListener(BallMissed);

      // Deactivating the GameObject stops FixedUpdate and LateUpdate until Serve reactivates it.
      SetBallInPlay(false);
    }

    public void Serve(Vector3 servePosition) {
      _inSlowMo = false;
      HitsThisVolley = 0;
      _playerHitsThisVolley = 0;

      CurrentTarget = BallTargeting.Player;

      // Resets the trail material and _lastHitType to Normal; the speed it subtracts is
      // overwritten below.
      SetSuperHitActive(false);

      // The target side is opposite the sign of the serve's x; accuracy and lob of 0.5 put the
      // landing halfway to the edge and the peaks halfway between their height bounds.
      Globals.Side targetSide = servePosition.x > 0 ? Globals.Side.Left : Globals.Side.Right;

      _trajectoryController.CalculateTrajectory(servePosition, CurrentTarget, targetSide,
        0.5f, 0.5f);

      // Rewinds the controller to the start of the freshly rebuilt spline.
      _splineController.Position = 0f;

      float speed = ServeSpeed;

      _splineController.Speed = speed;
      _lastHitSpeed = speed; // Needed so other speed changes are based on current speed not evened out speed from SetHitActive

      SetBallInPlay(true);

      _hasBounced = false;

      PlayHitSound(false);

      // Seeds the height history so the first drag step doesn't see a jump from the previous
      // volley's last height.
      _lastBallY = transform.position.y;

      OnTargetChanged(CurrentTarget);
    }

    public void HitBall(float accuracy, float lobAmnt, HitType hitType) {
      // Unpausing first restores the saved speed, which the new hit speed then replaces.
      SetBallPaused(false);
      
      _inSlowMo = false;
      HitsThisVolley++;

      // Undoes only the active bonus, restoring the default trail and Normal state; its speed
      // change is discarded when Speed is set below.
      if (_lastHitType == HitType.Super) {
        SetSuperHitActive(false);
      } else if (_lastHitType == HitType.Good) {
        SetGoodHitActive(false);
      }

      // Recorded only when the incoming shot was aimed at the player; e.g. a base speed of 9.2
      // maps to (9.2 − 3.75) / 10.95 ≈ 0.5.
      if (CurrentTarget == BallTargeting.Player) {
        LastPlayerHitDifficulty = Mathf.InverseLerp(MinServeSpeed, AbsoluteMaxSpeed, _lastHitSpeed);
      }

      // Each hit adds 0.05–0.2 to the last base speed, capped at MaxSpeed; at DifficultyFactor 0.5
      // a base of 5.375 becomes 5.5. Bonuses are applied after _lastHitSpeed is stored, so they
      // never compound.
      float speed = Mathf.Clamp(_lastHitSpeed + HitAddedSpeed, MinSpeed, MaxSpeed);
      _splineController.Speed = speed;
      _lastHitSpeed = speed;

      if (hitType == HitType.Super) {
        SetSuperHitActive(true);
      } else if (hitType == HitType.Good) {
        SetGoodHitActive(true);
      }

      CurrentTarget = CurrentTarget == BallTargeting.Player ? BallTargeting.Opponent : BallTargeting.Player;

      Vector3 targetPos = CurrentTarget == BallTargeting.Opponent
        ? _opponent.transform.position
        : _player.transform.position;

      Globals.Side targetSide;
      if (CurrentTarget == BallTargeting.Player) {
        bool shouldHitIn;

        // Within 1 unit of the centre line, the side labelled hit in is chosen with probability 1
        // − (0.5 + |x| / 2), e.g. 30% at |x| = 0.4; farther out, only 5% of the time.
        float xPos = Mathf.Abs(targetPos.x);

        if (xPos < 1) {
          float chance = 0.5f + xPos / 2f;
          shouldHitIn = Random.Range(0f, 1f) > chance;
        }
        else {
          shouldHitIn = Random.Range(0f, 1f) < 0.05f;
        }

        if (shouldHitIn) {
          targetSide = targetPos.x > 0 ? Globals.Side.Right : Globals.Side.Left; // Hit in
        }
        else {
          targetSide = targetPos.x > 0 ? Globals.Side.Left : Globals.Side.Right; // Hit out
        }
      }
      else {
        targetSide = targetPos.x > 0 ? Globals.Side.Left : Globals.Side.Right; // Hit opponent to their side
        // Counted here because the target just switched to Opponent, meaning the player made this
        // hit.
        _playerHitsThisVolley++;
      }

      // The new path starts at the ball's current position, so it joins the old one at the point
      // of contact.
      _trajectoryController.CalculateTrajectory(transform.position,
        CurrentTarget, targetSide,
        accuracy, lobAmnt);

      _splineController.Position = 0;

      PlayHitSound(superHit: hitType == HitType.Super);

      _hasBounced = false;

      RemoveMarker();
      OnTargetChanged(CurrentTarget);
      OnBallHit(CurrentTarget);
    }

    private void BallMissed(CurvySplineMoveEventArgs args) {
      OnBallMissed(CurrentTarget);
      // Passes the side opposite CurrentTarget, the one that made the last hit, together with the
      // player's hit count.
      OnVolleyComplete(_playerHitsThisVolley, CurrentTarget == BallTargeting.Opponent
        ? BallTargeting.Player
        : BallTargeting.Opponent);
      SetBallInPlay(false);

      RemoveMarker();
    }

    #region Frame updates

    private void FixedUpdate() {
      ApplyDrag();
    }

    private void LateUpdate() {
      UpdateShadow();
      CheckForBounce();
    }

    private void ApplyDrag() {
      if (Paused) {
        return;
      }

      float speed = _splineController.Speed;

      // Air drag of 0.15 per second; it is discarded if the slow-motion branch below returns.
      speed -= AirDrag * Time.deltaTime;

      Vector3 pos = transform.position;
      float ballY = pos.y;

      // Positive while rising. The history is updated before the slow-motion return so it stays
      // exactly one step old.
      float diff = ballY - _lastBallY;
      _lastBallY = ballY;

      // Once the ball is less than SlowMoStartZ in front of the player, slow motion owns the speed
      // and drag is skipped for this step.
      if (CurrentTarget == BallTargeting.Player && pos.z < _player.transform.position.z + SlowMoStartZ) {
        UpdateSlowMo();
        return;
      }

      // Rising 0.02 in a step costs 0.001 speed; falling 0.02 gives back only 0.00035 because of
      // DownGravityModifier.
      float speedDiff = diff * GravityFactor;

      if (diff < 0) {
        speedDiff *= DownGravityModifier;
      }

      speed -= speedDiff;

      // Only a lower bound, so speed can still grow here.
      speed = Mathf.Clamp(speed, MinSpeed, float.PositiveInfinity);

      _splineController.Speed = speed;
    }

    private void UpdateShadow() {
      Vector3 pos = transform.position;
      float ballY = pos.y;
      pos.y = ShadowGroundOffset;

      _fakeShadow.position = pos;

      // Scale shadow as the ball gets higher
      float size01 = Mathf.Clamp(ballY, 0f, ShadowMaxHeightSize) / 2f;
      // A ball at height 1 gives size01 0.5 and scale 0.075; heights of 2 or more give the full
      // 0.1, and 0 or below the minimum 0.05.
      float scale = Mathf.Lerp(MinShadowSize, MaxShadowSize, size01);
      _fakeShadow.localScale = Vector3.one * scale;

      // Lock rotation (show toppr)
      _fakeShadow.eulerAngles = new Vector3(90, 0, 0);
    }

    #endregion

    public void SetBallInPlay(bool inPlay) {
      gameObject.SetActive(inPlay);
    }

    #region SlowMo

    private void UpdateSlowMo() {
      // Slow motion starts once, when the swing controller reports the ball near the intercept but
      // not yet behind the hit zone; the speed at that moment becomes the reference.
      if (!_inSlowMo && _player.SwingController.GetIsNearBallIntercept() &&
          !_player.SwingController.GetIsBallBehindHitZone()) {
        _inSlowMo = true;
        _speedBeforeSlowMo = _splineController.Speed;
      }

      if (_inSlowMo) {
        float z = transform.position.z;
        float playerZ = _player.transform.position.z;
        float slowSpeed = _speedBeforeSlowMo * _currentSlowmo;

        // The ramp length is SlowMoFullZ − SlowMoStartZ = 0.45. With the ball 0.1 in front of the
        // player, dist is 0.3 and lerp01 ≈ 0.33, so a speed of 6 falls to about 4.7 at factor
        // 0.35; at 0.2 behind the player lerp01 reaches 1.
        float dist = z - playerZ + SlowMoStartZ;
        float lerp01 = 1f - Mathf.Clamp01(dist / (SlowMoFullZ - SlowMoStartZ));

        float s = Mathf.Lerp(_speedBeforeSlowMo, slowSpeed, lerp01);

        _splineController.Speed = s;

        // Once the ball is behind the hit zone, later steps take the else branch and accelerate
        // back.
        if (_player.SwingController.GetIsBallBehindHitZone()) {
          _inSlowMo = false;
        }
      }
      else {
        float s = _splineController.Speed;
        // Uses fixedDeltaTime because this runs from FixedUpdate.
        float sChange = AfterSlowAccelFactor * _speedBeforeSlowMo * Time.fixedDeltaTime;
        s = Mathf.MoveTowards(s, _speedBeforeSlowMo, sChange);
        _splineController.Speed = s;
      }
    }

    #endregion

    /// <summary>
    /// The bounce is inferred, not detected: it fires once the ball's z passes the mid control
    /// point in its travel direction, which is decreasing z toward the player and increasing z
    /// toward the opponent.
    /// </summary>
    private void CheckForBounce() {
      if (_hasBounced) {
        return;
      }

      Trajectory trajectory = _trajectoryController.CurrentTrajectory;

      // Null before the first trajectory is calculated.
      if (trajectory == null) {
        return;
      }

      // Test each side separately

      if (trajectory.Target == BallTargeting.Player && transform.position.z <= trajectory.MidPos.z) {
        // Check if we have gone past the bounce point, if so have bounced
        Bounce();
      }
      else if (trajectory.Target == BallTargeting.Opponent && transform.position.z >= trajectory.MidPos.z) {
        Bounce();
      }
    }

    private void Bounce() {
      _hasBounced = true;

      // Picks a random clip, so _bounceSounds needs at least one entry.
      _audioSource.PlayOneShot(_bounceSounds[Random.Range(0, _bounceSounds.Count)]);

      // The marker object stands on its own and is faded by RemoveMarker on the next hit or miss.
      _currentMarker = Instantiate(_bounceMarkerPrefab);

      Vector3 markerPos = transform.position;
      markerPos.y = .001f; // Slight offset to avoid z fighting
      _currentMarker.transform.position = markerPos;
    }

    /// <summary>
    /// Clearing the reference keeps a second call from fading the same marker again.
    /// </summary>
    private void RemoveMarker() {
      if (_currentMarker == null) {
        return;
      }

      _currentMarker.FadeOut();
      _currentMarker = null;
    }

    #region Audio

    private void PlayHitSound(bool superHit) {
      if (superHit) {
        _audioSource.PlayOneShot(_superHitSound);
      }
      else {
        // Normal hits need at least one entry in _hitSounds.
        _audioSource.PlayOneShot(_hitSounds[Random.Range(0, _hitSounds.Count)]);
      }
    }

    #endregion

    #region Good/Super hits

    /// <summary>
    /// The bonus currently applied, so HitBall can undo exactly that one before applying a new one.
    /// </summary>
    private HitType _lastHitType;

    /// <summary>
    /// Adds or removes 1.5 speed on top of the base speed and swaps the trail; deactivating sets
    /// Normal whatever the prior state.
    /// </summary>
    private void SetSuperHitActive(bool active) {
      if (active) {
        _splineController.Speed += SuperHitSpeedBonus;
        _trailRenderer.material = _superTrailMat;

        _lastHitType = HitType.Super;

        _superHitParticles.transform.localEulerAngles = Vector3.zero;
        _superHitParticles.Play();
      }
      else {
        _splineController.Speed -= SuperHitSpeedBonus;
        _trailRenderer.material = _defaultTrailMat;

        _lastHitType = HitType.Normal;
      }
    }

    /// <summary>
    /// Good-hit counterpart, adding or removing 0.5 speed.
    /// </summary>
    private void SetGoodHitActive(bool active) {
      if (active) {
        _splineController.Speed += GoodHitSpeedBonus;
        _trailRenderer.material = _goodTrailMat;

        _lastHitType = HitType.Good;
      }
      else {
        _splineController.Speed -= GoodHitSpeedBonus;
        _trailRenderer.material = _defaultTrailMat;

        _lastHitType = HitType.Normal;
      }
    }

    #endregion

    #region Debug

    public void SetBallPaused(bool paused) {
      // Returning early on a repeat call keeps a second pause from overwriting the saved speed
      // with 0.
      if (Paused == paused) {
        return;
      }

      Paused = paused;

      if (paused) {
        _pausedSpeed = _splineController.Speed;
        _splineController.Speed = 0;
      }
      else {
        _splineController.Speed = _pausedSpeed;
      }
    }

    /// <summary>
    /// Divides the straight-line distance to the intercept point by the current spline speed; e.g.
    /// 3 units at speed 6 gives 0.5 seconds. A trajectory must already exist.
    /// </summary>
    public TimeSpan EstimateTimeToIntercept() {
      return TimeSpan.FromSeconds(Vector3.Distance(transform.position, CurrentTrajectory.InterceptPoint) /
                                  _splineController.Speed);
    }

    private void OnDrawGizmos() {
      if (!Application.isPlaying) {
        return;
      }

      Gizmos.color = new Color(1, 1, 0, 0.75f);

      if (CurrentTrajectory == null) {
        return;
      }

      Gizmos.DrawSphere(CurrentTrajectory.InterceptPoint, MaxShadowSize);
    }

    #endregion
  }
}

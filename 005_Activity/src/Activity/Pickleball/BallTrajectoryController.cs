/*
 * Builds the ball's flight path by placing five Curvy spline control points: start at the hitter,
 * a first peak, a ground bounce point, a second peak, and an end point 7.6 units from the court
 * centre toward the target. The landing x comes from the target side and accuracy, the peak
 * heights from the lob factor, and the bounce point's handles are tilted toward the peaks to shape
 * the two arcs. Each result is kept as a Trajectory holding the key points, the horizontal
 * direction and the intercept point at the receiver's z, and is announced through
 * OnTrajectoryChanged.
 */
using FluffyUnderware.Curvy;
using General;
using JetBrains.Annotations;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Pickleball {
  /// <summary>
  /// Data for one path; MidPos is the bounce point and VectorDir the flattened unit direction from
  /// start to end, on which the mid point also lies.
  /// </summary>
  public class Trajectory {
    public BallTargeting Target;

    public Vector3 StartPos;
    public Vector3 MidPos;
    public Vector3 EndPos;

    public Vector3 VectorDir; // Vector of (Start-->Mid)
    
    public Vector3 InterceptPoint { get; private set; }

    /// <summary>
    /// The intercept height is fixed at 1, and x comes from the path's straight line on the ground
    /// plane.
    /// </summary>
    public void CalculateInterceptPoint(float targetZ) {
      InterceptPoint = new Vector3(GetXForZ(targetZ), 1, targetZ);
    }

    /// <summary>
    /// Follows the line through StartPos along VectorDir; e.g. a start at x 0, z 0 with direction
    /// (0.6, 0, 0.8) gives x = 0.75 at z = 1.
    /// </summary>
    public float GetXForZ(float z) {
      return StartPos.x + ((VectorDir.x / VectorDir.z) * (z - StartPos.z));
    }
  }

  public class BallTrajectoryController : MonoBehaviour {
    private PickleballPlayerController _player;
    private OpponentController _opponent;

    [SerializeField] private Ball _ball;

    [SerializeField] private CurvySplineSegment _startPoint;
    [SerializeField] private CurvySplineSegment _midPoint;
    [SerializeField] private CurvySplineSegment _endPoint;

    [SerializeField] private CurvySplineSegment _peak1Point;
    [SerializeField] private CurvySplineSegment _peak2Point;

    /// <summary>
    /// Used only for shots at the player when IsSlowAvatarMode is set; otherwise the wider opponent
    /// limits apply to both directions.
    /// </summary>
    private const float PlayerMaxTargetXInside = 1.386f; // Max X dist from the target on the inside
    private const float PlayerMaxTargetXOutside = 2.3f; // Max X dist from the target on the outside

    private const float OpponentMaxTargetXInside = 3.08f;
    private const float OpponentMaxTargetXOutside = 4f;

    private const float EndTargetZ = 7.6f;
    private const float GroundPlaneY = 0.065f; // So the ball isn't in the ground

    /// <summary>
    /// Multiplied by the direction and used as an absolute z, so the bounce lands at z ±2.25 to
    /// ±2.6.
    /// </summary>
    private const float MinMidPoint = 2.25f; // Min z dist from start point
    private const float MaxMidPoint = 2.6f; // Max z dist from start point

    private const float MinFirstHeight = 1.4f; // Min height of peak 1
    private const float MaxFirstHeight = 2.5f; // Max height of peak 1
    private const float MinSecondHeight = 1f; // Min height of peak 2
    private const float MaxSecondHeight = 1.2f; // Max height of peak 2

    private const float MidPointHandleLength = 0.692f;
    private const float EndPointHandleLength = 0.5f;

    private const float HandleHeightRatio = 0.5f; // How much of the height should the y pos of the handle be?

    [CanBeNull] public Trajectory CurrentTrajectory { get; private set; }

    public bool IsSlowAvatarMode { get; set; }

    public System.Action<Trajectory> OnTrajectoryChanged = _ => { };

    private void Start() {
      _player = FindAnyObjectByType<PickleballPlayerController>();
      _opponent = FindAnyObjectByType<OpponentController>();
    }

    public void CalculateTrajectory(Vector3 originPoint, BallTargeting targeting, Globals.Side targetSide,
      float accuracyToEdge,
      float lobFactor) {
      // Shots at the player travel toward negative z.
      int direction = targeting == BallTargeting.Player ? -1 : 1;

      _startPoint.transform.position = originPoint;

      float maxTargetX;
      float maxOutsideTargetX;

      if (targeting == BallTargeting.Player) {
        maxTargetX = IsSlowAvatarMode ? PlayerMaxTargetXInside : OpponentMaxTargetXInside;
        maxOutsideTargetX = IsSlowAvatarMode ? PlayerMaxTargetXOutside : OpponentMaxTargetXOutside;
      }
      else {
        maxTargetX = OpponentMaxTargetXInside;
        maxOutsideTargetX = OpponentMaxTargetXOutside;
      }

      var targetXInside = maxTargetX;
      if (targetSide == Globals.Side.Left) {
        targetXInside *= -1;
      }

      // posRatio is 0 when the origin sits at the target edge, 0.5 at the centre and 1 at the far
      // edge, and Mathf.Lerp clamps it, so the limit widens for cross-court shots. E.g. from x 0
      // toward Right with 3.08/4 limits: 0.5 gives 3.54, then 1.77 at accuracy 0.5.
      var posRatio = (originPoint.x - targetXInside) / (targetXInside * -2); // If shooting long then position on ourself

      targetXInside = Mathf.Lerp(maxTargetX, maxOutsideTargetX, posRatio);

      float targetX = targetXInside * accuracyToEdge;

      if (targetSide == Globals.Side.Left) {
        targetX *= -1;
      }

      Vector3 endPos = new Vector3(targetX, GroundPlaneY, EndTargetZ * direction);
      _endPoint.transform.position = endPos;

      Vector3 vectorDir = endPos - originPoint;
      // Flattened so GetXForZ and the handles work on the ground plane.
      vectorDir.y = 0;
      vectorDir = vectorDir.normalized;

      CurrentTrajectory = new Trajectory {
        Target = targeting,

        StartPos = originPoint,
        EndPos = endPos,

        VectorDir = vectorDir
      };

      // Placing the bounce point on the start-to-end line keeps the path straight when seen from
      // above.
      float midZ = Random.Range(MinMidPoint, MaxMidPoint) * direction;

      float midX = CurrentTrajectory.GetXForZ(midZ);

      Vector3 midPos = new Vector3(midX, GroundPlaneY, midZ);
      _midPoint.transform.position = midPos;

      CurrentTrajectory.MidPos = midPos;

      Vector3 peakPos1 = Vector3.Lerp(originPoint, midPos, 0.5f); // Half way between start and mid
      // A lob of 0.5 gives peaks at heights 1.95 and 1.1.
      peakPos1.y = Mathf.Lerp(MinFirstHeight, MaxFirstHeight, lobFactor);
      _peak1Point.transform.position = peakPos1;

      Vector3 peakPos2 = Vector3.Lerp(midPos, endPos, 0.5f);
      peakPos2.y = Mathf.Lerp(MinSecondHeight, MaxSecondHeight, lobFactor);
      _peak2Point.transform.position = peakPos2;

      Vector3 midPosHandle = vectorDir * MidPointHandleLength;
      Vector3 midInvertedPosHandle = midPosHandle;
      midInvertedPosHandle *= -1;

      // The incoming handle points back toward the start and rises half the first peak's height
      // above ground, e.g. (1.95 − 0.065) × 0.5 ≈ 0.94; the outgoing handle does the same toward
      // the second peak.
      midInvertedPosHandle.y = (peakPos1.y - GroundPlaneY) * HandleHeightRatio;
      midPosHandle.y = (peakPos2.y - GroundPlaneY) * HandleHeightRatio;

      _midPoint.HandleIn = midInvertedPosHandle;
      _midPoint.HandleOut = midPosHandle;

      // Points back toward the mid point, lifting the curve into the second peak.
      Vector3 endPosHandle = -vectorDir * EndPointHandleLength;
      endPosHandle.y = (peakPos2.y - GroundPlaneY) * HandleHeightRatio;
      _endPoint.HandleIn = endPosHandle;

      // The intercept is taken at the receiver's current z.
      var playerTargetPos = targeting == BallTargeting.Player ? _player.transform.position : _opponent.transform.position;
      CurrentTrajectory.CalculateInterceptPoint(playerTargetPos.z);

      OnTrajectoryChanged(CurrentTrajectory);
    }
  }
}

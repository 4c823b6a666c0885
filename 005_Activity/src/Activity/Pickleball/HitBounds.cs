/*
 * Tracks whether the ball is inside a hit zone defined by four offsets from a swing position,
 * reporting changes as Entering or Leaving for one update each. The side test uses the x of the
 * trajectory's intercept point, while the depth test uses the ball's live z.
 */
using UnityEngine;

namespace Activity.Pickleball {
  public class HitBounds {
    public float OuterSideLimit { get; }
    public float InnerSideLimit { get; }
    
    public float ForwardLimit { get; }
    public float BackwardLimit { get; }

    public BallTriggerState BallTriggerState { get; private set; } = BallTriggerState.Outside;

    public HitBounds(float outerSideLimit, float innerSideLimit, float forwardLimit, float backwardLimit) {
      OuterSideLimit = outerSideLimit;
      InnerSideLimit = innerSideLimit;

      ForwardLimit = forwardLimit;
      BackwardLimit = backwardLimit;
    }
    
    public void UpdateBallTriggerState(Vector3 swingPosition, Ball ball) {
      
      Trajectory t = ball.CurrentTrajectory;
      if (t == null) {
        BallTriggerState = BallTriggerState.Outside;
        return;
      }
      
      Vector3 offset = t.InterceptPoint;
      // Limits may come in either order; e.g. outer 0.8 and inner −0.3 around a swing at x 0.5
      // accept intercept x from 0.2 to 1.3.
      float lowerX = OuterSideLimit > InnerSideLimit ? InnerSideLimit : OuterSideLimit;
      float upperX = OuterSideLimit > InnerSideLimit ? OuterSideLimit : InnerSideLimit;

      bool yInXBounds = offset.x >= swingPosition.x + lowerX && offset.x <= swingPosition.x + upperX;
      
      float lower = ForwardLimit > BackwardLimit ? BackwardLimit : ForwardLimit;
      float upper = ForwardLimit > BackwardLimit ? ForwardLimit : BackwardLimit;

      float bZ = ball.transform.position.z;
      bool yInZBounds = bZ <= swingPosition.z + upper && bZ >= swingPosition.z + lower; // Only count before the arm so easier to miss

      bool wasInside = BallTriggerState is BallTriggerState.Inside or BallTriggerState.Entering;
      bool inBounds = yInXBounds && yInZBounds;
      
      // After Leaving, another out-of-bounds update gives Outside, and a return to bounds gives
      // Entering.
      if (wasInside && !inBounds) {
        BallTriggerState = BallTriggerState.Leaving;
        return;
      }
      
      if (!wasInside && inBounds) {
        BallTriggerState = BallTriggerState.Entering;
        return;
      }
      
      BallTriggerState = inBounds ? BallTriggerState.Inside : BallTriggerState.Outside;
    }
  }
}

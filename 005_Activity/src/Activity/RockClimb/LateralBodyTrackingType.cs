/*
 * Picks the rock-climb lateral tracking source: hips, shoulders, or both combined.
 */
namespace Activity.RockClimb {
   public enum LateralBodyTrackingType {
      HipPriority, ShoulderOnly, HipShoulderAverage, HipShoulderWeighted
   }
}

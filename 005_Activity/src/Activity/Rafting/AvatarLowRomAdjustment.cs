using General.Globals;
using UnityEngine;

namespace Activity.Rafting
{
    /// <summary>
    /// Provide position adjustment to motion controlled arm avatar when player has "low range of motion",
    /// meaning they have little ability or no ability to move their arms to the side.
    /// </summary>
    public class AvatarLowRomAdjustment : MonoBehaviour
    {
        [SerializeField] private AnimationCurve _adjustmentCurveY;
        [SerializeField] private AnimationCurve _adjustmentCurveX;

        /// <summary>
        /// Lifts and pulls in the hand as it drops below a raised shoulder line. Curves are sampled
        /// at 0 at that line and 1 at 3 units below it.
        /// </summary>
        public Vector3 GetLowRomAdjustedValue(Side side ,Vector3 handPos, Vector3 shoulderPos)
        {
            // The reference line sits 0.65 units above the shoulder.
            shoulderPos.y += .65f;
            
            // Get how much the hand has traveled below shoulder level, which will be called the DropHeight 
            float heightBelowShoulder = handPos.y - shoulderPos.y;
            
            // Clamp the value to always be negative so that whenever the hand surpasses the shoulder level,
            // the hand will act as though it is never above the shoulder
            heightBelowShoulder = Mathf.Clamp(heightBelowShoulder, -3, 0);
            
            // Get both the hand position and the accompanying rebalanced position using
            // the percentage value of heightBelowShoulder traveled
            float yAdjustementPercent = _adjustmentCurveY.Evaluate(heightBelowShoulder / -3);
            // Adds up to 1.5 units of lift. For example, a curve value of 0.5 lifts the hand by
            // 0.75.
            float additionalYOffset = yAdjustementPercent * 1.5f;
            handPos.y += additionalYOffset;

            // Using the percentage value of height below reached, calculate lagged stretch x position towards where the avatar's shoulder is
            float xAdjustementPercent = _adjustmentCurveX.Evaluate(heightBelowShoulder / -3) * 1.25f;
            // The X shift is up to 1.25 times the curve value, mirrored for the left side.
            if (side == Side.Left)
            {
                xAdjustementPercent *= -1;
            }

            handPos.x += xAdjustementPercent;

            return handPos;
        }
    }
}

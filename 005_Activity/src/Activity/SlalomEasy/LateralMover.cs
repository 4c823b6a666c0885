/*
 * Sets its local X to the weight-shift ratio times a movement factor and zeroes local Y and Z, so
 * 0.5 × 4 puts it 2 units sideways.
 */
using General;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class LateralMover : ValvotixMonoBehaviour
    {
        public void UpdateLateralPosition(float weightShiftRatio, float playerMovementFactor)
        {
            var moveAmt = weightShiftRatio * playerMovementFactor;
            transform.localPosition = new Vector3(moveAmt, 0f, 0f);
        }
    }
}

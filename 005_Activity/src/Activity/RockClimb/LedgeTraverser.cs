using General;
using General.Globals;
using General.Utilities;
using UnityEngine;

namespace Activity.RockClimb
{
    /// <summary>
    /// Base traverser with no movement: the player stays where they are and never changes ledge.
    /// </summary>
    public class LedgeTraverser : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Find the target world position of player along the ledge
        /// </summary>
        /// <param name="CurrentLedge"></param>
        /// <param name="bodyCenter"></param>
        /// <param name="remapDelegate"></param>
        /// <returns></returns>
        public virtual Vector3 TraverseWithinLedge(Ledge CurrentLedge, Vector2 bodyCenter,
            GameMath.RemapDelegate remapDelegate)
        {
            return transform.position;
        }

        /// <summary>
        /// Find the ledge the player should move onto from the current ledge
        /// </summary>
        /// <param name="CurrentLedge"></param>
        /// <param name="xDelta"></param>
        /// <returns></returns>
        public virtual Ledge TraverseBetweenLedges(Ledge CurrentLedge, float xDelta)
        {
            // Null means stay on the current ledge; callers must handle it.
            return null;
        }

        public virtual Ledge GetClosestLedgeToPoint(Vector3 pos)
        {
            // Subclasses decide what counts as closest; this base never finds a ledge.
            return null;
        }
    }
}

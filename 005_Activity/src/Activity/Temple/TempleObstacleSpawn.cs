/*
 * Draws a small cyan editor gizmo marking an obstacle spawn point; it has no runtime behaviour.
 */
using UnityEngine;

namespace Activity.Temple
{
    public class TempleObstacleSpawn : MonoBehaviour
    {
        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(0.0f, 1.0f, 1.0f, 0.9f);
            Gizmos.DrawSphere(transform.position, 0.2f);
        }
    }
}

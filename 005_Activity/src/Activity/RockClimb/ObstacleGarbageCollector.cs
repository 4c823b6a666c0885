using General.Attributes;
using UnityEngine;

namespace Activity.RockClimb
{
    /// <summary>
    /// GameObject that finds and collects (destroys) falling rocks and other falling objects after they've fallen.
    /// Obstacles are collected through colliding with this collector.
    /// </summary>
    public class ObstacleGarbageCollector : MonoBehaviour
    {
        /// <summary>
        /// Any trigger that enters and carries a FallingRock is removed. Other colliders are
        /// ignored.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            FallingRock iObstacle = other.GetComponent<FallingRock>();
            if (iObstacle != null)
            {
                Debug.Log("Collected iObstacle: " + iObstacle);
                iObstacle.DestroyObstacle();
            }
        }
    }
}

/*
 * Spawns one obstacle at its own transform. The parent DodgeObstacleRandomizer decides between
 * rock and tree, and trees also get a random height scale. The new obstacle is handed to the
 * DodgeSuccessTrigger, which reads its hit state to judge the dodge.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class DodgeObstacle : MonoBehaviour
    {
        [SerializeField]
        private Obstacle _rockPrefab;
        [SerializeField]
        private Obstacle _treePrefab;
        [SerializeField]
        private DodgeSuccessTrigger _successTrigger;
        public void SpawnObstacle()
        {
            var randomizer = GetComponentInParent<DodgeObstacleRandomizer>();
            // Without a DodgeObstacleRandomizer among the parents, nothing spawns and this
            // component stays enabled.
            if (!randomizer)
            {
                return;
            }
            Obstacle obstacleObj = null;
            switch (randomizer.Type)
            {
                case DodgeObstacleType.Rock:
                    obstacleObj = Instantiate(_rockPrefab, transform);
                    break;
                case DodgeObstacleType.Tree:
                    obstacleObj = Instantiate(_treePrefab, transform);
                    //Pick random scale between min and max
                    obstacleObj.transform.localScale = randomizer.GetTreeScale();
                    break;
            }
            // The trigger keeps this reference and checks the obstacle's CanBeHit when the player
            // passes through it.
            _successTrigger.SetAttachedObstacle(obstacleObj);
            enabled = false;
        }
        private void OnDrawGizmos()
        {
            // Draws a 0.75-radius, semi-transparent yellow sphere in the editor to mark the spawn
            // point.
            Gizmos.color = new Color(1, 0.92f, 0.016f, 0.75F);
            Gizmos.DrawSphere(transform.position, 0.75f);
        }
    }
}

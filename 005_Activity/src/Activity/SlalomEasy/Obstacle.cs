/*
 * Holds an obstacle's hit state and can pick one random child mesh on Awake, destroying the rest.
 * DisableHit and Reset toggle CanBeHit, which DodgeSuccessTrigger reads to judge a dodge.
 * ReportObstacleHit forwards a hit to the linked Reward as a miss or failure.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class Obstacle : MonoBehaviour
    {
        [Tooltip("If you want this obstacle to pick a random mesh from its children, reference them here.\nOtherwise leave blank.")]
        [SerializeField]
        private GameObject[] _potentialObstacles;
        [SerializeField]
        private bool _randomizeYRotation;
        [SerializeField]
        private Reward _connectedReward;
        public bool CanBeHit { get; private set; }
        private void Awake()
        {
            CanBeHit = true;
            // With zero or one candidate and random rotation on, the whole obstacle is yawed
            // instead of a child mesh.
            if (_potentialObstacles.Length <= 1 && _randomizeYRotation)
            {
                // Integer Random.Range excludes its maximum, so the yaw is a whole degree from 0
                // to 359.
                transform.localEulerAngles = new Vector3(0f, Random.Range(0, 360), 0f);
                return;
            }
            // With three candidates, randMesh is 0, 1 or 2 and the other two are destroyed. With
            // none, the loop does not run.
            var randMesh = Random.Range(0, _potentialObstacles.Length);
            for (var i = 0; i < _potentialObstacles.Length; i++)
            {
                if (i != randMesh)
                {
                    Destroy(_potentialObstacles[i]);
                    continue;
                }
                if (_randomizeYRotation)
                {
                    _potentialObstacles[i].transform.localEulerAngles = new Vector3(0f, Random.Range(0, 360), 0f);
                }
            }
        }
        public void DisableHit()
        {
            CanBeHit = false;
        }
        public virtual void Reset()
        {
            CanBeHit = true;
        }
        public void ReportObstacleHit()
        {
            // Without a linked reward, the hit is not reported anywhere, and CanBeHit is not
            // changed here either.
            if (_connectedReward == null)
            {
                return;
            }
            _connectedReward.ReportMissOrFailure();
        }
    }
}

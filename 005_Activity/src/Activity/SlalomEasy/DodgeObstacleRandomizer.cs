/*
 * Decides once whether the dodge obstacles under it are rocks or trees, weighted by _treesChance,
 * and supplies random tree height scales. The type is drawn lazily on the first read of Type and
 * then cached, so every DodgeObstacle under the same parent gets the same type.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class DodgeObstacleRandomizer : MonoBehaviour
    {
        [Range(0f, 1f)]
        [SerializeField]
        private float _treesChance = 0.5f;
        [SerializeField]
        private float _minYTreeScale = 0.5f;
        [SerializeField]
        private float _maxYTreeScale = 1f;
        private DodgeObstacleType _obstacleType;
        private bool _hasObstacleType;
        public DodgeObstacleType Type
        {
            get
            {
                if (!_hasObstacleType)
                {
                    SetType();
                }
                return _obstacleType;
            }
        }
        public Vector3 GetTreeScale()
        {
            // Only Y varies. With the defaults 0.5 and 1, a tree ends up between half and full
            // height.
            return new Vector3(1, Random.Range(_minYTreeScale, _maxYTreeScale), 1);
        }
        private void SetType()
        {
            // The exact extremes 0 and 1 skip the random draw. Between them, with a chance of 0.5,
            // a draw of 0.7 gives Rock and a draw of 0.3 gives Tree.
            if (Mathf.Approximately(_treesChance, 0f))
            {
                _obstacleType = DodgeObstacleType.Rock;
            }
            else if (Mathf.Approximately(_treesChance, 1f))
            {
                _obstacleType = DodgeObstacleType.Tree;
            }
            else
            {
                //Otherwise pick between them via zero to one and a limiter
                _obstacleType = Random.Range(0f, 1f) > _treesChance ? DodgeObstacleType.Rock : DodgeObstacleType.Tree;
            }

            _hasObstacleType = true;
        }
    }
}

/*
 * Obstacles a slalom run can hold: rocks and trees.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public enum DodgeObstacleType
    {
        Rock,

        Tree
    }
}

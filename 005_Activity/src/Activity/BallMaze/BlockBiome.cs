/*
 * Lists the biomes a ball maze block can take: lakes, river, forest.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Activity.BallMaze
{
    public enum BlockBiome
    {
        Lakes,

        River,

        Forest
    }
}

/*
 * Edit-time tool that turns a terrain's whole heightmap a quarter turn, in the configured
 * direction, and writes it back. It refuses to run in play mode.
 */
using UnityEngine;

namespace General.UnityUtilities
{
    public class RotateTerrainHeightmap : MonoBehaviour
    {
        [SerializeField]
        private Terrain _terrain;
        [SerializeField]
        private bool _rotateClockwise;

        public void RotateHeightmap()
        {
            if (Application.isPlaying)
            {
                Debug.LogError("Shouldn't try to rotate heightmap while playing");
                return;
            }

            TerrainData terrainData = _terrain.terrainData;
            int resolution = terrainData.heightmapResolution;

            float[,] heights = terrainData.GetHeights(0, 0, resolution, resolution);
            float[,] newHeights = new float[resolution, resolution];

            for (int i = 0; i < resolution; i++)
            {
                for (int j = 0; j < resolution; j++)
                {
                    if (_rotateClockwise)
                    {
                        // Indices follow GetHeights' [y, x] order. With resolution 3, the sample
                        // at [0, 2] moves to [2, 2] here, or to [0, 0] in the other direction.
                        newHeights[j, resolution - i - 1] = heights[i, j];
                    }
                    else
                    {
                        newHeights[resolution - j - 1, i] = heights[i, j];
                    }
                }
            }

            terrainData.SetHeights(0, 0, newHeights);
        }
    }
}

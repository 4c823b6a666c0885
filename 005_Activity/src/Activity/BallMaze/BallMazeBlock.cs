/*
 * Holds the alternative paths through one terrain block. In the editor it creates and renames path
 * children; at run time SetUpBlock keeps one path chosen at random, destroys the rest and
 * activates the survivor with a difficulty ratio. ChosenPath is what the activity controller later
 * reads to apply the round's difficulty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random=UnityEngine.Random;

namespace Activity.BallMaze
{
    public class BallMazeBlock : MonoBehaviour
    {
        [SerializeField]
        private List<BallMazePath> _paths = new List<BallMazePath>();

        [SerializeField]
        private BlockBiome _biome;

        public const float TerrainLength = 300;

        public BallMazePath ChosenPath { get; private set; }
        
        public BlockBiome Biome => _biome;

        public void CreateNewPath()
        {
            // Path authoring is editor-only, and in play mode the call returns before touching the
            // list.
            if (Application.isPlaying)
            {
                return;
            }

            GameObject newPathObj = new GameObject("New Path");
            newPathObj.transform.parent = transform;
            newPathObj.transform.position = transform.position;
            _paths.Add(newPathObj.AddComponent<BallMazePath>());

            CleanUpPathList();
        }

        private void CleanUpPathList()
        {
            // Drops entries whose objects were deleted, then renames the rest to Path 1 … Path n
            // in list order.
            _paths = _paths.Where(p => p != null).ToList();
            
            for (var i = 0; i < _paths.Count; i++)
            {
                _paths[i].name = "Path " + (i + 1);
            }
        }

        /// <summary>
        /// Runs once per block; after a path is chosen, later calls return at once. The list needs
        /// at least one path to pick from.
        /// </summary>
        public void SetUpBlock(float difficultyRatio)
        {
            if (ChosenPath != null)
            {
                return;
            }

            CleanUpPathList();

            // The integer Random.Range excludes its upper bound, so every index from 0 to Count -
            // 1 can be picked.
            ChosenPath = _paths[Random.Range(0, _paths.Count)];
            foreach (BallMazePath path in _paths)
            {
                if (path != ChosenPath)
                {
                    // Unchosen paths are destroyed, so only the chosen path's objects stay in the
                    // scene.
                    Destroy(path.gameObject);
                }
            }

            ChosenPath.InitialActivation(difficultyRatio);
        }
    }
}

/*
 * Marks where an advanced section will go. It draws the chosen size in the editor, gives the point
 * where that size ends, and instantiates a prefab picked from the spawn database by size and
 * difficulty under its own transform, at most once.
 */
using UnityEngine;

namespace Activity.BallMaze
{
    public class BallMazeAdvancedSectionSpawner : MonoBehaviour
    {
        public BallMazeAdvancedSection.Size SpawnedSize = BallMazeAdvancedSection.Size.Small;

        private bool _hasSpawned;

        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(1, 0, 1, 0.75f);
            Vector3 dimensions = BallMazeAdvancedSection.GetDimensionsForSize(SpawnedSize);
            Gizmos.DrawCube(transform.position + (transform.forward * (dimensions.z / 2f)) + Vector3.down * 0.5f, dimensions);
        }

        /// <summary>
        /// The exit is a full section length ahead along forward. For a Medium section that is 30
        /// units.
        /// </summary>
        public Vector3 GetExitPoint()
        {
            Vector3 dimensions = BallMazeAdvancedSection.GetDimensionsForSize(SpawnedSize);
            return transform.position + transform.forward * dimensions.z;
        }

        public void SpawnSection(float difficultyRatio)
        {
            // Guards against a second spawn, so repeated calls keep a single section.
            if (_hasSpawned) return;

            BallMazeSpawnDatabase database = FindAnyObjectByType<BallMazeSpawnDatabase>();
            BallMazeAdvancedSection sectionPrefab = database.GetAdvancedSectionToSpawn(SpawnedSize, difficultyRatio);
            Instantiate(sectionPrefab, transform);
            _hasSpawned = true;
        }
    }
}

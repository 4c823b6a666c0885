/*
 * Randomly mirrors a zig-zag obstacle on Awake and, through SetDifficulty, deactivates a share of
 * its wall meshes that grows with difficulty.
 */
using UnityEngine;

namespace Activity.BallMaze
{
    public class ZigZag : Obstacle
    {
        [SerializeField]
        Transform _wallsParent;
        
        [SerializeField]
        private bool _randomlyFlipX = true;


        const float MaxWallsPercent = 0.8f;
        const float MinWallsPercent = 0f;
        
        protected override void Awake()
        {
            base.Awake();
            
            if (_randomlyFlipX)
            {
                bool flip = Random.Range(0f, 1f) > 0.5f;
                // A −1 x scale mirrors the whole obstacle, children included.
                transform.localScale = new Vector3(flip? -1 : 1, 1, 1);
            }
        }
        
        public override void SetDifficulty(float difficultyRatio)
        {
            float wallsPercent = Mathf.Lerp(MaxWallsPercent, MinWallsPercent, difficultyRatio);
            
            //more difficult == more walls hidden
            var wallsMeshes = _wallsParent.GetComponentsInChildren<MeshRenderer>(true);
            // Inactive walls are included, so a later call can reactivate walls that an earlier
            // call hid.
            float numWallsToShow = (1 - wallsPercent) * wallsMeshes.Length;
            // Each wall advances a counter, and a wall is deactivated when the counter reaches
            // increment, which then drops the counter by the floored increment. With 10 walls at
            // ratio 0, increment is 10 / 2 = 5, so the 5th and 10th walls are hidden. At ratio 1
            // increment is 1, so every wall is hidden.
            float increment = wallsMeshes.Length / numWallsToShow;
            float shownIncrementor = 0;
            foreach (var wallMesh in wallsMeshes)
            {
                shownIncrementor++;
                bool shouldShow = shownIncrementor >= increment;
                if (shouldShow)
                {
                    wallMesh.gameObject.SetActive(false);
                    shownIncrementor -= Mathf.FloorToInt(increment);
                }
                else
                {
                    wallMesh.gameObject.SetActive(true);
                }
            }
        }
    }
}

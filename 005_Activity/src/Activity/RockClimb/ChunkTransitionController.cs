/*
 * Switches this chunk's climb regions on only where a previous chunk's ledge runs through them.
 * Awake caches every ClimbRegion below this object. Each evaluation first turns all the cached
 * regions off. It then projects every ledge onto every region and turns a region back on when the
 * projected point, lifted one unit, lies inside the region's mesh box. The context-menu entry runs
 * the same pass against the serialized chunk.
 */
using System;
using System.Collections.Generic;
using General;
using UnityEngine;

namespace Activity.RockClimb
{
    public class ChunkTransitionController : ValvotixMonoBehaviour
    {
        private ClimbRegion[] _climbPoints;
        public LevelChunk pChunk;

        protected override void Awake()
        {
            base.Awake();
            // includeInactive keeps regions that start disabled in the cache, so the evaluation
            // can still switch them on later.
            _climbPoints = GetComponentsInChildren<ClimbRegion>(includeInactive:true);
        }

        [ContextMenu("Evaluate Regions")]
        public void EvaluateRegions()
        {
            EvaluateRegionsNeededForTransition(pChunk);
        }
        
        public void EvaluateRegionsNeededForTransition(LevelChunk prevChunk)
        {
            foreach (var climbPoint in _climbPoints)
            {
                climbPoint.gameObject.SetActive(false);
            }
            
            var ledges = new List<Ledge>(prevChunk.GetLedges());
            
            Debug.Log("Sorting Transitions for: " + GetComponentInParent<LevelChunk>(), gameObject);
            
            // Orders ledges from highest to lowest by the y of each ledge's closest point to a
            // spot far above the origin. Tops at 5 and 3 put the 5 first, and near-equal heights
            // compare as equal.
            ledges.Sort(delegate(Ledge x, Ledge y)
            {
                var lyX = x.GetClosestPoint(Vector3.up * 9999f).y;
                var lyY = y.GetClosestPoint(Vector3.up * 9999f).y;
            
                if(Mathf.Approximately(lyX, lyY)) return 0;
                else if(lyX > lyY) return -1;
                else if(lyX < lyY) return 1;

                return 0;
            });
            
            foreach (var ledge in ledges)
            {
                foreach (var point in _climbPoints)
                {
                    // Finds the point on the ledge nearest the region, then takes the region's own
                    // z, so only the x/y placement decides the bounds test.
                    var posAlongEdge = ledge.GetPositionAlongEdge(ledge.GetProgressAlongEdge(point.transform.position));
                    posAlongEdge.z = point.transform.position.z;
                    var upThresholdPos = posAlongEdge + (Vector3.up);
                    
                    if (point.PointWithinMeshBounds(upThresholdPos))
                    {
                        point.gameObject.SetActive(true);
                    }
                }
            }
        }
    }
}

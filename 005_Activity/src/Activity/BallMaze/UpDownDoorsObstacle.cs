/*
 * Lays out a row of up-down doors separated by pillars in the editor, and at runtime picks which
 * doors start open and how long each stays in a state. Editor code calls PrepareForGeneration to
 * seed the lists with the reference door and pillar. It then calls UpdateDoorAreaWidth or
 * UpdateNumDoors, which rebuild everything through Regenerate when the width or count has changed.
 * At runtime SetDifficulty sets the _timerMultiplier that GetValueForTimer uses, so it has to run
 * before Start hands each door its starting state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Activity.BallMaze
{
    public class UpDownDoorsObstacle : Obstacle
    {
        [SerializeField]
        private Transform _pillarsRoot;

        [SerializeField]
        private Transform _doorsRoot;

        [SerializeField]
        private GameObject _referencePillar;

        [SerializeField]
        private UpDownDoor _referenceDoor;

        [SerializeField]
        [HideInInspector]
        private List<GameObject> _pillars;

        [SerializeField]
        [HideInInspector]
        private List<UpDownDoor> _doors;


        [SerializeField]
        private float _doorAreaWidth = MinDoorAreaWidth;

        const float MinDoorAreaWidth = 5f;
        
        /// <summary>
        /// Width last laid out by Regenerate, kept so that an unchanged width does not trigger
        /// another rebuild.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private float _currentGeneratedWidth;

        [SerializeField]
        [Range(1, 10)]
        private int _numDoors = 1;
        
        const float MinTimer = 4;
        const float MaxTimer = 6;

        const float MinTimerMultiplier = 0.75f;
        const float MaxTimerMultiplier = 1.25f;
        private float _timerMultiplier;
        
        /// <summary>
        /// Seconds until a door's next swap: 4–6 scaled by the multiplier, which gives 5–7.5 at
        /// ratio 0 and 3–4.5 at ratio 1.
        /// </summary>
        public float GetValueForTimer => Random.Range(MinTimer, MaxTimer) * _timerMultiplier;

        protected override void Start()
        {
            base.Start();
            SetDoorStartingState();
        }

        private void SetDoorStartingState()
        {
            //sets the open closed state of doors
            var numOpen = Mathf.FloorToInt(_numDoors / 2f);
                
            // Half the doors, rounded down, start open (2 of 5, for example). They are drawn from
            // a copy of the list and removed as they are picked, so no door is chosen twice.
            List<UpDownDoor> openDoors = new List<UpDownDoor>();
            List<UpDownDoor> virtualDoorPool =
                new List<UpDownDoor>(_doors);
            
            while (openDoors.Count < numOpen)
            {
                var foundOpenDoor = virtualDoorPool[Random.Range(0, virtualDoorPool.Count)];
                openDoors.Add(foundOpenDoor);
                virtualDoorPool.Remove(foundOpenDoor);
            }
                
            foreach (var door in _doors)
            {
                // Each door also gets a random phase, so the doors' first swaps are staggered.
                door.SetStartState(openDoors.Contains(door), Random.Range(0f, 1f));
            }
        }
        
        public void PrepareForGeneration()
        {
            if (_pillars == null) _pillars = new List<GameObject>();
            if (_doors == null) _doors = new List<UpDownDoor>();
            
            // A list whose first entry is not the reference pillar is discarded, so the reference
            // pillar ends up at index 0, the one entry the clear methods keep.
            if (_pillars.Count > 0 && _pillars[0] != _referencePillar) //stop the null from being in here
                _pillars = new List<GameObject>();
            
            if (_pillars.Count == 0 && _referencePillar != null) _pillars.Add(_referencePillar);
            // The door list is seeded the same way, but it is not reset when its first entry
            // differs.
            if (_doors.Count == 0 && _referenceDoor != null) _doors.Add(_referenceDoor);
        }

        private bool CanUpdate()
        {
            if (Application.isPlaying) return false;
            if (_referenceDoor == null || _referencePillar == null) return false;
            if (_pillarsRoot == null || _doorsRoot == null) return false;
            return true;
        }

        public void UpdateDoorAreaWidth(out bool madeChange)
        {
            madeChange = false;
            // The minimum is enforced even when CanUpdate then refuses to rebuild.
            if (_doorAreaWidth < MinDoorAreaWidth) //cap at min
            {
                _doorAreaWidth = MinDoorAreaWidth;
            }
            
            if (!CanUpdate()) return;
            if (Mathf.Approximately(_doorAreaWidth, _currentGeneratedWidth)) return;
            
            Regenerate();
            
            madeChange = true;
        }
        
        public void UpdateNumDoors(out bool madeChange)
        {
            madeChange = false;
            if (!CanUpdate()) return;
            if (_doors.Count == _numDoors) return;
            
            Regenerate();
            
            madeChange = true;
        }
        
        private void Regenerate()
        {
            ClearCurrentDoors();
            ClearCurrentPillars();

            // Only index 0 survives clearing, so the loops below add the rest as copies of the
            // reference objects.
            var halfWidth = _doorAreaWidth / 2f;
            
            //spawn doors and pillars according to required amount
            while (_doors.Count < _numDoors)
            {
                var newDoor = Instantiate(_referenceDoor, _doorsRoot);
                _doors.Add(newDoor);
            }
        
            // There is one more pillar than doors, so each door has a pillar on both sides.
            int requiredPillars = _numDoors + 1;
            while (_pillars.Count < requiredPillars)
            {
                var newPillar = Instantiate(_referencePillar, _pillarsRoot);
                _pillars.Add(newPillar);
            }

            //position pillars and doors according to required width
            float incrementor = _doorAreaWidth / _numDoors;
            // Measured from the reference pillar's world-space collider bounds and subtracted from
            // each gap, so a door fills only the space between the pillar faces.
            float pillarWidth = _referencePillar.GetComponentInChildren<BoxCollider>().bounds.size.x;
            // Example: width 10 with 2 doors puts pillars 5 apart at x −5, 0 and 5. The doors sit
            // midway at −2.5 and 2.5, and each is given 5 minus the pillar width.
            for (int i = 0; i < _pillars.Count; i++)
            {
                var curPillar = _pillars[i];
                
                //position pillar
                curPillar.transform.localPosition = new Vector3(incrementor * i - halfWidth, 0, 0); //start on left and work to the right
                
                //sort doorframe after spawning it
                if (i != 0)
                {
                    // Door i−1 belongs between pillars i−1 and i, so it is placed once its
                    // right-hand pillar is positioned.
                    var curDoor = _doors[i-1];
                    var prevPillar = _pillars[i - 1];
                    var leftOver = (curPillar.transform.localPosition.x + prevPillar.transform.localPosition.x)/2;
                    curDoor.transform.localPosition = new Vector3(leftOver, 0, 0);
                    
                    var targetWidth = Vector3.Distance(prevPillar.transform.localPosition, curPillar.transform.localPosition) - pillarWidth;
                    curDoor.GenerateDoorSections(targetWidth);
                }
            }

            _currentGeneratedWidth = _doorAreaWidth;
        }

        private void ClearCurrentDoors()
        {
            //clear current doors
            if (_doors.Count > 1)
            {
                for (int i = 1; i < _doors.Count; i++)
                {
                    if (_doors[i] == null) continue;
                    DestroyImmediate(_doors[i].gameObject);
                }
            }

            // Destroyed entries compare equal to null in Unity, so the filter shrinks the list
            // back to its surviving first entry.
            _doors = _doors.Where(d => d != null).ToList();
        }
        
        private void ClearCurrentPillars()
        {
            //clear current pillars
            if (_pillars.Count > 1)
            {
                for (int i = 1; i < _pillars.Count; i++)
                {
                    if (_pillars[i] == null) continue;
                    DestroyImmediate(_pillars[i].gameObject);
                }
            }

            _pillars = _pillars.Where(p => p != null).ToList();
        }

        public override void SetDifficulty(float difficultyRatio)
        {
            // Harder means faster swaps: ratio 0 gives 1.25 and ratio 1 gives 0.75.
            _timerMultiplier = Mathf.Lerp(MaxTimerMultiplier, MinTimerMultiplier, difficultyRatio);
        }
    }
}

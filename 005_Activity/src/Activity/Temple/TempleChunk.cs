/*
 * Represents one authored section of the temple course: a nav spline, a Curvy generator that
 * spawns obstacles, puzzle objects, and clue objects grouped into up to five sections. Awake
 * switches the generator off if it exists, and shows only the clues whose Flipped flag matches the
 * chunk's Flipped flag, which starts false. Flip reverses the spline, toggles Flipped, re-enables
 * the generator, turns squat obstacles and puzzles by 180 degrees and swaps which clue set is
 * visible. Clue queries filter by section, by active state, and by a difficulty limit above which
 * easy-only clues are excluded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator.Modules;
using General.Extensions;
using UnityEngine;

namespace Activity.Temple
{
    public class TempleChunk : MonoBehaviour
    {
        [SerializeField]
        private TurnDirection _turnDirection;

        [SerializeField]
        private CurvySpline _navSpline;

        [SerializeField]
        private CreateGameObject _createGameObjectGenerator;

        [SerializeField]
        private Transform _rotatePoint;
        public TurnDirection TurnDirection => _turnDirection;
        public bool Flipped { get; private set; }
        [SerializeField]
        private List<TemplePuzzleObject> _puzzles;
        public List<TemplePuzzleObject> PuzzleObjects => _puzzles;

        [SerializeField]
        private List<ClueObject> _clueObjectsSection1;
        [SerializeField]
        private List<ClueObject> _clueObjectsSection2;
        [SerializeField]
        private List<ClueObject> _clueObjectsSection3;
        [SerializeField]
        private List<ClueObject> _clueObjectsSection4;
        [SerializeField]
        private List<ClueObject> _clueObjectsSection5;

        /// <summary>
        /// Difficulties up to and including 4 keep EasyDifficultyOnly clues; 5 and above filter
        /// them out in queries and delete them in DeleteTooEasyClues.
        /// </summary>
        private const int DisableEasyClueDifficulty = 4;


        /// <summary>
        /// Degrees about the vertical: Left gives -90, Right gives 90, and Z or any other value
        /// gives 0.
        /// </summary>
        public int TurnAngle
        {
            get
            {
                switch (_turnDirection)
                {
                    case TurnDirection.Z: return 0;
                    case TurnDirection.Left: return -90;
                    case TurnDirection.Right: return 90;
                    default: return 0;
                }
            }
        }

        public CurvySpline NavSpline => _navSpline;
        /// <summary>
        /// Reads index 0, so the spline needs at least one control point.
        /// </summary>
        public CurvySplineSegment FirstSplinePoint => _navSpline.ControlPointsList[0];
        /// <summary>
        /// Uses index Count - 1, which needs a non-empty control point list just like
        /// FirstSplinePoint.
        /// </summary>
        public CurvySplineSegment LastSplinePoint
        {
            get
            {
                var splinePoints = _navSpline.ControlPointsList;
                return splinePoints[splinePoints.Count - 1];
            }
        }


        private void Awake()
        {
            // Within this class, only Flip switches the generator back on.
            SetGeneratorEnabled(false);
            UpdateEnabledClueObjects();
        }
        
        /// <summary>
        /// Runs on every enable but returns at once for unflipped chunks.
        /// </summary>
        private void OnEnable() => VerifySplineOrientation();

        private void UpdateEnabledClueObjects()
        {
            // Includes inactive clues so that clues hidden by an earlier pass can be shown again
            // after a flip.
            ClueObject[] chunkClueObjects = GetComponentsInChildren<ClueObject>(includeInactive: true);
            foreach (var clueObject in chunkClueObjects)
            {
                clueObject.gameObject.SetActive(ClueShouldBeEnabled(clueObject));
            }
        }

        private bool ClueShouldBeEnabled(ClueObject clueObject)
        {
            // Clues authored for the unflipped direction have Flipped false, so each Flip swaps
            // the visible set from one group to the other.
            return Flipped == clueObject.Flipped;
        }
        
        private List<ClueObject> GetClueObjects(int section, int puzzleDifficulty, bool includeInactive)
        {
            List<ClueObject> clueObjects;
            // Section 0 means every clue in the hierarchy. Section 1 also falls back to the whole
            // hierarchy when its list is empty, because && binds tighter than ||. An empty list
            // for section 2 instead yields an empty result.
            if (section == 0 || section == 1 && !_clueObjectsSection1.Any())
            {
                clueObjects = GetComponentsInChildren<ClueObject>(includeInactive).ToList();
            }
            else
            {
                // Any section outside 1 to 5 reaches the throwing arm.
                clueObjects = section switch
                {
                    1 => _clueObjectsSection1,
                    2 => _clueObjectsSection2,
                    3 => _clueObjectsSection3,
                    4 => _clueObjectsSection4,
                    5 => _clueObjectsSection5,
                    _ => throw new Exception("Chunk supports max of 3 clue object sections"),
                };
            }
            
            if (clueObjects is null || !clueObjects.Any())
                return new List<ClueObject>();

            // At difficulty 4 easy-only clues pass the filter; at difficulty 5 every clue with
            // EasyDifficultyOnly set is dropped.
            bool allowEasyClues = puzzleDifficulty <= DisableEasyClueDifficulty;
            return clueObjects.Where(clueObject => 
                (includeInactive || clueObject.isActiveAndEnabled)
                && (allowEasyClues || false == clueObject.EasyDifficultyOnly)
                ).ToList();
        }

        public List<ClueObject> GetEnabledClueObjects(int section, int puzzleDifficulty)
        {
            return GetClueObjects(section, puzzleDifficulty, includeInactive: false);
        }

        public bool ClueSectionNonEmpty(int section, int puzzleDifficulty)
        {
            // The bound is checked first, so a section above 5 returns false instead of reaching
            // the throwing switch arm.
            return section <= 5 
                && GetClueObjects(section, puzzleDifficulty, includeInactive: false).Any();
        }
        
        private List<ClueObject> GetAllEnabledClueObjects()
        {
            // Difficulty 3 is under the limit, so easy-only clues are counted too; only active
            // ones are returned.
            return GetClueObjects(section: 0, puzzleDifficulty: DisableEasyClueDifficulty - 1, includeInactive: false);
        }

        private List<ClueObject> GetAllClueObjects()
        {
            return GetClueObjects(section: 0, puzzleDifficulty: DisableEasyClueDifficulty - 1, includeInactive: true);
        }

        /// <summary>
        /// Later indices shift down by one after removal. After a Flip the index refers to the
        /// reversed order.
        /// </summary>
        public void RemovePuzzleObjectAt(int index)
        {
            _puzzles[index].gameObject.SetActive(false);
            _puzzles.RemoveAt(index);
        }
        
        public void Rotate(float angle)
        {
            // Unity's null check applies; without a pivot the call does nothing. Transform.Rotate
            // turns about the pivot's local up axis.
            if (_rotatePoint)
            {
                _rotatePoint.Rotate(Vector3.up, angle);
            }
        }
        
        /// <summary>
        /// Flip chunk current orientation. Usually performed dring the puzzle path so the chunk spline
        /// point shoudl face to the next puzzle. Spline itself it expected to be authored in the proper orientatoin
        /// from the editor.
        /// </summary>
        public void Flip()
        {
            _navSpline.Flip();
            // Toggled before UpdateEnabledClueObjects, which compares each clue against the new
            // value.
            Flipped = !Flipped;

            SetGeneratorEnabled(true);
            FlipSquatObstacles();
            FlipPuzzleObjects();

            // The flipped and unflipped clue sets are expected to be the same size, so a changed
            // count of active clues is logged as an error.
            int enabledObjectsBeforeUpdate = GetAllEnabledClueObjects().Count;
            UpdateEnabledClueObjects();
            int enabledObjectsAfterUpdate = GetAllEnabledClueObjects().Count;
            if (enabledObjectsBeforeUpdate != enabledObjectsAfterUpdate)
            {
                Debug.LogError($"The number of enabled clues in the chunk {name} has changed from {enabledObjectsBeforeUpdate} to {enabledObjectsAfterUpdate}. This will likely cause errors.", gameObject);
            }
        }

        /// <summary>
        /// Checks whether the end of the spline is closer to the player than the beginning and re-flips
        /// the spline if so.
        /// </summary>
        private void VerifySplineOrientation()
        {
            // Unflipped chunks are taken to be authored in travel order already.
            if (!Flipped)
                return;

            TemplePlayerController player = FindAnyObjectByType<TemplePlayerController>();
            float firstPointDistanceToPlayer = Vector3.Distance(player.transform.position, _navSpline.ControlPointsList[0].transform.position);
            float lastPointDistanceToPlayer = Vector3.Distance(player.transform.position, _navSpline.ControlPointsList[_navSpline.ControlPointsList.Count - 1].transform.position);

            // If the first point is 30 units from the player and the last is 10, the spline is
            // reversed again so that travel starts at the near end. Flipped itself is left
            // unchanged.
            if (lastPointDistanceToPlayer < firstPointDistanceToPlayer)
            {
                Debug.Log("Flipped spline last point is closer than first point. Re-flipping ");
                _navSpline.Flip();
            }
        }

        public void SetGeneratorEnabled(bool isEnabled)
        {
            // Both the module and its generator pass through Unity's null check before the
            // generator is toggled.
            if (_createGameObjectGenerator && _createGameObjectGenerator.Generator)
            {
                _createGameObjectGenerator.Generator.enabled = isEnabled;
            }
        }

        private void FlipSquatObstacles()
        {
            TempleSquatObstacle[] squatObstacles = GetComponentsInChildren<TempleSquatObstacle>();
            foreach (var squatObstacle in squatObstacles)
            {
                // Adding 180 each time means two flips bring the obstacle back to its authored
                // heading.
                squatObstacle.transform.SetLocalEulerAnglesY(squatObstacle.transform.localEulerAngles.y + 180);
            }
        }

        private void FlipPuzzleObjects()
        {
            // Reversing keeps the list in the new travel order to match the reversed spline.
            _puzzles.Reverse();
            foreach (TemplePuzzleObject puzzleObject in _puzzles)
            {
                puzzleObject.transform.SetLocalEulerAnglesY(puzzleObject.transform.localEulerAngles.y + 180);
            }
        }

        public List<Transform> GetObstacleSpawns()
        {
            if (!_createGameObjectGenerator)
                return new List<Transform>();

            // Without a generator this returns an empty list. Null or destroyed spawn entries are
            // filtered out.
            return _createGameObjectGenerator.GameObjects.Items.Where(spawn => spawn != null).ToList();
        }

        public void DeleteTooEasyClues(int puzzleDifficulty)
        {
            ClueObject[] chunkClueObjects = GetComponentsInChildren<ClueObject>(includeInactive: true);
            foreach (var clueObject in chunkClueObjects)
            {
                if (clueObject.EasyDifficultyOnly && puzzleDifficulty > DisableEasyClueDifficulty)
                {
                    clueObject.gameObject.SetActive(false);
                    // Destroy happens later in the frame, so SetActive(false) hides the clue at
                    // once.
                    Destroy(clueObject.gameObject);
                }
            }
        }

        public void DisableAllCluesAndPuzzles()
        {
            // Section 0 with inactive clues included covers every clue in the hierarchy, whatever
            // its section or flip state.
            foreach (var clue in GetAllClueObjects())
            {
                clue.gameObject.SetActive(false);
            }

            foreach (var puzzle in _puzzles)
            {
                puzzle.gameObject.SetActive(false);
            }
        }
    }
}

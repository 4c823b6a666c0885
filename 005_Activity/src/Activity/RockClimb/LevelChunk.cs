/*
 * One section of the climb. The chunk counts as entered the first time any of its ledges gains
 * focus. It counts as finished the first time the next chunk's start ledge gains focus. Each of
 * these events fires at most once. Setting NextChunk hooks the exit listener onto the next chunk.
 * GetTop gives the local position where the following chunk is placed.
 */
using System;
using General;
using UnityEngine;
using UnityEngine.Assertions;

namespace Activity.RockClimb {
    public class LevelChunk : ValvotixMonoBehaviour {
        [SerializeField] private Ledge _startLedge;
        [SerializeField] private Transform _rockBackground;
        [SerializeField] private float _totalLevelHeight = 10f;
        [SerializeField] private float _totalLevelWidth = 10f;
        [SerializeField] private float _timeToTraverseChunk = 10f;


        [Header("Optional")] [SerializeField] private Transform _nextGenerationDisplacement;

        private LevelChunk _nextChunk;
        private bool _initialized;


        private Ledge[] _ledgesInChunk;

        [SerializeField] private ChunkType _chunkType;


        public Transform NextGenerationDisplacement => _nextGenerationDisplacement;
        public ChunkType Type => _chunkType;
        public int ChunkIndex { get; set; }

        public LevelChunk NextChunk {
            get => _nextChunk;
            set => ConnectNextChunk(value);
        }

        public LevelChunk PrevChunk { get; set; }

        public float TotalLevelHeight {
            get => _totalLevelHeight;
            set => _totalLevelHeight = value;
        }

        public float TotalLevelWidth {
            get => _totalLevelWidth;
            set => _totalLevelWidth = value;
        }

        public Ledge StartLedge => _startLedge;
        public Transform RockBackground => _rockBackground;

        private bool FinishedChunk { get; set; }


        public event Action<LevelChunk> ChunkFinishedEvent;
        public event Action<LevelChunk> ChunkEnteredForFirstTimeEvent;
        private bool _chunkHasBeenEntered = false;

        private ChunkTransitionController _transitionController;

        /// <summary>
        /// Merges the bounds of every MeshRenderer under the background. It returns the largest x
        /// and the height of the top above the chunk's origin. With no renderers, the bounds stay
        /// empty, so the result is (0, -position.y).
        /// </summary>
        public Vector2 GetLevelBounds() {
            var look = RockBackground.GetComponentsInChildren<MeshRenderer>();

            var bounds = new Bounds();
            bool first = true;
            foreach (var bound in look) {
                if (first) {
                    bounds = bound.bounds;
                    first = false;
                } else {
                    bounds.Encapsulate(bound.bounds);
                }
            }

            return new Vector2(bounds.max.x, bounds.max.y - transform.position.y);
        }

        protected override void Awake() {
            base.Awake();

            _transitionController = GetComponentInChildren<ChunkTransitionController>();
        }

        public Ledge[] GetLedges() {
            // The ledges are gathered on first call and cached. Ledges added later are not
            // included.
            return _ledgesInChunk ??= GetComponentsInChildren<Ledge>();
        }

        protected override void Start() {
            base.Start();

            Initialize();
        }

        /// <summary>
        /// Can be called safely more than once. It runs from Start and from Mountain, and only the
        /// first call adds listeners.
        /// </summary>
        public void Initialize() {
            if (_initialized) return;


            var ledges = GetLedges();

            foreach (var ledge in ledges) {
                ledge.OnFocusedEvent.AddListener(ChunkEntered);
            }

            _initialized = true;
        }


        private void ConnectNextChunk(LevelChunk nextChunk) {
            // The listener is moved off the old next chunk, so reaching that chunk no longer
            // counts as leaving this one.
            if (NextChunk != null) {
                NextChunk.StartLedge.OnFocusedEvent.RemoveListener(ChunkExited);
            }

            _nextChunk = nextChunk;


            NextChunk.StartLedge.OnFocusedEvent.AddListener(ChunkExited);
        }

        /// <summary>
        /// Needs NextChunk to be linked first, because it uses the next chunk's transition
        /// controller.
        /// </summary>
        public void UpdateChunkTransitions() {
            //set the THIS chunk's transition to effect the NEXT chunk
            _nextChunk._transitionController.EvaluateRegionsNeededForTransition(this);
        }

        private void ChunkEntered() {
            if (!_chunkHasBeenEntered) {
                // Clears the finished flag on first entry, so the exit check can fire once
                // afterward.
                FinishedChunk = false;

                _chunkHasBeenEntered = true;

                ChunkEnteredForFirstTimeEvent?.Invoke(this);
            }
        }

        private void ChunkExited() {
            if (!FinishedChunk) {
                ChunkFinishedEvent?.Invoke(this);

                FinishedChunk = true;
            }
        }

        public Vector3 GetTop() {
            // When a displacement marker is set, its world position is turned into this chunk's
            // local space and added to the local position.
            if (_nextGenerationDisplacement != null) {
                var newLocation =
                    transform.localPosition + transform.InverseTransformPoint(_nextGenerationDisplacement.position);
                return newLocation;
            }

            // Without a marker, the chunk stacks its height along the background's up direction.
            // Local position (0,10,0) with height 10 and up (0,1,0) gives (0,20,0).
            return transform.localPosition + RockBackground.transform.up * TotalLevelHeight;
        }

        public Vector3 GetPositionAlongChunk(float percent) {
            // The two endpoints sit TotalLevelWidth apart along the chunk's right axis, centred on
            // its position. They are pushed back by half the z scale and raised by the y scale.
            var left = (transform.position - transform.right * (TotalLevelWidth / 2f));
            var right = (transform.position + transform.right * (TotalLevelWidth / 2f));

            float backgroundOffset = 0.5f;
            left.z -= transform.localScale.z * backgroundOffset;
            right.z -= transform.localScale.z * backgroundOffset;

            left.y += transform.localScale.y;
            right.y += transform.localScale.y;


            // Vector3.Lerp clamps percent to 0..1. With position at the origin, width 10 and unit
            // scale, percent 0.5 gives (0, 1, -0.5).
            return Vector3.Lerp(left, right, percent);
        }


        public enum ChunkType {
            Basic,
            Deep
        }
    }
}

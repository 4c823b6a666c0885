/*
 * Moves its transform onto the ground layer by casting down from 10 units above and placing it at
 * the hit plus _yOffset. Grounding can run in Start, from Update, or on demand through Ground.
 */
using General;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class Grounder : ValvotixMonoBehaviour
    {
        private const float RayLength = 50f;
        [SerializeField]
        private bool _groundOnStart;
        [SerializeField]
        private bool _groundOnFirstFrame;
        private bool _isFirstFrame;
        [SerializeField]
        private float _yOffset;
        protected override void Start()
        {
            base.Start();
            if (!_groundOnStart)
            {
                return;
            }
            Ground(SlalomEasyGameControl.GroundLayer);
        }
        private void Update()
        {
            if (!_groundOnFirstFrame)
            {
                return;
            }
            if (_isFirstFrame)
            {
                _isFirstFrame = false;
                return;
            }
            Ground(SlalomEasyGameControl.GroundLayer);
            // Clearing the flag makes the Update path ground only once.
            _groundOnFirstFrame = false;
        }
        public void Ground(LayerMask groundLayer)
        {
            var testPos = transform.position + Vector3.up * 10f;
            // The ray starts 10 units up and reaches 50, so ground up to 10 units above the object
            // is still found. A hit at y = 3 with _yOffset 0.2 puts the object at 3.2, and a miss
            // leaves it where it is.
            if (Physics.Raycast(new Ray(testPos, Vector3.down), out var rayHit, RayLength, groundLayer))
            {
                transform.position = rayHit.point + Vector3.up * _yOffset;
            }
        }
    }
}

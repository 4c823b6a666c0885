/*
 * Holds the left and right TempleHandInput set in the Inspector, so TempleInput can switch and
 * drive each hand separately.
 */
using UnityEngine;

namespace Activity.Temple {
    public class TempleHandInputs : MonoBehaviour {
        [SerializeField]
        private TempleHandInput _leftHandInput;
        [SerializeField]
        private TempleHandInput _rightHandInput;

        public TempleHandInput LeftHandInput => _leftHandInput;
        public TempleHandInput RightHandInput => _rightHandInput;
    }
}

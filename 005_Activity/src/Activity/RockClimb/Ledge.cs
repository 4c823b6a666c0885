/*
 * Base class for a climbable ledge. It tracks whether the climber is focused on it, raising an
 * event when focus starts or ends. It holds one-way flags for falling off each side. Its geometry
 * queries are virtual, and here they return only the ledge's position or zero.
 */
using General;
using UnityEngine;
using UnityEngine.Events;
using Globals = General.Globals;

namespace Activity.RockClimb {
    public class Ledge : MonoBehaviour {
        [SerializeField] private bool _canFallOff;
        [SerializeField] private bool _descendable;

        protected bool _isFocused = false;

        /// <summary>
        /// The setter goes through SetFocus, so assigning Focused also raises the events.
        /// </summary>
        public bool Focused {
            get => _isFocused;
            set => SetFocus(value);
        }

        public bool CanFallOff => _canFallOff;
        public bool Descendable => _descendable;

        public UnityEvent OnFocusedEvent;
        public UnityEvent FocusLostEvent;


        /// <summary>
        /// These flags are only ever set to true here. Once a side is reported, CanFallOffSide
        /// returns false for it.
        /// </summary>
        private bool _hasFallenOffLeft = false;
        private bool _hasFallenOffRight = false;

        [HideInInspector] public bool Scored = false;

        public virtual Vector3 GetLocalScale() {
            return transform.localScale;
        }

        public virtual void SetFocus(bool focus) {
            // Setting the same value again returns early, so each event fires only on a real
            // change.
            if (this._isFocused == focus) return;

            this._isFocused = focus;
            if (focus) {
                OnFocusedEvent.Invoke();
            } else {
                FocusLostEvent.Invoke();
            }
        }


        public virtual Vector3 GetClosestPoint(Vector3 toPoint) {
            return transform.position;
        }

        /// <summary>
        /// offAmount is the vector from the ledge point to the queried point. For the point (3,2,0)
        /// with ledge point (1,2,0), it is (2,0,0).
        /// </summary>
        public virtual Vector3 GetClosestPoint(Vector3 toPoint, out Vector3 offAmount) {
            var pos = GetClosestPoint(toPoint);
            offAmount = toPoint - pos;
            return pos;
        }

        public virtual Vector3 ClampPositionToLedge(Vector3 pos) {
            return Vector3.zero;
        }

        public virtual Vector3 GetPositionAlongEdge(float percent) {
            return Vector3.zero;
        }

        public virtual float GetProgressAlongEdge(Vector3 pos) {
            return 0f;
        }

        /// <summary>
        /// Unlike Mathf.InverseLerp, the result is not clamped. With min 2, max 6 and value 8, it
        /// returns 1.5.
        /// </summary>
        public float UnclampedInverseLerp(float min, float max, float value) {
            return (value - min) / (max - min);
        }

        public virtual float GetAngle() {
            return 0f;
        }

        /// <summary>
        /// Any value other than Left or Right throws.
        /// </summary>
        public void ReportPlayerFellOff(Globals.Side sideFellOff) {
            switch (sideFellOff) {
                case Globals.Side.Left:
                    _hasFallenOffLeft = true;
                    break;
                case Globals.Side.Right:
                    _hasFallenOffRight = true;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException($"{sideFellOff} is not a valid side to fall off of");
            }
        }

        public bool CanFallOffSide(Globals.Side side) {
            switch (side) {
                case Globals.Side.Left:
                    return !_hasFallenOffLeft;
                case Globals.Side.Right:
                    return !_hasFallenOffRight;
                default:
                    throw new System.ArgumentOutOfRangeException($"{side} is not a valid side to fall off of");
            }
        }
    }
}

// Stand-in for Curvy's spline controller (FluffyUnderware.Curvy.Controllers: SplineController,
// ConnectedControlPointsSelector): each frame it moves its object along its spline at Speed world units
// a second, calls OnControlPointReached for each control point passed, takes a connection where its
// selector (or a follow-up) leads on, and at the end of a spline with nowhere to go stops and calls
// OnEndReached.
using System;
using UnityEngine;

namespace FluffyUnderware.Curvy.Controllers
{
    public class CurvySplineMoveEventArgs : EventArgs
    {
        public CurvySplineMoveEventArgs(CurvySpline spline, CurvySplineSegment controlPoint)
        {
            Spline = spline;
            ControlPoint = controlPoint;
        }

        public CurvySpline Spline { get; }

        public CurvySplineSegment ControlPoint { get; }
    }

    [Serializable]
    public class CurvySplineMoveEvent : UnityEngine.Events.UnityEvent<CurvySplineMoveEventArgs>
    {
    }

    public abstract class ConnectedControlPointsSelector : MonoBehaviour
    {
        public abstract CurvySplineSegment SelectConnectedControlPoint(SplineController caller, CurvyConnection connection,
            CurvySplineSegment currentControlPoint);
    }

    public class SplineController : MonoBehaviour
    {
        private CurvySpline _spline;
        private float _distance;
        private bool _playing = true;

        public float Speed;
        public CurvyPositionMode PositionMode = CurvyPositionMode.Relative;
        public ConnectedControlPointsSelector ConnectionCustomSelector;
        public CurvySplineMoveEvent OnControlPointReached = new CurvySplineMoveEvent();
        public CurvySplineMoveEvent OnEndReached = new CurvySplineMoveEvent();

        public CurvySpline Spline
        {
            get => _spline;
            set
            {
                _spline = value;
                _distance = Mathf.Clamp(_distance, 0f, Length);
                Apply();
            }
        }

        /// <summary>The distance along the spline, in world units.</summary>
        public float AbsolutePosition
        {
            get => _distance;
            set
            {
                _distance = Mathf.Clamp(value, 0f, Length);
                Apply();
            }
        }

        /// <summary>The fraction of the spline's length (0..1).</summary>
        public float RelativePosition
        {
            get => Length > 0f ? _distance / Length : 0f;
            set => AbsolutePosition = Mathf.Clamp01(value) * Length;
        }

        /// <summary>The position in the units PositionMode names.</summary>
        public float Position
        {
            get => PositionMode == CurvyPositionMode.WorldUnits ? AbsolutePosition : RelativePosition;
            set
            {
                if (PositionMode == CurvyPositionMode.WorldUnits) AbsolutePosition = value;
                else RelativePosition = value;
            }
        }

        /// <summary>Lets the controller move again (it stops at the end of a spline with nowhere to go).</summary>
        public void Play()
        {
            _playing = true;
        }

        /// <summary>Moves straight to <paramref name="newPosition"/> (in PositionMode units), passing no control points.</summary>
        public void TeleportTo(float newPosition)
        {
            Position = newPosition;
        }

        private float Length => _spline != null ? _spline.Length : 0f;

        protected virtual void Update()
        {
            if (!_playing || _spline == null || Speed == 0f) return;
            Advance(Speed * Time.deltaTime);
        }

        private void Advance(float step)
        {
            var target = _distance + step;
            // Each pass handles the control points up to the target on the current spline, then
            // switches to a connected spline where the selector or a follow-up leads.
            for (var guard = 0; guard < 64 && _spline != null; guard++)
            {
                var switched = false;
                foreach (var point in _spline.ControlPointsList)
                {
                    var at = point.Distance;
                    if (step > 0f ? at <= _distance || at > target : at >= _distance || at < target) continue;
                    _distance = at;
                    OnControlPointReached?.Invoke(new CurvySplineMoveEventArgs(_spline, point));
                    var next = NextControlPoint(point, step > 0f);
                    if (next == null || next == point || next.Spline == null) continue;
                    var overshoot = target - at;
                    _spline = next.Spline;
                    _distance = next.Distance;
                    target = _distance + overshoot;
                    switched = true;
                    break;
                }
                if (!switched) break;
            }
            var length = Length;
            if (target >= length || target <= 0f)
            {
                _distance = Mathf.Clamp(target, 0f, length);
                Apply();
                _playing = false;
                OnEndReached?.Invoke(new CurvySplineMoveEventArgs(_spline, target <= 0f ? _spline.FirstVisibleControlPoint : _spline.LastVisibleControlPoint));
                return;
            }
            _distance = target;
            Apply();
        }

        private CurvySplineSegment NextControlPoint(CurvySplineSegment point, bool forward)
        {
            if (point.Connection != null && ConnectionCustomSelector != null)
                return ConnectionCustomSelector.SelectConnectedControlPoint(this, point.Connection, point);
            var atEnd = forward ? point == _spline.LastVisibleControlPoint : point == _spline.FirstVisibleControlPoint;
            return atEnd ? point.FollowUp : null;
        }

        private void Apply()
        {
            if (_spline == null) return;
            transform.position = _spline.WorldPositionAtDistance(_distance);
            var tangent = _spline.WorldTangentAtDistance(_distance);
            if (tangent.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(tangent, Vector3.up);
        }
    }
}

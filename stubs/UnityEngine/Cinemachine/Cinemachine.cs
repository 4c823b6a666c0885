// Stand-in for Unity's Cinemachine package (namespace Cinemachine), written from the callers in this repository.
// Virtual cameras keep their priority, targets and lens; the live camera is the enabled one of highest priority
// (the last enabled wins a tie) and blends are instant. The pipeline components (transposer, composer, noise)
// are found on the camera's object or its children, where a scene puts them. Paths are evaluated along
// straight segments between their waypoints. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public string Name => name;
        public int Priority { get; set; } = 10;
        public virtual Transform Follow { get; set; }
        public virtual Transform LookAt { get; set; }
        public virtual bool PreviousStateIsValid { get; set; } = true;

        protected virtual void OnEnable() => CinemachineCore.Instance.AddActiveCamera(this);

        protected virtual void OnDisable() => CinemachineCore.Instance.RemoveActiveCamera(this);
    }

    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;

        public static LensSettings Default => new LensSettings { FieldOfView = 40f };
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
    }

    public class CinemachineComposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
    }

    public class CinemachineBlend
    {
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlend ActiveBlend { get; set; }

        private void OnEnable() => CinemachineCore.Instance.Brains.Add(this);

        private void OnDisable() => CinemachineCore.Instance.Brains.Remove(this);
    }

    public sealed class CinemachineCore
    {
        public static CinemachineCore Instance { get; } = new CinemachineCore();

        private readonly List<CinemachineVirtualCameraBase> _active = new List<CinemachineVirtualCameraBase>();
        internal readonly List<CinemachineBrain> Brains = new List<CinemachineBrain>();

        private CinemachineCore() { }

        internal void AddActiveCamera(CinemachineVirtualCameraBase vcam)
        {
            _active.Remove(vcam);
            _active.Add(vcam);
        }

        internal void RemoveActiveCamera(CinemachineVirtualCameraBase vcam) => _active.Remove(vcam);

        public CinemachineBrain GetActiveBrain(int index) => Brains[index];

        /// <summary>Whether the camera is the one shown: enabled, and of the highest priority (the last enabled wins a tie).</summary>
        public bool IsLive(ICinemachineCamera vcam)
        {
            _active.RemoveAll(c => !c);
            CinemachineVirtualCameraBase live = null;
            foreach (var cam in _active)
                if (live == null || cam.Priority >= live.Priority) live = cam;
            return live != null && ReferenceEquals(live, vcam);
        }
    }

    public abstract class CinemachinePathBase : MonoBehaviour
    {
        protected abstract Vector3[] LocalPoints { get; }
        protected abstract bool Looped { get; }

        public float MaxPos
        {
            get
            {
                var count = LocalPoints.Length;
                return count == 0 ? 0f : Looped ? count : count - 1;
            }
        }

        private Vector3 WorldPoint(int index)
        {
            var points = LocalPoints;
            return transform.TransformPoint(points[((index % points.Length) + points.Length) % points.Length]);
        }

        public float PathLength
        {
            get
            {
                var segments = (int)MaxPos;
                var length = 0f;
                for (var i = 0; i < segments; i++) length += Vector3.Distance(WorldPoint(i), WorldPoint(i + 1));
                return length;
            }
        }

        private float Clamp(float pos)
        {
            var max = MaxPos;
            if (!Looped) return Mathf.Clamp(pos, 0f, max);
            if (max <= 0f) return 0f;
            pos %= max;
            return pos < 0f ? pos + max : pos;
        }

        /// <summary>The world position at a path position (0 at the first waypoint, 1 at the next …).</summary>
        public Vector3 EvaluatePosition(float pos)
        {
            if (LocalPoints.Length == 0) return transform.position;
            pos = Clamp(pos);
            var index = Mathf.FloorToInt(pos);
            if (index >= (int)MaxPos) return WorldPoint((int)MaxPos);
            return Vector3.Lerp(WorldPoint(index), WorldPoint(index + 1), pos - index);
        }

        public Vector3 EvaluateTangent(float pos)
        {
            if (LocalPoints.Length < 2) return transform.forward;
            pos = Clamp(pos);
            var index = Mathf.Min(Mathf.FloorToInt(pos), (int)MaxPos - 1);
            return WorldPoint(index + 1) - WorldPoint(index);
        }

        /// <summary>
        /// Waypoint roll is ignored here: the rotation looks along the straight segment with the
        /// path object's up. Cinemachine turns it by the roll interpolated between waypoints.
        /// </summary>
        public Quaternion EvaluateOrientation(float pos)
        {
            var tangent = EvaluateTangent(pos);
            return tangent.sqrMagnitude < 1e-8f ? transform.rotation : Quaternion.LookRotation(tangent, transform.up);
        }

        /// <summary>The path position nearest to a world point, sampling each segment in stepsPerSegment steps;
        /// a searchRadius below 0 searches every segment, otherwise only those within it of startSegment.</summary>
        public float FindClosestPoint(Vector3 p, int startSegment, int searchRadius, int stepsPerSegment)
        {
            var segments = (int)MaxPos;
            if (segments == 0) return 0f;
            var first = 0;
            var last = segments - 1;
            if (searchRadius >= 0)
            {
                first = Looped ? startSegment - searchRadius : Math.Max(0, startSegment - searchRadius);
                last = Looped ? startSegment + searchRadius : Math.Min(segments - 1, startSegment + searchRadius);
            }
            var steps = Math.Max(1, stepsPerSegment);
            var best = 0f;
            var bestDistance = float.MaxValue;
            for (var segment = first; segment <= last; segment++)
                for (var step = 0; step <= steps; step++)
                {
                    var pos = segment + (float)step / steps;
                    var distance = (EvaluatePosition(pos) - p).sqrMagnitude;
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = Clamp(pos);
                    }
                }
            return best;
        }
    }

    public class CinemachineSmoothPath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            public Vector3 position;
            public float roll;
        }

        public bool m_Looped;
        public Waypoint[] m_Waypoints = new Waypoint[0];

        protected override Vector3[] LocalPoints => m_Waypoints.Select(w => w.position).ToArray();
        protected override bool Looped => m_Looped;
    }

    public class CinemachinePath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            public Vector3 position;
            public Vector3 tangent;
            /// <summary>
            /// The tangent is kept but never read, so this path bends sharply at each waypoint;
            /// CinemachinePath shapes a curve between waypoints with these tangents.
            /// </summary>
            public float roll;
        }

        public bool m_Looped;
        public Waypoint[] m_Waypoints = new Waypoint[0];

        protected override Vector3[] LocalPoints => m_Waypoints.Select(w => w.position).ToArray();
        protected override bool Looped => m_Looped;
    }
}

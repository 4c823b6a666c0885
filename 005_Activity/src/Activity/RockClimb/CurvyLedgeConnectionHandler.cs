/*
 * Holds a ledge's outgoing transition rules and decides which CurvyLedge the climber moves to.
 * GetTransitionLedge tries TransitionSettings in array order and returns the first target that
 * CalculateIfCanTransition accepts. A setting is rejected when its target is inactive and is
 * accepted outright when ForceTransition is set. Otherwise the climber's lateral movement must
 * pass 0.01 on the configured side, and a dynamic option also needs the target segment to be
 * within TransitionDistance in the x-y plane.
 */
using FluffyUnderware.Curvy;
using General.Attributes;
using General.Globals;
using JetBrains.Annotations;
using UnityEngine;

namespace Activity.RockClimb
{
    public class CurvyLedgeConnectionHandler : MonoBehaviour
    {
        public ConnectionSetting[] TransitionSettings;

        private readonly Vector3Filter _defaultTransitionFilter = new Vector3Filter(true, false, false);
        /// <summary>
        /// Dead zone for lateral movement; for example, with Side.Left, xDelta must be below -0.01,
        /// so 0.005 starts no transition either way.
        /// </summary>
        private readonly float transitionMovementThreshold = 0.01f;

        [System.Serializable]
        public class DynamicConnectionOptions
        {
            public bool IsDynamic;
            public CurvySplineSegment TargetSegment;
            [SerializeField] public float TransitionDistance = 1f;
        }

        [System.Serializable]
        public class ConnectionSetting
        {
            public Side TransitionDirection;
            public CurvyLedge TargetLedge;

            [Header("Optional")] public DynamicConnectionOptions DynamicConnectionOption = null;

            public bool ForceTransition = true;
        }

        [CanBeNull]
        public CurvyLedge GetTransitionLedge(CurvyLedgeTraverser ledgeTraverser)
        {
            // Array order sets the priority: an earlier passing setting wins over a later one.
            foreach (var setting in TransitionSettings)
            {
                var didTransition = CalculateIfCanTransition(ledgeTraverser, setting);

                if (!didTransition)
                {
                    continue;
                }

                return setting.TargetLedge;
            }

            return null;
        }

        public bool CalculateIfCanTransition(CurvyLedgeTraverser ledgeTraverser,
            ConnectionSetting connectSetting)
        {
            if (!connectSetting.TargetLedge.gameObject.activeInHierarchy)
            {
                return false;
            }

            // Find if the player is within the transition boundaries
            var canTransition = false;
            // The lateral delta is read from the RockClimberController on the traverser's
            // GameObject.
            var xDelta = ledgeTraverser.GetComponent<RockClimberController>().LateralBodyInputMapper.xDelta;

            if (connectSetting.ForceTransition)
            {
                return true;
            }

            // A Side value not listed here leaves canTransition false.
            switch (connectSetting.TransitionDirection)
            {
                case Side.Left:
                    canTransition = xDelta < -transitionMovementThreshold;
                    break;
                case Side.Right:
                    canTransition = xDelta > transitionMovementThreshold;
                    break;
                case Side.Both:
                    canTransition = Mathf.Abs(xDelta) > transitionMovementThreshold;
                    break;
            }

            // Find if it's within the transition distance
            if (connectSetting.DynamicConnectionOption.IsDynamic)
            {
                var transitionDistance = connectSetting.DynamicConnectionOption.TransitionDistance;
                var distToTarget = connectSetting.DynamicConnectionOption.TargetSegment.transform.position -
                                   transform.position;
                // Zeroing z leaves only x-y separation, compared squared; for example,
                // TransitionDistance 1 and an offset of (0.6, 0.9) give 1.17 > 1, which blocks the
                // transition.
                distToTarget.z = 0;

                if (distToTarget.sqrMagnitude > transitionDistance * transitionDistance)
                {
                    canTransition = false;
                }
            }

            return canTransition;
        }
    }
}

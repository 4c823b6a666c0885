/*
 * Chooses one pose as the active player from each batch of detected poses. The choice is either
 * the pose whose shoulder midpoint lies nearest x = 0, or, in sticky mode, a pose whose id was
 * chosen recently. DetermineActivePose dispatches on TrackingMode. Sticky mode keeps a priority
 * list of ids across calls, timed by the caller's unscaled time. When no listed id is present, it
 * falls back to the centermost pose and adds that pose's id to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace InputValvotix.MoveNet
{
    public class ActivePoseTracker
    {
        public enum ActivePoseTrackingMode
        {
            Centermost,
            Sticky
        }

        /// <summary>
        /// Seconds an id may go unmatched before sticky mode forgets it.
        /// </summary>
        private const float StickyIdTimeToLive = 1f;

        /// <summary>
        /// Ordered by priority, earliest entry first; matching an id discards every entry after it.
        /// </summary>
        private List<StickyModeTrackedId> _stickyModeTrackedIds = new List<StickyModeTrackedId>();

        public ActivePoseTracker()
        {
            UnityEngine.Assertions.Assert.IsTrue(true);
            SetTrackingMode(ActivePoseTrackingMode.Centermost);
        }

        public ActivePoseTrackingMode TrackingMode { get; private set; }

        public IEnumerable<ulong> GetStickyModeTrackedIds()
        {
            return _stickyModeTrackedIds.Select(i => i.Id);
        }

        public void SetTrackingMode(ActivePoseTrackingMode trackingMode)
        {
            TrackingMode = trackingMode;
        }

        [CanBeNull]
        public PoseWithId DetermineActivePose(IList<PoseWithId> poses, float unscaledTime)
        {
            if (!poses.Any())
            {
                return null;
            }

            PoseWithId activePose = TrackingMode switch
            {
                ActivePoseTrackingMode.Centermost => GetCentermostPose(poses),
                ActivePoseTrackingMode.Sticky => GetStickyPose(poses, unscaledTime),
                _ => throw new ArgumentOutOfRangeException()
            };

            return activePose;
        }

        public static Vector2 GetPosePosition(PoseData pose)
        {
            // Midpoint of the two shoulders; for example, shoulders at x = -0.2 and x = 0.4 give x
            // = 0.1.
            return (pose.GetPosition(BodyPart.ShoulderLeft) + pose.GetPosition(BodyPart.ShoulderRight)) / 2;
        }

        /// <summary>
        /// Keeps the pose with the smallest absolute x of its shoulder midpoint; because the
        /// comparison is strict, the first pose in the list wins a tie.
        /// </summary>
        private PoseWithId GetCentermostPose(IList<PoseWithId> poses)
        {
            PoseWithId activePose = new PoseWithId();
            float closestToZero = float.MaxValue;
            foreach (PoseWithId pose in poses)
            {
                float curDistFromZero = Math.Abs(GetPosePosition(pose.Data).x);
                if (curDistFromZero < closestToZero)
                {
                    closestToZero = curDistFromZero;
                    activePose = pose;
                }
            }

            return activePose;
        }

        private PoseWithId GetStickyPose(IList<PoseWithId> poses, float unscaledTime)
        {
            PoseWithId foundPose = null;
            // Drops ids whose last match is 1 s or more old; for example, at time 5.0 an id
            // matched at 4.2 stays and one matched at 3.9 goes.
            _stickyModeTrackedIds = _stickyModeTrackedIds
                .Where(i => unscaledTime - i.UnscaledTime < StickyIdTimeToLive).ToList();
            for (int i = 0; i < _stickyModeTrackedIds.Count; i++)
            {
                StickyModeTrackedId trackedId = _stickyModeTrackedIds[i];
                List<PoseWithId> stickyPoses = poses.Where(p => p.Id == trackedId.Id).ToList();
                if (stickyPoses.Any())
                {
                    foundPose = stickyPoses.First();
                    // Keeps the ids up to the matched one and refreshes its time; with [A, B, C]
                    // and only B present, C is discarded while A keeps aging until it expires.
                    _stickyModeTrackedIds = _stickyModeTrackedIds.GetRange(0, i + 1);
                    _stickyModeTrackedIds[i].UnscaledTime = unscaledTime;
                    break;
                }
            }

            if (foundPose == null)
            {
                // No remembered id is present, so the centermost pose is chosen and appended as
                // the lowest-priority entry.
                foundPose = GetCentermostPose(poses);
                StickyModeTrackedId newTrackedId = new StickyModeTrackedId(foundPose.Id, unscaledTime);
                _stickyModeTrackedIds.Add(newTrackedId);
            }

            return foundPose;
        }

        private class StickyModeTrackedId
        {
            public StickyModeTrackedId(ulong id, float unscaledTime)
            {
                Id = id;
                UnscaledTime = unscaledTime;
            }

            public ulong Id { get; private set; }

            public float UnscaledTime { get; set; }
        }
    }
}

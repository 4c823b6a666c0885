using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InputValvotix.MoveNet
{
    public class PoseIdTracker
    {
        public const float SnapshotTimeToLive = 3f;
        
        private readonly bool _verboseLogging;
        private readonly List<PoseSnapshot> _prevPoseSnapshots = new List<PoseSnapshot>();

        /// <summary>
        /// Static, so ids are unique across every tracker in the process and are never reused.
        /// </summary>
        private static ulong _nextId = 1;

        /// <summary>
        /// Matches poses to recent snapshots greedily in detection order, so an earlier pose takes
        /// its nearest snapshot first. At most one pose that is left over gets a new id per call;
        /// any others after it are dropped.
        /// </summary>
        public List<PoseWithId> DetermineIds(IList<PoseData> poses, float unscaledTime)
        {
            var newPoses = new List<PoseWithId>();

            var prevPoses = new List<PoseSnapshot>(_prevPoseSnapshots);
            var detectedPoses = new List<PoseData>(poses);

            //Cull all pose snapshots that are too old from the list
            prevPoses = prevPoses.Where(s => unscaledTime - s.UnscaledTime < SnapshotTimeToLive).ToList();

            //Compare the active poses against the previously known poses 
            //and assign the same ids
            while (prevPoses.Any() && detectedPoses.Any())
            {
                var activePose = detectedPoses.First();

                var pastSnapshot = GetClosestSnapshotToPose(activePose, prevPoses);

                var poseWithId = new PoseWithId(activePose, pastSnapshot.Id);
                newPoses.Add(poseWithId);

                prevPoses.Remove(pastSnapshot);
                detectedPoses.Remove(activePose);
            }

            //Assign a new id to the first pose data that is leftover
            //This could either be the start of processing new data or
            //a new user entering the game.
            if (detectedPoses.Any())
            {
                var activePose = detectedPoses.First();
                var poseWithId = new PoseWithId(activePose, _nextId);
                newPoses.Add(poseWithId);

                detectedPoses.Remove(activePose);
                _nextId++;
            }

            _prevPoseSnapshots.Clear();

            //Add the last remaining snapshots back
            foreach (var llastSnapshots in prevPoses)
            {
                if (_verboseLogging)
                {
                    Debug.Log($"[Snapshot] ID: {llastSnapshots.Id} | Pos: {llastSnapshots.PosePosition:F2}");
                }

                _prevPoseSnapshots.Add(llastSnapshots);
            }

            //Update recent snapshots
            foreach (var pose in newPoses)
            {
                var d = pose.Data;
                //New pose position is only based on the hip and shoulder positions
                var poseCenter = (d.GetPosition(BodyPart.HipLeft) + d.GetPosition(BodyPart.HipRight) +
                                  d.GetPosition(BodyPart.ShoulderLeft) + d.GetPosition(BodyPart.ShoulderRight)) / 4;

                var poseSnapshot = new PoseSnapshot
                {
                    Id = pose.Id,
                    PosePosition = poseCenter,
                    UnscaledTime = unscaledTime,
                };

                if (_verboseLogging)
                {
                    Debug.Log($"[Pose] ID: {pose.Id} | Pos: {poseCenter:F2}");
                }

                // Matched snapshots are replaced with the current position and time, which
                // restarts their 3-second lifetime.
                _prevPoseSnapshots.Add(poseSnapshot);
            }

            if (!newPoses.GroupBy(p => p.Id).All(g => g.Count() == 1))
            {
                string allAssignedIds = string.Join(", ", newPoses.Select(p => p.Id.ToString()).ToArray());
                Debug.LogErrorFormat("Not all assigned Pose IDs are unique. {0}", allAssignedIds);
            }

            //When collecting the newPoses list we create them sorted based on
            //the detected poses, not the ids. The OrderBy ensures that they are
            //in ID order afterwards. 
            return newPoses.OrderBy(p => p.Id).ToList();
        }

        private PoseSnapshot GetClosestSnapshotToPose(PoseData pose,
            IList<PoseSnapshot> snapshots)
        {
            float closestSnapshotDist = float.MaxValue;
            PoseSnapshot closestPoseSnapshot = null;
            foreach (var snapshot in snapshots)
            {
                //Calculate the distance metric (always positive) between the chosen pose data and the snapshot
                var distance = GetDistanceValueBetweenPoseAndSnapshot(pose, snapshot);

                // Written so that a NaN distance is skipped; if every distance is NaN, null comes
                // back.
                if (!(distance < closestSnapshotDist))
                {
                    //No update needed to the snapshot, not closer than the one that we have 
                    continue;
                }

                closestSnapshotDist = distance;
                closestPoseSnapshot = snapshot;
            }

            return closestPoseSnapshot;
        }

        private float GetDistanceValueBetweenPoseAndSnapshot(PoseData pose, PoseSnapshot snapshot)
        {
            //Compare the positions of the hips and shoulders
            var poseCenter = (pose.GetPosition(BodyPart.HipLeft) + pose.GetPosition(BodyPart.HipRight) +
                              pose.GetPosition(BodyPart.ShoulderLeft) + pose.GetPosition(BodyPart.ShoulderRight)) / 4;

            var diff = poseCenter - snapshot.PosePosition;
            // The squared distance gives the same order as the real distance and avoids a square
            // root.
            return diff.sqrMagnitude;
        }
    }

    public class PoseSnapshot
    {
        public ulong Id { get; set; }
        public Vector2 PosePosition { get; set; }
        public float UnscaledTime { get; set; }
    }
}

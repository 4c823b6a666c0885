/*
 * Drives the slalom player. Each frame outside a rewind it turns the body by the lean input, sets
 * rigidbody velocity from ground slope and lean, smooths the animator, and records a snapshot.
 * Snapshots are kept for 12 seconds of in-game time. Hitting an Obstacle starts a coroutine that
 * replays snapshots backwards for up to 4 seconds and drops the newer ones. It then pauses one
 * second and restores speed and velocity.
 */
using General;
using General.Attributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Activity.SlalomNew
{
    public class PlayerControl : ValvotixMonoBehaviour
    {
        [FindInScene]
        private SlalomInputControl _input;
        [FindInScene]
        private RewindDisplay _rewindDisplay;
        [GetComponent]
        private Rigidbody _myRigidbody;
        [SerializeField]
        private Animator _characterAnimator;
        [SerializeField]
        private LayerMask _groundLayer;
        [GetComponent(Mode = GetComponentMode.IncludeChildren)]
        private PlayerGroundingMeshRotator _meshRotatePoint;

        private Coroutine _rewindCoroutine;
        private TimeSpan _inGameTime;

        private class SavedPosition
        {
            public Vector3 Pos;
            public Quaternion Rot;
            public TimeSpan TimeStamp;
            public Vector3 Velocity;
            public float Speed;
            public float LeanRatio;
        }
        private List<SavedPosition> _savedPositions = new List<SavedPosition>();
        public float CurrentSpeed { get; private set; }

        private const float MaxForce = 60f;
        private const float TurnSpeedPenalty = 0.75f;
        private const float AdjustSpeed = 15f;
        private const float MaxSlopeAngle = 60f;
        private const float SpeedGain = 2f;
        private const float SpeedLoss = 1f;
        private const float BonusAngle = 5f;
        private const float ForwardCastHeight = 1f;
        private const float ForwardCastDist = 1.2f;
        private const float SphereCastRad = .4f;
        private const float TurnForce = 65f;
        private const float AnimLerpSpeed = 15f;
        private const float MaxSavedTime = 12f;
        private const float RewindedTime = 4f;

        private const int RewindSpeed = 2;

        protected override void Start()
        {
            base.Start();
        }

        private void Update()
        {
            // Ground alignment runs even during a rewind, so the mesh keeps tilting to the terrain
            // while the coroutine moves the body.
            _meshRotatePoint.UpdateModelRotation(_groundLayer);
            if (_rewindCoroutine != null)
                return;

            float leanRatio = _input.GetWeightShiftRatio();
            Turn(leanRatio);
            SetForwardVelocity(_meshRotatePoint.transform.localEulerAngles.x, leanRatio);
            SetAnimatorValues(leanRatio);
            SavePosition(leanRatio);
        }

        private void SetForwardVelocity(float xRot, float leanRatio)
        {
            // Wraps pitch into -180..180. A nose-down (downhill) tilt is then positive and an
            // uphill tilt negative.
            while (xRot > 180)
                xRot -= 360;

            // The slope factor is (pitch + 5) clamped to 0..60, divided by 60. Flat ground gives
            // about 0.083, a 25-degree descent gives 0.5, and climbs steeper than 5 degrees give
            // 0. Full lean cuts the base of 60 to 15, so full lean on a 25-degree descent targets
            // 7.5.
            float slopeMult = Mathf.Clamp((xRot + BonusAngle), 0, MaxSlopeAngle) / MaxSlopeAngle;
            float targetSpeed = (MaxSlopeAngle - ((MaxSlopeAngle * TurnSpeedPenalty) * Mathf.Abs(leanRatio)))
                * slopeMult;

            Vector3 currentVel = _myRigidbody.linearVelocity;

            // Speed rises at 2 per second and falls at 1 per second.
            float changeSpeed = (CurrentSpeed > targetSpeed ? SpeedLoss : SpeedGain);
            CurrentSpeed = Mathf.MoveTowards(CurrentSpeed, targetSpeed, changeSpeed * Time.deltaTime);

            Vector3 targetVel = _meshRotatePoint.transform.forward * CurrentSpeed;
            // The aimed velocity's vertical part is replaced by the rigidbody's current one, so
            // gravity keeps acting.
            targetVel.y = currentVel.y;


            _myRigidbody.linearVelocity = targetVel;
        }

        private bool IsPathBlocked()
        {
            bool result = false;

            RaycastHit[] hits = Physics.SphereCastAll(
                new Ray(transform.position + (_meshRotatePoint.transform.up * ForwardCastHeight), _meshRotatePoint.transform.forward),
                SphereCastRad,
                ForwardCastDist);
            RaycastHit[] validHits = hits.Where((h) => (h.transform != transform && (h.transform.gameObject.layer != _groundLayer))).ToArray();

            if (validHits.Length > 0)
            {
                result = true;
            }

            return result;
        }

        private void Turn(float turnRatio)
        {
            // A lean of 1 turns 65 degrees per second, which is about 1.08 degrees per frame at 60
            // fps.
            float wantRot = turnRatio  *TurnForce * Time.deltaTime;
            transform.eulerAngles += new Vector3(0, wantRot, 0);
        }

        private void SetAnimatorValues(float leanRatio)
        {
            float targVal = Mathf.Lerp(_characterAnimator.GetFloat("Turn"), leanRatio, AnimLerpSpeed * Time.deltaTime);
            _characterAnimator.SetFloat("Turn", targVal);
        }

        public void ResetPlayer(Transform resetPoint)
        {
            transform.position = resetPoint.position;
            transform.rotation = resetPoint.rotation;
            CurrentSpeed = 0;
            // The history is replaced, so a later rewind cannot pull the player back to where they
            // were before the reset.
            ClearSavedPositions();
        }

        private void OnCollisionEnter(Collision coll)
        {
            // While a rewind runs, further collisions cannot start another one.
            if (_rewindCoroutine != null)
                return;

            if (coll.gameObject.GetComponentInParent<Obstacle>())
            {
                _rewindCoroutine = StartCoroutine(RewindPlayer());
            }
        }
        private void SavePosition(float leanRatio)
        {
            _inGameTime += TimeSpan.FromSeconds(Time.deltaTime);
            SavedPosition saveTarget = new SavedPosition()
            {
                Pos = transform.position,
                Rot = transform.rotation,
                TimeStamp = _inGameTime,
                Velocity = _myRigidbody.linearVelocity,
                Speed = CurrentSpeed,
                LeanRatio = leanRatio
            };
            _savedPositions.Add(saveTarget);

            TrimSavedPositions();
        }

        /// <summary>
        /// Remove anything older than MaxSavedTime
        /// </summary>
        private void TrimSavedPositions()
        {
            // After each removal the index steps back, so the entry that shifted into that slot is
            // still checked.
            for (int i = 0; i < _savedPositions.Count; i++)
            {
                if ((_inGameTime - _savedPositions[i].TimeStamp).TotalSeconds > MaxSavedTime)
                {
                    _savedPositions.RemoveAt(i);
                    i--;
                }
            }
        }

        private void ClearSavedPositions()
        {
            _savedPositions = new List<SavedPosition>();
        }

        private IEnumerator RewindPlayer()
        {
            // Walks the history from newest to oldest, two entries per frame, so playback runs at
            // twice the recorded rate. It stops when an entry is 4 or more seconds older than now,
            // or when the list runs out.
            int i = _savedPositions.Count - 1;
            int lastUsedPos = i;

            _myRigidbody.isKinematic = true;
            _rewindDisplay.StartRewind();
            while ((i >= 0) && ((_inGameTime - _savedPositions[i].TimeStamp).TotalSeconds < RewindedTime))
            {
                SavedPosition savedPos = _savedPositions[i];
                transform.position = savedPos.Pos;
                transform.rotation = savedPos.Rot;
                SetAnimatorValues(savedPos.LeanRatio);
                lastUsedPos = i;

                i -= RewindSpeed;
                yield return null;
            }

            // In-game time moves back to the first entry outside the window (or to the oldest
            // entry), so new snapshots continue from there.
            if (_savedPositions.Count > 0)
                _inGameTime = _savedPositions[Mathf.Max(i, 0)].TimeStamp;
            // Entries from lastUsedPos up are removed, and one entry is kept whenever any exist.
            // For example, with 100 entries and frames 99, 97, ... 41 shown, keepCount is 41 and
            // indices 41..99 are dropped.
            int keepCount = Mathf.Min(Mathf.Max(lastUsedPos, 1), _savedPositions.Count);
            _savedPositions.RemoveRange(keepCount, _savedPositions.Count - keepCount);
            _rewindDisplay.EndRewind();
            _rewindDisplay.SetPlayVisible(true);

            yield return new WaitForSeconds(1);

            _rewindDisplay.SetPlayVisible(false);
            _myRigidbody.isKinematic = false;
            if (_savedPositions.Count > 0)
            {
                // Speed and velocity are restored from index 0, the oldest kept snapshot.
                CurrentSpeed = _savedPositions[0].Speed;
                _myRigidbody.linearVelocity = _savedPositions[0].Velocity;
            }
            // Clearing the handle lets Update and OnCollisionEnter act again.
            _rewindCoroutine = null;
        }
    }
}

/*
 * Handles the player's hits with temple obstacles and grants two seconds of invulnerability after
 * each counted hit. A regular obstacle hit notifies listeners, registers a failed dodge and marks
 * the obstacle hit. A squat obstacle counts as a hit only when the squat value is at or below
 * 0.95, and the input is notified of the encounter either way.
 */
using System;
using System.Collections;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.Temple
{
    [RequireComponent(typeof(Collider))]
    public class TemplePlayerCollisionManager : ValvotixMonoBehaviour
    {
        [FindInScene] private TempleActivityController _activityController;
        [SerializeField] private TempleInput _input;
        
        private Collider _collider;

        private const float InvulnerableTime = 2.0f;
        private bool _isInvulnerable;
        private Coroutine _invulnerableCoroutine;
        private float _invulnerableTimer;
        
        public Action OnCollidedWithObstacle;

        protected override void Awake()
        {
            base.Awake();
            
            // Cached for EnableCollision and DisableCollision; RequireComponent ensures a collider
            // exists.
            _collider = GetComponent<Collider>();
        }

        public void EnableCollision()
        {
            _collider.enabled = true;
        }
        
        public void DisableCollision()
        {
            _collider.enabled = false;
        }

        public void HandleObstacleCollision(TempleObstacle obstacle)
        {
            if (_isInvulnerable)
            {
                return;
            }

            BecomeInvulnerable();
            OnCollidedWithObstacle?.Invoke();
            _activityController.MessageManager.RegisterDodgeResult(false);
            obstacle.Hit();
        }
        
        public void HandleSquatObstacleCollision()
        {
            if (_input.SquatValue <= 0.95f)
            {
                // Invulnerability only skips the penalty; the encounter notice below still runs.
                if (_isInvulnerable) return;

                BecomeInvulnerable();
                OnCollidedWithObstacle?.Invoke();
            }

            _input.NotifySquatObstacleEncountered();
        }

        private void BecomeInvulnerable()
        {
            // Stops any running timer first so an older coroutine can't clear the flag before the
            // new two seconds end.
            if (_invulnerableCoroutine != null)
            {
                StopCoroutine(_invulnerableCoroutine);
            }
            _invulnerableCoroutine = StartCoroutine(CO_BecomeInvulnerable());
        }

        private IEnumerator CO_BecomeInvulnerable()
        {
            _isInvulnerable = true;
            yield return new WaitForSeconds(InvulnerableTime);
            _isInvulnerable = false;
            _invulnerableCoroutine = null;
        }
    }
}

/*
 * Runs a one-time timed rock shower. StartGeneration starts the countdown and a coroutine that
 * asks the obstacle generator for rocks, alternating targeted and untargeted drops with occasional
 * extras, until the 30-second timer in Update runs out. The coroutine then waits for the screen to
 * clear and two more seconds before calling StopGeneration. StopGeneration clears rocks, resets
 * the camera, notifies the message manager and fades the score display back in. Spawn gaps shorten
 * as the global Reflex parameter rises.
 */
using System.Collections;
using Activity.General;
using Activity.RockClimbing.Controllers;
using General;
using General.Attributes;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Activity.RockClimb
{
    public class RockShowerEvent : ValvotixMonoBehaviour
    {
        private bool _rockShowerActive;
        private const float RockShowerDuration = 30f;
        private float _rockShowerTimer;        
        
        // Generation lerp parameters
        private const float _rockGenerateMinTime = 0.5f, _rockGenerateMaxTime = 3f;
        private const float GenerationRandomBuffer = 1.5f;

        [FindInScene]
        private RockClimbActivityController _gameController;

        [FindInScene]
        private RockClimbObstacleGenerator _obstacleGenerator;

        public UnityEvent RockShowerStartedEvent;
        public UnityEvent RockShowerFinishedEvent;
        
        private Coroutine _rockGenerationRoutine;
        private bool _hasTriggered;
        
        [UsedImplicitly]
        public void StartGeneration() {
            // _hasTriggered is never reset here, so later calls do nothing even after the shower
            // has finished.
            if (_hasTriggered) {
                return;
            }
            
            _rockShowerTimer = RockShowerDuration;
            _rockShowerActive = true;
            RockShowerStartedEvent.Invoke();
            // Stopping any earlier routine keeps only one generation coroutine alive.
            if (_rockGenerationRoutine != null) {
                StopCoroutine(_rockGenerationRoutine);
            }
            _rockGenerationRoutine = StartCoroutine(RunRockShower());

            _hasTriggered = true;
            
            _gameController.RockClimbMessageManager.IsInRockShower = true;
            _gameController.ScoreAndTimeDisplay.FadeOut();
        }

        public void StopGeneration() {
            _rockShowerActive = false;
            if (_rockGenerationRoutine != null) {
                StopCoroutine(_rockGenerationRoutine);
            }
            // Can also be called from outside to end the shower early; rocks are cleared without
            // dodge events.
            DestroyAllRocks();
            RockShowerFinishedEvent.Invoke();
            SetRockShowerCamera(false);
            _gameController.RockClimbMessageManager.IsInRockShower = false;
            _gameController.RockClimbMessageManager.RegisterRockShowerComplete();
            _gameController.ScoreAndTimeDisplay.FadeIn();
            
        }

        private void Update() {
            if (!_rockShowerActive) {
                return;
            }
            
            // Only counts down; the coroutine reads the timer to decide when to stop spawning.
            _rockShowerTimer -= Time.deltaTime;
        }

        private IEnumerator RunRockShower() {
            bool targetPlayer = true;
            bool canSpawnDuplicate = false;
            while (_rockShowerTimer > 0) {
                _obstacleGenerator.GenerateRock(targetPlayer);
                // Alternates, so every other drop aims at the climber.
                targetPlayer = !targetPlayer;

                // Every second iteration rolls for one extra untargeted rock: a value in 0..1.5
                // below Reflex, so Reflex 0.75 gives a 50% chance and Reflex 0 none.
                if (canSpawnDuplicate) {
                    if (Random.Range(0f, GenerationRandomBuffer) < GlobalPlayerParameters.Reflex) {
                        _obstacleGenerator.GenerateRock(false);
                    }
                    canSpawnDuplicate = false;
                } else {
                    canSpawnDuplicate = true;
                }
                
                yield return new WaitForSeconds(GetTimeBetweenRocks());
            }
            
            // Waits until tracked rocks are gone, so the shower ends only after the last rock has
            // passed or been removed.
            while (_obstacleGenerator.AreRocksOnScreen) {
                yield return null;
            }
            
            yield return new WaitForSeconds(2);
            
            StopGeneration();
            _rockGenerationRoutine = null;
        }

        private float GetTimeBetweenRocks() {
            // Gap between spawns runs from 3 seconds at Reflex 0 down to 0.5 at Reflex 1 (Lerp
            // clamps), plus 0 to 1.5 seconds of random delay; e.g. Reflex 0.5 gives 1.75 to 3.25
            // seconds.
            return Mathf.Lerp(_rockGenerateMaxTime, _rockGenerateMinTime, GlobalPlayerParameters.Reflex) + Random.Range(0, GenerationRandomBuffer);
        }

        public void DestroyAllRocks() {
            _obstacleGenerator.ClearAllRocks();
        }

        /// <summary>
        /// True switches to the camera named ShowerCam; false resets the camera.
        /// </summary>
        public void SetRockShowerCamera(bool state) {
            if (state) {
                CinemachineController.ChangeCamera("ShowerCam");
            }
            else {
                CinemachineController.ResetCamera(false);
            }
        }
    }
}

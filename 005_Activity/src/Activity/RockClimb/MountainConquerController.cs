/*
 * Runs the end of a climb once the mountain is scaled. It waits for the end of the frame, raises
 * ConqueredEvent, waits 5 seconds, then finishes the activity. A flag blocks a second run while
 * one is in progress.
 */
using System;
using System.Collections;
using Activity.RockClimbing.Controllers;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.RockClimb {
    public class MountainConquerController : ValvotixMonoBehaviour {
        /// <summary>
        /// Starts with an empty handler, so Invoke never finds the event null.
        /// </summary>
        public event Action<Mountain> ConqueredEvent = x => { };
        [FindInScene] private RockClimbActivityController _activityControl;

        private bool _conqueringMountain;


        public void ConquerMountain(Mountain m) {
            // Calls made while a run is in progress are ignored.
            if (_conqueringMountain) {
                Debug.Log("Already conquering mountain");
                return;
            }


            _conqueringMountain = true;
            StartCoroutine(ConquerMountainIEnum(m));
        }

        private IEnumerator ConquerMountainIEnum(Mountain m) {
            yield return new WaitForEndOfFrame();
            ConqueredEvent.Invoke(m);
            yield return new WaitForSeconds(5f);
            _activityControl.FinishActivity();

            _conqueringMountain = false;
        }
    }
}

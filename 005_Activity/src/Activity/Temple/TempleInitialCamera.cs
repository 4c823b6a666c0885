/*
 * Holds back the intro camera sequence until TempleSceneController reports Prepared. It then hides
 * the preparation UI and runs the base intro.
 */
using Activity.General;
using UnityEngine;
using System.Collections;

namespace Activity.Temple {
    public class TempleInitialCamera : InitialCameraCinemachine {
        [SerializeField]
        private TempleSceneController _sceneController;
        [SerializeField]
        private PrepareUI _prepareUI;
        
        public override void ShowIntro() {
            StartCoroutine(ShowIntroWhenPrepareComplete());
        }

        /// <summary>
        /// WaitUntil checks the flag once per frame, so the intro starts on the first frame after
        /// PrepareScene sets Prepared.
        /// </summary>
        private IEnumerator ShowIntroWhenPrepareComplete() {
            // wait for scene to be fully ready to play
            yield return new WaitUntil(() => _sceneController.Prepared);
            _prepareUI.Disable();
            base.ShowIntro();
        }
    }
}

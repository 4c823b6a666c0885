/*
 * Runs the intro through Cinemachine priority: the intro camera starts at 11, and showing or
 * skipping drops it to 0 so the brain moves to another camera.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;

namespace Activity.General
{
    public class InitialCameraCinemachine : InitialCamera
    {
        [SerializeField] private CinemachineVirtualCamera _introCam;
        
        protected override void Awake()
        {
            _introCam.Priority = 11;
        }

        public override void ShowIntro()
        {
            _introCam.Priority = 0;
            StartCoroutine(WaitForCinemachineBlendComplete());
        }

        private IEnumerator WaitForCinemachineBlendComplete()
        {
            // IsLive stays true while the brain is still blending away from the intro camera, so
            // completion is raised only after the blend ends.
            yield return new WaitUntil(() => !CinemachineCore.Instance.IsLive(_introCam));

            EstablishingShotComplete();
        }

        public override void SkipIntro()
        {
            _introCam.Priority = 0;
            
            StartCoroutine(ToggleCinemachineBrain());
        }

        private IEnumerator ToggleCinemachineBrain()
        {
            // Waits one frame so the brain has started the blend before it is cleared, which turns
            // the skip into a cut.
            yield return null;
            CinemachineCore.Instance.GetActiveBrain(0).ActiveBlend = null;
        }
    }
}

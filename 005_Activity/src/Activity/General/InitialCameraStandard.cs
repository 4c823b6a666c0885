using System.Collections;
using UnityEngine;

namespace Activity.General
{
    /// <summary>
    /// Intro camera that is a camera of its own: it is live from the start of the scene, holds the
    /// establishing shot for its length, then hands over to the game camera. Subclasses that move
    /// the camera themselves call OnIntroComplete when their shot ends.
    /// </summary>
    public class InitialCameraStandard : InitialCamera
    {
        [SerializeField] protected Camera _initialCamera;
        [SerializeField] protected Camera _gameCamera;

        protected override void Start()
        {
            base.Start();
            SetInitialCameraActive(true);
        }

        public override void ShowIntro()
        {
            StartCoroutine(WaitForEstablishingShot());
        }

        public override void SkipIntro()
        {
            StopAllCoroutines();
            OnIntroComplete();
        }

        private IEnumerator WaitForEstablishingShot()
        {
            yield return new WaitForSecondsRealtime(EstablishingShotLength);
            OnIntroComplete();
        }

        protected void OnIntroComplete()
        {
            SetInitialCameraActive(false);
            EstablishingShotComplete();
        }

        protected virtual void SetInitialCameraActive(bool active)
        {
            if (_initialCamera != null)
            {
                _initialCamera.gameObject.SetActive(active);
            }

            if (_gameCamera != null)
            {
                _gameCamera.gameObject.SetActive(!active);
            }
        }
    }
}

/*
 * Runs the camera basics tutorial as one step of the login flow and reports when it ends. Show
 * creates the tutorial once, subscribes to its Finished event and begins it. When the tutorial
 * finishes, the camera renderer is hidden and OnComplete is raised. Disabling the object aborts
 * any tutorial already created.
 */
using System;
using Assessment.FirstTimeAssessment;
using Assessment.FirstTimeAssessment.Screens;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Login
{
    public class CameraBasicsStep : MonoBehaviour
    {
        [SerializeField] private CameraTutorialScreen _screen;
        [SerializeField] private AudioSource _audioSource;
        
        private CameraBasicsTutorial _tutorial;
        public event Action OnComplete;

        private void Awake()
        {
            _screen.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            _tutorial?.Abort();
        }

        public void Show()
        {
            gameObject.SetActive(true);

            if (_tutorial == null)
            {
                // Created lazily and then kept, so the Finished handler is attached only once
                // however often Show is called.
                _tutorial = new CameraBasicsTutorial(this, _screen,  _audioSource, true, true);
                _tutorial.Finished += HandleTutorialFinished;
            }
             
            _tutorial.Begin();
        }

        private void HandleTutorialFinished()
        {
            if (_screen.CameraRenderer != null)
            {
                _screen.CameraRenderer.gameObject.SetActive(false);
            }

            OnComplete?.Invoke();
        }
    }
}

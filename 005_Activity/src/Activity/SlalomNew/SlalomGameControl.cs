/*
 * Activity controller for the slalom. It supplies no level or config and an empty metric manager,
 * starts the activity timer in Awake, and keeps the inspector-set reset point as the base.
 * ResetGameObjects blanks every sign, places the player at the current reset point and snaps the
 * camera rotation. It shows the full tutorial only when resetting at the base point.
 */
using Activity.Configs;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomNew
{
    public class SlalomGameControl : BaseActivityController
    {
        [SerializeField]
        private CameraSmoothFollow _camera;
        [SerializeField]
        private BasicTutorialScreen _tutorial;

        [FindInScene]
        private ActivityTimeController _timeController;

        [SerializeField]
        private Transform _currentResetPoint;
        private Transform _baseResetPoint;

        protected override ActivityLevel CreateActivityLevel()
        {
            return null;
        }

        protected override IConfigProvider CreateConfigProvider(ActivityLevel activityLevel)
        {
            return null;
        }

        protected override ActivityMetricManager CreateMetricManager()
        {
            return new EmptyActivityMetricManager();
        }

        // Its empty metric manager has no module to report a result under.
        public override bool ReportsToPatientHistory => false;

        protected override void LoadRoundParameters()
        {
        }

        public void SetResetPoint(Transform resetPoint)
        {
            _currentResetPoint = resetPoint;
        }

        public override void ResetGameObjects()
        {
            Signage[] allSigns = FindObjectsByType<Signage>(FindObjectsSortMode.None);
            foreach (var sign in allSigns)
            {
                sign.Reset();
            }
            FindAnyObjectByType<PlayerControl>().ResetPlayer(_currentResetPoint);
            _camera.SnapToRotation();
            _tutorial.SetTutorialFull(_currentResetPoint == _baseResetPoint);
        }

        protected override void Awake()
        {
            base.Awake();
            _timeController.SetTimerActive(true);
            // The base is captured before any SetResetPoint call, so later checkpoints are
            // compared against it by reference.
            _baseResetPoint = _currentResetPoint;
        }
    }
}

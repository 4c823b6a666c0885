/*
 * Runs an art benchmarking scene on the activity controller base, returning null for the level and
 * config provider and an empty metric manager, with round loading and resetting left empty. Awake
 * sets the time scale to zero, starts the activity timer and locks to the Default30 frame rate
 * mode; LockFPS switches between that mode and Max. Update toggles the fly camera when C is
 * pressed. The skeleton overlay visibility event is subscribed in Awake and unsubscribed in
 * OnDestroy, and its handler does nothing.
 */
using Activity;
using Activity.Configs;
using General.Attributes;
using GlobalBehaviours;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Test.ArtBenchmarking
{
    public class ArtBenchmarkingSceneController : BaseActivityController
    {
        [FindInScene]
        private General.ActivityTimeController _timeController;

        [FindInScene]
        private FlyCamera _flyCam;

        protected override void Awake()
        {
            base.Awake();
            // A time scale of 0 stops Time.deltaTime-scaled motion and physics steps for the whole
            // scene.
            Time.timeScale = 0f;
            SkeletonOverlayPosHelper.OnPosHelperVisibleHasStartedChangingTo += OnPosHelperVisibleChangeTo;
            _timeController.SetTimerActive(true);
            TargetFramerateSetter.SetFPSLockMode(TargetFramerateSetter.Mode.Default30);
        }

        protected override void Update()
        {
            base.Update();

            // GetKeyDown is true only on the frame the key goes down, so holding C toggles the
            // camera once.
            if (Input.GetKeyDown(KeyCode.C))
                _flyCam.enabled = !_flyCam.enabled;
        }

        public void LockFPS(bool state)
        {
            if (state)
                TargetFramerateSetter.SetFPSLockMode(TargetFramerateSetter.Mode.Default30);
            else
                TargetFramerateSetter.SetFPSLockMode(TargetFramerateSetter.Mode.Max);
        }

        protected override ActivityLevel CreateActivityLevel()
            => null;

        protected override IConfigProvider CreateConfigProvider(ActivityLevel activityLevel)
            => null;

        protected override ActivityMetricManager CreateMetricManager()
            => new EmptyActivityMetricManager();

        protected override void LoadRoundParameters()
        {
        }

        private void OnPosHelperVisibleChangeTo(bool isVisible)
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unity's null check also covers a destroyed helper during teardown, so unsubscribing
            // is skipped instead of touching a dead object.
            if (SkeletonOverlayPosHelper != null)
                SkeletonOverlayPosHelper.OnPosHelperVisibleHasStartedChangingTo -= OnPosHelperVisibleChangeTo;
        }

        public override void ResetGameObjects()
        {
        }
    }
}

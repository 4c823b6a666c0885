/*
 * Runs the diving tutorial as a chain of objectives on the objective pad: pass the hoops, follow
 * the dolphin, photograph the plane, photograph the angelfish, then return to base. Each stage is
 * created inside the completion callback of the previous stage, so the stages always unlock in
 * that order. Game time starts paused under the "DivingActivity" key. It resumes only when the
 * posture helper hides, at which point the diver recalibrates, and it pauses again whenever the
 * helper reappears. The level and config factories return null, and metrics use an empty manager.
 */
using Activity.Configs;
using DG.Tweening;
using General;
using General.Attributes;
using UI;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Diving
{
    public class DivingActivityController : BaseActivityController
    {
        [FindInScene] private ActivityTimeController _timeController;
        [FindInScene] private DiverController _diverController;
        [FindInScene] private ObjectivePad _objectivePad;

        [SerializeField] private Sprite _angelFishPic;
        [SerializeField] private Sprite _dolphinPic;

        [SerializeField] private float _compassMaxSize = 500f;
        [SerializeField] private RectTransform _compassTrans;

        [SerializeField] private Transform _tutorialFence;

        protected override void Awake()
        {
            base.Awake();
            // Static collections persist across scene loads, so clearing them here drops entries
            // left from an earlier load before the name lookups below.
            ObjectPool.AllObjectPools.Clear();
            Photographable.AllPhotographables.Clear();
            // Unsubscribed in OnDestroy.
            SkeletonOverlayPosHelper.OnPosHelperVisibleHasStartedChangingTo += OnPosHelperVisibleChangeTo;
            _timeController.SetTimerActive(true);
            // Must be matched by a Resume with the same key, which happens in
            // OnPosHelperVisibleChangeTo.
            Globals.Singleton<GameTimeHelper>.Instance.Pause("DivingActivity"); //wait until the activity posture sensor is calibrated
        }

        protected override void Start()
        {
            base.Start();
            SetupHoopSection();
        }

        private void SetupHoopSection()
        {
            var hoops = FindObjectsByType<TutorialHoop>(FindObjectsSortMode.None);
            // The target count is the number of hoops present at Start. Each hoop's completion
            // event adds one to the objective.
            var hoopNote = _objectivePad.AddObjective("Go through all the hoops", hoops.Length);
            foreach (var hoop in hoops)
            {
                hoop.HoopCompletedEvent += (t) => { hoopNote.IncrementObjectiveCompleted(); };
            }

            // Assigned with '=', so it replaces any handler already on this objective.
            hoopNote.ObjectiveCompleteEvent = (o) => { SetupDolphinSection(); };
        }

        private void SetupDolphinSection()
        {
            // Sinks the tutorial fence to y = −30 over 2 seconds.
            _tutorialFence.transform.DOMoveY(-30, 2).SetEase(Ease.InBack);
            var dolphin = FindAnyObjectByType<DolphinGuide>();
            var dolphinNote = _objectivePad.AddObjective("Follow the Dolphin!", 0, _dolphinPic);
            // Assigned with '=', so any earlier handler on the dolphin is replaced.
            dolphin.DolphinArrivedEvent = () =>
            {
                dolphinNote.CompleteObjective();
                SetupLandmarkPhotography();
            };
        }

        private void SetupLandmarkPhotography()
        {
            var planeNote = _objectivePad.AddObjective("Photograph the Crashed Plane");
            _diverController.ShowCameraHints = true;
            

            // If nothing is registered under "Airplane", no handler is attached and the navigation
            // and later stages are never set up.
            if (Photographable.AllPhotographables.ContainsKey("Airplane"))
            {
                Photographable.AllPhotographables["Airplane"].PhotographedEvent += (p) =>
                {
                    planeNote.CompleteObjective();
                    SetupNavigationSection();
                };
            }
        }

        private void SetupNavigationSection()
        {
            // The compass grows to _compassMaxSize over 1 second, and the angelfish objective is
            // added only once that tween completes.
            _compassTrans.DOSizeDelta(new Vector2(_compassMaxSize, _compassMaxSize), 1).SetEase(Ease.InBack).OnComplete(()=>
            {
                _diverController.ShowCameraHints = false;
                var angelFishNote = _objectivePad.AddObjective("Photograph the Angelfish NORTH of here.", 0, _angelFishPic);
                // Captured by the handler so that repeated PhotographedEvent calls complete the
                // objective and start the next stage only once.
                var angelFishPhotographed = false;
                if (Photographable.AllPhotographables.ContainsKey("Angelfish"))
                {
                    Photographable.AllPhotographables["Angelfish"].PhotographedEvent += (p) =>
                    {
                        if (angelFishPhotographed) return;
                        angelFishPhotographed = true;
                        angelFishNote.CompleteObjective();
                        SetupReturnToBase();
                    };
                }
            });
        }

        private void SetupReturnToBase()
        {
            // Final stage; no completion handler is attached to it.
            _objectivePad.AddObjective("Deliver the photos back to Home base");
        }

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

        protected override void LoadRoundParameters()
        {
        }

        /// <summary>
        /// When the helper hides, the pose at that moment becomes the neutral calibration and game
        /// time resumes. When it shows, time pauses again under the same key.
        /// </summary>
        private void OnPosHelperVisibleChangeTo(bool isVisible)
        {
            if (!isVisible)
            {
                _diverController.ResetCalibration();
                Globals.Singleton<GameTimeHelper>.Instance.Resume("DivingActivity");
            }
            else
            {
                Globals.Singleton<GameTimeHelper>.Instance.Pause("DivingActivity"); //wait until the activity posture sensor is calibrated
            }
            
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The helper reference is null-checked before unsubscribing.
            if (SkeletonOverlayPosHelper != null)
            {
                SkeletonOverlayPosHelper.OnPosHelperVisibleHasStartedChangingTo -= OnPosHelperVisibleChangeTo;
            }
            
        }

        public override void ResetGameObjects()
        {
        }
    }
}

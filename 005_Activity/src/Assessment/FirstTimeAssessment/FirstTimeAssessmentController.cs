/*
 * Runs the assessment scene. Awake creates the save data, both metric managers and the level,
 * hides every screen, and then builds and starts the state machine. Update hands each frame to the
 * current state. OnDestroy lets that state release what it holds. The static AssessmentMode and
 * ReturnToMenuState hold their values across scene loads. The state machine reads AssessmentMode
 * to choose where to begin, and ReturnToMenuState decides which menu state the activity select
 * screen opens in when the flow leaves.
 */
using Activity.Configs;
using Activity.General;
using Assessment.FirstTimeAssessment.Screens;
using Assessment.FirstTimeAssessment.StateMachine;
using General;
using General.Attributes;
using General.Configuration;
using GlobalBehaviours;
using GlobalBehaviours.Debugging;
using UI.ActivitySelection;
using UI.General;
using UI.SkeletonDisplay;
using UnityEngine;
using SceneControllers;
using UI.PositionHelperUI;

namespace Assessment.FirstTimeAssessment
{
    public class FirstTimeAssessmentController : MonoBehaviourSceneController
    {
        /// <summary>
        /// GameObjects forced inactive at startup so screens/elements left active
        /// in the scene while authoring (e.g. CameraRenderer, TutorialRoot) don't
        /// leak into play. The flow re-activates whatever it needs. Order-independent
        /// — done before the state machine starts.
        /// </summary>
        [Header("Editor Safety")]
        [Tooltip("GameObjects force-disabled at startup so screens/elements left active in the scene while authoring (e.g. CameraRenderer, TutorialRoot) don't leak into play. The flow re-activates whatever it needs. Order-independent - done before the state machine starts.")]
        [SerializeField] private GameObject[] _disableAtStartup = new GameObject[0];

        [Header("Intro UI")]
        public AssessmentIntroScreen introPanel;

        [Header("Camera Tutorial UI")]
        public CameraTutorialScreen cameraTutorialScreen;

        [Header("Sit-to-Stand Tutorial UI")]
        public SitToStandScreen sitToStandScreen;

        [Header("Questionnaire UI (redesign)")]
        public QuestionnaireScreen questionnaireScreen;

        [Header("Results UI (redesign)")]
        public ResultsScreen resultsScreen;

        [Header("Skip Confirm")]
        public SkipSitToStandConfirmPopup skipConfirmPopup;

        public CameraRenderer cameraRenderer;
        public ModelViewerRig sitToStandModelRig;
        [Header("Sit to Stand")]
        public SitToStandInput input;
        public AudioSource audioSource;

        public AssessmentStateMachine AssessmentStateMachine { get; private set; }
        private AssessmentLevel _assessmentLevel;
        public AssessmentLevel AssessmentLevel => _assessmentLevel;

        /// <summary>
        /// Read every frame by SitToStandInput. Each time this flips, in either direction, the rep
        /// detector resets to seated.
        /// </summary>
        [HideInInspector] public bool InputOn;
        /// <summary>
        /// Used only in Start, to turn the activity timer on.
        /// </summary>
        [FindInScene] ActivityTimeController _timeController;
        [FindInScene] private SkeletonOverlayPosHelperOwner _skeletonOverlayPosHelperOwner;
        public SkeletonOverlayPosHelperOwner SkeletonOverlayPosHelperOwner => _skeletonOverlayPosHelperOwner;
        public SitToStandMetricManager SitToStandMetricManager { get; private set; }
        public QuestionnaireMetricManager QuestionnaireMetricManager { get; private set; }
        public DebugHelper DebugHelper { get; private set; }
        /// <summary>
        /// Static, so it keeps its value across scene loads. AssessmentStateMachine.SetStartState
        /// picks the first state from it, and AssessmentBaseState.IsOnboarding is true only when it
        /// equals FirstTime. OnDestroy turns CameraBasicsOnly back into FirstTime.
        /// </summary>
        public static AssessmentMode AssessmentMode { get; set; }
        /// <summary>
        /// Passed to GoToActivitySelectScreen by the exit button, by the camera tutorial's finish,
        /// and by EndAndGoToNextScene when no next activity is pending.
        /// </summary>
        public static ActivitySelectMenuState ReturnToMenuState { get; set; }
        public static ModuleType PlayScreenSelectedModule { get; set; }


        public AssessmentSaveData SaveData { get; private set; }

        /// <summary>
        /// The save data and both metric managers exist before the machine starts, because states
        /// reach them through Context. The start state's In therefore already runs inside Awake,
        /// before Start has fetched DebugHelper.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SaveData = new AssessmentSaveData(); 
            SitToStandMetricManager = new SitToStandMetricManager();
            QuestionnaireMetricManager = new QuestionnaireMetricManager();

            _assessmentLevel = new AssessmentLevel();

            // Hiding happens before the machine starts. This leaves the first state's In as the
            // only thing that decides what becomes visible.
            DisableStartupSafetyObjects();

            AssessmentStateMachine = new AssessmentStateMachine(this);
            AssessmentStateMachine.Start();
        }

        /// <summary>
        /// Screens that are not assigned are skipped. Null slots in the authored list are also
        /// skipped, so gaps in the array are harmless.
        /// </summary>
        private void DisableStartupSafetyObjects()
        {
            if (cameraTutorialScreen != null) cameraTutorialScreen.gameObject.SetActive(false);
            if (sitToStandScreen != null) sitToStandScreen.gameObject.SetActive(false);
            if (questionnaireScreen != null) questionnaireScreen.gameObject.SetActive(false);
            if (resultsScreen != null) resultsScreen.gameObject.SetActive(false);
            if (sitToStandModelRig != null) sitToStandModelRig.gameObject.SetActive(false);

            foreach (var go in _disableAtStartup)
                if (go != null) go.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            _timeController.SetTimerActive(true);
            // DebugHelper is assigned only here. It stays null through Awake, including the first
            // state's In.
            DebugHelper = General.Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper;
        }

        void Update()
        {
            AssessmentStateMachine.Update();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Both null-conditionals allow for a destroy that happens before Awake finished.
            // Calling Out lets the active state stop its coroutine, listeners or tutorial.
            AssessmentStateMachine?.CurrentState?.Out();
            // Camera-basics-only mode is one-shot. Resetting it makes the next load of this scene
            // start as a first-time assessment rather than at the camera tutorial.
            if (AssessmentMode == AssessmentMode.CameraBasicsOnly)
                AssessmentMode = AssessmentMode.FirstTime;
        }

        /// <summary>
        /// Always goes to the activity select screen with the stored menu state, whatever state is
        /// current.
        /// </summary>
        protected override void OnExitButtonPressedEvent()
        {
            General.Globals.Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ReturnToMenuState);
        }
    }
}

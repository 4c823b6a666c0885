/*
 * Creates one instance of each of the five states. It then picks the start state from the static
 * AssessmentMode: Repeat starts at the sit-to-stand screen, CameraBasicsOnly starts at the camera
 * tutorial, and any other mode starts at the intro. States move between these same instances with
 * SetState, so each state object is reused and keeps its fields between visits.
 */
using Activity.General;

namespace Assessment.FirstTimeAssessment.StateMachine
{
    public class AssessmentStateMachine : StateMachine<FirstTimeAssessmentController>
    {
        public AssessmentStateMachine(FirstTimeAssessmentController context) : base(context)
        {
        }

        public IntroState IntroState { get; private set; }
        public CameraTutorialState CameraTutorialState { get; private set; }
        public SitToStandScreenState SitToStandScreenState { get; private set; }
        public QuestionnaireScreenState QuestionnaireScreenState { get; private set; }
        public ResultsScreenState ResultsScreenState { get; private set; }

        protected override void CreateStates()
        {
            IntroState = new IntroState(Context);
            CameraTutorialState = new CameraTutorialState(Context);
            SitToStandScreenState = new SitToStandScreenState(Context);
            QuestionnaireScreenState = new QuestionnaireScreenState(Context);
            ResultsScreenState = new ResultsScreenState(Context);
        }
        
         protected override void SetStartState()
        {
            if (FirstTimeAssessmentController.AssessmentMode == AssessmentMode.Repeat)
            {
                SetState(SitToStandScreenState, false);
            }
            else if (FirstTimeAssessmentController.AssessmentMode == AssessmentMode.CameraBasicsOnly)
            {
                SetState(CameraTutorialState, false);
            }
            else
            {
                SetState(IntroState, false);
            }
        }
    }
}

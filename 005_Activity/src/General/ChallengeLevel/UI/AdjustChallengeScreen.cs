/*
 * Runs the screen that offers to raise or lower a module's challenge level after an effort rating.
 * SetUp fills the level row and wires the decision buttons. It then either plays a spoken question
 * or registers voice functions with an active AI agent. Accept and Decline, reached by button or
 * by voice, remove those registrations, stop the parent quiz's agent and lock input. Both call the
 * quiz's ReportChallengeLevelFinished; Accept does so only after its animation and narration are
 * over.
 */
using System.Collections;
using Activity.General;
using AIAgent;
using DG.Tweening;
using General.Configuration;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace General.ChallengeLevel.UI
{
    public class AdjustChallengeScreen : MonoBehaviour
    {

        #region Serialized Fields

        [SerializeField] private RPEQuiz _parentQuiz;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private ChallengeLevelUIRow _displayRow;
        [SerializeField] private LayoutElement _rightSideLayout;
        [SerializeField] private RectTransform _decisionScreenRect;

        //Width when the screen has max amount of width
        private const float MaxRightSideWidth = 970f;

        //Used to set the width override for right side (Text list + Decision screen)
        //Width when screen is not wide but still 16:9 ratio
        private const float MinRightSideWidth = 800f;
        /// <summary>
        /// The right-side width chosen in Awake from the aspect ratio. AdjustChallenge shrinks the
        /// layout to zero and then grows it back to this value.
        /// </summary>
        private float _rightSideWidth;
        [SerializeField] private AdjustChallengeDecision _decisionScreen;

        #endregion

        #region Fields

        private bool _increaseChallenge;
        private Jaltador.Serializable.ChallengeLevelContainer _currentChallengeLevel;

        // AI Agent integration
        private AIAgent.AIAgentCapability _aiAccept;
        private AIAgent.AIAgentCapability _aiDecline;
        private AIAgent.AIAgentAppContext _challengeContext;
        private AudioSource _narratorSource;
        /// <summary>
        /// True only while voice functions are registered, which makes every CleanupAI call after
        /// the first a no-op.
        /// </summary>
        private bool _aiActive;

        private const string IncreaseChallengeQuestionKey = "Audio/RPE/IncreaseChallengeQuestion";
        private const string DecreaseChallengeQuestionKey = "Audio/RPE/DecreaseChallengeQuestion";
        private const string IncreaseChallengeConfirmKey = "Audio/RPE/IncreaseChallengeConfirm";
        private const string DecreaseChallengeConfirmKey = "Audio/RPE/DecreaseChallengeConfirm";

        //How long it takes to hide/show the decision screen + how long the trailing animation takes
        private const float TrailingAnimationDuration = 0.75F;

        #endregion
        
        #region Unity Methods

        private void Awake()
        {
            // Maps the aspect ratio from 4:3 to 16:9 onto 0 to 1. A 3:2 screen gives (1.5 - 1.333)
            // / 0.444 = 0.375, so the width is 800 + 0.375 * 170 ≈ 864. Narrower screens clamp to
            // 800 and wider ones to 970.
            float s = (float)Screen.width / Screen.height;
            float lerpValue = (s - (4F / 3F)) / ((16F / 9F) - (4F / 3F));
            //From 3:4 ratio to 16:9 because end 16:9, else this stays the current width
            lerpValue = Mathf.Clamp01(lerpValue);
            _rightSideWidth = Mathf.Lerp(MinRightSideWidth, MaxRightSideWidth, lerpValue);
            _decisionScreenRect.sizeDelta = new Vector2(_rightSideWidth, _decisionScreenRect.sizeDelta.y);
            _rightSideLayout.minWidth = _rightSideWidth;
            
            SetVisible(false, 0F);
        }
            
        #endregion
        
        #region Public Methods

        /// <summary>
        /// Returns false only at the edges: at level 10 an increase is refused and at level 1 a
        /// decrease is refused. At level 5 both are allowed.
        /// </summary>
        public bool CanAdjustChallengeLevel(bool increaseChallenge, Jaltador.Serializable.ChallengeLevelContainer challengeLevel)
        {
            int currentLevel = challengeLevel.GetSelectedDifficulty(GlobalBehaviours.Global.UserSettings.LoggedInUser.Type);
            return (currentLevel != 10 || !increaseChallenge) &&
                   (increaseChallenge || currentLevel != 1);
        }

        /// <summary>
        /// Stores the container and direction that Accept and Decline read later. It lays out the
        /// level row around the current level and shows the question, buttons and direction arrow
        /// before starting voice or narration.
        /// </summary>
        public void SetUp(bool increaseChallenge, Jaltador.Serializable.ChallengeLevelContainer challengeLevel)
        {
            _currentChallengeLevel = challengeLevel;
            _increaseChallenge = increaseChallenge;
            _displayRow.Setup(challengeLevel);

            _decisionScreen.SetButtonsVisible(true);
            _decisionScreen.SetText(increaseChallenge, false);
            _decisionScreen.SetArrowState(increaseChallenge);
            _decisionScreen.YesButton.onClick.AddListener(Accept);
            _decisionScreen.NoButton.onClick.AddListener(Decline);

            ActivateAI(increaseChallenge);
        }

        /// <summary>
        /// Unregisters the voice functions first, then disables input. StartCoroutine runs
        /// AdjustChallenge up to its first wait at once, so narration and the hide animation begin
        /// before the manager is told to change the level.
        /// </summary>
        private void Accept()
        {
            CleanupAI();

            _parentQuiz.DeactivateAI();
            _canvasGroup.interactable = false;
            StartCoroutine(AdjustChallenge(_increaseChallenge));
            if (_increaseChallenge)
            {
                SingletonC<ChallengeLevelManager>.Instance.IncreaseChallengeLevel(_currentChallengeLevel.ModuleType, GlobalBehaviours.Global.UserSettings.LoggedInUser.Type);
            }
            else
            {
                SingletonC<ChallengeLevelManager>.Instance.DecreaseChallengeLevel(_currentChallengeLevel.ModuleType, GlobalBehaviours.Global.UserSettings.LoggedInUser.Type);
            }
        }

        /// <summary>
        /// For a clinician, the unchanged selected level is passed to SetLevelAndMax before
        /// closing. For other user types the stored level is left alone.
        /// </summary>
        private void Decline()
        {
            UserType userType = GlobalBehaviours.Global.UserSettings.LoggedInUser.Type;
            if (userType == UserType.Clinician)
            {
                int currentLvl = _currentChallengeLevel.GetSelectedDifficulty(userType);
                SingletonC<ChallengeLevelManager>.Instance.SetLevelAndMax(_currentChallengeLevel.ModuleType, currentLvl, userType);
            }
            CleanupAI();

            _parentQuiz.DeactivateAI();
            _canvasGroup.interactable = false;
            // Reports finished at once, then fades out over half a second and asks the quiz for
            // neutral feedback. Nothing here waits for an animation.
            _parentQuiz.ReportChallengeLevelFinished();
            SetVisible(false, .5f);
            _parentQuiz.ShowNeutralFeedback();
        }

        /// <summary>
        /// Timeline in real seconds: hide the panel and width over 0.75, fade the bubbles in over
        /// 1, pause 1.5, slide the row over 2, pause 2.25, update the text, fade the extra bubbles
        /// over 0.5, reshow the panel over 0.75 and wait for it, then wait out the narration before
        /// reporting.
        /// </summary>
        private IEnumerator AdjustChallenge(bool increaseChallenge)
        {
            // Play confirmation narration
            string confirmKey = increaseChallenge ? IncreaseChallengeConfirmKey : DecreaseChallengeConfirmKey;
            PlayNarrator(confirmKey);

            //Hide this screen and animate the width
            _decisionScreen.SetVisible(false, TrailingAnimationDuration, out Ease easeType);
            // SetUpdate(true) runs the tween on unscaled time, matching the realtime waits, so the
            // sequence still plays when the time scale is zero.
            _rightSideLayout.DOMinSize(Vector2.zero, TrailingAnimationDuration).SetUpdate(true).SetEase(easeType);

            _displayRow.SetExtraDisplaysVisible(true, 1F); //Show all bubbles

            //Give time for the user to read/see the changes
            yield return new WaitForSecondsRealtime(1.5F);

            bool unlocked = false;

            if (increaseChallenge)
            {
                _displayRow.MoveRowDown(2F, out unlocked);
            }
            else
            {
                _displayRow.MoveRowUp(2F);
            }

            //Finish up the animation
            yield return new WaitForSecondsRealtime(.25f + 2f);

            // True when the level moved to was shown as locked. For example, climbing from 5 when
            // 5 is the highest unlocked level gives true, and the new-level message replaces the
            // usual confirmation.
            if (unlocked)
            {
                _decisionScreen.SetNewLevelUnlockedText();
            }
            else
            {
                _decisionScreen.SetText(increaseChallenge, true);
            }

            _displayRow.SetExtraDisplaysVisible(false, .5F);

            //Show the info screen
            _decisionScreen.SetVisible(true, TrailingAnimationDuration, out easeType);
            _rightSideLayout.DOMinSize(new Vector2(_rightSideWidth, 0F), TrailingAnimationDuration).SetUpdate(true).SetEase(easeType);
            yield return new WaitForSecondsRealtime(TrailingAnimationDuration);

            // Wait for confirmation narration to finish
            if (_narratorSource != null)
            {
                yield return new WaitWhile(() => _narratorSource.isPlaying);
            }

            _parentQuiz.ReportChallengeLevelFinished();
        }
        
        /// <summary>
        /// Raycast blocking changes at once while the alpha fades. A screen fading out stops taking
        /// clicks immediately, and one fading in takes them before it is fully opaque.
        /// </summary>
        public void SetVisible(bool visible, float duration)
        {
            int newVisible = visible ? 1 : 0;
            _canvasGroup.DOFade(newVisible, duration).SetUpdate(true);
            _canvasGroup.blocksRaycasts = visible;
        }
        #endregion

        #region AI Agent

        /// <summary>
        /// Without an active agent, only the spoken question plays and _aiActive stays false, so
        /// the later CleanupAI does nothing. With an agent, the context text and two functions are
        /// registered; their callbacks run Accept or Decline, which unregister them again.
        /// </summary>
        private void ActivateAI(bool increaseChallenge)
        {
            // Static challenge question narration, played when no agent is active
            string questionKey = increaseChallenge ? IncreaseChallengeQuestionKey : DecreaseChallengeQuestionKey;

            // Only activate AI agent conversation if agent is already speaking
            if (!AIAgentManager.IsAgentActive)
            {
                PlayNarrator(questionKey);
                return;
            }

            AIAgentManager manager = Globals.Singleton<AIAgentManager>.Instance;

            string contextDesc = increaseChallenge
                ? "[Screen: Challenge Increase] The user rated the activity as too easy and is being asked if they want to increase the challenge level for next time."
                : "[Screen: Challenge Decrease] The user rated the activity as too hard and is being asked if they want to decrease the challenge level for next time.";

            _challengeContext = manager.AddAIAppContext(this, contextDesc);

            _aiAccept = manager.AddAIFunctionality(
                "accept_challenge_change",
                "Accepts the offered difficulty change. Use ONLY when the user clearly agrees (yes, sure, do it). Do NOT call if the user asks a question.",
                _ => { Accept(); Debug.Log("[AIAgent] Challenge change accepted via voice"); }
            );
            // Don't re-announce on accept/decline — the conversation already concludes with a closing line
            _aiAccept.SuppressTextResponse = true;

            _aiDecline = manager.AddAIFunctionality(
                "decline_challenge_change",
                "Declines the offered difficulty change. Use ONLY when the user clearly refuses (no, keep it, no thanks). Do NOT call if the user asks a question.",
                _ => { Decline(); Debug.Log("[AIAgent] Challenge change declined via voice"); }
            );
            _aiDecline.SuppressTextResponse = true;

            manager.HandleChallengeScreenOpened(increaseChallenge);

            _aiActive = true;
        }

        private void CleanupAI()
        {
            if (!_aiActive) { return; }
            // Cleared before the manager check, so a missing manager still ends the AI state and
            // any later call returns at once.
            _aiActive = false;

            AIAgentManager manager = Globals.Singleton<AIAgentManager>.Instance;
            if (manager == null) { return; }

            if (_aiAccept != null)
            {
                manager.RemoveAIFunctionality(_aiAccept);
                _aiAccept = null;
            }

            if (_aiDecline != null)
            {
                manager.RemoveAIFunctionality(_aiDecline);
                _aiDecline = null;
            }

            if (_challengeContext != null)
            {
                manager.RemoveAIAppContext(_challengeContext);
                _challengeContext = null;
            }
        }

        /// <summary>
        /// A missing clip leaves any current playback untouched. The AudioSource is added on first
        /// use and reused afterwards, so a new clip replaces the previous one instead of
        /// overlapping it.
        /// </summary>
        private void PlayNarrator(string narratorKey)
        {
            AudioClip clip = NarratorAudio.GetClip(narratorKey);
            if (clip == null) { return; }

            if (_narratorSource == null)
            {
                _narratorSource = gameObject.AddComponent<AudioSource>();
                _narratorSource.playOnAwake = false;
            }

            _narratorSource.clip = clip;
            _narratorSource.Play();
        }

        #endregion
    }
}

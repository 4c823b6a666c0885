/*
 * Runs the home screen's setup and its first greeting. Awake picks which top-area panel to show
 * from the logged-in user's type, and on iOS it pulls in the right edge of both panels. Each
 * enable registers an AI app context with the AI agent manager, and OnDisable removes that
 * context. Start shows the screen and subscribes to remote sync. It then either hands control to
 * the voice intro popup, which delays the monthly recap and the greeting until the popup's release
 * callback, or runs them at once. The _holdingForAIIntro flag is read by OnEnable, the sync
 * handler and the release callback, so none of them activates the widget while the intro holds.
 */
using UI.ActivitySelection.PlayScreen;
using UI.ActivitySelection.UserPanel;
using UnityEngine;
using General;
using General.Avatars;
using General.Badges;
using General.Configuration;
using General.JaltadorAnalytics;
using General.Save;
using General.ProgramLoader;
using UI.HomeScreen.MonthlyRecap;

namespace UI.HomeScreen
{
    public class HomeScreen : MonoBehaviour
    {
        /// <summary>
        /// Library key of the narrator clip that TryPlayWelcomeClip looks up.
        /// </summary>
        private const string HomeScreenGreetingKey = "Audio/Onboarding/HomeScreenGreetingAiOff";

        [SerializeField]
        private TrialBanner _trialBanner;

        [SerializeField]
        private BackToSyrivioButton _backToSyrivio;

        [SerializeField]
        private RectTransform _topAreaRect;

        [SerializeField]
        private RectTransform _topAreaProRect;
        
        /// <summary>
        /// Written into offsetMax.x on iOS, so each panel's right edge sits 450 units left of its
        /// anchor.
        /// </summary>
        private const float IPadAnchor = -450;

        [Header("Narrator Greeting (non-AI users)")]
        [SerializeField]
        private AudioSource _narratorAudioSource;

        private UsernameButton _usernameButton;

        [SerializeField]
        private MonthlyRecapScreen _monthlyRecapScreen;

        /// <summary>
        /// Looks up the button lazily and includes inactive objects, so a hidden button is still
        /// found. The search runs again if the cached reference reads as null.
        /// </summary>
        private UsernameButton UsernameButton {
            get {
                if (_usernameButton == null) {
                    _usernameButton = FindAnyObjectByType<UsernameButton>(FindObjectsInactive.Include);
                }

                return _usernameButton;
            }
        }

        private global::AIAgent.AIAgentAppContext _appContext;
        /// <summary>
        /// Stays false until Start has run. On the first enable, OnEnable runs before Start, so
        /// widget activation is left to GreetOnArrival.
        /// </summary>
        private bool _hasStarted;

        private void Awake() {
            SetVisibleTopArea();
            ScaleTopAreaForPlatform();
        }
        
        private void OnEnable()
        {
            _trialBanner.UpdateVisibility();
            _backToSyrivio.UpdateVisibility();

            // Kept so that OnDisable removes this same context.
            _appContext = global::General.Globals.Singleton<global::AIAgent.AIAgentManager>.Instance.AddAIAppContext(this, "[Home Screen]", false);
            global::General.Globals.Singleton<global::AIAgent.AIAgentManager>.Instance.HandleReturnToHome();

            // Covers later re-enables only, after Start has finished and no intro is holding.
            if(_hasStarted && !_holdingForAIIntro && AvatarSaveData.HasSavedData())
                global::General.Globals.Singleton<global::AIAgent.AIAgentManager>.Instance.ActivateWidget();
        }
        
        private void OnDisable() {
            // Also checks that the manager still exists, since it may already be gone during
            // teardown.
            if (_appContext != null && global::General.Globals.Singleton<global::AIAgent.AIAgentManager>.Instance != null) {
                global::General.Globals.Singleton<global::AIAgent.AIAgentManager>.Instance.RemoveAIAppContext(_appContext);
            }
        } 
        
        /// <summary>
        /// Set in Start when the voice intro is shown, and cleared only by ReleaseAIIntroHold.
        /// </summary>
        private bool _holdingForAIIntro;

        private void Start() {
            // Besides activating the object, this also closes the username panel and shows the
            // button.
            SetHomeScreenVisible(true);
            _hasStarted = true;

            // Removed again in OnDestroy.
            GlobalBehaviours.Global.SyncedUserSaveData.OnRemoteDataSyncing += HandleRemoteDataSyncing;

            // First voice-AI login: play the welcome clip under the voice intro and hold the
            // greeting until the intro is released.
            if (UI.AIIntro.AIIntroPopups.ShouldShowVoiceIntro) {
                _holdingForAIIntro = true;
                // The narrator source goes to the intro only if the welcome clip actually started;
                // otherwise the intro gets null.
                AudioSource introSource = TryPlayWelcomeClip() ? _narratorAudioSource : null;
                global::General.Globals.Singleton<GlobalBehaviours.GlobalButtonSet>.Instance.AIIntroPopups.ShowVoiceIntro(ReleaseAIIntroHold, introSource);
                // Returning here skips the recap and the greeting; ReleaseAIIntroHold runs both
                // later.
                return;
            }

            CheckForNewMonthStarted();
            GreetOnArrival();
        }

        private void ReleaseAIIntroHold() {
            _holdingForAIIntro = false;
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // release that arrives after the screen is gone stops here. The flag is cleared first
            // in either case.
            if (this == null) {
                return;
            }
            CheckForNewMonthStarted();
            GreetOnArrival();
        }

        private void GreetOnArrival() {
            // The widget is activated only while the screen is visible and avatar data exists. The
            // greeting below runs either way.
            if (gameObject.activeInHierarchy && AvatarSaveData.HasSavedData()) {
                global::General.Globals.Singleton<global::AIAgent.AIAgentManager>.Instance.ActivateWidget();
            }

            TryPlayNarratorGreeting();
        }

        private void OnDestroy() {
            if (GlobalBehaviours.Global.HasUserSettings) {
                // Unsubscribes only while Global reports user settings; otherwise the event is not
                // touched.
                GlobalBehaviours.Global.SyncedUserSaveData.OnRemoteDataSyncing -= HandleRemoteDataSyncing;
            }
        }

        /// <summary>
        /// Only a successful sync can activate the widget; every other status is ignored.
        /// </summary>
        private void HandleRemoteDataSyncing(SyncStatus status) {
            if (status != SyncStatus.Succeeded) {
                return;
            }

            // Don't activate the widget while the AI intro still holds.
            if (_holdingForAIIntro) {
                return;
            }

            if (gameObject.activeInHierarchy && AvatarSaveData.HasSavedData()) {
                global::General.Globals.Singleton<global::AIAgent.AIAgentManager>.Instance.ActivateWidget();
            }
        }

        private void TryPlayNarratorGreeting() {
            // When the AI agent is active, no narrator greeting plays, so only users without AI
            // hear it through this path.
            if (global::AIAgent.AIAgentManager.IsAgentActive) {
                return;
            }

            TryPlayWelcomeClip();
        }

        // Plays the welcome when the user settings allow it, regardless of which surface drives it
        // (non-AI return visit or AI-on intro).
        private bool TryPlayWelcomeClip() {
            // Returns false at the first failed check. The intro claim is asked for last, only
            // after the source and the clip are both present.
            if (_narratorAudioSource == null) {
                return false;
            }

            AudioClip clip = global::AIAgent.NarratorAudio.Library != null
                ? global::AIAgent.NarratorAudio.Library.GetClip(HomeScreenGreetingKey)
                : null;
            if (clip == null) {
                return false;
            }

            // If the claim returns false, no clip plays and nothing is logged to the funnel.
            if (!GlobalBehaviours.Global.UserSettings.TryClaimHomeScreenIntro()) {
                return false;
            }

            _narratorAudioSource.clip = clip;
            _narratorAudioSource.Play();

            // Record the first greeting in the onboarding funnel.
            OnboardingFunnel.Passed(OnboardingStep.FirstGreeting, OnboardingOutcome.Completed, null);

            // True tells Start to pass the narrator source to the voice intro.
            return true;
        }

        /// <summary>
        /// The additional top area panel is too wide for the iPad screen, so position it to align with
        /// the start of the timer.
        /// </summary>
        private void ScaleTopAreaForPlatform() {
            if (ApplicationValvotix.IsIOS) {
                _topAreaRect.offsetMax = new Vector2(IPadAnchor, 0);
                _topAreaProRect.offsetMax = new Vector2(IPadAnchor, 0);
            }
        }

        /// <summary>
        /// Very useful as an event target to hide or show the home screen.
        /// </summary>
        public void SetHomeScreenVisible(bool visible) {
            // Deactivating the object here fires OnDisable, which removes the AI app context.
            gameObject.SetActive(visible);
            UsernameButton.HidePanel();
            UsernameButton.SetActive(visible);
        }

        private void SetVisibleTopArea() {
            // Clinicians see only the pro panel, and everyone else sees only the standard panel.
            bool isClinician = GlobalBehaviours.Global.UserSettings.LoggedInUser.Type == UserType.Clinician;
            _topAreaRect.gameObject.SetActive(!isClinician);
            _topAreaProRect.gameObject.SetActive(isClinician);
        }
        
        private void CheckForNewMonthStarted() {
            // The recap is created only if a new month started, a summary came back, and
            // ShouldShowRecap accepts that summary.
            if (!SingletonC<BadgeManager>.Instance.GetWasNewMonthStarted(out Jaltador.Serializable.BadgeMonthHistory monthlySummary)) {
                return;
            }

            if (monthlySummary == null) {
                return;
            }

            if (!MonthlyRecapScreen.ShouldShowRecap(monthlySummary)) {
                return;
            }

            _monthlyRecapScreen.CreateMonthlyRecap(monthlySummary);
        }
    }
}

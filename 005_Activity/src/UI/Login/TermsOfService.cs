/*
 * Runs the terms-of-service step of sign-up: a screen that slides in, speaks and listens through
 * an AIScreenPrompt, and only lets the player continue once the accept checkbox is ticked. Show
 * stores the LoginInfo and starts AnimateIn, which activates the prompt with a fresh section index
 * once the slide ends. The AI can scroll, read a section aloud or press continue through the
 * actions built in BuildPromptConfig. OnContinueButtonClicked is the single accept path for the
 * button and the AI. It records the acceptance in several places, animates out and then raises
 * OnTermsOfServiceAccepted with the stored LoginInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using General;
using General.Extensions;
using JaltadorAnalytics = General.JaltadorAnalytics;

using UnityEngine;
using UnityEngine.UI;

using AIAgent;

namespace UI.Login
{
    public class TermsOfService : MonoBehaviour
    {
        /// <summary>
        /// Narration for the screen, with a separate key for when the AI is off.
        /// </summary>
        private const string TermsOfServiceAudioKey = "Audio/Onboarding/TermsOfService";
        private const string TermsOfServiceAiOffAudioKey = "Audio/Onboarding/TermsOfServiceAiOff";
        /// <summary>
        /// Spoken when continue is asked for before the checkbox is ticked.
        /// </summary>
        private const string TermsRequiredAudioKey = "Audio/Onboarding/TermsRequired";
        /// <summary>
        /// A format string whose {0} receives the section heading in ReadSectionFromAI.
        /// </summary>
        private const string SectionPreambleTerm = "Login/TOS/AI/SectionPreamble";
        private const string SectionDisclaimerTerm = "Login/TOS/AI/SectionDisclaimer";
        private const string NoPlainLanguageTerm = "Login/TOS/AI/NoPlainLanguage";

        [Header("Animation")]
        [SerializeField]
        private CanvasGroup _contentCanvasGroup;

        [SerializeField]
        private RectTransform _contentRect;

        /// <summary>
        /// Used by both AnimateIn and AnimateOut.
        /// </summary>
        [SerializeField]
        private float _fadeDuration = 0.3f;

        /// <summary>
        /// Content enters from this far right of its rest position and leaves to this far left.
        /// </summary>
        [SerializeField]
        private float _slideDistance = 60f;

        [Header("Audio")]
        [SerializeField]
        private AudioSource _audioSource;

        [SerializeField]
        private Image _logoArea;

        [SerializeField]
        private TermsOfServiceScrollView _scrollView;

        [SerializeField]
        private GameObject _continueArea;

        [SerializeField]
        private Button _continueButton;

        [SerializeField]
        private Image _scrollDownInstruction;

        [SerializeField]
        private NavCycleController _navCycle;

        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw.
        /// </summary>
        public event Action<LoginInfo> OnTermsOfServiceAccepted = (LoginInfo i) => { };

        private LoginInfo _info;

        /// <summary>
        /// Set on the first accepted continue and reset by Show; it blocks a second submit from
        /// either the button or the AI action.
        /// </summary>
        private bool _hasSubmitted;

        /// <summary>
        /// The resting position, captured in Awake before any animation offsets it.
        /// </summary>
        private Vector2 _contentStartPos;

        // The prompt built once at activation; every read path that speaks goes through it.
        private AIScreenPrompt _aiPrompt;

        /// <summary>
        /// Kept so AnimateIn can rewrite ContextDescription before each activation.
        /// </summary>
        private AIScreenPromptConfig _promptConfig;

        private void Awake()
        {
            // Must be read before any animation has moved the content.
            _contentStartPos = _contentRect.anchoredPosition;

            _continueButton.onClick.AddListener(OnContinueButtonClicked);
            SetContinueButtonEnabled(false);

            _promptConfig = BuildPromptConfig();
            _aiPrompt = new AIScreenPrompt(this, _promptConfig, _audioSource);
        }

        private void OnDisable()
        {
            // Runs on every disable, including the one at the end of AnimateOut.
            _aiPrompt?.Cleanup();
        }

        private void Update()
        {
            // Recomputed every frame, so the button follows the checkbox and turns off for good
            // after a submit.
            bool canContinue = !_hasSubmitted && _scrollView.IsAcceptCheckboxClicked;
            SetContinueButtonEnabled(canContinue);

            // Normalized position 1 is the top of the content, so the hint shows only while the
            // view sits at the top.
            bool atBottom = Mathf.Approximately(_scrollView.ScrollRect.verticalNormalizedPosition, 1f);
            _scrollDownInstruction.gameObject.SetActive(atBottom);
        }

        public void Show(LoginInfo info)
        {
            _info = info;
            // Reset so a screen shown again can be submitted again.
            _hasSubmitted = false;
            gameObject.SetActive(true);
            SetVisible(true);
            StartCoroutine(AnimateIn());

            JaltadorAnalytics.OnboardingFunnel.Shown(JaltadorAnalytics.OnboardingStep.AcceptTerms);

            // Navigation cycles between the checkbox and the continue button.
            _navCycle.SetNavCycleItems(new List<Selectable>
            {
                _scrollView.AcceptCheckbox,
                _continueButton
            });

            if (ApplicationValvotix.IsLaptop)
            {
                _scrollView.AcceptCheckbox.Select();
            }
        }

        private void SetVisible(bool visible)
        {
            _logoArea.gameObject.SetActive(visible);
            _scrollView.SetVisible(visible);
            _continueArea.SetActive(visible);
        }

        private void SetContinueButtonEnabled(bool isEnabled)
        {
            _continueButton.interactable = isEnabled;
        }

        private IEnumerator AnimateIn()
        {
            // Set initial states
            _contentCanvasGroup.alpha = 0f;
            // Example: with a duration of 0.3 and a distance of 60, elapsed 0.15 gives t =
            // SmoothStep(0.5) = 0.5, so alpha is 0.5 and the content is 30 right of rest.
            _contentRect.anchoredPosition = _contentStartPos + Vector2.right * _slideDistance;

            // Animate
            float elapsed = 0f;
            while (elapsed < _fadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _fadeDuration);

                _contentCanvasGroup.alpha = Mathf.Lerp(0f, 1f, t);
                _contentRect.anchoredPosition = Vector2.Lerp(_contentStartPos + Vector2.right * _slideDistance, _contentStartPos, t);

                yield return null;
            }

            // Ensure final state
            _contentCanvasGroup.alpha = 1f;
            // The loop can end short of t = 1, and it is skipped entirely if the duration is 0 or
            // less, so the rest state is set explicitly.
            _contentRect.anchoredPosition = _contentStartPos;

            // Refresh the section index on every activation.
            _promptConfig.ContextDescription = AIScreenContext.SignUpTerms.AppContextTag + " " + TermsOfServiceScrollView.BuildSectionIndexForAI();
            _aiPrompt.Activate(true);
        }

        private IEnumerator AnimateOut(Action onComplete)
        {
            Vector2 slideTarget = _contentStartPos + Vector2.left * _slideDistance;

            float elapsed = 0f;
            while (elapsed < _fadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _fadeDuration);
                _contentCanvasGroup.alpha = Mathf.Lerp(1f, 0f, t);
                _contentRect.anchoredPosition = Vector2.Lerp(_contentStartPos, slideTarget, t);
                yield return null;
            }

            // There is no yield after this point, so the reset and the callback still run in this
            // step even though the object is now inactive.
            gameObject.SetActive(false);

            // Reset
            _contentRect.anchoredPosition = _contentStartPos;
            _contentCanvasGroup.alpha = 1f;

            onComplete?.Invoke();
        }

        private AIScreenPromptConfig BuildPromptConfig()
        {
            var definition = AIScreenContext.SignUpTerms;
            // The defaults: the screen's context tag alone until AnimateIn appends the section
            // index, both narration keys and listening after speech.
            var config = new AIScreenPromptConfig
            {
                ForegroundTag = "SignUpTerms",
                ContextDescription = definition.AppContextTag,
                NarratorKey = TermsOfServiceAudioKey,
                NarratorKeyAiOff = TermsOfServiceAiOffAudioKey,
                PromptBlockKeys = definition.ScreenBlocks,
                Context = AIAgentContext.UserPrompt,
                ListenAfter = true,
                CannedDisplayTextKey = "Login/NewUser/AI/TermsOfService",
                VoiceOnlyWhenAiOff = true,
                ForceAgentOff = true,
            };

            // The section actions: scrolling, and reading a section aloud while showing it.
            config.Actions.Add(new AIScreenPromptAction
            {
                Key = "scroll_terms",
                Hint = string.Empty,
                Callback = value => _scrollView.Scroll(value),
            });

            // The AI's value is a section id, handled by ReadSectionFromAI.
            config.Actions.Add(new AIScreenPromptAction
            {
                Key = "read_terms_section",
                Hint = string.Empty,
                Callback = ReadSectionFromAI,
            });

            // The submit callback is the button handler exactly: the accept gate lives there.
            config.Actions.Add(new AIScreenPromptAction
            {
                Key = "continue_to_next_step",
                Hint = string.Empty,
                Callback = _ => OnContinueButtonClicked(),
            });

            return config;
        }

        /// <summary>
        /// Example: " 3_1 " is trimmed by FindSection and matches section 3_1, which has no
        /// plain-language term, so the body is the NoPlainLanguage text. An unknown id does
        /// nothing.
        /// </summary>
        private void ReadSectionFromAI(string sectionId)
        {
            TermsOfServiceScrollView.TermsSection? section = TermsOfServiceScrollView.FindSection(sectionId);
            if (section == null)
            {
                return;
            }

            // The view scrolls first, so the section shows while it is read.
            _scrollView.ScrollToSection(section.Value.Id);

            string heading = section.Value.TitleTerm.GetLocalizedText();
            string preamble = string.Format(SectionPreambleTerm.GetLocalizedText(), heading);
            string body = section.Value.HasPlainLanguage
                ? section.Value.RightTerm.GetLocalizedText()
                : NoPlainLanguageTerm.GetLocalizedText();

            // The fixed disclaimer closes every read.
            string disclaimer = SectionDisclaimerTerm.GetLocalizedText();
            // The composed text is spoken with no narration keys: preamble with heading, body,
            // then disclaimer, joined by spaces.
            _aiPrompt.SpeakAndListen(null, null, preamble + " " + body + " " + disclaimer);
        }

        // Spoken when the reader asks to continue before accepting the terms.
        private void SpeakBlockingLine()
        {
            _aiPrompt.SpeakAndListen(TermsRequiredAudioKey, null, null);
        }

        /// <summary>
        /// Both the continue button and the continue_to_next_step action land here.
        /// </summary>
        private void OnContinueButtonClicked()
        {
            if (_hasSubmitted)
            {
                return;
            }

            if (!_scrollView.IsAcceptCheckboxClicked)
            {
                SpeakBlockingLine();
                return;
            }

            // Set before any side effect, so a repeat call from the button or the AI returns at
            // the guard above.
            _hasSubmitted = true;
            _aiPrompt.Cleanup();
            // The agent manager may be absent; the portal service is expected to exist.
            global::General.Globals.Singleton<AIAgentManager>.Instance?.DismissAndEnterBackground();
            global::General.Globals.Singleton<WCF.PortalService>.Instance.QueueAcceptTermsOfUse();

            _info.LoginResponse.User.AgreedToTermsOfService = true;
            // The flag set on the login response is checked again through a Configuration.User
            // built from it, and an error is logged if it reads false.
            var user = new global::General.Configuration.User(_info.LoginResponse.User);
            if (!user.AgreedToTermsOfService)
            {
                Debug.LogError(string.Format("Unexpected false ToS for {0}", user.ID));
            }

            GlobalBehaviours.Global.UserSettings.LoggedInUser.AgreedToTermsOfService = true;

            JaltadorAnalytics.OnboardingFunnel.Passed(
                JaltadorAnalytics.OnboardingStep.AcceptTerms,
                JaltadorAnalytics.OnboardingOutcome.Completed,
                null);

            // OnTermsOfServiceAccepted is raised only after the slide-out finishes.
            StartCoroutine(AnimateOut(() => OnTermsOfServiceAccepted(_info)));
        }
    }
}

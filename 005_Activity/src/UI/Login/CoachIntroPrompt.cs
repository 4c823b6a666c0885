/*
 * Runs an onboarding welcome panel where the user picks language, narrator voice, avatar body type
 * and skin tone before continuing. Show stores the login info and plays an intro animation: the
 * background and welcome text fade in at the parent's centre, the text shrinks back to its layout
 * spot, and the content fades and slides up. Only then does Continue become usable. Toggle
 * listeners are attached a frame after enable and removed on disable, and each selection updates
 * local state and plays a narrator clip in the chosen language and voice. Continue (the button or
 * Enter) commits everything, fades the panel out, and raises OnComplete with the stored info.
 */
using System;
using System.Collections;
using AIAgent;
using General.Avatars;
using General.Avatars.Options;
using General.Globals;
using General.JaltadorAnalytics;
using General.Localization;
using OBTENEX.Portal.Lib;
using UI.General;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using WCF.Commands;

namespace UI.Login
{
    public class CoachIntroPrompt : MonoBehaviour
    {
        public event Action<LoginInfo> OnComplete; // Raised after fade-out completes

        [Header("Animation")]
        [SerializeField] private CanvasGroup _backgroundCanvasGroup;
        [SerializeField] private CanvasGroup _contentCanvasGroup;
        [SerializeField] private RectTransform _contentRect;
        [SerializeField] private RectTransform _welcomeTextRect;
        /// <summary>
        /// Durations are in seconds because every loop advances by Time.deltaTime.
        /// </summary>
        [SerializeField] private float _bgFadeDuration = 0.3f;
        [SerializeField] private float _welcomeHoldDuration = 0.5f;
        [SerializeField] private float _welcomeAnimDuration = 0.5f;
        [SerializeField] private float _contentFadeDuration = 0.3f;
        /// <summary>
        /// Offset in anchored-position units. Content enters from this far below its layout spot,
        /// and content and welcome text both leave this far to the left.
        /// </summary>
        [SerializeField] private float _slideDistance = 60f;

        [Header("Audio")]
        [SerializeField] private AudioSource _audioSource;

        [Header("Language")] 
        [SerializeField] private Toggle _englishToggle;
        [SerializeField] private Toggle _frenchToggle;

        [Header("Voice")]
        [SerializeField] private Toggle _maleVoiceToggle;
        [SerializeField] private Toggle _femaleVoiceToggle;

        [Header("Avatar")] 
        [SerializeField] private AvatarOptionToggleGroup _bodyTypeToggleGroup;
        [SerializeField] private AvatarOptionToggleGroup _skinToneToggleGroup;
        [SerializeField] private AvatarOptions _avatarOptions;

        [Header("Continue")] 
        [SerializeField] private Button _continueButton; 
       
        /// <summary>
        /// Set by Show and handed back unchanged through OnComplete.
        /// </summary>
        private LoginInfo _info;
        private LanguageSaveData _languageSaveData;
        private AvatarModifier _avatarModifier;
        /// <summary>
        /// Reset on each Show and set by AnimateIn, so the welcome clip plays at most once per
        /// Show.
        /// </summary>
        private bool _greetingPlayed;
        /// <summary>
        /// These three values are layout values captured in Awake. Every animation moves away from
        /// them and ends by restoring them exactly.
        /// </summary>
        private Vector2 _contentStartPos;
        private Vector2 _welcomeStartPos;
        private Vector3 _welcomeStartScale;
        private CanvasGroup _welcomeCanvasGroup;
        /// <summary>
        /// Current choices. Handlers compare against them to ignore repeats, PlayNarratorClip uses
        /// them to pick clips, and Continue commits them.
        /// </summary>
        private Language _selectedLanguage;
        private AIAgentVoices _selectedVoice;

        /// <summary>
        /// Keys into the narrator library, resolved per language and voice.
        /// </summary>
        private const string WelcomeKey = "Audio/Onboarding/Welcome";
        private const string SwitchEnglishKey = "Audio/Onboarding/SwitchEnglish";
        private const string SwitchFrenchKey = "Audio/Onboarding/SwitchFrench";
        private const string SwitchFemaleKey = "Audio/Onboarding/SwitchFemale";
        private const string SwitchMaleKey = "Audio/Onboarding/SwitchMale";

        private void Awake()
        {
            _languageSaveData = new LanguageSaveData();
            
            // Captured before any animation runs, so these hold the authored layout rather than a
            // mid-animation state.
            _contentStartPos = _contentRect.anchoredPosition;
            _welcomeStartPos = _welcomeTextRect.anchoredPosition;
            _welcomeStartScale = _welcomeTextRect.localScale;
            // The welcome text fades through a CanvasGroup, which is added at runtime when the
            // prefab lacks one.
            _welcomeCanvasGroup = _welcomeTextRect.GetComponent<CanvasGroup>();
            if (_welcomeCanvasGroup == null)
            {
                _welcomeCanvasGroup = _welcomeTextRect.gameObject.AddComponent<CanvasGroup>();
            }

            // Added once here, while toggle listeners are re-added on every enable.
            _continueButton.onClick.AddListener(HandleContinueClick);
        }

        private void OnEnable()
        {
            StartCoroutine(DelayedEnable());
        }

        private void OnDisable()
        {
            // Pairs with the AddListener calls in DelayedEnable, so repeated enable/disable cycles
            // never stack duplicate handlers.
            _englishToggle.onValueChanged.RemoveListener(OnEnglishToggleChanged);
            _frenchToggle.onValueChanged.RemoveListener(OnFrenchToggleChanged);
            _maleVoiceToggle.onValueChanged.RemoveListener(OnMaleVoiceToggleChanged);
            _femaleVoiceToggle.onValueChanged.RemoveListener(OnFemaleVoiceToggleChanged);
        }
        
        private IEnumerator DelayedEnable()
        {
            // Wait for next frame so toggle groups can settle
            yield return null;

            // Runs before the listeners are attached, so setting isOn here fires no handler: no
            // save, no agent change and no narrator clip.
            SetDefaultValues();
        
            _englishToggle.onValueChanged.AddListener(OnEnglishToggleChanged);
            _frenchToggle.onValueChanged.AddListener(OnFrenchToggleChanged);
            _maleVoiceToggle.onValueChanged.AddListener(OnMaleVoiceToggleChanged);
            _femaleVoiceToggle.onValueChanged.AddListener(OnFemaleVoiceToggleChanged);
            
            InitializeAvatar();
        }

        private void Update()
        {
            // Enter is ignored while the button is disabled, which covers both the intro and the
            // outro animations.
            if (InputHelper.IsEnterPressed() && _continueButton.interactable)
            {
                _continueButton.onClick.Invoke();
            }
        }

        public void Show(LoginInfo info)
        {
            _info = info;
            _greetingPlayed = false;
            // Activation triggers OnEnable, which defers defaults and listeners by a frame, while
            // AnimateIn starts in this frame.
            gameObject.SetActive(true);
            OnboardingFunnel.Shown(OnboardingStep.Welcome);
            StartCoroutine(AnimateIn());
        }

        private void Hide()
        {
            // Stops narration so it does not keep playing over the fade-out.
            StopAudio();
            StartCoroutine(AnimateOut());
        }

        #region Animation Coroutines

        private IEnumerator AnimateIn()
        {
            // Stays disabled for the whole intro and is enabled only on the last line.
            _continueButton.interactable = false;
            
            _backgroundCanvasGroup.alpha = 0f;
            _contentCanvasGroup.alpha = 0f;
            
            // With a start of (0,0) and a distance of 60, the content starts at (0,-60) and later
            // slides up to (0,0).
            _contentRect.anchoredPosition = _contentStartPos + Vector2.down * _slideDistance;
            
            Vector2 screenCenter = GetScreenCenterPosition(_welcomeTextRect);
            
            // The text begins at the parent's centre at twice its normal size.
            _welcomeTextRect.anchoredPosition = screenCenter;
            _welcomeTextRect.localScale = _welcomeStartScale * 2;
            _welcomeCanvasGroup.alpha = 0f;

            // Linear fade of both groups together from 0 to 1.
            yield return FadeMultiple(0f, 1f, _bgFadeDuration, 
                _backgroundCanvasGroup, _welcomeCanvasGroup);

            if (!_greetingPlayed)
            {
                _greetingPlayed = true;
                PlayNarratorClip(WelcomeKey);
            }

            yield return new WaitForSeconds(_welcomeHoldDuration);
            yield return AnimateWelcomeToFinalPosition();

            // Starts from the current offset position set above.
            yield return FadeAndSlide(_contentCanvasGroup, 0f, 1f,
                _contentRect, _contentRect.anchoredPosition, _contentStartPos,
                _contentFadeDuration);

            _continueButton.interactable = true;
        }

        private IEnumerator AnimateWelcomeToFinalPosition()
        {
            Vector2 startPos = _welcomeTextRect.anchoredPosition;
            Vector3 startScale = _welcomeTextRect.localScale;
            float elapsed = 0f;

            // SmoothStep clamps its input, so a final frame that overshoots the duration still
            // yields t = 1. With a zero duration the loop is skipped and the snap below applies
            // directly.
            while (elapsed < _welcomeAnimDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _welcomeAnimDuration);
                
                _welcomeTextRect.anchoredPosition = Vector2.Lerp(startPos, _welcomeStartPos, t);
                _welcomeTextRect.localScale = Vector3.Lerp(startScale, _welcomeStartScale, t);
                
                yield return null;
            }
            
            _welcomeTextRect.anchoredPosition = _welcomeStartPos;
            _welcomeTextRect.localScale = _welcomeStartScale;
        }

        private IEnumerator AnimateOut()
        {
            _continueButton.interactable = false;
            
            // Content and welcome text drift left by the same distance while fading out together.
            Vector2 contentSlideTarget = _contentStartPos + Vector2.left * _slideDistance;
            Vector2 welcomeSlideTarget = _welcomeStartPos + Vector2.left * _slideDistance;
            
            float elapsed = 0f;

            while (elapsed < _contentFadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _contentFadeDuration);

                _contentCanvasGroup.alpha = Mathf.Lerp(1f, 0f, t);
                _contentRect.anchoredPosition = 
                    Vector2.Lerp(_contentStartPos, contentSlideTarget, t);

                _welcomeCanvasGroup.alpha = Mathf.Lerp(1f, 0f, t);
                _welcomeTextRect.anchoredPosition = 
                    Vector2.Lerp(_welcomeStartPos, welcomeSlideTarget, t);

                yield return null;
            }

            _contentCanvasGroup.alpha = 0f;
            _welcomeCanvasGroup.alpha = 0f;
            // Deactivating fires OnDisable and removes the toggle listeners. The rest of this
            // method still runs in the same step because no yield follows. Positions and alphas
            // are then restored to their layout values.
            gameObject.SetActive(false);
            _contentRect.anchoredPosition = _contentStartPos;
            _contentCanvasGroup.alpha = 1f;
            _welcomeTextRect.anchoredPosition = _welcomeStartPos;
            _welcomeCanvasGroup.alpha = 1f;

            OnComplete?.Invoke(_info);
        }

        /// <summary>
        /// Uses Mathf.Lerp(from, to, progress) itself as the alpha, a linear fade. Mathf.Lerp
        /// clamps, and the final loop sets every group exactly to the target.
        /// </summary>
        private static IEnumerator FadeMultiple(float from, float to, float duration, 
            params CanvasGroup[] groups)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Lerp(from, to, elapsed / duration);
                
                foreach (CanvasGroup group in groups)
                {
                    group.alpha = t;
                }
                
                yield return null;
            }
            
            foreach (CanvasGroup group in groups)
            {
                group.alpha = to;
            }
        }

        /// <summary>
        /// Returns the anchoredPosition that places the rect's pivot at the parent's centre. It
        /// finds the anchor point inside the parent rect from the midpoint of anchorMin and
        /// anchorMax, then subtracts it from the centre. For example, with parent x spanning
        /// -500..500 and anchors at x 0, the anchor point is -500, so the result x is 500. The
        /// parent must be a RectTransform or the cast throws.
        /// </summary>
        private static Vector2 GetScreenCenterPosition(RectTransform rect)
        {
            RectTransform parent = (RectTransform)rect.parent;
            
            float anchorX = (rect.anchorMin.x + rect.anchorMax.x) * 0.5f;
            float anchorY = (rect.anchorMin.y + rect.anchorMax.y) * 0.5f;
            
            Vector2 parentAnchorPos = new Vector2(
                Mathf.Lerp(parent.rect.xMin, parent.rect.xMax, anchorX),
                Mathf.Lerp(parent.rect.yMin, parent.rect.yMax, anchorY)
            );
            
            return parent.rect.center - parentAnchorPos;
        }

        /// <summary>
        /// Alpha and position share one SmoothStep curve and end exactly on their targets.
        /// </summary>
        private static IEnumerator FadeAndSlide(CanvasGroup group, float alphaFrom, float alphaTo, 
            RectTransform rect, Vector2 posFrom, Vector2 posTo, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
                
                group.alpha = Mathf.Lerp(alphaFrom, alphaTo, t);
                rect.anchoredPosition = Vector2.Lerp(posFrom, posTo, t);
                
                yield return null;
            }
            
            group.alpha = alphaTo;
            rect.anchoredPosition = posTo;
        }

        #endregion
        
        #region Toggle Handlers

        private void SetDefaultValues()
        {
            // A saved French language selects the French toggle, and any other value selects
            // English.
            _selectedLanguage = _languageSaveData.GetLanguage();
            (_selectedLanguage == Language.French ? _frenchToggle : _englishToggle).isOn = true;
            
            // Without an agent manager the voice defaults to Female.
            _selectedVoice = Singleton<AIAgentManager>.Instance != null
                ? Singleton<AIAgentManager>.Instance.CurrentAIVoice
                : AIAgentVoices.Female;
            (_selectedVoice == AIAgentVoices.Male ? _maleVoiceToggle : _femaleVoiceToggle).isOn = true;
        }

        private void OnEnglishToggleChanged(bool isOn)
        {
            // Ignores "off" events and re-selection of the current language. The other toggle is
            // cleared silently so its handler does not run. The clip is chosen after
            // _selectedLanguage changes, so the confirmation is spoken in the new language.
            if (!isOn || _selectedLanguage == Language.English) return;
            _selectedLanguage = Language.English;
            _frenchToggle.SetIsOnWithoutNotify(false);
            _languageSaveData.SetLanguage(Language.English, true);
            ApplyLanguageToAgent(Language.English);
            PlayNarratorClip(SwitchEnglishKey);
        }

        private void OnFrenchToggleChanged(bool isOn)
        {
            if (!isOn || _selectedLanguage == Language.French) return;
            _selectedLanguage = Language.French;
            _englishToggle.SetIsOnWithoutNotify(false);
            _languageSaveData.SetLanguage(Language.French, true);
            ApplyLanguageToAgent(Language.French);
            PlayNarratorClip(SwitchFrenchKey);
        }

        private void OnMaleVoiceToggleChanged(bool isOn)
        {
            // The voice is only applied to the agent here; Continue writes it again.
            if (!isOn || _selectedVoice == AIAgentVoices.Male) return;
            _selectedVoice = AIAgentVoices.Male;
            _femaleVoiceToggle.SetIsOnWithoutNotify(false);
            ApplyVoiceToAgent(AIAgentVoices.Male);
            PlayNarratorClip(SwitchMaleKey);
        }

        private void OnFemaleVoiceToggleChanged(bool isOn)
        {
            if (!isOn || _selectedVoice == AIAgentVoices.Female) return;
            _selectedVoice = AIAgentVoices.Female;
            _maleVoiceToggle.SetIsOnWithoutNotify(false);
            ApplyVoiceToAgent(AIAgentVoices.Female);
            PlayNarratorClip(SwitchFemaleKey);
        }

        private static void ApplyVoiceToAgent(AIAgentVoices voice)
        {
            // Does nothing when no agent manager exists.
            if (Singleton<AIAgentManager>.Instance != null)
            {
                Singleton<AIAgentManager>.Instance.CurrentAIVoice = voice;
            }
        }

        private static void ApplyLanguageToAgent(Language language)
        {
            // Skipped when there are no user settings or no playing user.
            if (GlobalBehaviours.Global.UserSettings?.PlayingUser != null)
            {
                GlobalBehaviours.Global.UserSettings.PlayingUser.Language = language;
            }
        }

        #endregion

        #region Localization

        /// <summary>
        /// Pre-loads the welcome clip's audio data so that its first playback
        /// does not have to wait for the data to load.
        /// </summary>
        public void WarmUpGreeting()
        {
            // Reads the language from a fresh LanguageSaveData and the voice from the agent
            // manager (Female if none), the same sources SetDefaultValues uses, so it can run
            // before the panel is enabled.
            NarratorAudioLibrary library = NarratorAudio.Library;
            if (library == null) return;
            AIAgentVoices voice = Singleton<AIAgentManager>.Instance != null
                ? Singleton<AIAgentManager>.Instance.CurrentAIVoice
                : AIAgentVoices.Female;
            AudioClip clip = library.GetClip(WelcomeKey, new LanguageSaveData().GetLanguage(), voice);
            if (clip != null)
            {
                clip.LoadAudioData();
            }
        }

        private void PlayNarratorClip(string key)
        {
            AudioClip clip = NarratorAudio.Library != null
                ? NarratorAudio.Library.GetClip(key, _selectedLanguage, _selectedVoice)
                : null;

            // A missing library or clip leaves any current narration playing.
            if (clip == null) return;

            // Stopping first lets a new clip cut off narration that is still playing.
            _audioSource.Stop();
            _audioSource.clip = clip;
            _audioSource.Play();
        }

        private void StopAudio()
        {
            _audioSource.Stop();
        }

        #endregion
        
        #region Avatar Initialization

        private void InitializeAvatar()
        {
            // Every enable builds a fresh modifier from the saved settings, discarding unsaved
            // changes from an earlier showing.
            AvatarSettings settings = AvatarSaveData.GetAvatarSettings(_avatarOptions);
            _avatarModifier = new AvatarModifier(_avatarOptions);
            _avatarModifier.SetAvatarSettings(settings);
            
            // The toggle setup waits one more frame after the one-frame delay in DelayedEnable.
            StartCoroutine(DelayedAvatarInit());
        }

        private IEnumerator DelayedAvatarInit()
        {
            yield return null;
            
            InitializeBodyTypeToggles();
            RebuildSkinTones();
            UpdateAvatarPreviews();
        }
        
        private void InitializeBodyTypeToggles()
        {
            foreach (AvatarOptionToggle optionToggle in _bodyTypeToggleGroup.OptionToggles)
            {
                BodyTypeToggle bodyTypeToggle = optionToggle.GetComponent<BodyTypeToggle>();
                if (bodyTypeToggle == null) continue;
                
                // Clears earlier wiring, including wiring from previous enables, so each toggle
                // keeps exactly one handler. The lambda captures this iteration's bodyTypeToggle.
                optionToggle.Toggle.onValueChanged.RemoveAllListeners();
                optionToggle.Toggle.onValueChanged.AddListener(value =>
                {
                    if (value) OnBodyTypeToggleChange(bodyTypeToggle.BodyType);
                });
                
                if (_avatarModifier.Settings.BodyType == bodyTypeToggle.BodyType)
                {
                    // Setting isOn fires the listener just added, which pushes the body type into
                    // the modifier and rebuilds the skin tones.
                    optionToggle.Toggle.isOn = true;
                }
            }
        }

        private void OnBodyTypeToggleChange(AvatarBodyType bodyType)
        {
            _avatarModifier.SetBodyType(bodyType, true);
            // Skin tone choices come from the selected body type, so they must be rebuilt whenever
            // it changes.
            RebuildSkinTones();
        }

        private void RebuildSkinTones()
        {
            // Old swatches are removed because each body type has its own tone list.
            _skinToneToggleGroup.DeleteAllToggles();

            foreach (SkinToneOption skinTone in _avatarModifier.SelectedBodyType.SkinTones)
            {
                AvatarOptionToggle option = _skinToneToggleGroup.CreateToggle(value =>
                {
                    if (value) OnSkinToneToggleChange(skinTone);
                });

                option.Image.color = skinTone.Color;

                // The saved tone is matched by colour equality.
                if (skinTone.Color == _avatarModifier.SelectedSkinTone.Color)
                {
                    option.Toggle.isOn = true;
                }
            }

            _skinToneToggleGroup.EnsureOneSelected();
        }

        private void OnSkinToneToggleChange(SkinToneOption skinToneOption)
        {
            // Only the colour is passed to the modifier.
            _avatarModifier.SetSkinToneColor(skinToneOption.Color);
            UpdateAvatarPreviews();
        }

        private void UpdateAvatarPreviews()
        {
            foreach (AvatarOptionToggle optionToggle in _bodyTypeToggleGroup.OptionToggles)
            {
                BodyTypeToggle bodyTypeToggle = optionToggle.GetComponent<BodyTypeToggle>();
                if (bodyTypeToggle == null) continue;
                
                // Every body type image is redrawn with the current settings, so a skin tone
                // change refreshes all previews.
                bodyTypeToggle.Image.sprite = _avatarModifier.GetAvatarPreviewForBodyType(bodyTypeToggle.BodyType);
            }
        }

        #endregion

        #region Continue

        /// <summary>
        /// Commits in order: avatar appearance, language to the portal and the local user record,
        /// agent voice, and a user-data save. Only after that does Hide start the fade-out.
        /// </summary>
        private void HandleContinueClick()
        {
            // Save avatar appearance
            AvatarSaveData.SaveAvatarSettings(_avatarModifier.Settings);

            // Save language server-side
            if (GlobalBehaviours.Global.UserSettings?.PlayingUser != null)
            {
                EditUserParams editUserParams = new EditUserParams(GlobalBehaviours.Global.UserSettings.PlayingUser);
                // Converts Language to Culture by its underlying value.
                editUserParams.Language = (Culture)_selectedLanguage;
                // Uses a null callback, so nothing here waits on the portal's reply.
                Singleton<PortalService>.Instance.EditUser(editUserParams, null, GlobalBehaviours.Global.UserSettings.PlayingUser.ID);
                GlobalBehaviours.Global.UserSettings.PlayingUser.EditUser(editUserParams);
            }

            // Save voice
            if (Singleton<AIAgentManager>.Instance != null)
            {
                Singleton<AIAgentManager>.Instance.CurrentAIVoice = _selectedVoice;
            }
            
            GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();

            OnboardingFunnel.Passed(OnboardingStep.Welcome, OnboardingOutcome.Completed);
            Hide();
        }

        #endregion
    }
}

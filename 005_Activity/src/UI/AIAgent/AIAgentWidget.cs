/*
 * Runs an on-screen assistant widget as a state machine that Update polls each frame against the
 * AIAgentManager singleton, moving between Hidden, Idle, Listening, Processing, ShowingMessage and
 * HidingMessage. Show, hide, open and collapse animations are DOTween sequences kept in
 * _currentSeq, whose final callback clears the field so Update and the transitions can tell
 * whether an animation is still running. While a message shows, a typewriter reveals characters
 * either tied to the TTS playback position or at a flat rate. The message hides once the text is
 * fully revealed, no audio is still pending and a minimum display time has passed. While
 * listening, a ring buffer of smoothed microphone levels drives rippling dots, and a microphone
 * settings drawer opens by button, after a silent first listen, or when capture reports the
 * microphone dead.
 */
using System;
using AIAgent;
using AIAgent.WakeWord;
using AssetKits.ParticleImage;
using DG.Tweening;
using General;
using I2.Loc;
using OBTENEX.Portal.Lib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Globals = General.Globals;

namespace UI.AIAgent
{
    /// <summary>
    /// Implements the pointer enter and exit handlers so hovering the collapsed icon scales it up
    /// and back down. Also hosts the button handlers that call back into the manager to start,
    /// interrupt or stop the AI flow.
    /// </summary>
    public class AIAgentWidget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        // ─────────────────────────────────────────────────────────────────────────
        // Widget States
        // ─────────────────────────────────────────────────────────────────────────
        enum EWidgetState
        {
            Hidden,
            Idle,
            ShowingMessage,
            HidingMessage,
            Listening,
            Processing
        }

        /// <summary>
        /// Starts as Hidden, so Awake's check always applies the hidden layout on a fresh instance.
        /// </summary>
        EWidgetState _currentStateBacking = EWidgetState.Hidden;
        /// <summary>
        /// Every assignment goes through the setter, including one that repeats the current value.
        /// So each transition re-sends the keep-awake flag: Listening sends true, and Idle or
        /// Hidden send false.
        /// </summary>
        EWidgetState _currentState
        {
            get => _currentStateBacking;
            set
            {
                _currentStateBacking = value;

                // Keep the device awake while an AI turn is in progress (any state other
                // than Hidden or Idle).
                bool aiActive = value != EWidgetState.Hidden && value != EWidgetState.Idle;
                SensorRelatedSettings.SetAIAgentKeepAwake(aiActive);
            }
        }

        // True when the current mode produces spoken audio: TextAndVoice, or subtitle mode.
        private bool DeliversVoice => Globals.Singleton<AIAgentManager>.Instance is var m
                                      && m != null
                                      && (m.CurrentAIMode == AIFeaturePreference.TextAndVoice || m.SubtitleMode);

        // ─────────────────────────────────────────────────────────────────────────
        // Serialized Field References
        // ─────────────────────────────────────────────────────────────────────────
        [Header("Widget Roots")]
        [SerializeField] RectTransform _scalingRoot;
        /// <summary>
        /// _scalingRoot above is scaled between zero and one to show or hide the whole widget.
        /// _visualRoot's sizeDelta is tweened between _collapsedSize and _openSize to collapse or
        /// open the panel.
        /// </summary>
        [SerializeField] RectTransform _visualRoot;
        [SerializeField] Button _widgetButton;

        [Header("Backgrounds")]
        [SerializeField] UnityEngine.UI.ProceduralImage.ProceduralImage _bgOutter;
        [SerializeField] UnityEngine.UI.ProceduralImage.ProceduralImage _bgInner;

        /// <summary>
        /// Fetched in Awake from the two background images. They may be null, which SetCornerRadius
        /// and TweenCornerRadius both tolerate.
        /// </summary>
        FreeModifier _bgOutterModifier;
        FreeModifier _bgInnerModifier;

        [Header("Default Icon")]
        [SerializeField] Image _defaultIcon;

        [Header("VFX")]
        [SerializeField] ParticleImage _talkingVfx;

        /// <summary>
        /// Allocated on first use in UpdateTalkingVfxScale and then reused, so reading the output
        /// level allocates nothing per frame.
        /// </summary>
        float[] _vfxAudioSamples;
        const int VfxSampleCount = 256;
        /// <summary>
        /// Lower end of the talking-VFX scale range. Silence maps to this scale and loud output
        /// maps to 1.
        /// </summary>
        const float VfxMinScale = 0.5f;
        float _vfxCurrentScale = 1f;

        [Header("Widget Sizing")]
        [SerializeField] Vector2 _collapsedSize = new Vector2(110f, 110f);
        /// <summary>
        /// The panel animates between _collapsedSize and this size. The corner radii and icon X
        /// below are tweened alongside it, so each collapsed value pairs with its open counterpart.
        /// </summary>
        [SerializeField] Vector2 _openSize = new Vector2(1100f, 180f);

        [SerializeField] float _collapsedCornerOutter = 22f;
        [SerializeField] float _openCornerOutter = 70f;
        [SerializeField] float _collapsedCornerInner = 15f;
        [SerializeField] float _openCornerInner = 63f;

        /// <summary>
        /// Icon anchored X in the collapsed and open layouts. AnimateOpen and AnimateClose tween
        /// between them, and SetCollapsed snaps to the collapsed value.
        /// </summary>
        [SerializeField] float _collapsedIconPosX = 55f;
        [SerializeField] float _openIconPosX = 82f;

        [Header("Animation Timings")]
        [SerializeField] float _showWidgetTime = 0.3f;
        /// <summary>
        /// Besides driving the open and close tweens, this value is added to a message's minimum
        /// display time. Half of it is the point where the icon finishes shrinking out or starts
        /// growing back.
        /// </summary>
        [SerializeField] float _openCloseTime = 0.4f;
        /// <summary>
        /// Seconds per full turn of the processing spinner, which loops without end until
        /// StopProcessingSpin.
        /// </summary>
        [SerializeField] float _processingSpinDuration = 2f;

        [Header("Hover")]
        [SerializeField] float _hoverScale = 1.15f;
        [SerializeField] float _hoverTime = 0.2f;

        /// <summary>
        /// The incoming-message chime plays when a message starts showing, except in subtitle mode.
        /// The listening chime plays each time the widget enters Listening.
        /// </summary>
        [Header("Audio Sources")]
        [SerializeField] AudioSource _statusIncomingMessage_audioPlayer;
        [SerializeField] AudioSource _statusListeningStart_audioPlayer;

        [Header("Feedback Buttons")]
        [SerializeField] Button _thumbsUpButton;
        [SerializeField] Button _thumbsDownButton;
        /// <summary>
        /// SyncWakeWordToggle applies the first color to the wake-word label when the device
        /// supports wake words, and the second when it does not.
        /// </summary>
        [SerializeField] Color _wakeWordLabelEnabledColor = new Color(0f, 1f / 255f, 86f / 255f);
        [SerializeField] Color _wakeWordLabelDisabledColor = new Color(0.5f, 0.5f, 0.5f);

        /// <summary>
        /// SetActionButtons shows Forward during ShowingMessage and Processing, and Cancel only
        /// during Listening.
        /// </summary>
        [Header("Action Buttons")]
        [SerializeField] Button _forwardButton;
        [SerializeField] Button _cancelButton;

        /// <summary>
        /// The dot at index Length / 2 uses the centre max scale and every other dot uses the outer
        /// max scale. The row ripples from the last index toward the first.
        /// </summary>
        [Header("Listening Dots")]
        [SerializeField] RectTransform[] _listeningDots;

        [Header("TTS Audio")]
        [SerializeField] AudioSource _ttsAudioSource;

        [Header("Message Text")]
        [SerializeField] TMP_Text _messageText;
        /// <summary>
        /// Expected to carry an I2 Localize component; SetListeningPrompt swaps its term and
        /// toggles the object's active state.
        /// </summary>
        [SerializeField] GameObject _listeningPrompt;

        [Header("Microphone Settings")]
        [SerializeField] Button _settingsButton;
        [SerializeField] RectTransform _micSettingsArea;
        [SerializeField] TMP_Dropdown _microphoneDropdown;
        [SerializeField] Toggle _wakeWordToggle;
        [SerializeField] Localize _wakeWordLabelLocalize;
        /// <summary>
        /// The drawer slides on its anchored Y between the open value and _micSettingsClosedY,
        /// which defaults to 0. When the close animation ends, the area is deactivated.
        /// </summary>
        [SerializeField] float _micSettingsOpenY = 80f;
        [SerializeField] float _micSettingsClosedY;
        [SerializeField] float _micSettingsAnimTime = 0.3f;
        bool _micSettingsOpen;
        /// <summary>
        /// Only one drawer tween runs at a time. Both show and hide kill the previous tween before
        /// starting theirs.
        /// </summary>
        Tween _micSettingsTween;

        // First-ever listen: if the input stays silent this long with no transcription,
        // the microphone drawer opens on its own.
        const float MicTutorialAutoOpenSilenceSeconds = 5f;
        /// <summary>
        /// Holds a negative value while disarmed, otherwise the unscaled time at which the drawer
        /// should auto-open.
        /// </summary>
        float _micTutorialAutoOpenAt = -1f;

        /// <summary>True while the microphone settings drawer is open.</summary>
        public bool IsMicSettingsOpen => _micSettingsOpen;

        /// <summary>True while the TTS audio source is playing.</summary>
        public bool IsAudioPlaying => _ttsAudioSource != null && _ttsAudioSource.isPlaying;

        // ─────────────────────────────────────────────────────────────────────────
        // Typewriter Configuration
        // ─────────────────────────────────────────────────────────────────────────
        [Header("Typewriter")]
        [Tooltip("Characters revealed per second during typewriter animation")]
        [SerializeField] float _typewriterCharsPerSecond = 30f;
        /// <summary>
        /// With the defaults, the audio-tethered reveal may advance at up to 30 × 3 = 90 characters
        /// per second while it catches up with playback.
        /// </summary>
        [Tooltip("Multiplier applied to typewriter speed once TTS audio starts playing")]
        [SerializeField] float _typewriterAudioSpeedMultiplier = 3f;
        /// <summary>
        /// Added to the tethered target. At 40% through a 200-character message the target is 80 +
        /// 10 = 90 revealed characters.
        /// </summary>
        [Tooltip("Characters to reveal ahead of audio playback position (~1-2 words)")]
        [SerializeField] int _typewriterLeadChars = 10;
        [Tooltip("Seconds ahead of audio to finish text reveal (text completes before speech ends)")]
        [SerializeField] float _typewriterFinishAheadTime = 0.5f;
        /// <summary>
        /// Used when delivery completes: the minimum show end becomes at least now + this delay.
        /// </summary>
        [Tooltip("Seconds to keep showing the message after it is fully delivered (all text revealed and audio finished)")]
        [SerializeField] float _postAudioDelay = 0.5f;

        // Message delivery tracking
        int _deliveredMessageId = -1;

        // ─────────────────────────────────────────────────────────────────────────
        // Processing Waiting Text
        // ─────────────────────────────────────────────────────────────────────────
        [Header("Processing Waiting Text")]
        [Tooltip("Seconds in Processing (no output yet) before the tier-2/3 reassurance lines show")]
        [SerializeField] float _waitingTier2Delay = 10f;
        /// <summary>
        /// Tier thresholds are measured from BeginProcessingWait. With the defaults, tier 2 appears
        /// after 10 s, tier 3 after 20 s, and the latency timeout fires at 30 s.
        /// </summary>
        [SerializeField] float _waitingTier3Delay = 20f;
        [Tooltip("Seconds in Processing with no output before giving up: aborts the slow turn and shows a "
                 + "connection-degraded message")]
        [SerializeField] float _latencyBudgetSeconds = 30f;
        /// <summary>
        /// For each tier, one of its two keys is picked at random when that tier is first shown.
        /// </summary>
        static readonly string[] _waitingTier2Keys = { "AIAgent/Thinking2a", "AIAgent/Thinking2b" };
        static readonly string[] _waitingTier3Keys = { "AIAgent/Thinking3a", "AIAgent/Thinking3b" };
        float _processingStartTime;
        /// <summary>
        /// Tiers only go up within one processing episode. A jump straight past the tier-3 delay
        /// shows tier 3 without ever showing tier 2.
        /// </summary>
        int _waitingTierShown;            // 0 = "Thinking...", 2 = tier-2 line shown, 3 = tier-3 line shown
        bool _latencyTimeoutFired;        // gate: handle the timeout once per processing episode
        bool _processingUserInitiated;    // tiered reassurance only applies to widget/voice-triggered turns

        /// <summary>
        /// _textScrollUpTween lifts the transcription out of view on entering Processing.
        /// _currentSeq is the single open/close/show/hide sequence. _processingSpin is the icon
        /// spinner. _isOpen records whether the panel is expanded or heading there.
        /// </summary>
        Tween _textScrollUpTween;
        Sequence _currentSeq;
        Tween _processingSpin;
        bool _isOpen;

        // Message display state
        float _messageMinShowEndTime;
        /// <summary>
        /// Set once TryStartTTSAudio has started this message's clip. It gates both the audio
        /// tether and the single start, and ResetTTSPlaybackState clears it so the clip can start
        /// again.
        /// </summary>
        bool _ttsStartedForCurrentMessage;
        /// <summary>
        /// Unscaled time at which the clip was started. It is compared with the clip duration to
        /// decide when audio should be over, independent of the source's own clock.
        /// </summary>
        float _ttsPlaybackStartWallTime;
        /// <summary>
        /// Set to one second after playback starts, then pushed to float.MaxValue after the first
        /// check, so each message gets at most one drift check.
        /// </summary>
        float _nextAudioDiagLogTime;
        /// <summary>
        /// A drift warning is logged only when the playback position and the wall-clock elapsed
        /// time differ by more than this. For example, a position of 3.0 s against a wall time of
        /// 4.0 s is logged.
        /// </summary>
        const float AudioDiagDriftToleranceSeconds = 0.75f;
        /// <summary>
        /// An audio source that still reports playing is stopped once wall time passes the clip
        /// duration plus this slack. A 6 s clip is therefore stopped at the latest 8 s after it
        /// started.
        /// </summary>
        const float TtsStopWallSlackSeconds = 2.0f;

        // One-shot: the message has been fully delivered (all text + audio done, or nothing left to play).
        // Set when delivery completes, cleared when the next message starts showing.
        bool _deliveryCompleteHandled;

        /// <summary>
        /// Start of the wait for TTS audio. After 3 s without audio the typewriter is started
        /// anyway.
        /// </summary>
        float _typewriterWaitStartTime;
        float _scrollOffset;        // accumulating scroll offset — only ever moves upward
        /// <summary>
        /// Counts rendered characters from TMP's textInfo, which can differ from the string length
        /// when the text contains markup tags.
        /// </summary>
        int _typewriterTotalChars;
        /// <summary>
        /// Kept as a float because frame steps add fractions of a character. At 30 chars/s and 60
        /// fps each frame adds 0.5, and the integer part becomes maxVisibleCharacters.
        /// </summary>
        float _typewriterProgress;  // accumulates fractional char count across frames
        bool _typewriterActive;     // true once it's time to reveal characters

        // ─────────────────────────────────────────────────────────────────────────
        // Listening Amplitude Dots
        //   Per-dot Y-scales where the centre dot is the tallest; the input level
        //   ripples right-to-left across the dots behind a small wall-clock delay.
        //   Lets the user confirm their mic input is being detected.
        // ─────────────────────────────────────────────────────────────────────────
        [Tooltip("Y-scale at full amplitude for the outer dots (first/last).")]
        [SerializeField] float _dotOuterMaxScale = 3f;
        [Tooltip("Y-scale at full amplitude for the center dot.")]
        [SerializeField] float _dotCenterMaxScale = 5f;
        [Tooltip("Delay between adjacent dots so the level ripples right→left like a wave (seconds).")]
        [SerializeField] float _dotWaveDelay = 0.12f;
        [Tooltip("Normalized amplitude above which a dot is 'active'; below it the dot rests at 1.")]
        [SerializeField] float _dotActivateThreshold = 0.05f;
        [Tooltip("Y-scale a dot jumps to the instant input is detected, so even a quiet mic is visible; ramps up to the max above this.")]
        [SerializeField] float _dotMinActiveScale = 2f;
        [Tooltip("How fast a dot eases toward its target scale (higher = snappier).")]
        [SerializeField] float _dotScaleSpeed = 20f;

        /// <summary>
        /// Eased microphone level in the range 0 to 1. It rises faster than it falls, and every
        /// frame's value is pushed into the history ring.
        /// </summary>
        float _smoothedAmplitude;
        /// <summary>
        /// At 60 fps, 128 samples cover about 2.1 s, enough for the longest dot delay as long as
        /// (dot count − 1) × _dotWaveDelay stays within that span.
        /// </summary>
        const int AmpHistoryCapacity = 128;    // ring buffer of recent smoothed amplitudes (~2 s at 60 fps)
        readonly float[] _ampHistory = new float[AmpHistoryCapacity];
        readonly float[] _ampHistoryTime = new float[AmpHistoryCapacity];
        /// <summary>
        /// Head advances modulo the capacity, so the newest sample always sits at head − 1 and
        /// older ones are reached by stepping backward.
        /// </summary>
        int _ampHistoryHead;   // next write index
        int _ampHistoryCount;  // number of valid samples written, capped at AmpHistoryCapacity

        // ─────────────────────────────────────────────────────────────────────────
        // Localization Terms
        // ─────────────────────────────────────────────────────────────────────────
        const string ListeningTermAfterMessage = "AIAgent/ListeningAfterMessage";
        /// <summary>
        /// Terms for the listening prompt. The after-message and user-initiated terms are routed
        /// through ListeningPromptTerm. The dead and permission-denied terms come from the
        /// microphone rescue.
        /// </summary>
        const string ListeningTermUserInitiated = "AIAgent/ListeningUserInitiated";
        const string ListeningTermMicTutorial = "AIAgent/ListeningMicTutorial";
        const string ListeningTermMicDead = "AIAgent/ListeningMicDead";
        const string ListeningTermMicPermissionDenied = "AIAgent/ListeningMicPermissionDenied";

        // Until the microphone has worked once, the tutorial prompt replaces the normal one.
        string ListeningPromptTerm(string normalTerm)
        {
            // Reads a persisted app setting, so the tutorial prompt keeps showing on every listen
            // until the microphone has once been recorded as working.
            if (!Globals.Singleton<AppSettings>.Instance.HasMicrophoneEverWorked)
            {
                return ListeningTermMicTutorial;
            }

            return normalTerm;
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Input Debouncing
        //   Ignores rapid repeated clicks on the settings button.
        // ─────────────────────────────────────────────────────────────────────────
        const float SettingsToggleDebounce = 0.2f;
        /// <summary>
        /// Starting far in the past means the first click is never debounced.
        /// </summary>
        float _lastSettingsToggleTime = -10f;

        // ─────────────────────────────────────────────────────────────────────────
        // Wake Word Settings
        // ─────────────────────────────────────────────────────────────────────────
        const string WakeWordEnabledTerm = "Options/KeywordWakeupEnabled";
        /// <summary>
        /// SyncWakeWordToggle shows the first term when wake words are supported on the device, and
        /// the second when they are not.
        /// </summary>
        const string WakeWordUnsupportedTerm = "Options/KeywordWakeupDisabledOnDevice";

        // ─────────────────────────────────────────────────────────────────────────
        // Unity Lifecycle
        // ─────────────────────────────────────────────────────────────────────────

        void Awake()
        {
            // Log every instance with its hierarchy path when more than one widget exists, so
            // duplicates can be traced. Update() destroys any instance the manager does not
            // recognize as its registered widget.
            AIAgentWidget[] all = FindObjectsByType<AIAgentWidget>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            // Every instance is logged, this one included, so each duplicate path appears once per
            // Awake. With two widgets, each Awake logs both paths.
            if (all.Length > 1)
            {
                foreach (AIAgentWidget instance in all)
                {
                    Debug.LogError($"[AIAgentWidget] DUPLICATE widget instance detected: '{GetHierarchyPath(instance.transform)}'");
                }
            }

            // Both background images are assumed present. Only the modifier components may be
            // missing, which the radius helpers tolerate.
            _bgOutterModifier = _bgOutter.GetComponent<FreeModifier>();
            _bgInnerModifier = _bgInner.GetComponent<FreeModifier>();
            // The state is normally still Hidden here, so the zero scale and collapsed layout are
            // applied before the first frame.
            if (_currentState == EWidgetState.Hidden)
            {
                SetWidgetHidden();
            }
        }

        /// <summary>
        /// Builds a slash-separated path from the root down. For example, an object "Widget" under
        /// "Panel" under "Canvas" gives "Canvas/Panel/Widget".
        /// </summary>
        static string GetHierarchyPath(Transform t)
        {
            string path = t.name;
            while (t.parent != null)
            {
                t = t.parent;
                path = t.name + "/" + path;
            }

            return path;
        }

        /// <summary>
        /// Each enable resets to Hidden, so a re-enabled widget returns only through Update's
        /// auto-show rules.
        /// </summary>
        void OnEnable()
        {
            SetWidgetHidden();
            // Subscribes to mode changes. OnDisable removes the handler again when the manager
            // still exists.
            Globals.Singleton<AIAgentManager>.Instance.CurrentAIModeChanged     += UpdateWidgetEnabled;
            _widgetButton.onClick.AddListener(OnStatusButtonPressed);
            if (_thumbsUpButton != null)   _thumbsUpButton.onClick.AddListener(OnThumbsUpPressed);
            if (_thumbsDownButton != null) _thumbsDownButton.onClick.AddListener(OnThumbsDownPressed);
            if (_forwardButton != null)    _forwardButton.onClick.AddListener(OnForwardButtonPressed);
            if (_cancelButton != null)     _cancelButton.onClick.AddListener(OnCancelButtonPressed);

            if (_settingsButton != null)
            {
                // Removing before adding means at most one registration of this handler, even if
                // OnEnable runs again without a matching OnDisable.
                _settingsButton.onClick.RemoveListener(OnSettingsButtonPressed);
                _settingsButton.onClick.AddListener(OnSettingsButtonPressed);
            }

            if (_microphoneDropdown != null)
            {
                _microphoneDropdown.onValueChanged.RemoveListener(OnMicrophoneDropdownChanged);
                _microphoneDropdown.onValueChanged.AddListener(OnMicrophoneDropdownChanged);
                // Same remove-then-add pattern for the static localization event, so a language
                // change relabels the dropdown's default entry once.
                LocalizationManager.OnLocalizeEvent -= RelocalizeMicrophoneDefault;
                LocalizationManager.OnLocalizeEvent += RelocalizeMicrophoneDefault;
            }

            if (_wakeWordToggle != null)
            {
                _wakeWordToggle.onValueChanged.RemoveListener(OnWakeWordToggleChanged);
                _wakeWordToggle.onValueChanged.AddListener(OnWakeWordToggleChanged);
            }
        }

        void OnDisable()
        {
            // The manager may already be gone during teardown, so the unsubscribe is guarded.
            if (Globals.Singleton<AIAgentManager>.Instance != null)
            {
                Globals.Singleton<AIAgentManager>.Instance.CurrentAIModeChanged     -= UpdateWidgetEnabled;
            }

            // Kill any in-flight animations to prevent callbacks after disable
            if (_currentSeq != null)
            {
                // Kill(false) ends the sequence without completing it, so its appended callbacks,
                // including the one that nulls _currentSeq, do not run. That is why the field is
                // cleared here.
                _currentSeq.Kill(false);
                _currentSeq = null;
            }

            StopProcessingSpin();
            _widgetButton.onClick.RemoveListener(OnStatusButtonPressed);
            if (_thumbsUpButton != null)   _thumbsUpButton.onClick.RemoveListener(OnThumbsUpPressed);
            if (_thumbsDownButton != null) _thumbsDownButton.onClick.RemoveListener(OnThumbsDownPressed);
            if (_forwardButton != null)    _forwardButton.onClick.RemoveListener(OnForwardButtonPressed);
            if (_cancelButton != null)     _cancelButton.onClick.RemoveListener(OnCancelButtonPressed);
            if (_settingsButton != null)   _settingsButton.onClick.RemoveListener(OnSettingsButtonPressed);
            if (_microphoneDropdown != null) _microphoneDropdown.onValueChanged.RemoveListener(OnMicrophoneDropdownChanged);
            if (_wakeWordToggle != null)     _wakeWordToggle.onValueChanged.RemoveListener(OnWakeWordToggleChanged);
            LocalizationManager.OnLocalizeEvent -= RelocalizeMicrophoneDefault;
            // The drawer tween is killed so its completion callback cannot deactivate the area
            // after the widget is disabled.
            if (_micSettingsTween != null) { _micSettingsTween.Kill(false); _micSettingsTween = null; }
        }

        void Update()
        {
            // Singleton reconciler: if the manager has a registered widget and it is not this
            // instance, destroy this stray copy so only the registered widget runs.
            AIAgentManager _recon = Globals.Singleton<AIAgentManager>.Instance;
            // A manager with no registered widget keeps every instance. Once one is registered,
            // every other instance destroys itself on its next frame.
            if (_recon != null && _recon.HasRegisteredWidget && !_recon.IsRegisteredWidget(this))
            {
                Debug.LogError($"[AIAgentWidget] Stray duplicate widget '{GetHierarchyPath(transform)}' is not the registered widget — destroying it.");
                Destroy(gameObject);
                return;
            }

            // The same manager instance as above. The remaining checks use it without a null
            // check, so from here on they depend on the manager existing.
            AIAgentManager aiManager = Globals.Singleton<AIAgentManager>.Instance;

            // Backend AI off — the widget must never appear. Subtitle mode is exempt.
            if (!AIAgentManager.IsBackendAIEnabled && !aiManager.SubtitleMode)
            {
                // A forced hide runs only once. After it the state is Hidden, and later frames
                // just return here.
                if (_currentState != EWidgetState.Hidden)
                {
                    ForceHide();
                }

                return;
            }

            // A transient widget (background / subtitle mode) hides once there is no message left
            if (_currentState != EWidgetState.Hidden && _currentState != EWidgetState.HidingMessage &&
                ShowsTransiently && !aiManager.HasMessage())
            {
                // In background or subtitle mode the widget is transient. As soon as the manager
                // holds no message and the widget is not already hiding, it snaps away rather than
                // animating.
                ForceHide();
                return;
            }

            // A message that is already delivered but still pending in the manager would
            // strand the widget while hidden or idle; release it.
            if (aiManager.HasMessage() && !HasUndeliveredMessage(aiManager)
                && (_currentState == EWidgetState.Hidden || _currentState == EWidgetState.Idle))
            {
                // A message whose delivery id matches _deliveredMessageId has already been shown.
                // While hidden or idle, nothing would ever finish it, so the manager is told to
                // drop it.
                aiManager.AbandonMessageDisplay();
                return;
            }

            // ── State-driven updates ────────────────────────────────────

            if (_currentState == EWidgetState.Hidden)
            {
                // Let an in-flight show/hide sequence play out.
                if (_currentSeq != null)
                {
                    // The show/hide sequence is tracked in _currentSeq. A hide sets the state to
                    // Hidden before its animation ends, and this return lets that animation finish
                    // before any auto-show.
                    return;
                }

                // Auto-show based on AI mode. Subtitle mode shows the widget only when a
                // message is staged.
                if (aiManager.SubtitleMode)
                {
                    // Subtitle mode shows the widget only for a message not yet delivered, and the
                    // transient rule above hides it again once no message remains.
                    if (HasUndeliveredMessage(aiManager))
                    {
                        PlayShowWidgetAnimation();
                    }
                }
                else if (aiManager.IsBackgroundMode)
                {
                    // Background mode: show widget only when manually activated and a message is ready
                    if (aiManager.IsWidgetActivated && HasUndeliveredMessage(aiManager))
                    {
                        PlayShowWidgetAnimation();
                    }
                }
                else if (aiManager.CurrentAIMode != AIFeaturePreference.Off)
                {
                    // In the normal modes the widget shows whenever the AI mode is anything but
                    // Off.
                    PlayShowWidgetAnimation();
                }
            }
            else if (_currentState == EWidgetState.Idle)
            {
                // Checks run in priority order: a new message wins over listening, and listening
                // wins over processing.
                if (HasUndeliveredMessage(aiManager))
                {
                    PlayIncomingMessageAnimation();
                }
                else if (aiManager.IsListening())
                {
                    // Entering Listening from Idle clears any old text, lifts the character limit
                    // left by a previous typewriter, resets the scroll and recentres the text
                    // before the prompt and dots appear.
                    _currentState = EWidgetState.Listening;
                    _messageText.text = string.Empty;
                    _messageText.maxVisibleCharacters = int.MaxValue;
                    _scrollOffset = 0f;
                    Vector2 pos = _messageText.rectTransform.anchoredPosition;
                    pos.y = 0f;
                    _messageText.rectTransform.anchoredPosition = pos;
                    _messageText.verticalAlignment = VerticalAlignmentOptions.Middle;
                    SetListeningPrompt(true, ListeningPromptTerm(ListeningTermUserInitiated));
                    _statusListeningStart_audioPlayer.Play();
                    ShowAudioBars();
                    AnimateOpen();
                    SetActionButtons(EWidgetState.Listening);
                    // Both rescue helpers restart for the new listen: the tutorial timer is armed
                    // anew and any earlier dead-mic episode is forgotten.
                    ArmMicTutorialAutoOpen();
                    ResetMicDeadRescue();
                }
                else if (aiManager.IsProcessing())
                {
                    // A turn that starts processing without a listen from this widget is treated
                    // as not user-initiated, so it gets the latency timeout but no reassurance
                    // tiers.
                    _currentState = EWidgetState.Processing;
                    BeginProcessingWait(userInitiated: false);
                    StartProcessingSpin();
                    SetActionButtons(EWidgetState.Processing);
                }
            }
            else if (_currentState == EWidgetState.ShowingMessage)
            {
                // Handle streaming TTS: update typewriter text as new chunks arrive
                string latestMessage = aiManager.GetCurrentMessage();
                // Streaming text is taken only when it is longer than what is shown, so the
                // displayed text only grows. A replacement of equal or shorter length is ignored.
                if (latestMessage != null && latestMessage.Length > _messageText.text.Length)
                {
                    _messageText.text = latestMessage;
                    _messageText.ForceMeshUpdate();
                    // Recounts rendered characters after the mesh update, so the typewriter target
                    // includes the new chunk while maxVisibleCharacters keeps what is already
                    // revealed.
                    _typewriterTotalChars = _messageText.textInfo.characterCount;
                }

                // ── Typewriter animation ────────────────────────────────
                if (_typewriterActive && _messageText.maxVisibleCharacters < _typewriterTotalChars)
                {
                    // While TTS audio plays, the reveal is tethered to the playback position so the
                    // text finishes slightly ahead of the speech. Without duration data nothing is
                    // revealed this frame; when TTS failed or is not playing, a flat rate is used.
                    bool tetherToPlayback = _ttsStartedForCurrentMessage
                        && _ttsAudioSource != null && _ttsAudioSource.isPlaying
                        && !aiManager.TTSDeliveryFailed;

                    if (tetherToPlayback)
                    {
                        float playbackDur = aiManager.GetActualAudioDuration();
                        if (playbackDur > 0f)
                        {
                            // Example: a 10 s clip with a 0.5 s lead gives targetDur 9.5. At 4.75
                            // s of playback, 0.5 × 200 characters + 10 = 110 target characters.
                            // The 0.1 floor keeps very short clips from dividing by zero.
                            float targetDur = Mathf.Max(playbackDur - _typewriterFinishAheadTime, 0.1f);
                            float tetheredProgress = Mathf.Clamp01(GetTTSPlaybackPosition() / targetDur) * _typewriterTotalChars + _typewriterLeadChars;
                            // Taking the max with the current progress keeps the reveal from
                            // moving backward if the playback position resets or stalls.
                            tetheredProgress = Mathf.Max(_typewriterProgress, tetheredProgress);
                            // Move toward the tethered target at a capped, frame-rate independent rate.
                            float audioRatePerSec = _typewriterCharsPerSecond * _typewriterAudioSpeedMultiplier;
                            // MoveTowards caps the step. At the default 90 chars/s and 60 fps,
                            // progress moves at most 1.5 characters per frame toward the tethered
                            // target.
                            _typewriterProgress = Mathf.MoveTowards(_typewriterProgress, tetheredProgress,
                                audioRatePerSec * Time.unscaledDeltaTime);
                        }
                    }
                    else
                    {
                        // No tether — flat-rate typewriter so silent messages still read.
                        _typewriterProgress += Time.unscaledDeltaTime * _typewriterCharsPerSecond;
                    }

                    // The cast drops the fraction, and the min keeps the count within the rendered
                    // characters even when the lead overshoots the end.
                    _messageText.maxVisibleCharacters = Mathf.Min((int)_typewriterProgress, _typewriterTotalChars);
                }

                // Scroll and VFX update every frame while showing. Both return early when nothing
                // is revealed or no audio is playing.
                UpdateMessageScroll();
                UpdateTalkingVfxScale();

                // Try to start TTS audio once (may not have been ready when message first appeared)
                TryStartTTSAudio();

                // When voice is delivered, hold the typewriter until audio starts
                if (!_typewriterActive && DeliversVoice)
                {
                    // Until the typewriter starts in voice mode, it waits for one of three things:
                    // audio playing, the manager reporting TTS failure, or 3 s passing since the
                    // message began showing.
                    bool audioPlaying = _ttsAudioSource != null && _ttsAudioSource.isPlaying;
                    bool audioStarted = audioPlaying;

                    // Begin typewriter as soon as audio starts playing, or if TTS gave up
                    if (audioStarted)
                    {
                        _typewriterActive = true;
                    }
                    else if (aiManager.TTSDeliveryFailed)
                    {
                        _typewriterActive = true;
                    }
                    else
                    {
                        // Safety timeout: if TTS audio hasn't started after 3 seconds,
                        // enable typewriter anyway to avoid blocking forever.
                        float waitTime = Time.unscaledTime - _typewriterWaitStartTime;
                        if (waitTime > 3f)
                        {
                            Debug.LogWarning("[AIAgentWidget] TTS audio not playing after 3s — activating typewriter without audio");
                            _typewriterActive = true;
                        }
                    }
                }

                // ── Audio-driven message dismissal ──────────────────────
                float wallElapsedSinceTtsStart = Time.unscaledTime - _ttsPlaybackStartWallTime;
                // Only stops a source still reporting playing after the stream is complete or TTS
                // failed. Example: a 6 s clip stops once its position reaches 6 s, or at the
                // latest 8 s of wall time.
                float actualAudioDuration = aiManager.GetActualAudioDuration();

                if (IsAudioPlaying && (aiManager.IsStreamingTTSComplete || aiManager.TTSDeliveryFailed)
                    && wallElapsedSinceTtsStart >= actualAudioDuration)
                {
                    float audioPosition          = GetTTSPlaybackPosition();
                    bool audioClockFinished      = audioPosition >= actualAudioDuration;
                    // The audio source may stay "playing" at end of clip; stop once the wall clock
                    // has passed the duration plus some slack.
                    bool wallPastAudioWithSlack  = wallElapsedSinceTtsStart >= actualAudioDuration + TtsStopWallSlackSeconds;
                    if (audioClockFinished || wallPastAudioWithSlack)
                    {
                        StopTTSAudio();
                    }
                }

                // ── Diagnostics (throttled, drift-only) ─────────────────
                if (_ttsStartedForCurrentMessage && IsAudioPlaying && Time.unscaledTime >= _nextAudioDiagLogTime)
                {
                    // Pushing the next time to float.MaxValue first makes this a single check per
                    // message, whether or not it logs.
                    _nextAudioDiagLogTime = float.MaxValue;
                    float wallElapsed = Time.unscaledTime - _ttsPlaybackStartWallTime;
                    float position = GetTTSPlaybackPosition();
                    if (Mathf.Abs(position - wallElapsed) > AudioDiagDriftToleranceSeconds)
                    {
                        Debug.LogWarning($"[AudioDiag] playback clock drift — "
                            + $"outRate={AudioSettings.outputSampleRate} "
                            + $"clipRate={_ttsAudioSource.clip.frequency} "
                            + $"pos={position:F2}s "
                            + $"wall={wallElapsed:F2}s "
                            + $"dur={aiManager.GetActualAudioDuration():F2}s "
                            + $"session=[{Plugins.AudioSessionSetter.AudioSessionSetter.GetAudioSessionDescription()}]");
                    }
                }

                // ── Hide logic ──────────────────────────────────────────
                // When audio exists, wait for it to finish.
                // When no audio was provided, rely on typewriter + minimum display time.
                bool typewriterComplete = _messageText.maxVisibleCharacters >= _typewriterTotalChars;
                
                // The message is still waiting while audio plays, TTS streams or a response is
                // generating. In voice mode without failure, it also waits when TTS has not
                // started but audio exists or processing continues. Once started and not failed,
                // it waits until wall time passes the audio duration.
                bool waitingForAudioClock =
                    IsAudioPlaying
                    || aiManager.IsStreamingTTS
                    || aiManager.IsGeneratingResponse
                    || (DeliversVoice && !aiManager.TTSDeliveryFailed
                        && (!_ttsStartedForCurrentMessage
                            && (aiManager.HasMessageAudio() || aiManager.IsProcessing()))
                        || (_ttsStartedForCurrentMessage && !aiManager.TTSDeliveryFailed
                            && wallElapsedSinceTtsStart < aiManager.GetActualAudioDuration()));

                // Example: a text-only message needs only the typewriter done and no streaming or
                // generation left. The hide then waits for the larger of the length-based minimum
                // and the post-audio delay.
                bool allDelivered = typewriterComplete && !waitingForAudioClock;
                
                if (allDelivered && !_deliveryCompleteHandled)
                {
                    // One-shot, so the post-audio delay is measured from the moment delivery first
                    // completes and is not pushed back on each later frame.
                    _deliveryCompleteHandled = true;
                    _messageMinShowEndTime = Mathf.Max(_messageMinShowEndTime,
                        Time.unscaledTime + _postAudioDelay);
                }

                // Requiring _currentSeq to be null keeps the hide from starting while the open
                // animation is still running.
                if (allDelivered && Time.unscaledTime >= _messageMinShowEndTime && _currentSeq == null)
                {
                    HideAIMessage();
                }
            }
            else if (_currentState == EWidgetState.Listening)
            {
                // When listening ends, the dots, prompt and rescue state are cleared before
                // deciding between Processing and Idle.
                if (!aiManager.IsListening())
                {
                    DisarmMicTutorialAutoOpen();
                    ResetMicDeadRescue();
                    HideAudioBars();
                    SetListeningPrompt(false);
                    if (aiManager.IsProcessing())
                    {
                        // Transition to processing spinner
                        _currentState = EWidgetState.Processing;
                        // Coming straight from a listen marks the turn as user-initiated, enabling
                        // the reassurance tiers. The icon's tweens are killed and its scale reset,
                        // because AnimateOpen had shrunk it to zero and disabled it.
                        BeginProcessingWait(userInitiated: true);
                        DOTween.Kill(_defaultIcon.transform);
                        _defaultIcon.enabled = true;
                        _defaultIcon.transform.localScale = Vector3.one;
                        StartProcessingSpin();
                        // Lifts the user's transcription up and out of the panel while the spinner
                        // runs.
                        StartTextScrollUp();
                        SetActionButtons(EWidgetState.Processing);
                    }
                    else
                    {
                        _currentState = EWidgetState.Idle;
                        SetActionButtons(EWidgetState.Idle);
                        // Only closes when open and no sequence is running, so an in-flight open
                        // is not cut off.
                        if (_isOpen && _currentSeq == null)
                        {
                            AnimateClose();
                        }
                    }
                }
                else
                {
                    // Animate the dot heights from the microphone input level
                    UpdateAudioBars();

                    // First-ever-listen: if the mic stays silent for a few seconds with nothing
                    // transcribed, open the settings drawer.
                    UpdateMicTutorialAutoOpen();
                    // Both rescue helpers run only while still listening. Leaving Listening calls
                    // DisarmMicTutorialAutoOpen and ResetMicDeadRescue instead.
                    UpdateMicDeadRescue();

                    // Show live transcription if available
                    if (!string.IsNullOrEmpty(aiManager.UserRecordingText))
                    {
                        // The first transcription replaces the prompt. Scroll updates here only
                        // have an effect while maxVisibleCharacters is above zero.
                        SetListeningPrompt(false);
                        _messageText.text = aiManager.UserRecordingText;
                        UpdateMessageScroll();
                    }
                }
            }
            else if (_currentState == EWidgetState.Processing)
            {
                // A message arrived while spinning — hand over to the message instead of hiding.
                if (HasUndeliveredMessage(aiManager))
                {
                    // Returning to Idle first is needed because PlayIncomingMessageAnimation only
                    // runs from Idle.
                    StopProcessingSpin();
                    StopTextScrollUp();
                    _currentState = EWidgetState.Idle;
                    PlayIncomingMessageAnimation();
                }
                else if (!aiManager.IsProcessing())
                {
                    // Processing ended with no message, for example after a cancel or an abandoned
                    // turn, so the widget settles to Idle and collapses.
                    StopProcessingSpin();
                    StopTextScrollUp();
                    SetListeningPrompt(false);
                    _currentState = EWidgetState.Idle;
                    SetActionButtons(EWidgetState.Idle);
                    if (_isOpen && _currentSeq == null)
                    {
                        AnimateClose();
                    }
                }
                else
                {
                    // Drives the timeout and the waiting tiers only while processing continues and
                    // no message has arrived.
                    UpdateProcessingWaitingText();
                }
            }
        }

        // Timeout + tiered reassurance while a turn is slow. Past _latencyBudgetSeconds the
        // manager handles the latency timeout once; for user-initiated turns the waiting line
        // escalates through two reassurance tiers, each shown once, with varied copy.
        void BeginProcessingWait(bool userInitiated)
        {
            // Resets all per-episode waiting state, so each Processing entry gets a fresh timeout
            // and can show both tiers again.
            _processingStartTime = Time.unscaledTime;
            _waitingTierShown = 0;
            _latencyTimeoutFired = false;
            _processingUserInitiated = userInitiated;
        }

        void UpdateProcessingWaitingText()
        {
            float elapsed = Time.unscaledTime - _processingStartTime;

            // The timeout fires once per episode. Its frame returns early, and on later frames the
            // tier logic below still runs if processing continues.
            if (!_latencyTimeoutFired && elapsed >= _latencyBudgetSeconds)
            {
                _latencyTimeoutFired = true;
                Globals.Singleton<AIAgentManager>.Instance?.HandleLatencyTimeout();
                return;
            }

            // Turns not started by the user get only the timeout, never the reassurance lines.
            if (!_processingUserInitiated)
            {
                return;
            }

            // Example with defaults: at 12 s the tier is 2; at 21 s it is 3; at 5 s it is 0, and
            // nothing is shown.
            int tier = elapsed >= _waitingTier3Delay ? 3 : elapsed >= _waitingTier2Delay ? 2 : 0;
            if (tier <= _waitingTierShown)
            {
                return;
            }

            ShowWaitingTier(tier);
        }

        void ShowWaitingTier(int tier)
        {
            _waitingTierShown = tier;
            string[] keys = tier == 3 ? _waitingTier3Keys : _waitingTier2Keys;
            // Random.Range with integer bounds excludes the maximum, so the index is 0 or 1 for
            // these two-key arrays.
            string key = keys[UnityEngine.Random.Range(0, keys.Length)];
            ShowProcessingText(key);
        }

        /// <summary>
        /// Turns the panel into a waiting line: the transcription scroll stops, the text clears,
        /// the icon is shown at full scale and spins, and the prompt object shows the given term.
        /// </summary>
        void ShowProcessingText(string termKey)
        {
            StopTextScrollUp();
            _messageText.text = string.Empty;
            _defaultIcon.enabled = true;
            _defaultIcon.transform.localScale = Vector3.one;
            StartProcessingSpin();
            SetListeningPrompt(true, termKey);

            if (!_isOpen && _currentSeq == null)
            {
                // keepIcon leaves the spinning icon visible while the panel opens. It opens only
                // when closed and idle of sequences.
                AnimateOpen(keepIcon: true);
            }
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Widget Visual Control
        // ─────────────────────────────────────────────────────────────────────────

        /// <summary>
        /// Listens for the manager's AI mode change and shows or hides the widget accordingly.
        /// </summary>
        void UpdateWidgetEnabled()
        {
            // Called from the mode-change event; the manager is read without a null check.
            AIAgentManager aiManager = Globals.Singleton<AIAgentManager>.Instance;
            // Subtitle mode drives visibility itself.
            if (aiManager.SubtitleMode)
            {
                return;
            }

            if (aiManager.CurrentAIMode != AIFeaturePreference.Off
                && _currentState == EWidgetState.Hidden
                // Background mode has its own widget-activation path.
                && !aiManager.IsBackgroundMode)
            {
                // Background mode is excluded here. Its show happens in Update only once the
                // widget is activated and a message is ready.
                PlayShowWidgetAnimation();
            }
            else if (aiManager.CurrentAIMode == AIFeaturePreference.Off && _currentState != EWidgetState.Hidden)
            {
                PlayHideWidgetAnimation();
            }
        }

        // ─────────────────────────────────────────────────────────────────────────
        // State Transitions
        // ─────────────────────────────────────────────────────────────────────────
        void SetWidgetHidden()
        {
            // Assigning Hidden through the property also turns keep-awake off. Scale zero hides
            // the widget at once with no animation.
            _currentState = EWidgetState.Hidden;
            _scalingRoot.localScale = Vector3.zero;
            SetCollapsed(immediate: true);
            HideAudioBars();
        }

        /// <summary>
        /// Only shows from Hidden. The state switches to Idle at once, so Update can act on the
        /// widget while the scale-in still runs.
        /// </summary>
        void PlayShowWidgetAnimation()
        {
            if (_currentState != EWidgetState.Hidden)
            {
                return;
            }

            if (_currentSeq != null)
            {
                _currentSeq.Kill(false);
            }

            _currentState = EWidgetState.Idle;
            _currentSeq = DOTween.Sequence().SetUpdate(true);
            _currentSeq.Append(_scalingRoot.DOScale(Vector3.one, _showWidgetTime));
            _currentSeq.AppendCallback(() => _currentSeq = null);
            // If the sequence is killed before it finishes, for example by a hide or open, the
            // scale still ends at one instead of stopping part way.
            _currentSeq.OnKill(() => _scalingRoot.localScale = Vector3.one);
        }

        /// <summary>
        /// Closes the drawer immediately, then collapses and shrinks. The state is set to Hidden at
        /// the end of this method, while the animation still runs, and Update waits on _currentSeq.
        /// </summary>
        void PlayHideWidgetAnimation()
        {
            if (_currentState == EWidgetState.Hidden)
            {
                return;
            }

            if (_currentSeq != null)
            {
                _currentSeq.Kill(false);
            }

            _micSettingsOpen = false;
            HideMicSettingsVisual(true);
            _currentSeq = DOTween.Sequence().SetUpdate(true);

            // Collapse the open panel first, then shrink the whole widget away
            float shrinkStart = 0f;
            if (_isOpen)
            {
                // Example: an open panel collapses over 0.15 s, then shrinks from 0.15 s to 0.45 s
                // with the default 0.3 s show time. A collapsed widget only shrinks, over 0.3 s.
                const float collapseTime = 0.15f;
                shrinkStart += collapseTime;
                _currentSeq.Insert(0f, _visualRoot.DOSizeDelta(_collapsedSize, collapseTime));
                _currentSeq.Insert(0f, TweenCornerRadius(_bgOutterModifier, _collapsedCornerOutter, collapseTime));
                _currentSeq.Insert(0f, TweenCornerRadius(_bgInnerModifier, _collapsedCornerInner, collapseTime));
            }

            _currentSeq.Insert(shrinkStart, _scalingRoot.DOScale(Vector3.zero, _showWidgetTime));
            _currentSeq.AppendCallback(() =>
            {
                // At the end, the icon is re-enabled at full scale so the next show starts from
                // the collapsed look.
                _currentSeq = null;
                _isOpen = false;
                _defaultIcon.enabled = true;
                _defaultIcon.transform.localScale = Vector3.one;
            });

            _currentState = EWidgetState.Hidden;
        }

        /// <summary>
        /// Hides the widget. No-op if already hidden or if a message is being displayed.
        /// </summary>
        public void Hide()
        {
            // A displayed message is left alone; HideAIMessage and the transient rule in Update
            // end it instead.
            if (_currentState == EWidgetState.Hidden)
            {
                return;
            }

            if (_currentState == EWidgetState.ShowingMessage)
            {
                // Don't disturb a displayed message — let it finish naturally
                return;
            }

            PlayHideWidgetAnimation();
        }

        /// <summary>
        /// Forcefully hides the widget immediately, bypassing state checks.
        /// </summary>
        public void ForceHide()
        {
            _ = Globals.Singleton<AIAgentManager>.Instance;

            // Tears down every running animation and audio source before snapping to the hidden
            // layout, so no callback from an earlier sequence runs afterward.
            if (_currentSeq != null)
            {
                _currentSeq.Kill(false);
                _currentSeq = null;
            }

            StopProcessingSpin();
            StopTextScrollUp();
            StopTalkingVfx();
            StopTTSAudio();
            SetActionButtons(EWidgetState.Hidden);
            SetWidgetHidden();
        }

        /// <summary>
        /// Reveals the widget if the AI mode allows it and the widget is hidden.
        /// </summary>
        public void Show()
        {
            // A public entry that respects the AI mode. Unlike Update's auto-show, it does not
            // check background or subtitle conditions.
            AIAgentManager aiManager = Globals.Singleton<AIAgentManager>.Instance;
            if (aiManager.CurrentAIMode != AIFeaturePreference.Off && _currentState == EWidgetState.Hidden)
            {
                PlayShowWidgetAnimation();
            }
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Message Display
        // ─────────────────────────────────────────────────────────────────────────
        bool HasUndeliveredMessage(AIAgentManager aiManager)
        {
            // Compares the manager's delivery id with the last id this widget showed. For example,
            // id 7 pending after showing 6 counts as new, while id 7 after showing 7 does not.
            return aiManager.HasMessage() && aiManager.MessageDeliveryId != _deliveredMessageId;
        }

        void PlayIncomingMessageAnimation()
        {
            // Requires Idle and a new message. Callers moving from Processing set Idle first.
            if (_currentState != EWidgetState.Idle)
            {
                return;
            }

            AIAgentManager aiManager = Globals.Singleton<AIAgentManager>.Instance;
            if (!HasUndeliveredMessage(aiManager))
            {
                return;
            }

            // Records the id now, so the same message is not started twice and a leftover copy is
            // abandoned by Update later.
            _deliveredMessageId = aiManager.MessageDeliveryId;
            _currentState = EWidgetState.ShowingMessage;
            SetListeningPrompt(false);
            PlayTalkingVfx();
            SetActionButtons(EWidgetState.ShowingMessage);
            _ttsStartedForCurrentMessage = false;
            _deliveryCompleteHandled = false;
            // Clears the manager's failure flag so a TTS failure from the previous message cannot
            // unblock this message's typewriter.
            aiManager.ClearTTSDeliveryFailed();
            _typewriterWaitStartTime = Time.unscaledTime;

            if (_currentSeq != null)
            {
                _currentSeq.Kill(false);
            }

            if (!SubtitleActive)
            {
                _statusIncomingMessage_audioPlayer.Play();
            }

            string message = aiManager.GetCurrentMessage();
            _messageText.text = message;
            _messageText.ForceMeshUpdate();
            _typewriterTotalChars = _messageText.textInfo.characterCount;
            _typewriterProgress = 0f;
            _typewriterActive = false;
            // Hides every character until the typewriter starts. Progress and the active flag are
            // reset together so the reveal starts from zero.
            _messageText.maxVisibleCharacters = 0;
            _scrollOffset = 0f;
            Vector2 pos = _messageText.rectTransform.anchoredPosition;
            pos.y = 0f;
            _messageText.rectTransform.anchoredPosition = pos;
            _messageText.verticalAlignment = VerticalAlignmentOptions.Middle;

            // Minimum display time grows with the message length
            float readTime = message.Length * 0.05f;
            _messageMinShowEndTime = Time.unscaledTime + _openCloseTime + readTime;

            AnimateOpen();

            // AnimateOpen always assigns a new sequence, so the callback runs after the open
            // finishes. It then tries the audio and, when no voice is delivered, starts the
            // typewriter and notifies the manager.
            if (_currentSeq != null)
            {
                _currentSeq.AppendCallback(() =>
                {
                    _currentSeq = null;
                    TryStartTTSAudio();
                    if (!DeliversVoice)
                    {
                        _typewriterActive = true;
                        Globals.Singleton<AIAgentManager>.Instance.SignalTypewriterStarted();
                    }
                });
            }
        }

        void UpdateMessageScroll()
        {
            // Nothing scrolls until a character is revealed. The viewport is taken to be the
            // text's parent RectTransform.
            int visibleChars = _messageText.maxVisibleCharacters;
            if (visibleChars <= 0)
            {
                return;
            }

            RectTransform viewport = _messageText.rectTransform.parent as RectTransform;
            if (viewport == null)
            {
                return;
            }

            float viewportHeight = viewport.rect.height;
            // When the text fits, it is centred and the scroll offset is left unchanged. When it
            // overflows, it switches to top alignment and scrolls.
            if (_messageText.rectTransform.rect.height <= viewportHeight)
            {
                // Text fits — keep it centered
                if (_messageText.verticalAlignment != VerticalAlignmentOptions.Middle)
                {
                    _messageText.verticalAlignment = VerticalAlignmentOptions.Middle;
                }

                return;
            }

            if (_messageText.verticalAlignment != VerticalAlignmentOptions.Top)
            {
                _messageText.verticalAlignment = VerticalAlignmentOptions.Top;
            }

            TMP_TextInfo textInfo = _messageText.textInfo;
            if (textInfo.characterCount == 0 || textInfo.lineCount == 0)
            {
                return;
            }

            // Scroll so the line holding the last revealed character stays in view
            int lastVisibleIndex = Mathf.Min(visibleChars - 1, textInfo.characterCount - 1);
            int lastLine = textInfo.characterInfo[lastVisibleIndex].lineNumber;
            float revealedBottom = textInfo.lineInfo[lastLine].descender;
            float revealedHeight = textInfo.lineInfo[0].ascender - revealedBottom;
            float targetOffset = Mathf.Max(0f, revealedHeight - viewportHeight);
            // The offset never decreases during a message, so the text does not scroll back down.
            // It is reset to zero only on a new message, listening or idle.
            _scrollOffset = Mathf.Max(_scrollOffset, targetOffset);

            Vector2 pos = _messageText.rectTransform.anchoredPosition;
            // Eases the text toward the offset at a rate of 8 per second of unscaled time, so a
            // large jump settles over a few frames.
            pos.y = Mathf.Lerp(pos.y, _scrollOffset, Time.unscaledDeltaTime * 8f);
            _messageText.rectTransform.anchoredPosition = pos;
        }

        void HideAIMessage()
        {
            // Only a showing message can be hidden. The state becomes HidingMessage, which
            // Update's transient rule skips.
            if (_currentState != EWidgetState.ShowingMessage)
            {
                return;
            }

            _currentState = EWidgetState.HidingMessage;
            StopTalkingVfx();
            // Reveals the full text and resets the scroll before the manager is told the display
            // finished.
            _messageText.maxVisibleCharacters = _typewriterTotalChars;
            _scrollOffset = 0f;
            Vector2 pos = _messageText.rectTransform.anchoredPosition;
            pos.y = 0f;
            _messageText.rectTransform.anchoredPosition = pos;
            _messageText.verticalAlignment = VerticalAlignmentOptions.Middle;
            Globals.Singleton<AIAgentManager>.Instance.MessageDisplayFinished();

            // Conversation continues: go straight into listening
            if (Globals.Singleton<AIAgentManager>.Instance.IsListening())
            {
                // A continuing conversation turns the panel straight into a listening panel
                // without collapsing it.
                _currentState = EWidgetState.Listening;
                _messageText.text = string.Empty;
                _messageText.maxVisibleCharacters = int.MaxValue;
                SetListeningPrompt(true, ListeningPromptTerm(ListeningTermAfterMessage));
                SetActionButtons(EWidgetState.Listening);
                _statusListeningStart_audioPlayer.Play();
                ShowAudioBars();
                ArmMicTutorialAutoOpen();
                ResetMicDeadRescue();
                return;
            }

            // Otherwise the panel collapses. When it finishes, a transient widget hides entirely
            // and a regular one returns to Idle.
            SetActionButtons(EWidgetState.Idle);
            AnimateClose();

            if (_currentSeq != null)
            {
                _currentSeq.AppendCallback(() =>
                {
                    _currentSeq = null;
                    if (ShowsTransiently)
                    {
                        PlayHideWidgetAnimation();
                        return;
                    }

                    _currentState = EWidgetState.Idle;
                });
            }
        }

        // ─────────────────────────────────────────────────────────────────────────
        // TTS Audio Control
        // ─────────────────────────────────────────────────────────────────────────

        /// <summary>
        /// Plays a TTS audio clip simultaneously with the response text.
        /// </summary>
        public void PlayTTSAudio(AudioClip clip)
        {
            // Both null cases log and return without changing state. A valid clip replaces any
            // clip already on the source and starts from its beginning.
            if (_ttsAudioSource == null)
            {
                Debug.LogError("[AIAgentWidget] PlayTTSAudio: _ttsAudioSource is null");
                return;
            }
            if (clip == null)
            {
                Debug.LogError("[AIAgentWidget] PlayTTSAudio: clip is null");
                return;
            }
            _ttsAudioSource.clip = clip;
            _ttsAudioSource.Play();
            Debug.Log($"[AIAgentWidget] PlayTTSAudio: isPlaying={_ttsAudioSource.isPlaying}, volume={_ttsAudioSource.volume}, mute={_ttsAudioSource.mute}, listenerVol={AudioListener.volume}");
        }

        /// <summary>
        /// Allows the TTS audio for the current message to be started again.
        /// </summary>
        public void ResetTTSPlaybackState()
        {
            // Lets TryStartTTSAudio play a clip again on the next frame for the message currently
            // showing.
            _ttsStartedForCurrentMessage = false;
        }

        void TryStartTTSAudio()
        {
            // Starts audio at most once per message, only in a voice-delivering mode, and only
            // once the manager has audio ready. Otherwise it returns and is retried on later
            // frames.
            if (_ttsStartedForCurrentMessage)
            {
                return;
            }

            AIAgentManager aiManager = Globals.Singleton<AIAgentManager>.Instance;
            if (!DeliversVoice)
            {
                return;
            }

            if (!aiManager.HasMessageAudio())
            {
                return;
            }

            AudioClip clip = aiManager.GetMessageAudioClip();
            Debug.Log($"[AIAgentWidget] TryStartTTSAudio: playing clip ({clip.length:F2}s, {clip.samples} samples)");
            PlayTTSAudio(clip);
            _ttsStartedForCurrentMessage = true;
            _ttsPlaybackStartWallTime = Time.unscaledTime;
            _nextAudioDiagLogTime = Time.unscaledTime + 1f;
            aiManager.SignalTypewriterStarted();
            // Zeroing the length-based minimum hands the hide timing over to audio completion plus
            // the post-audio delay.
            _messageMinShowEndTime = 0f;
        }

        /// <summary>
        /// Stops TTS audio playback. Called when dismissing the AI message,
        /// resetting to idle, or when the conversation is interrupted.
        /// </summary>
        public void StopTTSAudio()
        {
            // Only a playing source is stopped. The clip stays assigned, so GetTTSAudioLength
            // still reports its length.
            if (_ttsAudioSource != null && _ttsAudioSource.isPlaying)
            {
                _ttsAudioSource.Stop();
            }
        }

        /// <summary>
        /// Gets the TTS audio length in seconds, or 0 if no audio is loaded.
        /// </summary>
        public float GetTTSAudioLength()
        {
            if (_ttsAudioSource != null && _ttsAudioSource.clip != null)
            {
                return _ttsAudioSource.clip.length;
            }

            return 0f;
        }

        /// <summary>
        /// The AudioSource's current playback position in samples, only while it is playing
        /// the given clip; otherwise -1.
        /// </summary>
        public int GetTTSPlaybackSamples(AudioClip clip)
        {
            // Returns −1 unless the source is playing exactly this clip, so a caller polling a
            // replaced or stopped clip never reads another clip's position.
            if (_ttsAudioSource == null
                || clip == null
                || _ttsAudioSource.clip != clip
                || !_ttsAudioSource.isPlaying)
            {
                return -1;
            }

            return _ttsAudioSource.timeSamples;
        }

        /// <summary>
        /// Gets the TTS playback position in seconds.
        /// </summary>
        float GetTTSPlaybackPosition()
        {
            if (_ttsAudioSource == null || _ttsAudioSource.clip == null)
            {
                return 0f;
            }
            // Converts samples to seconds using the clip's own frequency. For example, 48,000
            // samples at 24,000 Hz is 2.0 s.
            return (float)_ttsAudioSource.timeSamples / _ttsAudioSource.clip.frequency;
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Button Handlers
        // ─────────────────────────────────────────────────────────────────────────

        /// <summary>
        /// True when the manager is in subtitle mode.
        /// </summary>
        private bool SubtitleActive
        {
            get
            {
                AIAgentManager manager = Globals.Singleton<AIAgentManager>.Instance;
                // False when the manager is missing, so callers treat that case as not subtitle
                // mode.
                return manager != null && manager.SubtitleMode;
            }
        }

        /// <summary>
        /// True when the widget plays the automatic transient show/hide animation:
        /// background mode and subtitle mode.
        /// </summary>
        private bool ShowsTransiently
        {
            get
            {
                AIAgentManager manager = Globals.Singleton<AIAgentManager>.Instance;
                // Subtitle mode counts as transient too, which makes the widget hide itself after
                // its message rather than resting at Idle.
                return manager != null && (manager.IsBackgroundMode || manager.SubtitleMode);
            }
        }

        void OnStatusButtonPressed()
        {
            // A click on a hidden widget does nothing. Any other non-idle state resets to Idle
            // first, and then the manager is told the agent was activated.
            if (_currentState == EWidgetState.Hidden)
            {
                return;
            }

            if (_currentState != EWidgetState.Idle)
            {
                ResetToIdle();
            }

            Globals.Singleton<AIAgentManager>.Instance.HandleAIAgentActivated();
        }

        void OnThumbsUpPressed()
        {
            // The buttons shrink away only when the manager accepts the flag, so a rejected flag
            // leaves them visible to retry.
            if (Globals.Singleton<AIAgentManager>.Instance.FlagCurrentAgentMessage("thumbs up"))
            {
                ScaleFeedbackButtons(Vector3.zero);
            }
        }

        void OnThumbsDownPressed()
        {
            if (Globals.Singleton<AIAgentManager>.Instance.FlagCurrentAgentMessage("thumbs down"))
            {
                ScaleFeedbackButtons(Vector3.zero);
            }
        }

        void ScaleFeedbackButtons(Vector3 target)
        {
            if (_thumbsUpButton != null)
            {
                // Killing the transform's tweens first keeps an earlier scale tween from
                // overriding the new target.
                _thumbsUpButton.transform.DOKill();
                _thumbsUpButton.transform.DOScale(target, 0.2f).SetEase(Ease.InOutSine).SetUpdate(true);
            }

            if (_thumbsDownButton != null)
            {
                _thumbsDownButton.transform.DOKill();
                _thumbsDownButton.transform.DOScale(target, 0.2f).SetEase(Ease.InOutSine).SetUpdate(true);
            }
        }

        void OnForwardButtonPressed()
        {
            // In cascade or subtitle mode while a message shows, Forward just skips that message.
            // In any other case it resets and interrupts into a new listen.
            if (Globals.Singleton<AIAgentManager>.Instance.CascadeMode || SubtitleActive)
            {
                // In cascade and subtitle mode, forward dismisses the message being shown.
                if (_currentState == EWidgetState.ShowingMessage)
                {
                    Globals.Singleton<AIAgentManager>.Instance.StopMessageAudio();
                    HideAIMessage();
                    return;
                }
            }

            ResetToIdle();
            Globals.Singleton<AIAgentManager>.Instance.InterruptAndStartListening();
        }

        void OnCancelButtonPressed()
        {
            // Cancel resets the widget first and then stops the AI flow. Passing false is a
            // manager option this widget does not explain.
            ResetToIdle();
            Globals.Singleton<AIAgentManager>.Instance.StopAIFlow(false);
        }

        void SetActionButtons(EWidgetState state)
        {
            // Called on every transition and recomputes all four controls from the state and
            // subtitle mode alone.
            bool showActions = state == EWidgetState.ShowingMessage
                               || state == EWidgetState.Processing;
            if (_forwardButton != null) _forwardButton.gameObject.SetActive(showActions);

            // Cancel is only offered while listening.
            if (_cancelButton != null)  _cancelButton.gameObject.SetActive(state == EWidgetState.Listening);

            // Settings is hidden in subtitle mode.
            if (_settingsButton != null) _settingsButton.gameObject.SetActive(!SubtitleActive);

            // Feedback is shown while a message is displayed or while listening, except in subtitle mode.
            bool showThumbs = !SubtitleActive
                              && (state == EWidgetState.ShowingMessage || state == EWidgetState.Listening);
            ScaleFeedbackButtons(showThumbs ? Vector3.one : Vector3.zero);
        }

        // ─────────────────────────────────────────────────────────────────────────
        // External Interface
        // ─────────────────────────────────────────────────────────────────────────
        public void ResetToIdle()
        {
            // Kill ALL in-flight tweens to prevent stale widget state
            if (_currentSeq != null)
            {
                // Kills the shared sequence plus any loose tweens on the scaling root and icon,
                // such as hover scales, so none of them finishes after the reset.
                _currentSeq.Kill(false);
                _currentSeq = null;
            }

            _scalingRoot.DOKill(false);
            _defaultIcon.transform.DOKill(false);

            StopTTSAudio();
            StopProcessingSpin();
            StopTextScrollUp();
            StopTalkingVfx();
            SetListeningPrompt(false);
            SetActionButtons(EWidgetState.Idle);
            _scalingRoot.localScale = Vector3.one;
            _scrollOffset = 0f;
            Vector2 pos = _messageText.rectTransform.anchoredPosition;
            pos.y = 0f;
            _messageText.rectTransform.anchoredPosition = pos;
            _messageText.verticalAlignment = VerticalAlignmentOptions.Middle;
            HideAudioBars();
            DisarmMicTutorialAutoOpen();
            _currentState = EWidgetState.Idle;

            // An open panel animates closed. A closed one snaps to the collapsed layout, which
            // also closes the drawer.
            if (_isOpen)
            {
                AnimateClose();
            }
            else
            {
                SetCollapsed(immediate: true);
            }
        }

        void StartTextScrollUp()
        {
            StopTextScrollUp();
            // Moves the text 200 units above its current Y over 0.6 s with an accelerating ease. A
            // new call restarts it from wherever the text now sits.
            _textScrollUpTween = _messageText.rectTransform.DOAnchorPosY(_messageText.rectTransform.anchoredPosition.y + 200f, 0.6f)
                .SetEase(Ease.InCubic).SetUpdate(true);
        }

        void StopTextScrollUp()
        {
            if (_textScrollUpTween != null)
            {
                _textScrollUpTween.Kill(false);
                _textScrollUpTween = null;
            }
        }

        void StartProcessingSpin()
        {
            // Guarded, so a repeated call keeps the running spin instead of stacking a second
            // rotation.
            if (_processingSpin != null)
                return;

            _processingSpin = _defaultIcon.transform.DORotate(new Vector3(0f, 0f, -360f), _processingSpinDuration, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear)
                .SetLoops(-1)
                .SetUpdate(true);
        }

        void StopProcessingSpin()
        {
            if (_processingSpin != null)
            {
                _processingSpin.Kill(false);
                _processingSpin = null;
            }
            // Rotation is reset even when no spin was running, so the icon always ends upright.
            _defaultIcon.transform.localRotation = Quaternion.identity;
        }

        void PlayTalkingVfx()
        {
            if (_talkingVfx != null)
            {
                _talkingVfx.Play();
            }
        }

        void StopTalkingVfx()
        {
            if (_talkingVfx != null)
            {
                _talkingVfx.Stop(true);
                _talkingVfx.transform.localScale = Vector3.one;
            }
            _vfxCurrentScale = 1f;
        }

        /// <summary>
        /// Runs only while TTS audio plays; otherwise the last scale holds until StopTalkingVfx
        /// resets it to 1.
        /// </summary>
        void UpdateTalkingVfxScale()
        {
            if (_talkingVfx == null) return;
            if (_ttsAudioSource == null || !_ttsAudioSource.isPlaying) return;

            // Lazy-init sample buffer
            if (_vfxAudioSamples == null)
            {
                _vfxAudioSamples = new float[VfxSampleCount];
            }

            // Read the output samples of the first channel
            _ttsAudioSource.GetOutputData(_vfxAudioSamples, 0);

            // Compute RMS amplitude of the samples
            float sumSq = 0f;
            for (int i = 0; i < VfxSampleCount; i++)
            {
                sumSq += _vfxAudioSamples[i] * _vfxAudioSamples[i];
            }
            // Example: an RMS of 0.02 × 25 = 0.5 gives a scale of 0.75, and any RMS from 0.04
            // upward gives the full 1.0.
            float rms = Mathf.Sqrt(sumSq / VfxSampleCount);

            // Normalize: 0.5 = silence/quiet baseline, up to 1.0 at loud peaks
            float targetScale = Mathf.Lerp(VfxMinScale, 1f, Mathf.Clamp01(rms * 25f));

            // Smooth toward the target scale
            _vfxCurrentScale = Mathf.Lerp(_vfxCurrentScale, targetScale, Time.unscaledDeltaTime * 15f);

            // Lerping at 15 × deltaTime smooths the scale, so it follows the audio level without
            // jumping every frame.
            _talkingVfx.transform.localScale = Vector3.one * _vfxCurrentScale;
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Hover Scaling
        // ─────────────────────────────────────────────────────────────────────────
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover scaling applies only to the collapsed, visible icon. When the panel opens, the
            // icon tweens take over.
            if (_defaultIcon.enabled && !_isOpen)
            {
                _defaultIcon.transform.DOScale(_hoverScale, _hoverTime).SetEase(Ease.OutBack).SetUpdate(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_defaultIcon.enabled && !_isOpen)
            {
                _defaultIcon.transform.DOScale(1f, _hoverTime).SetEase(Ease.InBack).SetUpdate(true);
            }
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Listening Prompt & Bars
        // ─────────────────────────────────────────────────────────────────────────
        void SetListeningPrompt(bool visible, string term = null)
        {
            // A null term with visible=true shows the prompt with its previous term. Hiding never
            // changes the term.
            if (_listeningPrompt == null) return;

            if (visible && term != null)
            {
                Localize localize = _listeningPrompt.GetComponent<Localize>();
                if (localize != null)
                {
                    localize.SetTerm(term);
                }
            }

            _listeningPrompt.SetActive(visible);
        }

        void ShowAudioBars()
        {
            // Clears the amplitude history before each listen, so the dots do not replay the level
            // from an earlier session.
            _smoothedAmplitude = 0f;
            _ampHistoryHead = 0;
            _ampHistoryCount = 0;

            if (_listeningDots == null) return;

            for (int i = 0; i < _listeningDots.Length; i++)
            {
                if (_listeningDots[i] == null) continue;
                _listeningDots[i].DOKill();
                _listeningDots[i].transform.localScale = Vector3.one;
                _listeningDots[i].anchoredPosition = new Vector2(_listeningDots[i].anchoredPosition.x, 0f);
                _listeningDots[i].gameObject.SetActive(true);
            }
        }

        void HideAudioBars()
        {
            if (_listeningDots != null)
            {
                for (int i = 0; i < _listeningDots.Length; i++)
                {
                    if (_listeningDots[i] == null) continue;
                    _listeningDots[i].DOKill();
                    _listeningDots[i].transform.localScale = Vector3.one;
                    _listeningDots[i].gameObject.SetActive(false);
                }
            }
        }

        void UpdateAudioBars()
        {
            if (_listeningDots == null) return;

            // Normalize the microphone RMS amplitude into a 0-1 level
            float normalizedLevel = Mathf.Clamp01(Globals.Singleton<AIAgentManager>.Instance.MicrophoneAmplitude / 0.3f);

            // Ease up quickly so the level ripples promptly, settle more softly on the way down
            float easeSpeed = normalizedLevel > _smoothedAmplitude ? 20f : 8f;
            // Example: a microphone amplitude of 0.15 normalizes to 0.5. Rising uses 20 ×
            // deltaTime per frame and falling uses 8 × deltaTime, so peaks arrive fast and fade
            // slowly.
            _smoothedAmplitude = Mathf.Lerp(_smoothedAmplitude, normalizedLevel, Time.unscaledDeltaTime * easeSpeed);
            PushAmplitude(_smoothedAmplitude);

            // Drive each dot from its own delayed slice of the level so the wave ripples
            // along the dot row.
            int lastIndex = _listeningDots.Length - 1;
            // Integer division picks the middle index for odd counts and the upper-middle for even
            // ones. For example, 5 dots give 2 and 4 dots give 2.
            int centerIndex = _listeningDots.Length / 2;

            for (int i = 0; i < _listeningDots.Length; i++)
            {
                if (_listeningDots[i] == null) continue;

                // The last dot reads the current level and each earlier dot lags by a further
                // delay. With 5 dots at 0.12 s, dot 0 shows the level from 0.48 s ago.
                float dotAmplitude = SampleAmplitude((lastIndex - i) * _dotWaveDelay);
                float maxScale = (i == centerIndex) ? _dotCenterMaxScale : _dotOuterMaxScale;

                // Example: an amplitude of 0.5 gives a centre target of lerp(2, 5, 0.5) = 3.5 and
                // an outer target of 2.5. At 0.05 or below the dot rests at 1.
                float targetScaleY = dotAmplitude > _dotActivateThreshold
                    ? Mathf.Lerp(_dotMinActiveScale, maxScale, dotAmplitude)
                    : 1f;

                Vector3 scale = _listeningDots[i].transform.localScale;
                scale.y = Mathf.Lerp(scale.y, targetScaleY, Time.unscaledDeltaTime * _dotScaleSpeed);
                _listeningDots[i].transform.localScale = scale;
            }
        }

        /// <summary>
        /// Records the current smoothed amplitude into the ring-buffer amplitude history
        /// sampled by <see cref="SampleAmplitude"/> for the wave-ripple effect.
        /// </summary>
        void PushAmplitude(float amplitude)
        {
            // Each sample is stored with its unscaled timestamp, overwriting the oldest once the
            // ring holds 128.
            _ampHistory[_ampHistoryHead] = amplitude;
            _ampHistoryTime[_ampHistoryHead] = Time.unscaledTime;
            _ampHistoryHead = (_ampHistoryHead + 1) % AmpHistoryCapacity;
            if (_ampHistoryCount < AmpHistoryCapacity)
            {
                _ampHistoryCount++;
            }
        }

        /// <summary>
        /// Returns the smoothed amplitude as it was approximately <paramref name="secondsAgo"/>
        /// seconds before now, by walking the ring buffer back to the newest sample whose
        /// timestamp is at or before that moment. Used to ripple a dot behind its neighbor.
        /// </summary>
        float SampleAmplitude(float secondsAgo)
        {
            // Walks from newest to oldest. When no stored sample is old enough, as in the first
            // fraction of a second after ShowAudioBars, it returns 0 and that dot rests.
            if (_ampHistoryCount == 0) return 0f;

            float target = Time.unscaledTime - secondsAgo;
            int index = (_ampHistoryHead - 1 + AmpHistoryCapacity) % AmpHistoryCapacity;

            for (int i = 0; i < _ampHistoryCount; i++)
            {
                if (_ampHistoryTime[index] <= target)
                {
                    return _ampHistory[index];
                }

                index = (index - 1 + AmpHistoryCapacity) % AmpHistoryCapacity;
            }

            return 0f;
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Collapse / Expand Animation
        // ─────────────────────────────────────────────────────────────────────────
        void SetCollapsed(bool immediate)
        {
            // Snaps everything to the collapsed look at once and marks both the panel and the
            // drawer closed.
            _isOpen = false;
            _micSettingsOpen = false;
            HideMicSettingsVisual(true);
            _visualRoot.sizeDelta = _collapsedSize;
            SetCornerRadius(_bgOutterModifier, _collapsedCornerOutter);
            SetCornerRadius(_bgInnerModifier, _collapsedCornerInner);
            _defaultIcon.enabled = true;
            _defaultIcon.transform.localScale = Vector3.one;
            _defaultIcon.rectTransform.anchoredPosition = new Vector2(_collapsedIconPosX, _defaultIcon.rectTransform.anchoredPosition.y);
        }

        /// <summary>
        /// Kills any running sequence, then tweens size, corners and icon position together over
        /// the open time. Unless keepIcon is set, the icon also shrinks and is disabled halfway
        /// through.
        /// </summary>
        void AnimateOpen(bool keepIcon = false)
        {
            if (_currentSeq != null)
            {
                _currentSeq.Kill(false);
            }

            _isOpen = true;
            // ShowMicSettings acts only when _micSettingsOpen is still set, so a drawer left open
            // across a collapse-free reopen slides back in.
            ShowMicSettings();
            _currentSeq = DOTween.Sequence().SetUpdate(true);

            _currentSeq.Insert(0f, _visualRoot.DOSizeDelta(_openSize, _openCloseTime).SetEase(Ease.OutQuart));
            _currentSeq.Insert(0f, TweenCornerRadius(_bgOutterModifier, _openCornerOutter, _openCloseTime));
            _currentSeq.Insert(0f, TweenCornerRadius(_bgInnerModifier, _openCornerInner, _openCloseTime));
            _currentSeq.Insert(0f, _defaultIcon.rectTransform.DOAnchorPosX(_openIconPosX, _openCloseTime).SetEase(Ease.OutQuart).SetUpdate(true));

            if (!keepIcon)
            {
                _currentSeq.Insert(0f, _defaultIcon.transform.DOScale(Vector3.zero, _openCloseTime * 0.5f).SetEase(Ease.InBack));
                _currentSeq.InsertCallback(_openCloseTime * 0.5f, () => _defaultIcon.enabled = false);
            }

            _currentSeq.AppendCallback(() => _currentSeq = null);
        }

        /// <summary>
        /// Slides the drawer out, then reverses the open tweens. The icon is re-enabled halfway and
        /// grows back with an overshoot ease.
        /// </summary>
        void AnimateClose()
        {
            if (_currentSeq != null)
            {
                _currentSeq.Kill(false);
            }

            HideMicSettingsVisual(false);

            _currentSeq = DOTween.Sequence().SetUpdate(true);

            _currentSeq.Insert(0f, _visualRoot.DOSizeDelta(_collapsedSize, _openCloseTime).SetEase(Ease.OutQuart));
            _currentSeq.Insert(0f, TweenCornerRadius(_bgOutterModifier, _collapsedCornerOutter, _openCloseTime));
            _currentSeq.Insert(0f, TweenCornerRadius(_bgInnerModifier, _collapsedCornerInner, _openCloseTime));
            _currentSeq.Insert(0f, _defaultIcon.rectTransform.DOAnchorPosX(_collapsedIconPosX, _openCloseTime).SetEase(Ease.OutQuart).SetUpdate(true));
            _currentSeq.InsertCallback(_openCloseTime * 0.5f, () => _defaultIcon.enabled = true);
            _currentSeq.Insert(_openCloseTime * 0.5f, _defaultIcon.transform.DOScale(Vector3.one, _openCloseTime * 0.5f).SetEase(Ease.OutBack));
            // The open flags are cleared only at the end. An interrupted close therefore leaves
            // _isOpen true, and the next transition decides again.
            _currentSeq.AppendCallback(() =>
            {
                _isOpen = false;
                _currentSeq = null;
                _micSettingsOpen = false;
            });
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Corner Radius Animation
        // ─────────────────────────────────────────────────────────────────────────
        static void SetCornerRadius(FreeModifier modifier, float radius)
        {
            if (modifier != null)
            {
                modifier.Radius = new Vector4(radius, radius, radius, radius);
            }
        }

        static Tween TweenCornerRadius(FreeModifier modifier, float target, float duration)
        {
            if (modifier == null)
            {
                // An empty zero-length tween stands in for a missing modifier, so Sequence.Insert
                // always receives a tween.
                return DOVirtual.DelayedCall(0f, () => { }, ignoreTimeScale: true);
            }

            // Reads the X corner as the start value and writes the same radius to all four corners
            // on each step.
            return DOTween.To(() => modifier.Radius.x, v => modifier.Radius = new Vector4(v, v, v, v), target, duration)
                .SetEase(Ease.InOutSine)
                .SetUpdate(true);
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Microphone Settings
        // ─────────────────────────────────────────────────────────────────────────
        void OnSettingsButtonPressed()
        {
            // The drawer can only be toggled while the panel is open. Example: clicks at 1.00 s
            // and 1.15 s toggle once, because the second falls within 0.2 s.
            if (!_isOpen) return;
            if (Time.unscaledTime - _lastSettingsToggleTime < SettingsToggleDebounce)
                return;
            _lastSettingsToggleTime = Time.unscaledTime;

            SetMicSettingsOpen(!_micSettingsOpen);
        }

        void OnMicrophoneDropdownChanged(int value)
        {
            // After the selection is applied, the manager restarts listening so the new device
            // takes effect.
            MicrophoneDevice.ApplyDropdownSelection(_microphoneDropdown, value);
            Globals.Singleton<AIAgentManager>.Instance.RestartListeningForMicrophoneChange();
        }

        void RelocalizeMicrophoneDefault()
        {
            MicrophoneDevice.RelocalizeDefaultEntry(_microphoneDropdown);
        }

        void OnWakeWordToggleChanged(bool value)
        {
            Globals.Singleton<AppSettings>.Instance.WakeWordEnabled = value;
        }

        void SyncWakeWordToggle()
        {
            string reason;
            // SetIsOnWithoutNotify keeps the sync from firing OnWakeWordToggleChanged and writing
            // the setting back. An unsupported device hides the toggle and shows it as off.
            bool supported = WakeWordListener.IsSupportedOnThisDevice(out reason);

            if (_wakeWordToggle != null)
            {
                _wakeWordToggle.SetIsOnWithoutNotify(supported && Globals.Singleton<AppSettings>.Instance.WakeWordEnabled);
                _wakeWordToggle.gameObject.SetActive(supported);
            }

            if (_wakeWordLabelLocalize != null)
            {
                _wakeWordLabelLocalize.SetTerm(supported ? WakeWordEnabledTerm : WakeWordUnsupportedTerm);

                TMP_Text label = _wakeWordLabelLocalize.GetComponent<TMP_Text>();
                if (label != null)
                {
                    label.color = supported ? _wakeWordLabelEnabledColor : _wakeWordLabelDisabledColor;
                }
            }
        }

        /// <summary>
        /// Opens the microphone settings drawer from an external caller.
        /// No-op when the widget is closed or the drawer is already open.
        /// </summary>
        public void OpenMicrophoneSettings()
        {
            // Calling it disarms the tutorial timer, so an opened drawer is not reopened by that
            // timer later.
            if (!_isOpen || _micSettingsOpen)
            {
                return;
            }

            DisarmMicTutorialAutoOpen();
            SetMicSettingsOpen(true);
        }

        /// <summary>
        /// Closes the microphone settings drawer from an external caller.
        /// No-op when the drawer is already closed.
        /// </summary>
        public void CloseMicrophoneSettings()
        {
            if (!_micSettingsOpen)
            {
                return;
            }

            DisarmMicTutorialAutoOpen();
            SetMicSettingsOpen(false);
        }

        void SetMicSettingsOpen(bool open)
        {
            // The flag is set before ShowMicSettings runs, because that method returns early
            // unless the flag is already true.
            _micSettingsOpen = open;

            if (open)
            {
                ShowMicSettings();
            }
            else
            {
                HideMicSettingsVisual(false);
            }
        }

        void ShowMicSettings()
        {
            // Needs both the drawer flag and an open panel. On every show it refills the device
            // list and wake-word state before sliding up.
            if (_micSettingsArea == null) return;
            if (!_micSettingsOpen || !_isOpen) return;

            if (_micSettingsTween != null)
            {
                _micSettingsTween.Kill(false);
                _micSettingsTween = null;
            }

            _micSettingsArea.gameObject.SetActive(true);

            if (_microphoneDropdown != null)
            {
                MicrophoneDevice.PopulateDropdown(_microphoneDropdown);
            }

            SyncWakeWordToggle();

            _micSettingsTween = _micSettingsArea.DOAnchorPosY(_micSettingsOpenY, _micSettingsAnimTime).SetEase(Ease.OutQuart).SetUpdate(true);
        }

        void HideMicSettingsVisual(bool immediate)
        {
            if (_micSettingsArea == null) return;

            if (_micSettingsTween != null)
            {
                _micSettingsTween.Kill(false);
                _micSettingsTween = null;
            }

            // An area that is already inactive snaps closed, because a tween on it would have
            // nothing visible to animate.
            if (immediate || !_micSettingsArea.gameObject.activeSelf)
            {
                Vector2 pos = _micSettingsArea.anchoredPosition;
                pos.y = _micSettingsClosedY;
                _micSettingsArea.anchoredPosition = pos;
                _micSettingsArea.gameObject.SetActive(false);
            }
            else
            {
                _micSettingsTween = _micSettingsArea
                    .DOAnchorPosY(_micSettingsClosedY, _micSettingsAnimTime).SetEase(Ease.OutQuart).SetUpdate(true)
                    .OnComplete(() => _micSettingsArea.gameObject.SetActive(false));
            }
        }

        /// <summary>
        /// Opens the drawer automatically after a silent listen (see
        /// <see cref="MicTutorialAutoOpenSilenceSeconds"/>). Only armed while the microphone
        /// has never worked, the drawer is closed and permission is not denied.
        /// </summary>
        void ArmMicTutorialAutoOpen()
        {
            // Armed for five seconds from now, unless the microphone has worked before, the drawer
            // is already open, or permission is denied.
            _micTutorialAutoOpenAt = Globals.Singleton<AppSettings>.Instance.HasMicrophoneEverWorked || _micSettingsOpen || MicrophoneDevice.IsPermissionDenied
                ? -1f
                : Time.unscaledTime + MicTutorialAutoOpenSilenceSeconds;
        }

        void UpdateMicTutorialAutoOpen()
        {
            // Any transcription or an already open drawer cancels the timer. Otherwise the drawer
            // opens once when the deadline passes, and the timer disarms itself.
            if (_micTutorialAutoOpenAt < 0f) return;

            // An open drawer or any transcribed text disarms the auto-open without opening.
            if (_micSettingsOpen
                || !string.IsNullOrEmpty(Globals.Singleton<AIAgentManager>.Instance.UserRecordingText))
            {
                _micTutorialAutoOpenAt = -1f;
                return;
            }

            if (Time.unscaledTime >= _micTutorialAutoOpenAt)
            {
                _micTutorialAutoOpenAt = -1f;
                SetMicSettingsOpen(true);
            }
        }

        void DisarmMicTutorialAutoOpen()
        {
            _micTutorialAutoOpenAt = -1f;
        }

        // ─────────────────────────────────────────────────────────────────────────
        // Microphone dead rescue
        //
        // When the capture reports the microphone as dead while listening, swap the
        // prompt to a dead-mic (or permission-denied) message and, once per episode,
        // open the microphone drawer. When the signal returns, restore the prompt.
        // ─────────────────────────────────────────────────────────────────────────
        string _promptBeforeMicDead;
        /// <summary>
        /// A non-null _promptBeforeMicDead marks a dead spell in progress and holds the term to
        /// restore. _micDeadDrawerOpened stays set until ResetMicDeadRescue, so the drawer
        /// auto-opens at most once per listen even across several dead spells.
        /// </summary>
        bool _micDeadDrawerOpened;
        bool _micDeadIsPermission;

        void UpdateMicDeadRescue()
        {
            if (_promptBeforeMicDead == null)
            {
                if (!MicrophoneCapture.IsMicrophoneDead) return;

                // Remember the current prompt so it can be restored when the signal returns.
                Localize listeningLocalize = _listeningPrompt != null ? _listeningPrompt.GetComponent<Localize>() : null;
                // Falls back to the user-initiated listening prompt when the prompt object has no
                // term to remember.
                _promptBeforeMicDead = listeningLocalize != null && !string.IsNullOrEmpty(listeningLocalize.Term)
                    ? listeningLocalize.Term : ListeningPromptTerm(ListeningTermUserInitiated);
                _micDeadIsPermission = MicrophoneDevice.IsPermissionDenied;

                string deadTerm = _micDeadIsPermission ? ListeningTermMicPermissionDenied : ListeningTermMicDead;
                SetListeningPrompt(true, deadTerm);
            }
            else if (MicrophoneCapture.HasSignal)
            {
                // When the signal returns, the remembered term is restored and the spell ends. A
                // later dead report starts a new spell with a fresh snapshot.
                SetListeningPrompt(true, _promptBeforeMicDead);
                _promptBeforeMicDead = null;
                return;
            }

            // A permission denial is not solved by picking another device, so the drawer stays closed.
            if (_micDeadIsPermission)
            {
                DisarmMicTutorialAutoOpen();
                return;
            }

            // Only once per dead episode, and never when the drawer is already open.
            if (!_micDeadDrawerOpened && _isOpen && !_micSettingsOpen)
            {
                _micDeadDrawerOpened = true;
                DisarmMicTutorialAutoOpen();
                SetMicSettingsOpen(true);
            }
        }

        void ResetMicDeadRescue()
        {
            // Clears all three fields at the start and end of a listen. It does not restore the
            // prompt; the callers set or hide it themselves.
            _promptBeforeMicDead = null;
            _micDeadDrawerOpened = false;
            _micDeadIsPermission = false;
        }
    }
}

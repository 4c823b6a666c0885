/*
 * Sets up the global debug tooling on one GameObject. On Awake it logs build and device
 * diagnostics, adds a framerate monitor, a console manager and a shake trigger, then loads the
 * debug UI prefab and fills it with toggle and action buttons. Each toggle property stores its
 * state and raises its own change event; info mode also pushes its value into the debug UI and the
 * console. OnGUI handles the alt+F6, alt+F7 and F12 shortcuts and draws the FPS, version and
 * quick-timeout overlays while info mode or debug visibility is on. Several flags are static so
 * other code can read them without a reference, and UnityFPS reads through the instance stored in
 * Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activity;
using Activity.Pickleball.Leaderboard;
using Assessment.FirstTimeAssessment;
using General;
using General.Configuration;
using General.Debugging;
using General.JaltadorAnalytics;
using General.PlayHistory;
using General.Save;
using InputValvotix;
using SceneControllers;
using UnityEngine;
using UnityEngine.SceneManagement;
using WCF;
using Globals = General.Globals;

namespace GlobalBehaviours.Debugging
{
public class DebugHelper : MonoBehaviour
{

	#region Info Mode Button

	/// <summary>
	/// Font size is this fraction of the screen height, so on-screen text scales with resolution;
	/// GetDebugFontSize shows a worked value.
	/// </summary>
	private const float DebugTextRelativeFontSize = 0.02f;
	private const float MobileDebugTextFontScale = 1.5f;
	/// <summary>
	/// Pixel insets used only on mobile, pulling the version text left of and up from the
	/// bottom-right corner.
	/// </summary>
	private const int MobileDebugTextRightInset = 90;
	private const int MobileDebugTextBottomInset = 15;

	private FramerateMonitor _framerateMonitor;
	private ConsoleManager _consoleManager;
	public ConsoleManager ConsoleManager => _consoleManager;

  static readonly Color DebugTextColor = Color.black;
	/// <summary>
	/// Static and volatile so InfoMode can be read without an instance; the EnableInfoMode setter
	/// is the only writer.
	/// </summary>
	private static volatile bool _enableInfoMode;

	public event Action<bool> OnEnableInfoModeChanged;

	/// <summary>
	/// Besides storing the flag, the setter mirrors it into the debug UI and the console toggle. In
	/// Awake it runs before either exists, so both null checks skip, and Awake and CreateDebugUI
	/// apply the value afterwards.
	/// </summary>
	public bool EnableInfoMode
	{
		get => _enableInfoMode;
		set
		{
			_enableInfoMode = value;

			if (OnEnableInfoModeChanged != null)
				OnEnableInfoModeChanged.Invoke(value);

			if (_debugUI != null)
			{
				_debugUI.SetDebugVisible(value);
			}

			if (_consoleManager != null)
			{
				_consoleManager.ToggleVisibilityEnabled = value;
			}
		}
	}

	public static bool InfoMode => _enableInfoMode;

	#endregion


	#region Debug Visible Button


	public event Action<bool> OnDebugVisibleChanged;

	private bool _moveNetDebugVisible;
	/// <summary>
	/// Static so DebugElementsVisible can be read without an instance; changed only through the
	/// private setter, from the alt+F7 shortcut or the debug button.
	/// </summary>
	private static bool _debugVisible;
	public bool DebugVisible
	{
		get => _debugVisible;
		private set
		{
			_debugVisible = value;

			if (OnDebugVisibleChanged != null) OnDebugVisibleChanged(value);
		}
	}

	public static bool DebugElementsVisible => _debugVisible;

	#endregion

	#region Move NET Debug Visible Button


	public event Action<bool> OnMoveNetDebugVisibleChanged;

	public bool MoveNetDebugVisible
	{
		get => _moveNetDebugVisible;
		set
		{
			_moveNetDebugVisible = value;

			if (OnMoveNetDebugVisibleChanged != null) OnMoveNetDebugVisibleChanged(value);
		}
	}

	#endregion


	#region Speed Mode Button

	public event Action<bool> OnSpeedModeChanged;

	private bool _speedMode;

	public bool SpeedMode
	{
		get => _speedMode;
		set
		{
			_speedMode = value;

			if (OnSpeedModeChanged != null) OnSpeedModeChanged(value);
		}
	}

	#endregion


	#region Skip Intro Button

	private event Action<bool> OnSkipIntroChange;

	private bool _skipIntro;

	public bool SkipIntro
	{
		get => _skipIntro;
		set
		{
			_skipIntro = value;

			if (OnSkipIntroChange != null) OnSkipIntroChange(value);
		}
	}

	private event Action<bool> OnForceTutorialChange;
	private bool _forceTutorial;
	public bool ForceTutorial
	{
		get => _forceTutorial;
		set
		{
			_forceTutorial = value;
			OnForceTutorialChange?.Invoke(value);
		}
	}

	#endregion


	#region Random Seed Button


	private event Action<bool> OnRandomizeSeedChange;
	/// <summary>
	/// Starts true; DebugSeed reads it to initialise its toggle and disables manual seed entry
	/// while it is on.
	/// </summary>
	private bool _randomizeSeed = true;
	public bool RandomizeSeed
	{
		get => _randomizeSeed;
		set
		{
			_randomizeSeed = value;
			OnRandomizeSeedChange?.Invoke(value);
		}
	}

	#endregion


	#region Subscription Override Button

	public event Action<bool> OnSubscribedOverrideChange;
	/// <summary>
	/// Changed only through its debug button; the private setter raises OnSubscribedOverrideChange
	/// for listeners elsewhere.
	/// </summary>
	private bool _isSubscribedOverride;

	public bool IsSubscribedOverride
	{
		get => _isSubscribedOverride;
		private set
		{
			_isSubscribedOverride = value;
			OnSubscribedOverrideChange?.Invoke(value);
		}
	}
	#endregion


	/// <summary>
	/// Reads through the instance stored in Awake, so it only works once a DebugHelper has woken.
	/// </summary>
	public static float UnityFPS => _instance._framerateMonitor.FPS;

	/// <summary>
	/// Static and volatile; flipped only by SimulateSlowInternet and read through
	/// SimulateSlowInternetConnection.
	/// </summary>
	private static volatile bool _simulateSlowInternetConnection;
	public static bool SimulateSlowInternetConnection => _simulateSlowInternetConnection;

	public const int QuickSyncIntervalSec = 30;

	/// <summary>
	/// When true, the client sends a KeepAlive every <see cref="QuickSyncIntervalSec"/> seconds instead of 5 minutes.
	/// </summary>
	public static bool QuickKeepAlive { get; private set; }

	/// <summary>
	/// When true, pressing F12 saves a screenshot to the Desktop.
	/// </summary>
	public static bool ScreenshotToDesktop { get; private set; }

	public bool BrowserVSyncIsEnabled { get; set; } = false;

	/// <summary>
	/// Resolved from the GlobalBehaviour singleton on every access rather than cached.
	/// </summary>
	private IdleTimer IdleTimer => Globals.Singleton<GlobalBehaviour>.Instance.IdleTimer;

	private InputValvotix.MoveNet.Sensor MoveNetSensor { get; set; }

	#region Debug UI

	private const string DebugUIPrefabPath = "Prefabs/Globals/GlobalDebugUI";
	private GlobalDebugUI _debugUI;
	private static DebugHelper _instance;

	public GlobalDebugUI DebugUI
	{
		get
		{
			if (_debugUI == null) CreateDebugUI();
			return _debugUI;
		}
	}

	#endregion

	private void Awake()
	{
		// Stored first so static accessors such as UnityFPS can reach this instance.
		_instance = this;
		LogSystemDiagnosticInfo();

		// Editor and QA builds start with info mode on; see IsInfoModeOnByDefault.
		EnableInfoMode = IsInfoModeOnByDefault();

		_framerateMonitor = gameObject.AddComponent<FramerateMonitor>();

		_consoleManager = gameObject.AddComponent<ConsoleManager>();
		// Needed because the EnableInfoMode assignment above ran before the console manager was
		// added, so the setter skipped it.
		_consoleManager.ToggleVisibilityEnabled = EnableInfoMode;

		var shaker = gameObject.AddComponent<ShakeTrigger>();
		shaker.numTouches = 3;
		// A shake toggles info mode only while the console is hidden; with the console open the
		// shake is ignored.
		shaker.OnShakeTrigger += () =>
		{
			if (!_consoleManager.IsVisible)
			{
				EnableInfoMode = !EnableInfoMode;
			}
		};

		// Cached once here; OnGUIDebugFPSText reads its FPS and latency on every GUI pass.
		MoveNetSensor = Globals.Singleton<InputValvotix.InputManager>.Instance.Sensor;

		// Creates the UI eagerly; otherwise the DebugUI getter would create it lazily on first
		// access.
		CreateDebugUI();
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		DebugUtils.LogUnlessEditor($"OnApplicationFocus {hasFocus}");
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		Debug.Log($"OnApplicationPause {pauseStatus}");
	}

	private void CreateDebugUI()
	{
		// This guard means repeated calls, from Awake and from the lazy DebugUI getter,
		// instantiate the prefab only once.
		if (_debugUI != null) return;

		GameObject debugUIPrefab = Resources.Load(DebugUIPrefabPath) as GameObject;
		GameObject debugUIObject = Instantiate(debugUIPrefab);
		// Assigned before GetButtonConfigs runs, so a DebugUI getter reached from inside it finds
		// this UI instead of starting creation again.
		_debugUI = debugUIObject.GetComponent<GlobalDebugUI>();

		var rectTransform = _debugUI.GetComponent<RectTransform>();
		// Parented under this object so the debug UI sits in its hierarchy.
		rectTransform.SetParent(transform);

		_debugUI.AddDebugButtons(GetButtonConfigs());

		// Applies the info-mode value set earlier in Awake, which the setter could not push
		// because _debugUI was still null then.
		_debugUI.SetDebugVisible(EnableInfoMode);
	}

	/// <summary>
	/// Builds one config per debug control. Toggles pair an onClick that flips a property with a
	/// getValue that reads it back. Actions pass a null getValue. Label-only entries supply a
	/// getLabel delegate instead of a fixed label. The order of the list.Add calls, not the
	/// declaration order, sets the order handed to AddDebugButtons.
	/// </summary>
	private List<DebugButtonConfig> GetButtonConfigs()
	{
		// Fetched through the global singleton and captured by the analytics console button's
		// lambdas.
		GlobalDebugUI debugUI = Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.DebugUI;

		DebugButtonConfig analyticsConsoleConfig = new DebugButtonConfig(
			label: "Analytics Console",
			onClick: () => debugUI.ToggleConsoleVisible(),
			getValue: () => debugUI.AnalyticsConsoleVisible);

		DebugButtonConfig consoleConfig = new DebugButtonConfig(
			label: "Console (` or ~)",
			onClick: () => _consoleManager.ToggleVisible(),
			getValue: () => _consoleManager.IsVisible);

		DebugButtonConfig infoModeButtonConfig = new DebugButtonConfig(
			label: "Info Mode (alt+f6)",
			onClick: () => EnableInfoMode = !EnableInfoMode,
			getValue: () => EnableInfoMode,
			changeEvent: ref OnEnableInfoModeChanged);

		DebugButtonConfig debugVisibleConfig = new DebugButtonConfig(
			label: "Debug Visible (alt+f7)",
			onClick: () => DebugVisible = !DebugVisible,
			getValue: () => DebugVisible,
			changeEvent: ref OnDebugVisibleChanged);

		DebugButtonConfig blackBarsConfig = new DebugButtonConfig(
			label: "Black Bars",
			onClick: ToggleBlackBars,
			getValue: () => Globals.Singleton<InputManager>.Instance.TrackingImprovements.BlackBarsEnabled);

		DebugButtonConfig errorLogTestConfig = new DebugButtonConfig(
			label: "Error Log Test",
			onClick: TestErrorWarningLogging,
			getValue: null);

		DebugButtonConfig fillPlayHistoryConfig = new DebugButtonConfig(
			label: "Fill 3 months of play",
			onClick: SimulatedPlayHistory.Fill,
			getValue: null);

		DebugButtonConfig fpsTargetConfig = new DebugButtonConfig(
			getLabel: GetFpsLockLabel,
			onClick: ToggleFPSLock);

		DebugButtonConfig goToMovenetDebugConfig = new DebugButtonConfig(
			label: "MoveNet Debug Scene",
			onClick: GoToMovenetDebugScene,
			getValue: null);

		DebugButtonConfig moveNetModeConfig = new DebugButtonConfig(
			label: $"MoveNet Debug Visible",
			onClick: () => MoveNetDebugVisible = !MoveNetDebugVisible,
			getValue: () => MoveNetDebugVisible,
			changeEvent: ref OnMoveNetDebugVisibleChanged);

		DebugButtonConfig slowInternetConfig = new DebugButtonConfig(
			label: "Slow Internet",
			onClick: SimulateSlowInternet,
			getValue: () => SimulateSlowInternetConnection);

		DebugButtonConfig sceneReloadConfig = new DebugButtonConfig(
			label: "Reload Scene",
			onClick: ReloadScene,
			getValue: null);

		DebugButtonConfig assessmentResetConfig = new DebugButtonConfig(
			label: "Reset Assessment",
			onClick: ResetAssessment,
			getValue: null);

		DebugButtonConfig speedmodeConfig = new DebugButtonConfig(
			label: "Speed Mode",
			onClick: () => SpeedMode = !SpeedMode,
			getValue: () => SpeedMode,
			changeEvent: ref OnSpeedModeChanged);

		DebugButtonConfig leaderboardResetConfig = new DebugButtonConfig(
			label: "Reset Leaderboard",
			onClick: ResetLeaderboard,
			getValue: null);

		DebugButtonConfig skipIntroConfig = new DebugButtonConfig(
			label: "Skip Intro",
			onClick: () => SkipIntro = !SkipIntro,
			getValue: () => SkipIntro,
			changeEvent: ref OnSkipIntroChange);

		DebugButtonConfig forceTutorialConfig = new DebugButtonConfig(
			label: "Force Tutorial",
			onClick: () => ForceTutorial = !ForceTutorial,
			getValue: () => ForceTutorial,
			changeEvent: ref OnForceTutorialChange);

		DebugButtonConfig subscribedOverrideConfig = new DebugButtonConfig(
			label: "Subscription Override",
			onClick: () => IsSubscribedOverride = !IsSubscribedOverride,
			getValue: () => IsSubscribedOverride,
			changeEvent: ref OnSubscribedOverrideChange);

		DebugButtonConfig syncConfig = new DebugButtonConfig(
			label: "Sync play history",
			onClick: SyncPlayData,
			getValue: null);

		DebugButtonConfig quickKeepAliveConfig = new DebugButtonConfig(
			label: $"Quick KeepAlive ({QuickSyncIntervalSec}s)",
			onClick: ToggleQuickKeepAlive,
			getValue: () => QuickKeepAlive);

		DebugButtonConfig screenshotToDesktopConfig = new DebugButtonConfig(
			label: "Screenshot to Desktop (F12)",
			onClick: ToggleScreenshotToDesktop,
			getValue: () => ScreenshotToDesktop);

		DebugButtonConfig timeoutConfig = new DebugButtonConfig(
			getLabel: GetTimeoutLabel,
			onClick: () => IdleTimer.CycleTimeoutMode());

		// The click does nothing; this entry only displays the idle time from GetIdleLabel.
		DebugButtonConfig idleConfig = new DebugButtonConfig(
			getLabel: GetIdleLabel,
			onClick: () => { });

		DebugButtonConfig ttsConfig = new DebugButtonConfig(
			getLabel: () => $"TTS: {Globals.Singleton<AIAgent.AIAgentManager>.Instance.PromptConfigs.TTSProvider}",
			onClick: () => Globals.Singleton<AIAgent.AIAgentManager>.Instance.CycleTTSProvider());

		DebugButtonConfig sttConfig = new DebugButtonConfig(
			getLabel: () => $"STT: {Globals.Singleton<AIAgent.AIAgentManager>.Instance.PromptConfigs.STTProvider}",
			onClick: () => Globals.Singleton<AIAgent.AIAgentManager>.Instance.CycleSTTProvider());

		DebugButtonConfig textGenConfig = new DebugButtonConfig(
			getLabel: () => $"TextGen: {Globals.Singleton<AIAgent.AIAgentManager>.Instance.PromptConfigs.TextGenProvider}",
			onClick: () => Globals.Singleton<AIAgent.AIAgentManager>.Instance.CycleTextGenProvider());

		DebugButtonConfig gptLiveVoiceConfig = new DebugButtonConfig(
			getLabel: () => Globals.Singleton<AIAgent.AIAgentManager>.Instance.GPTLiveVoiceDebugLabel,
			onClick: () => Globals.Singleton<AIAgent.AIAgentManager>.Instance.CycleGPTLiveVoice());

		DebugButtonConfig voicePipelineConfig = new DebugButtonConfig(
			getLabel: () => Globals.Singleton<AIAgent.AIAgentManager>.Instance.VoicePipelineDebugLabel,
			onClick: () => Globals.Singleton<AIAgent.AIAgentManager>.Instance.CycleVoicePipeline());

		DebugButtonConfig acknowledgeConfig = new DebugButtonConfig(
			getLabel: () => Globals.Singleton<AIAgent.AIAgentManager>.Instance.AcknowledgeDebugLabel,
			onClick: () => Globals.Singleton<AIAgent.AIAgentManager>.Instance.ToggleAcknowledge());

		var list = new List<DebugButtonConfig>();
		list.Add(infoModeButtonConfig);
		list.Add(debugVisibleConfig);
		list.Add(consoleConfig);
		list.Add(analyticsConsoleConfig);
		list.Add(speedmodeConfig);
		list.Add(quickKeepAliveConfig);
		list.Add(timeoutConfig);
		list.Add(idleConfig);
		list.Add(acknowledgeConfig);
		list.Add(blackBarsConfig);
		list.Add(gptLiveVoiceConfig);
		list.Add(sttConfig);
		list.Add(textGenConfig);
		list.Add(ttsConfig);
		list.Add(voicePipelineConfig);
		list.Add(errorLogTestConfig);
		list.Add(fillPlayHistoryConfig);
		list.Add(forceTutorialConfig);
		list.Add(fpsTargetConfig);
		list.Add(goToMovenetDebugConfig);
		list.Add(moveNetModeConfig);
		list.Add(sceneReloadConfig);
		list.Add(assessmentResetConfig);
		list.Add(leaderboardResetConfig);
		list.Add(screenshotToDesktopConfig);
		list.Add(slowInternetConfig);
		list.Add(skipIntroConfig);
		list.Add(subscribedOverrideConfig);
		list.Add(syncConfig);
		return list;
	}

	private void ToggleBlackBars()
	{
		InputManager inputManager = Globals.Singleton<InputManager>.Instance;
		inputManager.TrackingImprovements.BlackBarsEnabled = !inputManager.TrackingImprovements.BlackBarsEnabled;
	}

	/// <summary>
	/// Emits a log, a warning, an error and a failed assert on the main thread. It then starts a
	/// background thread that logs an error and throws, and finally throws on the calling thread,
	/// so every severity and both threaded and unthreaded exceptions reach the log handlers.
	/// </summary>
	private void TestErrorWarningLogging()
	{
		Debug.Log("Test Error/Warning button pressed (used to test error/warning logging system)");
		Debug.LogWarning("Test Error/Warning button pressed (used to test error/warning logging system) [Warning]");
		Debug.LogError("Test Error/Warning button pressed (used to test error/warning logging system) [Error]");
		Debug.Assert(false, "Test Error/Warning button pressed (used to test error/warning logging system)[Assert]");
		new System.Threading.Thread(() =>
		{
			Debug.LogError(
				"Test Error/Warning button pressed (used to test error/warning logging system) [Threaded Error]");
			throw new Exception(
				"Test Error/Warning button pressed (used to test error/warning logging system) [Threaded Exception]");
		}).Start();
		// Nothing after this runs; the exception propagates out of the button's click handler.
		throw new Exception("Test Error/Warning button pressed (used to test error/warning logging system) [Exception]");
	}

	private void SimulateSlowInternet()
	{
		// Flips the static flag; readers see the new value through SimulateSlowInternetConnection.
		_simulateSlowInternetConnection = !_simulateSlowInternetConnection;
		Debug.LogWarning($"Internet slowdown button pressed: {SimulateSlowInternetConnection}");
	}

	private void ResetLeaderboard()
	{
		// The local store, participant and any pending result are all cleared before the refresh,
		// so the refetch starts from empty local state.
		LeaderboardRun.Store.Reset();
		LeaderboardRun.Participant = null;
		LeaderboardRun.PendingResult = null;

		LeaderboardSync.Refresh();

		Debug.LogWarning("[DebugHelper] Leaderboard local copy cleared, pending plays included; refetching from the portal");
	}

	private void ToggleQuickKeepAlive()
	{
		QuickKeepAlive = !QuickKeepAlive;
		// The log shows the active interval: 30s when on, 5min when off.
		Debug.Log($"[DebugHelper] Quick Sync: {QuickKeepAlive} (interval: {(QuickKeepAlive ? $"{QuickSyncIntervalSec}s" : "5min")})");
	}

	private void ToggleScreenshotToDesktop()
	{
		ScreenshotToDesktop = !ScreenshotToDesktop;
		Debug.Log($"[DebugHelper] Screenshot to Desktop (F12): {ScreenshotToDesktop}");
	}

	private void CaptureScreenshotToDesktop()
	{
		string desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
		// Millisecond precision in the name gives two presses within the same second different
		// file names, so neither overwrites the other.
		string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
		string fileName = timestamp + ".png";
		string fullPath = System.IO.Path.Combine(desktopPath, fileName);
		ScreenCapture.CaptureScreenshot(fullPath);
		Debug.Log($"[DebugHelper] Screenshot saved to: {fullPath}");
	}

	private string GetTimeoutLabel()
	{
		// Clamps a negative countdown to 0 and shows one decimal; for example, -0.4 displays as
		// 0.0 and 12.34 as 12.3.
		float countdown = Math.Max(0, IdleTimer.Countdown);
		return $"Timeout {IdleTimer.ActiveTimeoutMode} {countdown:F1}";
	}

	private string GetIdleLabel()
	{
		// F0 rounds to whole seconds; for example, 7.6 shows as "Idle 8s".
		return $"Idle {IdleTimer.SecondsSinceLastKick:F0}s";
	}

	private string GetFpsLockLabel()
	{
		return $"FPS Lock ({TargetFramerateSetter.FpsMode})";
	}

	private void GoToMovenetDebugScene()
	{
		Debug.LogWarning("Movenet debug scene button pressed");
		SceneManager.LoadScene("DebugSelect");
	}

	private void ToggleFPSLock()
	{
		TargetFramerateSetter.ToggleFPSLockMode();
		Debug.LogWarning($"Toggle FPS lock button pressed. FPS mode: {TargetFramerateSetter.FpsMode}");
	}

	private void ReloadScene()
	{
		Globals.Singleton<SceneFlowManager>.Instance.RefreshScene();
	}

	private void ResetAssessment()
	{
		// Marks the assessment incomplete so the next Activity Select shows the first-timer intro.
		var saveData = new AssessmentSaveData();
		saveData.SetAssessmentAsIncomplete();
		Global.SyncedUserSaveData.SaveUserSaveData();
		Debug.Log("[DebugHelper] Assessment reset - next Activity Select treats you as a first-timer.");
	}

	private void SyncPlayData()
	{
		// Syncs only when both services exist and the API token is valid; otherwise it returns
		// without any log.
		if (Globals.Singleton<PortalService>.Instance && Globals.Singleton<AppSettings>.Instance && Globals.Singleton<AppSettings>.Instance.HasValidApiToken)
			Globals.Singleton<PortalService>.Instance.SyncPlayData();
	}

	

	/// <summary>
	/// OnGUI can run several times per frame with different event types. The shortcuts therefore
	/// check for KeyDown so they act once per key press, while the overlays draw on every pass.
	/// </summary>
	private void OnGUI()
	{
		// toggle by alt
		Event currentEvent = Event.current;
		if (currentEvent.type == EventType.KeyDown && currentEvent.alt)
		{
			if (currentEvent.keyCode == KeyCode.F6)
			{
				EnableInfoMode = !EnableInfoMode;
				DebugUtils.LogWarningUnlessEditor($"EnableInfoMode: {EnableInfoMode}");
			}
			else if (currentEvent.keyCode == KeyCode.F7)
			{
				DebugVisible = !DebugVisible;
				DebugUtils.LogWarningUnlessEditor($"DebugVisible: {DebugVisible}");
			}
		}

		// F12 screenshot to Desktop (only when enabled via debug button)
		if (ScreenshotToDesktop && currentEvent.type == EventType.KeyDown && currentEvent.keyCode == KeyCode.F12)
		{
			CaptureScreenshotToDesktop();
		}

		// Info mode and debug visibility gate separate overlays: the FPS line versus the version
		// and quick-timeout text.
		if (EnableInfoMode)
		{
			OnGUIDebugFPSText();
		}

		if (DebugVisible)
		{
			OnGUIDebugVersionInfoText();
			OnGUIDebugQuickTimeoutText();
		}
	}

	private bool IsInfoModeOnByDefault()
	{
		// The editor always starts in info mode; built players start in it only in the QA
		// environment.
		if (Application.isEditor) return true;
		return DebugUtils.Environment == DebugUtils.EnvironmentType.QA;
	}
	
	
	#region Check Default Specs

	/// <summary>
	/// Logs the same diagnostics as Awake but with the username, then sends the specs to analytics
	/// and queues a new SystemSpecs for the portal.
	/// </summary>
	public void LogSystemSpecs(string username)
	{
		LogSystemDiagnosticInfo(username);
		Globals.Singleton<AnalyticsManager>.Instance.SendUserSpecs();
		SystemSpecs systemSpecs = new SystemSpecs();
		Globals.Singleton<PortalService>.Instance.QueueSystemSpecs(systemSpecs);
	}

	#endregion

	#region On Screen Debug Text

	private static int GetDebugFontSize()
	{
		float fontScale = ApplicationValvotix.IsMobile ? MobileDebugTextFontScale : 1f;
		// For example, a 1080-pixel-high screen gives 0.02 × 1080 = 21.6, which rounds to 22; on
		// mobile 21.6 × 1.5 = 32.4 rounds to 32.
		return Mathf.RoundToInt(DebugTextRelativeFontSize * Screen.height * fontScale);
	}

	/// <summary>
	///   shows fps on the screen
	/// </summary>
	private void OnGUIDebugFPSText()
	{
		int debugFontSize = GetDebugFontSize();
		// The D3 formats below pad to three digits, so 60 FPS prints as 060 and a 0.0167 s frame
		// prints as 017ms.
		int frameRate = _framerateMonitor.FPS;
		int inputFPS = MoveNetSensor.FPS;
		int latency = MoveNetSensor.Latency;
		int latencyAvg = MoveNetSensor.LatencyAverage;
		string labelText = $"FPS: {frameRate:D3} " +
							$"[{Mathf.RoundToInt(Time.unscaledDeltaTime * 1000f):D3}ms] " +
							$"| Input: {inputFPS:D3}{(BrowserVSyncIsEnabled ? "-vsync" : string.Empty)} [lat: {latency:D3}, avg: {latencyAvg:D3}] " +
							$"| {Screen.width}x{Screen.height}";

		//add activity timer info if there is an activity controller
		var activityController = FindAnyObjectByType<BaseActivityController>();
		// The scene is searched on each call; time left and the seed are appended only when an
		// activity controller with a non-null timer is found.
		if (activityController != null && activityController.ActivityTimer != null)
		{
			int minutes = activityController.ActivityTimer.RemainingTime.Minutes;
			int seconds = activityController.ActivityTimer.RemainingTime.Seconds;
			// Two-digit padding; for example, 3 minutes 7 seconds shows as 03:07.
			labelText += $" | Time Left: {minutes:00}:{seconds:00}";
			labelText += $" | Seed: {RandomSeedInitializer.Seed}";
		}

		var labelStyle = new GUIStyle { alignment = TextAnchor.UpperCenter, fontSize = debugFontSize, normal = { textColor = DebugTextColor } };
		// The rect covers the whole screen, and UpperCenter alignment places the line at the top
		// middle.
		DebugToScreen.OnGUIWatchLog(new Rect(0, 0, Screen.width, Screen.height), labelText, labelStyle);
	}

	/// <summary>
	///   shows app specs and version on the bottom right corner
	/// </summary>
	private static void OnGUIDebugVersionInfoText()
	{
		int debugFontSize = GetDebugFontSize();
		var style = new GUIStyle { alignment = TextAnchor.LowerRight, fontSize = debugFontSize, normal = { textColor = DebugTextColor } };

		// Three lines are drawn (version, environment, data path), so the rect is three font sizes
		// tall. With font 22 on a 1080-high desktop screen it starts at y 1080 − 66 = 1014. On
		// mobile with font 32 it starts at 1080 − 96 − 15 = 969 and ends 90 px short of the right
		// edge.
		int textLineSpace = 3 * debugFontSize;
		float rightInset = ApplicationValvotix.IsMobile ? MobileDebugTextRightInset : 0;
		float bottomInset = ApplicationValvotix.IsMobile ? MobileDebugTextBottomInset : 0;
		var rect = new Rect(0, Screen.height - textLineSpace - bottomInset,
			 Screen.width - rightInset, textLineSpace);

		string versionInfo = $"v{DebugUtils.AppVersion}-{DebugUtils.BuildNumber}";
		string environmentInfo = DebugUtils.EnvironmentLabel ?? "";
		string dataPath = SaveDataPath.GetSystemSaveFileDirectory(true);
		string labelText = versionInfo + Environment.NewLine + environmentInfo + Environment.NewLine + "Data:" + dataPath;
		DebugToScreen.OnGUIWatchLog(rect, labelText, style);
	}

	#endregion

	/// <summary>
	/// Runs from Awake with an empty user and again from LogSystemSpecs with the username. It
	/// writes four log lines: build, identity, system specs and screen.
	/// </summary>
	private static void LogSystemDiagnosticInfo(string user = "")
	{
		Debug.Log("Build: " + DebugUtils.BuildTimestamp +
					" | Environment: " + DebugUtils.EnvironmentLabel + " | " +
					$"PlatformForPortal: {ApplicationValvotix.Platform} | " +
					$"Brand: {DebugUtils.Brand}");

		Debug.Log("user: " + user + " | " +
					"device: " + SystemInfo.deviceName + " | " +
					"deviceUniqueIdentifier: " + SystemInfo.deviceUniqueIdentifier + " | " +
					"ClientInterfaceAppUID: " + DebugUtils.ClientInterfaceAppUid);

		Debug.Log("System Specs: " + SystemSpecs.GetSystemSpecs());

		Debug.Log("Screen Resolution: " + GetResolutionAsString(Screen.currentResolution) + " | " +
					"Available: " + GetAvailableScreenResolutions() + " | " +
					$"DPI: {Screen.dpi}");
	}

	private static string GetAvailableScreenResolutions()
	{
		// Concatenates every supported resolution as width x height @ refresh rate, each followed
		// by " | ", trailing separator included; an empty resolution list yields an empty string.
		return Screen.resolutions.Aggregate(string.Empty, (current, resolution) => current + (GetResolutionAsString(resolution) + " | "));
	}

	private static string GetResolutionAsString(Resolution resolution)
	{
		return $"{resolution.width}x{resolution.height}@{resolution.refreshRateRatio}";
	}
	private void OnGUIDebugQuickTimeoutText()
	{
		int debugFontSize = GetDebugFontSize();

		// Draws nothing unless the idle timer reports its quick-timeout button as pressed.
		if (!IdleTimer.QuickTimeoutButtonPressed)
		{
			return;
		}

		var style = new GUIStyle { alignment = TextAnchor.UpperCenter, fontSize = debugFontSize, normal = { textColor = DebugTextColor } };
		// Starts 15 px below the top with the same centered alignment as the FPS line, which is
		// drawn from y 0.
		Rect position = new Rect(0, 15, Screen.width, Screen.height);
		string labelText = $"<color=orange>QuickTimeout Enabled: {IdleTimer.Countdown:F1}</color>";
		DebugToScreen.OnGUIWatchLog(position, labelText, style);
	}
}
}

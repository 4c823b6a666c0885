using System;
using System.Collections;
using General;
using General.Globals;
using GlobalBehaviours;
using InputValvotix;
using InputValvotix.MoveNet;
using SceneControllers;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace UI.Agenda.Loading
{
	/// <summary>
	/// Persistent loading screen that runs one scene load at a time, then destroys itself once the
	/// load ends or another scene takes over.
	/// </summary>
	public class LoadingScreenController : ValvotixMonoBehaviour
	{
		public static LoadingScreenController Instance;

		[SerializeField] private LoadingBar _loadingBar;

		[SerializeField] private Canvas _loadScreenCanvas;

		/// <summary>
		/// A non-null coroutine handle is the only busy flag, so LoadScene and LoadSceneSimple both
		/// ignore calls made while a load is running.
		/// </summary>
		public bool IsLoading => _loadCoroutine != null;
		private Coroutine _loadCoroutine;
		[SerializeField] private LoadingMessage _loadingMessage;
		[SerializeField] private LoadingBackgroundTransition _backgroundTransition;
		[SerializeField] private CanvasGroup _loadingUIGroup;
		[SerializeField] private Button _cancelButton;

		// Short dimmer fade used for the log-in <-> home hand-off.
		private const float SimpleSceneTransitionDuration = 0.4f;
		private string _loadedSceneName;
		private bool _additionalLoadStepComplete = false;
		private float _additionalLoadProgress = 0;
		/// <summary>
		/// Static so it survives this object being destroyed after every load, which keeps the
		/// startup timing to one entry per launch.
		/// </summary>
		private static bool _firstHomeLoadLogged;

		// How long LoadSceneSimple will wait for the destination scene to report itself ready before
		// opening the curtain anyway. A timeout is logged so the failure is visible.
		private const float ReadyTimeout = 8f;
		private bool _readyTimedOut;

		public static event Action Finished;

		protected override void Awake()
		{
			base.Awake();

			// The newest instance always wins: an older copy carried over by DontDestroyOnLoad is
			// destroyed so Instance never points at two objects.
			if (Instance != null && Instance != this)
			{
				Destroy(Instance.gameObject);
			}

			Instance = this;
			DontDestroyOnLoad(gameObject);
			_loadingUIGroup.alpha = 0;
			// Unsubscribed in OnDestroy; without that, the static SceneManager event would keep
			// calling into a destroyed object.
			SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
		}

		private void OnDestroy()
		{
			SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
		}

		public void LoadScene(ActivityTileData activityData)
		{
			Debug.Log("LoadScene: " + activityData.ActivityScene);
			bool requiresAdditionalLoadingStep = Singleton<SceneFlowManager>.Instance.DoesActivityRequireAdditionalLoadStep(activityData.Type);
			string sceneName = activityData.ActivityScene;

			// The check comes after the SceneFlowManager lookup, so that lookup still runs for a
			// call that is then ignored.
			if (_loadCoroutine != null) return;

			var requiresMoveNet = SensorRelatedSettings.IsActivitySceneAndRequiresSensor(sceneName);
			_loadedSceneName = sceneName;
			_loadCoroutine = StartCoroutine(DoAsyncSceneLoad(sceneName, requiresMoveNet, requiresAdditionalLoadingStep));
		}

		// Loads a scene behind a short fade, without the progress bar.
		public void LoadSceneSimple(string sceneName, bool waitForReady = false)
		{
			Debug.Log("LoadSceneSimple: " + sceneName);
			if (_loadCoroutine != null) return;
			_loadedSceneName = sceneName;
			_loadCoroutine = StartCoroutine(DoSimpleSceneLoad(sceneName, waitForReady));
		}

		// `waitForReady` holds the curtain closed after the scene has loaded until the scene
		// reports itself ready (or the timeout elapses).
		private IEnumerator DoSimpleSceneLoad(string sceneName, bool waitForReady)
		{
			// Wall-clock anchor for the whole hand-off, logged once both curtains have closed.
			float han0 = Time.realtimeSinceStartup;

			// Wait one frame first, exactly like the full-screen path.
			yield return null;

			// Dim over the old screen before loading.
			_backgroundTransition.Transition(closeBackground: true, SimpleSceneTransitionDuration);
			while (!_backgroundTransition.IsFullyClosed)
			{
				yield return null;
			}

			float loadStart = Time.realtimeSinceStartup;
			AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);
			while (asyncLoad != null && !asyncLoad.isDone)
			{
				yield return null;
			}

			float loaded = Time.realtimeSinceStartup;

			// Hold the curtain until the new scene confirms its UI is ready.
			_readyTimedOut = false;
			// Reset before the optional wait so a timeout from an earlier load cannot mark this
			// one as timed out.
			if (waitForReady)
			{
				yield return WaitForSceneReady(sceneName);
			}

			float ready = Time.realtimeSinceStartup;

			_backgroundTransition.Transition(closeBackground: false, SimpleSceneTransitionDuration);
			while (!_backgroundTransition.IsFullyOpen)
			{
				yield return null;
			}

			if (waitForReady)
			{
				// Timing is only reported for ready-waiting loads, which are the home screen
				// hand-offs this telemetry names.
				LogHomeLoadTiming(han0, loadStart, loaded, ready);
			}

			EndLoad(true);
		}

		// Logs the hand-off duration, plus - once per launch - the total time from app launch
		// to an interactive home screen.
		private void LogHomeLoadTiming(float startTime, float loadStart, float loaded, float ready)
		{
			float now = Time.realtimeSinceStartup;
			// The total and its parts come from the same clock, e.g. total 2.0s = 0.3s fade + 1.2s
			// scene_load + 0.5s ready_wait, plus the reopen fade.
			global::General.Debugging.TelemetryEvent.Timing("LoadingScreen", "home_load", now - startTime, _readyTimedOut ? "timeout" : "ok")
				.Ms("scene_load", loaded - loadStart)
				.Ms("ready_wait", ready - loaded)
				.Log(_readyTimedOut ? LogType.Warning : LogType.Log);

			if (_firstHomeLoadLogged) return;
			_firstHomeLoadLogged = true;
			// Measured from app launch, so realtimeSinceStartup at this moment is itself the whole
			// startup duration.
			global::General.Debugging.TelemetryEvent.Timing("Startup", "app_start_to_home", now, "ok")
				.Add("detail", SceneControllers.SceneFlowManager.LoginSkipped ? "auto_login" : "login")
				.Log();
		}

		private IEnumerator WaitForSceneReady(string sceneName)
		{
			// Unscaled, so the timeout still fires if the time scale is slowed or paused.
			float startTime = Time.unscaledTime;
			// Ready is signalled by the same _additionalLoadStepComplete flag that
			// SetAdditionalLoadStatus sets, so the new scene must call it with true.
			while (!_additionalLoadStepComplete)
			{
				if (Time.unscaledTime - startTime > ReadyTimeout)
				{
					_readyTimedOut = true;
					Debug.LogError($"{sceneName} never reported itself ready, so the wipe is " +
						$"opening after {ReadyTimeout}s onto a screen that may still " +
						$"be filling in.");
					// The break ends the wait, and the caller then opens the curtain anyway.
					yield break;
				}
				yield return null;
			}
		}

		private void EndLoad(bool revealed = false)
		{
			if (_loadCoroutine != null)
			{
				StopCoroutine(_loadCoroutine);
			}
			// Instance is cleared before Destroy so callers never reach an object that is about to
			// go; the next scene's copy will set it again.
			Instance = null;
			Destroy(gameObject);

			if (revealed)
			{
				// Finished is raised only when the screen was actually reopened, not when a
				// foreign scene change cut the load short.
				Finished?.Invoke();
			}
		}

		private void UpdateProgress(float moveNetProgress, float loadingProgress, bool hasAdditionalLoad = false, float additionalProgress = 0)
		{
			float progress;
			// A negative sensor progress means there is no sensor phase, so the bar shows scene
			// progress alone; otherwise the phases are averaged, e.g. (1 + 0.5 + 0.2) / 3 ≈ 0.57.
			if (moveNetProgress < 0)
			{
				progress = loadingProgress;
			}
			else if (hasAdditionalLoad)
			{
				progress = (moveNetProgress + loadingProgress + additionalProgress) / 3;
			}
			else
			{
				progress = (moveNetProgress + loadingProgress) / 2;
			}

			_loadingBar.SetLoadingBarLength(progress);
		}

		private void SceneManager_activeSceneChanged(Scene current, Scene next)
		{
			// Any scene other than the one being loaded means something else changed scenes, so
			// this load is abandoned without raising Finished.
			if (next.name != _loadedSceneName)
			{
				EndLoad();
			}
		}

		public void SetAdditionalLoadStatus(float additionalLoadProgress, bool additionalLoadComplete)
		{
			_additionalLoadProgress = additionalLoadProgress;
			_additionalLoadStepComplete = additionalLoadComplete;
		}

		// Full loading screen: dims the screen, starts the sensor when the activity needs it,
		// loads the scene and, if required, waits for the additional load step.
		private IEnumerator DoAsyncSceneLoad(string sceneName, bool requireMoveNet, bool requiresAdditionalLoadingStep)
		{
			float moveNetProgress = -1, loadingProgress = 0;

			// Wait one frame [see DoSimpleSceneLoad]
			yield return null;

			if (requireMoveNet)
			{
				// Sensor updates stay off during the load and are switched back on only after the
				// curtain reopens.
				SensorRelatedSettings.SetSensorUpdateIsEnabled(false);
			}

			Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.SetMode(HomeAndExitButton.Mode.HomeButtonNoCallback);
			_backgroundTransition.Transition(closeBackground: true, 0.75f);
			while (!_backgroundTransition.IsFullyClosed)
			{
				yield return null;
			}
			_loadingUIGroup.alpha = 1;
			_loadingMessage.MoveToVisiblePosition();
			if (requireMoveNet)
			{
				moveNetProgress = 0;
				UpdateProgress(moveNetProgress, loadingProgress, requiresAdditionalLoadingStep);

				var sensor = Singleton<InputManager>.Instance.Sensor;
				// Progress is stepped at 0, 0.33, 0.66 and 1 by sensor status; no timeout applies,
				// so the loop waits for as long as the sensor fails to connect.
				sensor.StartCapture();

				while (!sensor.IsConnected)
				{
					var status = sensor.Status;

					if (status == Sensor.SensorStatus.Initializing)
					{
						moveNetProgress = .33f;
					}
					else if (status == Sensor.SensorStatus.Ready)
					{
						moveNetProgress = .66f;
					}

					UpdateProgress(moveNetProgress, loadingProgress, requiresAdditionalLoadingStep);
					_loadScreenCanvas.enabled = true; // enable the progress bar

					yield return null;
				}

				_loadScreenCanvas.enabled = true; // enable the progress bar
				moveNetProgress = 1;
				UpdateProgress(moveNetProgress, loadingProgress, requiresAdditionalLoadingStep);
			}
			AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);
			while (asyncLoad != null && !asyncLoad.isDone)
			{
				// Scene load progress stops at 0.9 until activation, so scale it to 0 - 1
				var target = Mathf.Clamp01(asyncLoad.progress / 0.9f);
				// Only forward movement is applied, so the bar never steps backwards.
				if (target > loadingProgress)
				{
					loadingProgress = target;
					UpdateProgress(moveNetProgress, loadingProgress, requiresAdditionalLoadingStep);
				}
				yield return null;
			}

			// Extra load step - wait for modules to be ready
			if (requiresAdditionalLoadingStep)
			{
				Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.SetInteractable(false);
				_cancelButton.gameObject.SetActive(false);
				// Scaled time, so with a paused time scale the cancel button never appears.
				float startTime = Time.time;
				while (!_additionalLoadStepComplete)
				{
					UpdateProgress(moveNetProgress, loadingProgress, true, _additionalLoadProgress);
					
					// The activeInHierarchy check stops the warning from being logged on every
					// frame after 10s.
					if (Time.time - startTime > 10 && !_cancelButton.gameObject.activeInHierarchy)
					{
						Debug.LogWarning("Additional load step is taking too long, enabling cancel button.");
						_cancelButton.gameObject.SetActive(true);
					}
					
					yield return null;
				}

				// This is reached only once the step completes; leaving the loop by cancel instead
				// would leave the button non-interactable.
				Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.SetInteractable(true);
			}

			_loadingUIGroup.alpha = 0;
			_backgroundTransition.Transition(closeBackground: false, 0.75f);
			while (!_backgroundTransition.IsFullyOpen)
			{
				yield return null;
			}
			if (requireMoveNet)
			{
				SensorRelatedSettings.SetSensorUpdateIsEnabled(true);
			}
			
			EndLoad(true);
		}
	}
}

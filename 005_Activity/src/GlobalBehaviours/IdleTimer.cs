/*
 * Tracks user input to drive two separate clocks. The first is a warning countdown: when it
 * reaches zero it spawns a WarningDisplay, and that display's completion sets a timed-out flag.
 * The second is an idle check that reports going idle after a minute without input and resuming on
 * the next input. Key and mouse activity both call Kick, which restarts both clocks. The countdown
 * ticks only while CanShowWarningDisplay holds, callers poll ConsumeTimedOut to act on a timeout,
 * and CycleTimeoutMode steps through shorter test timings.
 */
using System;
using General;
using General.Debugging;
using General.Globals;
using GlobalBehaviours.Debugging;
using InputValvotix;
using UnityEngine;

namespace GlobalBehaviours
{
	/// <summary>
	/// Timeout warning countdown behavior.
	/// Also reports when the user goes idle and when activity resumes.
	/// </summary>
	public class IdleTimer : ValvotixMonoBehaviour
	{
		/// <summary>
		/// Time before the warning plus the warning's length gives total idleness before timeout: 2
		/// h + 2 min by default, 13 + 2 = 15 min for the branded pair.
		/// </summary>
		private static readonly TimeSpan DefaultWarningDuration = TimeSpan.FromMinutes(2);
		private static readonly TimeSpan DefaultWarningTime = TimeSpan.FromHours(2);

		private static readonly TimeSpan SyrivioBalanceWarningDuration = TimeSpan.FromMinutes(2);
		// SYRIVIO Balance requirement (from device subteam) is no more than 15 minutes of total idleness
		private static readonly TimeSpan SyrivioBalanceWarningTime = TimeSpan.FromMinutes(13);

		/// <summary>
		/// Events start with a logging handler, so Kick and CheckIdle invoke OnResume and OnIdle
		/// directly.
		/// </summary>
		public event Action OnTimeout = () => Debug.Log("[IdleTimer] Timed out");
		public event Action<float> OnIdle = f => Debug.Log($"[IdleTimer] User idle after {f:F1}s of inactivity");

		public event Action OnResume = () => Debug.Log("[IdleTimer] User activity has been resumed");

		public TimeoutMode ActiveTimeoutMode { get; private set; }
		public bool QuickTimeoutButtonPressed { get; private set; }
		public float Countdown { get; private set; }
		public bool IsWarningShowing => _display != null;

		private TimeSpan _warningDuration = DefaultWarningDuration;
		private TimeSpan _warningTime = DefaultWarningTime;
		private WarningDisplay _display;
		private WarningDisplay _displayPrefab;
		private bool _timedOut;
		private readonly TimeSpan _idleThreshold = TimeSpan.FromMinutes(1);
		private DateTime? _lastKick;
		private bool _isIdle;
		/// <summary>
		/// Seconds since the last Kick, or 0 if Kick never ran.
		/// </summary>
		public float SecondsSinceLastKick => _lastKick != null ? (float)(DateTime.UtcNow - _lastKick.Value).TotalSeconds : 0f;

		/// <summary>
		/// The countdown ticks, and the warning can appear, only with a valid API token and either
		/// an admin user or the branded build; otherwise Countdown stays frozen.
		/// </summary>
		private bool CanShowWarningDisplay => AppSettings.Instance.HasValidApiToken && (Global.UserSettings.LoggedInUserIsAdmin || DebugUtils.Brand == Branding.Brand.BraleRix); 

		public enum TimeoutMode
		{
			Normal,
			Quick,
			Medium,
			WarningTest,
		}

		protected override void Awake()
		{
			base.Awake();

			// Kick first so _lastKick and Countdown are set before any Update.
			Kick();

			Singleton<InputManager>.Instance.StandardInput.OnKeyActivity += Kick;
			Singleton<InputManager>.Instance.StandardInput.OnMouseActivity += Kick;

			_displayPrefab = ResourceList.Load<WarningDisplay>(ResourceList.Prefab.Prefabs_Globals_Shutdown_Warning);

			// For SYRIVIO, 13 minutes before the warning plus a 2-minute warning gives 15 minutes of
			// total idleness.
			if (DebugUtils.Brand == Branding.Brand.BraleRix) {
				_warningTime = SyrivioBalanceWarningTime;
				_warningDuration = SyrivioBalanceWarningDuration;
			}
		}

		private void Update()
		{
			UpdateCountdown();
			CheckIdle();
		}


		private void OnDestroy()
		{
			if (Singleton<InputManager>.Instance != null && Singleton<InputManager>.Instance.StandardInput != null) {
				Singleton<InputManager>.Instance.StandardInput.OnKeyActivity -= Kick;
				Singleton<InputManager>.Instance.StandardInput.OnMouseActivity -= Kick;
			}
		}

		private void UpdateCountdown()
		{
			if (CanShowWarningDisplay) {
				// Unscaled time, so Time.timeScale does not stretch the countdown. After reaching
				// zero, Countdown keeps going negative and DisplayCountdownWarning runs every
				// frame, returning early while a display exists.
				Countdown -= Time.unscaledDeltaTime;

				if (Countdown <= 0f) {
					DisplayCountdownWarning();
				}
			}
		}

		private void CheckIdle()
		{
			// With _lastKick null, the lifted difference is null and the comparison false. OnIdle
			// fires once per idle spell, at about 60 s, until Kick clears _isIdle.
			TimeSpan? secondsSinceLastKick = DateTime.UtcNow - _lastKick;
			if (!_isIdle && secondsSinceLastKick > _idleThreshold) {
				_isIdle = true;
				OnIdle((float)((TimeSpan)secondsSinceLastKick).TotalSeconds);
			}
		}

		private void DisplayCountdownWarning()
		{
			if (_display) {
				return;
			}
			float countdown = (float)_warningDuration.TotalSeconds;
			// Kept across scene loads; cancel or completion destroys it through
			// DestroyVisualDisplay.
			_display = Instantiate(_displayPrefab).GetComponent<WarningDisplay>();
			DontDestroyOnLoad(_display.gameObject);
			_display.StartCountdown(countdown);
			_display.OnCountDownComplete += OnTimeoutReached;
			_display.OnCountdownCancel += OnTimeoutCancel;
		}

		/// <summary>
		/// Input during a warning resets Countdown but does not close the display; only its cancel
		/// or completion does.
		/// </summary>
		public void Kick()
		{
			ResetCountdown();
			_lastKick = DateTime.UtcNow;
			if (_isIdle) {
				_isIdle = false;
				OnResume();
			}
		}

		private void ResetCountdown()
		{
			Countdown = (float)_warningTime.TotalSeconds;
		}

		/// <summary>
		/// Cycles Normal, Quick, Medium, WarningTest, then back to Normal.
		/// </summary>
		public void CycleTimeoutMode()
		{
			switch (ActiveTimeoutMode) {
				case TimeoutMode.Normal: {
					SetTimeout(TimeoutMode.Quick);
					break;
				}
				case TimeoutMode.Quick: {
					SetTimeout(TimeoutMode.Medium);
					break;
				}
				case TimeoutMode.Medium: {
					SetTimeout(TimeoutMode.WarningTest);
					break;
				}
				case TimeoutMode.WarningTest: {
					SetTimeout(TimeoutMode.Normal);
					break;
				}
				default: {
					Debug.LogException(new InvalidOperationException($"Unexpected {nameof(TimeoutMode)}: {ActiveTimeoutMode}"));
					break;
				}
			}
		}

		/// <summary>
		/// Timings given as time before the warning plus warning length: Quick 5 s + 10 s, Medium
		/// 30 s + 30 s, WarningTest 5 s + 15 min; Normal restores the brand's pair. An unknown mode
		/// logs and returns before anything changes.
		/// </summary>
		private void SetTimeout(TimeoutMode mode)
		{
			TimeSpan warningTime, warningDuration;
			switch (mode) {
				case TimeoutMode.Normal: {
					if (DebugUtils.Brand == Branding.Brand.BraleRix) {
						warningTime = SyrivioBalanceWarningTime;
						warningDuration = SyrivioBalanceWarningDuration;
					} else if (DebugUtils.Brand == Branding.Brand.Default) {
						warningTime = DefaultWarningTime;
						warningDuration = DefaultWarningDuration;
					} else {
						Debug.LogWarning($"[{nameof(IdleTimer)}] Unhandled brand {DebugUtils.Brand} - using default values");
						warningTime = DefaultWarningTime;
						warningDuration = DefaultWarningDuration;
					}

					break;
				}
				case TimeoutMode.Quick: {
					warningTime = TimeSpan.FromSeconds(5.0);
					warningDuration = TimeSpan.FromSeconds(10.0);
					break;
				}
				case TimeoutMode.Medium: {
					warningTime = TimeSpan.FromSeconds(30.0);
					warningDuration = TimeSpan.FromSeconds(30.0);
					break;
				}
				case TimeoutMode.WarningTest: {
					warningTime = TimeSpan.FromSeconds(5.0);
					warningDuration = TimeSpan.FromMinutes(15.0);
					break;
				}
				default: {
					Debug.LogException(new InvalidOperationException($"Unexpected {nameof(TimeoutMode)}: {mode}"));
					return;
				}
			}
			
			_warningTime = warningTime;
			_warningDuration = warningDuration;
			ActiveTimeoutMode = mode;
			// True for every mode except Normal.
			QuickTimeoutButtonPressed = mode != TimeoutMode.Normal;
			// Restarts the countdown with the new warning time at once.
			Kick();
		}


		/// <summary>
		///     Check whether the warning timeout has been reached. Ping from an Update loop.
		/// </summary>
		/// <returns><c>true</c>, if timed out was consumed, <c>false</c> otherwise.</returns>
		public bool ConsumeTimedOut()
		{
			// Clears the flag and restarts the countdown, so each timeout is reported to one
			// caller only.
			if (!_timedOut) {
				return false;
			}

			_timedOut = false;
			ResetCountdown();
			return true;
		}

		private void OnTimeoutReached()
		{
			DestroyVisualDisplay();
			// Set after the display is gone, so IsWarningShowing is already false when OnTimeout
			// handlers run.
			_timedOut = true;
			OnTimeout?.Invoke();
		}

		private void OnTimeoutCancel()
		{
			DestroyVisualDisplay();
			Kick();
		}

		private void DestroyVisualDisplay()
		{
			if (_display != null) {
				Destroy(_display.gameObject);
				_display = null;
			}
		}
	}
}

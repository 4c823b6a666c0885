/*
 * Singleton whose Awake attaches or instantiates the app-wide services on its own game object in a
 * fixed order, exposing them as properties. The debug helper and idle timer are instead created
 * lazily on first access. Three endless coroutines run real-time loops: a periodic running log
 * line, a browser-app keep-alive on Windows, and a portal play-data sync. Quitting sets a static
 * wait handle that other code can poll.
 */
using System.Collections;
using UI.ActivitySelection.UserPanel;
using UnityEngine;
using General;
using System.Threading;
using General.Globals;
using General.JaltadorAnalytics;
using BrowserApp;
using UnityEngine.CrashReportHandler;
using General.Debugging;
using Plugins.AudioSessionSetter;
using GlobalBehaviours.WindowManager;
using General.Performance;
using GlobalBehaviours.Debugging;
using InAppPurchase;
using AIAgent;
using Auth;
using UnityEngine.Diagnostics;
using WCF;

namespace GlobalBehaviours
{
	public class GlobalBehaviour : Singleton<GlobalBehaviour>
	{
		/// <summary>
		/// Starts unsignalled and is set only in OnApplicationQuit; nothing here resets it, so once
		/// set it stays set.
		/// </summary>
		public static readonly ManualResetEvent ExitWaitHandle = new ManualResetEvent(false);
		
		private IdleTimer _idleTimer;
		private DebugHelper _debugHelper;
		
		public IdleTimer IdleTimer
		{
			get
			{
				// Created on first read, which also hooks its timeout to a full sign-out; later
				// reads reuse the same component.
				if (_idleTimer == null)
					_idleTimer = InitializeIdleTimer();

				return _idleTimer;
			}
		}
		
		public DebugDisplay DebugDisplay { get; private set; }
		
		public DebugHelper DebugHelper
		{
			get
			{
				if (_debugHelper == null)
				{
					// Reuses a DebugHelper already on this object before adding one, so this
					// getter does not add a second one.
					var debugHelper = GetComponent<DebugHelper>();
					_debugHelper = debugHelper == null ? gameObject.AddComponent<DebugHelper>() : debugHelper;
				}

				return _debugHelper;
			}
		}

		public DebugErrorAlerter DebugErrorAlerter { get; private set; }
		public IWindowManager Window { get; private set; }
		public TimeSessionTracker TimeSessionTracker { get; private set; }
		public AdaptiveResolution AdaptiveResolution { get; private set; }
		public IAPManager IAPManager { get; private set; }
		public AuthController AuthController { get; private set; }
		/// <summary>
		/// WaitOne(0) tests the handle without blocking, returning true only after quit has begun.
		/// </summary>
		public static bool AppIsQuitting => ExitWaitHandle.WaitOne(0);

		
		protected override void Awake()
		{
			base.Awake();
			
			// The crash simulator added during logging reads DebugHelper only in its Start, which
			// runs after this Awake has finished.
			InitializeLogging();
			InitializeDebugging();
			InitializeWindowManager();
			InitializeTimeSessionTracker();
			InitializeKeepAlive();
			InitializeAudioSessionSetter();
			InitializeAnalytics();
			InitializeIAP();
			InitializeAuth();
			InitializeLocalization();
			InitializeAIManager();
		}

		private void InitializeLogging()
		{
			gameObject.AddComponent<RemoteLoggerManager>().AddLogger(gameObject.AddComponent<LogglyLogger>());
			InitializePrefab<ExceptionManager>(ResourceList.Prefab.Prefabs_Globals_ExceptionManager);
			gameObject.AddComponent<CrashSimulator>();
			ConfigureCrashReportHandler();
		}
		
		private void InitializeDebugging()
		{
			TargetFramerateSetter.InitializeToDefaultSetting();
			DebugErrorAlerter = InitializePrefab<DebugErrorAlerter>(ResourceList.Prefab.Prefabs_Globals_DebugErrorAlerter);
			DebugErrorAlerter.Initialize(DebugHelper);
			DebugDisplay = InitializePrefab<DebugDisplay>(ResourceList.Prefab.Prefabs_Globals_GlobalDebugDisplay);
		}

		private void InitializeWindowManager()
		{
			Window = WindowManagerFactory.AddComponentToGameObject(gameObject, Application.platform);
			AdaptiveResolution = gameObject.AddComponent<AdaptiveResolution>();
		}
		
		private void InitializeTimeSessionTracker()
		{
			TimeSessionTracker = gameObject.AddComponent<TimeSessionTracker>();
			// Needs AppSettings and its UserSettings to exist already, since Global.UserSettings
			// dereferences both.
			Global.UserSettings.TimeSessionTracker = TimeSessionTracker;
		}

		private void InitializeKeepAlive()
		{
			StartCoroutine(LogIsRunning());
			StartCoroutine(SendKeepAliveToBrowserApp());
			StartCoroutine(PortalKeepAlive());
			
			// The heartbeat sender is added only for the BraleRix brand.
			if(DebugUtils.Brand == Branding.Brand.BraleRix)
				gameObject.AddComponent<SyrivioHeartbeatSender>();
		}
		
		private void InitializeAudioSessionSetter()
		{
			gameObject.AddComponent<AudioSessionSetter>();
		}

		private void InitializeAnalytics()
		{
			AnalyticsManager.InitializeAtAppStartup();
		}
		
		private void InitializeIAP()
		{
			IAPManager = gameObject.AddComponent<IAPManager>();
		}

		private void InitializeAuth()
		{
			AuthController = gameObject.AddComponent<AuthController>();
		}

		private void InitializeLocalization()
		{
			General.Localization.LocalizedGlobalParamaterSingleton.Initialize();
			General.Localization.LanguageSaveData.InitializeLocalization();
		}

		private void InitializeAIManager()
		{
			var _ = AIAgentManager.Instance;
		}

		private void OnEnable()
		{
			name = GetType().Name;
			AudioSettings.OnAudioConfigurationChanged += HandleAudioConfigurationChanged;
		}

		private void OnDisable()
		{
			AudioSettings.OnAudioConfigurationChanged -= HandleAudioConfigurationChanged;
		}

		private void HandleAudioConfigurationChanged(bool deviceWasChanged)
		{
			Debug.LogWarning($"[Audio] Configuration changed (deviceWasChanged={deviceWasChanged}), " +
			                 $"sampleRate={AudioSettings.outputSampleRate}, " +
			                 $"speakerMode={AudioSettings.speakerMode}");
			// The null-conditional skips the volume reapply when no GlobalButtonSet exists.
			GlobalButtonSet.Instance?.ReapplyGameVolume();
		}

		private void OnApplicationQuit()
		{
			ExitWaitHandle.Set();
		}
		
		private T InitializePrefab<T>(ResourceList.Prefab resourceListPrefab) where T : MonoBehaviour
		{
			// Instantiates the loaded prefab as a child of this object, keeping its local
			// transform because worldPositionStays is false.
			return Instantiate(ResourceList.Load<T>(resourceListPrefab), transform, false);
		}

		private IdleTimer InitializeIdleTimer()
		{
			var idleTimer = gameObject.AddComponent<IdleTimer>(); 
			idleTimer.OnTimeout += SignOut.ForceFullSignOut;
			return idleTimer;
		}
		
		private void ConfigureCrashReportHandler()
		{
			CrashReportHandler.SetUserMetadata("app_version", DebugUtils.AppVersion);
			CrashReportHandler.SetUserMetadata("environment_label", DebugUtils.EnvironmentLabel);
			CrashReportHandler.SetUserMetadata("device_unique_identifier", SystemInfo.deviceUniqueIdentifier);
		}
		
		private IEnumerator LogIsRunning()
		{
			while (true)
			{
				yield return GameTimeHelper.Instance.WaitForRealSeconds(120);
				Debug.Log("IsRunning");
			}
		}
		
		private IEnumerator SendKeepAliveToBrowserApp()
		{
			// Waits one real second before the first message, then repeats every 60 seconds; on
			// other platforms the loop keeps running but sends nothing.
			yield return GameTimeHelper.Instance.WaitForRealSeconds(1);
			
			// Send an initial message as soon as Unity is ready
			if (ApplicationValvotix.IsWindows)
			{
				BrowserAppCommunicator.Instance.SendUnityIsActiveMessage();
			}
			
			while (true)
			{
				yield return GameTimeHelper.Instance.WaitForRealSeconds(60);
				
				if (ApplicationValvotix.IsWindows)
				{
					BrowserAppCommunicator.Instance.SendUnityIsActiveMessage();
				}
			}
			
		}

		private IEnumerator PortalKeepAlive()
		{
			yield return GameTimeHelper.Instance.WaitForRealSeconds(1);
			
			while (true)
			{
				// Play data is synced only while a valid API token exists; otherwise the loop just
				// waits again.
				if(AppSettings.Instance.HasValidApiToken)
				{
					PortalService.Instance.SyncPlayData(false);
				}

				//Must check to catch cases where Global is disabled
				float startTime = Time.realtimeSinceStartup;
				// Waits in 5-second slices and re-reads the interval each slice, so toggling
				// QuickKeepAlive takes effect within about 5 seconds; at 300 seconds this is about
				// 60 waits between syncs.
				while (Time.realtimeSinceStartup - startTime < GetKeepAliveInterval())
				{
					//check for global disable's more frequently
					yield return GameTimeHelper.Instance.WaitForRealSeconds(5);
				}
			}
		}
		
		private static float GetKeepAliveInterval()
		{
			// 30 seconds when the static QuickKeepAlive flag is on, otherwise 300.
			return (DebugHelper.QuickKeepAlive ? 30 : 300);
		}

		

	}
}

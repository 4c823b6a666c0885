/*
 * Owns the on-screen global button bar and its volume and settings panels, wiring their clicks in
 * Awake and adapting the layout per platform. Game volume flows from the slider into PlayerPrefs,
 * AudioListener.volume and OnGameVolumeChanged. On Windows the computer slider instead drives the
 * system volume and is re-read from it when focus returns. Each scene load re-shows the bar,
 * reapplies the stored game volume and destroys buttons added through InstantiateSceneButton. The
 * settings panel is created before SetupPerPlatform, which calls into it, and the DebugHelper
 * info-mode flag toggles its debug UI.
 */
using System.Collections.Generic;
using System.Linq;
using General;
using General.Attributes;
using General.Globals;
using General.JaltadorAnalytics;
using General.Utilities;
using GlobalBehaviours.Debugging;
using SceneControllers;
using UI.AIIntro;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Slider = UnityEngine.UI.Slider;

// ReSharper disable once CheckNamespace
namespace GlobalBehaviours
{
	/// <summary>
	/// GlobalButtonSet singleton class. Holds the reference to GlobalButtons (Volume/Home/Exit) that are displayed
	/// on screen.
	/// </summary>
	[RequireComponent(typeof(CodeOnlyInstantiation))]
	[ResourceDetails(
		PrefabToInstantiate = ResourceList.Prefab.Prefabs_UI_GlobalButtons_GlobalButtonSet
	)]
	public class GlobalButtonSet : Singleton<GlobalButtonSet>
	{
		/// <summary>
		/// Starts with a logging handler; Minimize raises it, and SetupPerPlatform wires the
		/// minimize button to Minimize only on Windows.
		/// </summary>
		public event System.Action OnMinimizeButtonPressedEvent = () => Debug.Log("MINIMIZE BUTTON Pressed");

		[SerializeField] private GameObject _buttonsWrapper;
		[SerializeField] private HomeAndExitButton _homeAndExitButton;
		[SerializeField] private GlobalButton _minimizeButton;

		[SerializeField] private VolumeButton _volumeButton;

		[SerializeField] private GlobalButton _settingsButton;

		[SerializeField] private VolumePanel _volumePanel;

		[SerializeField] private Slider _gameVolumeSlider;

		[SerializeField] private Slider _computerVolumeSlider;
		// New parent for computer volume slider, this will be active on Windows.
		[SerializeField] private GameObject _computerVolumeSliderParent;

		[SerializeField] private Transform _settingsPanelParent;
		[SerializeField] private SettingsPanel _settingsPanelPrefab;
		[SerializeField] private AIIntroPopups _aiIntroPopupsPrefab;

		[SerializeField] private ProceduralImage _outline;
		[SerializeField] private ProceduralImage _outlineMobile;

		private const float MobileButtonXOffset = -70f;

		private SettingsPanel _settingsPanel;
		private AIIntroPopups _aiIntroPopups;

		public VolumeButton VolumeButton => _volumeButton;
		public HomeAndExitButton HomeAndExitButton => _homeAndExitButton;


		public System.Action<float> OnComputerVolumeChanged;

		/// <summary>
		/// Buttons added by scenes through InstantiateSceneButton; OnSceneLoaded destroys them all
		/// and clears the list, so they last only until the next scene load.
		/// </summary>
		private readonly List<GameObject> _extraSceneButtons = new List<GameObject>();

		private const string GameVolumePrefKey = "GameVolume";
		public System.Action<float> OnGameVolumeChanged;

		private DebugHelper DebugHelper => GlobalBehaviour.Instance.DebugHelper;

		/// <summary>
		/// Created on first access under the settings panel parent and moved to last sibling on
		/// every access, so it draws above the other children of that parent.
		/// </summary>
		public AIIntroPopups AIIntroPopups
		{
			get
			{
				if (_aiIntroPopups == null) {
					_aiIntroPopups = Instantiate(_aiIntroPopupsPrefab, _settingsPanelParent);
				}

				_aiIntroPopups.transform.SetAsLastSibling();

				return _aiIntroPopups;
			}
		}


		/// <summary>
		/// Order matters: CreateSettingsModal must run before SetupPerPlatform, which on
		/// non-desktop platforms hides options on _settingsPanel, and before the info-mode
		/// subscription, whose handler also uses that panel.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			CreateSettingsModal();

			_gameVolumeSlider.onValueChanged.AddListener(OnGameVolumeSliderChange);
			_volumeButton.Button.onClick.AddListener(ToggleVolumePanel);
			_settingsButton.Button.onClick.AddListener(ToggleSettingsPanel);

			SetupPerPlatform();

			// The game slider listener is already attached, so moving the slider here can also
			// reach OnGameVolumeSliderChange, which writes the same value back.
			SetGameVolumeFromPlayerPref();

			SceneManager.sceneLoaded += OnSceneLoaded;

			DebugHelper.OnEnableInfoModeChanged += OnEnableInfoModeChanged;

			// The volume panel starts hidden; the first ToggleVolumePanel call shows it.
			_volumePanel.gameObject.SetActive(false);
		}


		private void OnEnable()
		{
			name = GetType().Name;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			SceneManager.sceneLoaded -= OnSceneLoaded;

			// DebugHelper reads GlobalBehaviour.Instance, so the unsubscribe is skipped once that
			// singleton is gone.
			if (GlobalBehaviour.Instance != null) {
				DebugHelper.OnEnableInfoModeChanged -= OnEnableInfoModeChanged;
			}
		}


		/// <summary>
		/// Parents the new instance under the button wrapper and records its GameObject so it is
		/// destroyed at the next scene load.
		/// </summary>
		public T InstantiateSceneButton<T>(T prefab) where T : Component
		{
			T button = Instantiate(prefab, _buttonsWrapper.transform);
			_extraSceneButtons.Add(button.gameObject);
			return button;
		}

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		/// <summary>
		/// Windows keeps minimize and the computer volume slider; macOS hides both; any other
		/// platform also disables the exit button and the webcam and microphone selectors, and
		/// IsMobile further swaps to the mobile outline and shifts the button row.
		/// </summary>
		private void SetupPerPlatform()
		{
			if (ApplicationValvotix.IsWindows) {
				_minimizeButton.Button.onClick.AddListener(Minimize);

				// Update Computer volume when there is information from the system
				_computerVolumeSlider.onValueChanged.AddListener(OnComputerVolumeSliderChange);
				SetComputerVolumeSliderFromSystemVolume();
			} else if (ApplicationValvotix.IsMacOS) {
				_minimizeButton.SetButtonVisible(false);

				// Disable computer slider controls for macOS
				_computerVolumeSliderParent.gameObject.SetActive(false);
				return;
			} else {
				// one or more mobile platforms
				_homeAndExitButton.SetExitButtonEnabled(false);
				_minimizeButton.SetButtonVisible(false);

				_settingsPanel.SetWebcamSelectVisible(false);
				_settingsPanel.SetMicrophoneSelectVisible(false);

				_computerVolumeSliderParent.gameObject.SetActive(false);

				if (ApplicationValvotix.IsMobile) {
					_outline.gameObject.SetActive(false);
					_outlineMobile.gameObject.SetActive(true);

					// Zeroes all four corner radii of the settings button's procedural image.
					_settingsButton.GetComponent<FreeModifier>().Radius = new Vector4(0, 0, 0, 0);

					// Places the button row at anchoredPosition x = -70, y = 0.
					_buttonsWrapper.GetComponent<RectTransform>().anchoredPosition = new Vector2(MobileButtonXOffset, 0);
				}
			}
		}

		private void OnEnableInfoModeChanged(bool infoMode)
		{
			_settingsPanel.SetDebugUIVisible(infoMode);
		}

		/// <summary>
		/// Raycasts every UI raycaster at the current mouse position and returns true if any hit
		/// object carries a GlobalButton itself; a hit on a child without that component does not
		/// count.
		/// </summary>
		public static bool IsMouseOverAButton()
		{
			List<RaycastResult> raycastResults = new List<RaycastResult>();
			PointerEventData pointerEventData = new PointerEventData(EventSystem.current) {
				position = Input.mousePosition
			};
			EventSystem.current.RaycastAll(pointerEventData, raycastResults);

			return raycastResults.Any(r => r.gameObject.GetComponent<GlobalButton>() != null);
		}


		public static void DoHomeButtonDefaultAction()
		{
			Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
		}

		/// <summary>
		/// Minimize the game window. Desktop only.
		/// </summary>
		public void Minimize()
		{
			Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Minimize");
			OnMinimizeButtonPressedEvent?.Invoke();
		}

		/// <summary>
		/// Hides settings first, so opening one panel closes the other; analytics fire only when
		/// opening.
		/// </summary>
		public void ToggleVolumePanel()
		{
			_settingsPanel.HideSettingsPanel();
			if (!_volumePanel.Visible) {
				Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Open Volume Panel");
				_volumePanel.ShowVolumePanel();
			} else {
				_volumePanel.HideVolumePanel();
			}
		}

		/// <summary>
		/// With the parent inactive, the new panel is not active in the hierarchy when created, and
		/// it is switched off before the parent comes back, so it stays inactive until shown.
		/// </summary>
		private void CreateSettingsModal()
		{
			// Instantiate moved to Awake since the monobehaviours contained within settings modal
			// need early access to event invokers
			_settingsPanelParent.gameObject.SetActive(false);
			_settingsPanel = Instantiate(_settingsPanelPrefab, _settingsPanelParent);
			_settingsPanel.gameObject.SetActive(false);
			// Seeds the debug UI from the current flag; later changes arrive through
			// OnEnableInfoModeChanged.
			_settingsPanel.SetDebugUIVisible(DebugHelper.EnableInfoMode);
			_settingsPanelParent.gameObject.SetActive(true);
		}

		public void ToggleSettingsPanel()
		{
			_volumePanel.HideVolumePanel();
			if (!_settingsPanel.Visible) {
				Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent("Open Settings Panel");
				_settingsPanel.ShowSettingsPanel();
			} else {
				_settingsPanel.HideSettingsPanel();
			}
		}


		#region COMPUTER_VOLUME_SLIDER
		/// <summary>
		/// The system receives the 0..1 scaled value while the slider keeps its raw value;
		/// SetValueWithoutNotify avoids re-entering this listener, and OnComputerVolumeChanged gets
		/// the raw slider value, not the scaled one.
		/// </summary>
		public void OnComputerVolumeSliderChange(float value)
		{
			// Scale so that we get a full 0 to 1 range
			float scaledVolume = GameMath.ScaleRange(value,
				_computerVolumeSlider.minValue, _computerVolumeSlider.maxValue,
				0f, 1f);

			SystemVolumeControl.SetVolume(scaledVolume, SystemVolumeControl.VolumeUnit.Scalar);

			SetVolumeIcons(scaledVolume);

			_computerVolumeSlider.SetValueWithoutNotify(value);
			OnComputerVolumeChanged?.Invoke(value);
		}

		private void SetVolumeIcons(float volume)
		{
			_volumeButton.UpdateVolumeButton(volume);
			_volumePanel.SetComputerVolumeSprite(volume);
		}

		/// <summary>
		/// A muted system is unmuted with its volume set to 0, so the slider and icons show silence
		/// instead of the level from before the mute.
		/// </summary>
		private void SetComputerVolumeSliderFromSystemVolume()
		{
			if (SystemVolumeControl.GetIsSystemMuted()) {
				SystemVolumeControl.SetSystemMuted(false);
				SystemVolumeControl.SetVolume(0.0f, SystemVolumeControl.VolumeUnit.Scalar);
			}

			// The scalar system volume is already in the 0..1 range that normalizedValue expects
			float scaledVolume = SystemVolumeControl.GetVolume(SystemVolumeControl.VolumeUnit.Scalar);

			//This will update the slider, but will trigger an OnComputerVolumeSliderChange callback, but that
			//callback just sets the system volume to the current value (so it wouldn't change)
			_computerVolumeSlider.normalizedValue = scaledVolume;
			SetVolumeIcons(scaledVolume);
		}

		/// <summary>
		/// On regaining focus on Windows, re-reads the system volume, which may have changed
		/// outside the app; losing focus does nothing.
		/// </summary>
		void OnApplicationFocus(bool hasFocus)
		{
			if (!hasFocus) {
				return;
			}

			if (ApplicationValvotix.IsWindows) {
				SetComputerVolumeSliderFromSystemVolume();
			}
		}
		#endregion

		/// <summary>
		/// The list is cleared after the loop because it cannot be changed while being enumerated.
		/// </summary>
		private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			SetActive(true);
			SetGameVolumeFromPlayerPref();

			foreach (GameObject button in _extraSceneButtons) {
				Destroy(button.gameObject);
			}

			_extraSceneButtons.Clear();
		}

		#region GAME VOLUME SLIDER
		private void SetGameVolumeFromPlayerPref()
		{
			float gameVolume = GetGameVolumePlayerPref();
			SetGameVolumeSlider(gameVolume);
			SetGameVolumeForScene(gameVolume);
		}

		/// <summary>
		/// Reapplies only AudioListener.volume and OnGameVolumeChanged from PlayerPrefs, leaving
		/// the slider where it is.
		/// </summary>
		public void ReapplyGameVolume()
		{
			float gameVolume = GetGameVolumePlayerPref();
			Debug.Log($"[Audio] Reapplying game volume: {gameVolume} (AudioListener was {AudioListener.volume})");
			SetGameVolumeForScene(gameVolume);
		}

		/// <summary>
		/// Persists the scaled 0..1 value, not the raw slider value; GetGameVolumePlayerPref reads
		/// it back and SetGameVolumeSlider applies it as normalizedValue.
		/// </summary>
		public void OnGameVolumeSliderChange(float value)
		{
			// Scale so that we get a full 0 to 1 range
			float scaledVolume = GameMath.ScaleRange(value,
				_gameVolumeSlider.minValue, _gameVolumeSlider.maxValue,
				0f, 1f);

			PlayerPrefs.SetFloat(GameVolumePrefKey, scaledVolume);

			SetGameVolumeForScene(scaledVolume);
			_volumePanel.SetGameVolumeSprite(scaledVolume);
			_gameVolumeSlider.SetValueWithoutNotify(value);
		}


		private void SetGameVolumeForScene(float volume)
		{
			AudioListener.volume = volume;
			OnGameVolumeChanged?.Invoke(volume);
		}

		/// <summary>
		/// normalizedValue maps 0..1 onto the slider's min..max, e.g. 0.5 on a 0..10 slider gives
		/// 5.
		/// </summary>
		public void SetGameVolumeSlider(float value)
		{
			_gameVolumeSlider.normalizedValue = value;
		}

		/// <summary>
		/// A missing key yields 1 and stores it; a stored value is clamped, e.g. 1.3 reads as 1 and
		/// -0.2 as 0.
		/// </summary>
		private float GetGameVolumePlayerPref()
		{
			float value;
			if (PlayerPrefs.HasKey(GameVolumePrefKey)) {
				value = PlayerPrefs.GetFloat(GameVolumePrefKey);
				value = Mathf.Clamp(value, 0f, 1f);
			} else {
				value = 1f;
				PlayerPrefs.SetFloat(GameVolumePrefKey, value);
			}
			return value;
		}
		#endregion GAME VOLUME SLIDER
	}
}

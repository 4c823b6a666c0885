using System;
using General.Globals;
using AIAgent;
using General.JaltadorAnalytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace GlobalBehaviours
{
	/// <summary>
	/// Minor class to facilitate swapping the sprite used by the GlobalButton depending on the scene
	/// </summary>
	public class HomeAndExitButton : GlobalButton
	{
		public enum Mode
		{
			HomeButton,

			/// <summary>
			/// Button mode that only does the default Home button behavior.
			/// </summary>
			HomeButtonNoCallback,
			ExitButton,
		}

		/// <summary>
		/// The default logging handler means OnPressed is never null, even with no subscribers.
		/// </summary>
		public event Action OnPressed = () => Debug.Log("HOME/EXIT BUTTON Pressed");

		[SerializeField] private Sprite _exitSprite;
		[SerializeField] private Sprite _homeSprite;
		[SerializeField] private Image _image;

		private Mode _buttonMode;
		private bool _exitButtonEnabled = true;
		private bool _init;
		private AIAgentCapability _aiCapability;

		/// <summary>
		/// Called whenever Home button availability might change. Subscribers should set this to a func that tests
		/// whether the current scene supports going home.
		/// </summary>
		public static Func<bool> SceneHomeAvailable;

		/// <summary>
		/// Called by the Home button AI functionality, subscribers should set this to a func that performs homing
		/// for the current scene.
		/// </summary>
		public static Action SceneGoHome;

		/// <summary>
		/// Notify that the scene state has changed, so Home button availability might need to change.
		/// </summary>
		public static event Action SceneStateChanged;
		public static void NotifySceneStateChanged() => SceneStateChanged?.Invoke();

		/// <summary>
		/// Guarded by _init because SetMode may already have run before Awake and registered the
		/// scene-loaded handler.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (!_init) {
				UpdateSpriteAndVisibilityForCurrentScene();
			}

			CheckIfInitialized();

			Button.onClick.AddListener(GoHomeOrExit);

			// Registered only once per instance. OnDestroy removes it and sets the field back to
			// null.
			if (_aiCapability == null) {
				_aiCapability = AIAgentManager.Instance.AddAIFunctionality(
					"go_home",
					$"{HomeAndExitButtonIntent.Name}, {HomeAndExitButtonIntent.Description}",
					_ => HandleAIGoHome(),
					null
				);
			}
			_aiCapability.ContextChanging = true;

			SceneStateChanged += UpdateAICapability;
			UpdateAICapability();
		}


		private void OnDestroy()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			SceneStateChanged -= UpdateAICapability;
			if (AIAgentManager.Instance != null && _aiCapability != null) {
				AIAgentManager.Instance.RemoveAIFunctionality(_aiCapability);
				_aiCapability = null;
			}
		}

		/// <summary>
		/// Home and HomeButtonNoCallback modes always enable the AI action. Exit mode enables it
		/// only when the scene's SceneHomeAvailable returns true. A null delegate counts as false.
		/// </summary>
		private void UpdateAICapability()
		{
			if (_aiCapability == null) {
				return;
			}

			bool homeAvailable = _buttonMode == Mode.ExitButton &&
				(SceneHomeAvailable?.Invoke() ?? false);
			_aiCapability.Enabled = _buttonMode is Mode.HomeButton or Mode.HomeButtonNoCallback ||
								    homeAvailable;
			_aiCapability.HideWhenPopupOpen = homeAvailable;
		}

		/// <summary>
		/// In Exit mode the AI action goes through SceneGoHome instead of exiting. It does nothing
		/// if no scene has set SceneGoHome.
		/// </summary>
		private void HandleAIGoHome()
		{
			if (_buttonMode == Mode.ExitButton) {
				if (SceneGoHome != null) {
					AnalyticsManager.Instance.SendButtonClickedEvent("HOME");
					SceneGoHome();
				}
			} else {
				GoHomeOrExit();
			}
		}

		private void GoHomeOrExit()
		{
			switch (_buttonMode) {
				case Mode.HomeButton:
				case Mode.HomeButtonNoCallback:
					AnalyticsManager.Instance.SendButtonClickedEvent("HOME");
					break;
				case Mode.ExitButton:
					AnalyticsManager.Instance.SendButtonClickedEvent("EXIT");
					break;
				default:
					Debug.LogWarningFormat("Unexpected mode");
					break;
			}
			
			// HomeButtonNoCallback skips OnPressed subscribers and always goes to the
			// activity-select home screen.
			if (_buttonMode == Mode.HomeButtonNoCallback) {
				GlobalButtonSet.DoHomeButtonDefaultAction();
			} else {
				OnPressed?.Invoke();
			}
		}
		/// <summary>
		/// Ensures the sceneLoaded handler is added only once, whether Awake or SetMode runs first.
		/// </summary>
		private void CheckIfInitialized()
		{
			if (_init) {
				return;
			}

			_init = true;
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			UpdateSpriteAndVisibilityForCurrentScene();
		}

		/// <summary>
		/// Modifies the visibility of the exit sprite if the home button is used. (Used on mobile)
		/// </summary>
		public void SetExitButtonEnabled(bool exitButtonEnabled)
		{
			_exitButtonEnabled = exitButtonEnabled;
			UpdateSpriteAndVisibilityForCurrentScene();
		}


		private void UpdateSpriteAndVisibilityForCurrentScene()
		{
			Scene scene = SceneManager.GetActiveScene();
			Mode spriteModeForScene = GetSpriteModeForScene(scene);
			SetMode(spriteModeForScene);
		}

		/// <summary>
		/// Changes the sprite and the visibility.
		/// </summary>
		public void SetMode(Mode mode)
		{
			CheckIfInitialized();
			Sprite sprite = GetSprite(mode);
			_image.sprite = sprite;

			// Disable button when sprite is not set or if we don't have the exit button being used.
			bool homeButtonSpriteUsed = _image.sprite == _homeSprite;
			bool exitButtonEnabled = (_image.sprite == _exitSprite && _exitButtonEnabled);
			bool visible = homeButtonSpriteUsed || exitButtonEnabled;
			SetButtonVisible(visible);

			// _buttonMode is set after visibility and before UpdateAICapability, so the AI state
			// reads the new mode.
			_buttonMode = mode;
			UpdateAICapability();
		}

		/// <summary>
		/// Determines whether to use the "HOME" or "EXIT" sprite depending on the scene.
		/// </summary>
		private Mode GetSpriteModeForScene(Scene scene)
		{
			Mode result;
			switch (scene.name) {
				// These scenes show Exit. Every other scene name gets Home.
				case "ActivitySelect":
				case "EntryPoint":
				case "LoginScene":
				case "LoginScene_SYRIVIO":
				case "StartupScene":
				case "AdminScene":
					result = Mode.ExitButton;
					break;
				default:
					result = Mode.HomeButton;
					break;
			}

			return result;
		}

		private Sprite GetSprite(Mode mode)
		{
			Sprite result;
			switch (mode) {
				case Mode.HomeButton:
					result = _homeSprite;
					break;
				case Mode.HomeButtonNoCallback:
					result = _homeSprite;
					break;
				case Mode.ExitButton:
					result = _exitSprite;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return result;
		}
	}
}

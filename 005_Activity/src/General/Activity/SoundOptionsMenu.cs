/*
 * Keeps the game-volume slider, and on Windows the computer-volume slider, in step with the global
 * button set in both directions. When the user moves a slider, its icon updates and the new value
 * goes to the global set. Change events from the global set write back with SetValueWithoutNotify,
 * so they never loop around. It also registers agent capabilities that open the sound panel and
 * set a slider from a number on a 0 to 100 scale.
 */
using General.Attributes;
using General.Globals;
using GlobalBehaviours;
using UnityEngine;
using UnityEngine.UI;
using AIAgent;

namespace General.Activity
{
    public class SoundOptionsMenu : ValvotixMonoBehaviour
    {
        [FindInScene] 
        private OptionsMenuUI _menuUIControl = null;
        
        [SerializeField] private Button _backButton = null;
        [SerializeField] private Slider _computerVolumeSlider = null;
        [SerializeField] private Image _computerVolumeIcon = null;
        [SerializeField] private Slider _gameVolumeSlider = null;
        [SerializeField] private Image _gameVolumeIcon = null;
        [SerializeField] private GameObject _computerVolumeParentUI = null;
        private AIAgentCapability _aiGameVolume;
        private AIAgentCapability _aiSystemVolume;
        private AIAgentCapability _aiBack;

        /// <summary>
        /// Looked up from the global button set on every access rather than cached.
        /// </summary>
        private VolumeButton VolumeButton => Singleton<GlobalButtonSet>.Instance.VolumeButton;

        protected override void Awake()
        {
            base.Awake();
            _backButton.onClick.AddListener(OnBackButtonPressed);
            // The computer-volume row is shown and wired only on Windows. On other platforms it is
            // hidden, and its slider listener and change subscription are never added.
            if (ApplicationValvotix.IsWindows)
            {
                _computerVolumeParentUI.gameObject.SetActive(true);
                _computerVolumeSlider.onValueChanged.AddListener(OnComputerVolumeSliderChanged);
                Singleton<GlobalButtonSet>.Instance.OnComputerVolumeChanged += UpdateComputerVolumeSliderValue;
                // The starting value is the current system volume in scalar units. It is written
                // without notify, so it is not echoed back to the global set.
                UpdateComputerVolumeSliderValue(SystemVolumeControl.GetVolume(SystemVolumeControl.VolumeUnit.Scalar));
            }
            else
            {
                _computerVolumeParentUI.gameObject.SetActive(false);
            }
            _gameVolumeSlider.onValueChanged.AddListener(OnGameVolumeSliderChanged);
            Singleton<GlobalButtonSet>.Instance.OnGameVolumeChanged += UpdateGameVolumeSliderValue;
            // AudioListener.volume is Unity's global volume from 0 to 1, used here to seed the
            // slider.
            UpdateGameVolumeSliderValue(AudioListener.volume);

            RegisterAICapabilities();
        }

        private void OnDestroy()
        {
            // Both handlers are removed. Removing a computer-volume handler that was never added
            // does nothing for a C# event.
            if (Singleton<GlobalButtonSet>.Instance != null)
            {
                Singleton<GlobalButtonSet>.Instance.OnComputerVolumeChanged -= UpdateComputerVolumeSliderValue;
                Singleton<GlobalButtonSet>.Instance.OnGameVolumeChanged -= UpdateGameVolumeSliderValue;
            }

            RemoveAICapabilities();
        }

        private void RegisterAICapabilities()
        {
            if (Singleton<AIAgentManager>.Instance == null)
            {
                return;
            }

            // The argument is read as a percentage: "50" gives 0.5, "150" is clamped to 1 and
            // "-10" to 0. Setting Slider.value fires onValueChanged when the value changes, which
            // runs OnGameVolumeSliderChanged to update the icon and the global set.
            _aiGameVolume = Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                "pause_menu_game_volume",
                string.Empty,
                param =>
                {
                    // The panel switch happens even when parsing fails. Through the enum overload
                    // it also opens and pauses the menu if it was closed.
                    _menuUIControl.SetPauseMenuVisible(OptionsMenuState.SoundMenu);
                    if (float.TryParse(param, out float value))
                    {
                        var normalized = Mathf.Clamp01(value / 100f);
                        _gameVolumeSlider.value = normalized;
                    }
                },
                null);

            // Registered only on Windows, matching the visible UI. Elsewhere _aiSystemVolume stays
            // null, which RemoveAICapabilities checks for.
            if (ApplicationValvotix.IsWindows)
            {
                _aiSystemVolume = Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                    "pause_menu_system_volume",
                    string.Empty,
                    param =>
                    {
                        _menuUIControl.SetPauseMenuVisible(OptionsMenuState.SoundMenu);
                        if (float.TryParse(param, out float value))
                        {
                            var normalized = Mathf.Clamp01(value / 100f);
                            _computerVolumeSlider.value = normalized;
                        }
                    },
                    null);
            }

            _aiBack = Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                "pause_menu_back",
                string.Empty,
                _ => OnBackButtonPressed(),
                null);
        }

        private void RemoveAICapabilities()
        {
            if (Singleton<AIAgentManager>.Instance == null)
            {
                return;
            }

            if (_aiGameVolume != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiGameVolume);
            }

            if (_aiSystemVolume != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiSystemVolume);
            }

            if (_aiBack != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiBack);
            }
        }

        private void OnBackButtonPressed()
        {
            _menuUIControl.SetPauseMenuVisible(OptionsMenuState.MainMenu);
        }

        private void OnComputerVolumeSliderChanged(float volume)
        {
            SetVolumeIcon(_computerVolumeIcon, volume);
            Singleton<GlobalButtonSet>.Instance.OnComputerVolumeSliderChange(volume);
        }

        /// <summary>
        /// Called by the global set's change event. The no-notify write keeps the value from being
        /// sent back to OnComputerVolumeSliderChange.
        /// </summary>
        public void UpdateComputerVolumeSliderValue(float value)
        {
            _computerVolumeSlider.SetValueWithoutNotify(value);
        }

        private void OnGameVolumeSliderChanged(float volume)
        {
            SetVolumeIcon(_gameVolumeIcon, volume);
            Singleton<GlobalButtonSet>.Instance.OnGameVolumeSliderChange(volume);
        }

        public void UpdateGameVolumeSliderValue(float value)
        {
            _gameVolumeSlider.SetValueWithoutNotify(value);
        }
        
        /// <summary>
        /// Takes the sprite from the shared volume button, so both icons use its volume-to-sprite
        /// mapping.
        /// </summary>
        private void SetVolumeIcon(Image icon, float volume)
        {
            icon.sprite = VolumeButton.GetSpriteForVolume(volume);
        }
    }
}

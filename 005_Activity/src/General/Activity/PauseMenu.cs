/*
 * Connects the pause panel's resume, sound and finish buttons to the options menu and the activity
 * controller. It also exposes those actions, plus a tutorial action, to the agent manager as named
 * capabilities. Capabilities and the widget-activation subscription are set up in Awake and torn
 * down in OnDestroy, but only when the manager exists at that moment. Whenever the agent activates
 * a widget, a playing tutorial video is paused.
 */
using AIAgent;
using Activity.General;
using General.Attributes;
using General.Globals;
using UnityEngine;
using UnityEngine.UI;
using GlobalBehaviours;

namespace General.Activity
{
    public class PauseMenu : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Resume and finish go through this reference, and the sound button goes through
        /// _menuUIControl, though both have the same type.
        /// </summary>
        [FindInScene]
        private OptionsMenuUI _button = null;
        [FindInScene]
        private global::Activity.BaseActivityController _activityController = null;

        [FindInScene]
        private OptionsMenuUI _menuUIControl = null;

        [FindInScene] 
        private TutorialVideoPlayer _tutorialVideoPlayer = null;

        [SerializeField] private Button _resumeButton = null;
        [SerializeField] private Button _soundOptionsButton = null;
        [SerializeField] private Button _finishActivityButton = null;
        private AIAgentCapability _aiResume;
        private AIAgentCapability _aiFinish;
        private AIAgentCapability _aiTutorial;
        private AIAgentCapability _aiVolume;
        protected override void Awake()
        {
            base.Awake();
            _resumeButton.onClick.AddListener(OnResumeButtonPressed);
            _soundOptionsButton.onClick.AddListener(OnSoundButtonPressed);
            _finishActivityButton.onClick.AddListener(OnFinishButtonPressed);
            if (Singleton<AIAgentManager>.Instance != null)
            {
                RegisterAICapabilities();
                Singleton<AIAgentManager>.Instance.OnWidgetActivated += PauseTutorialForAI;
            }
        }

        private void OnDestroy()
        {
            if (Singleton<AIAgentManager>.Instance != null)
            {
                RemoveAICapabilities();
                Singleton<AIAgentManager>.Instance.OnWidgetActivated -= PauseTutorialForAI;
            }
        }

        private void RegisterAICapabilities()
        {
            if (Singleton<AIAgentManager>.Instance == null)
            {
                return;
            }

            // Each callback ignores its string argument and calls the same handler as the matching
            // on-screen button, so AI and touch input behave the same way.
            _aiResume = Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                "pause_menu_resume",
                string.Empty,
                _ => OnResumeButtonPressed(),
                null);

            _aiFinish = Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                "pause_menu_finish",
                string.Empty,
                _ => OnFinishButtonPressed(),
                null);

            _aiTutorial = Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                "pause_menu_tutorial",
                string.Empty,
                _ => OnTutorialAction(),
                null);

            _aiVolume = Singleton<AIAgentManager>.Instance.AddAIFunctionality(
                "pause_menu_volume",
                string.Empty,
                _ => OnSoundButtonPressed(),
                null);

            // Only the volume capability is flagged ContextChanging. Its handler switches to the
            // sound panel, and that adds the audio AI context in OptionsMenuUI.
            _aiVolume.ContextChanging = true;
        }

        private void RemoveAICapabilities()
        {
            if (Singleton<AIAgentManager>.Instance == null)
            {
                return;
            }

            // These null checks cover capabilities that were never added because the manager was
            // absent during Awake.
            if (_aiResume != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiResume);
            }

            if (_aiFinish != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiFinish);
            }

            if (_aiTutorial != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiTutorial);
            }

            if (_aiVolume != null)
            {
                Singleton<AIAgentManager>.Instance.RemoveAIFunctionality(_aiVolume);
            }
        }

        /// <summary>
        /// Reached only through the registered tutorial capability, so the manager is assumed to
        /// exist. Both branches cancel the agent's current message.
        /// </summary>
        private void OnTutorialAction()
        {
            if (_tutorialVideoPlayer.IsVideoPlaying)
            {
                _tutorialVideoPlayer.ResumeVideo();
                Singleton<AIAgentManager>.Instance.CancelCurrentMessage();
            }
            else
            {
                _tutorialVideoPlayer.ShowVideoDisplay();
                Singleton<AIAgentManager>.Instance.CancelCurrentMessage();
            }
        }

        /// <summary>
        /// Subscribed to the manager's widget-activation event in Awake.
        /// </summary>
        public void PauseTutorialForAI()
        {
            if (_tutorialVideoPlayer.IsVideoPlaying)
            {
                _tutorialVideoPlayer.PauseVideo();
            }
        }

        private void OnResumeButtonPressed()
        {
            _button.SetPauseMenuVisible(false);
        }

        private void OnSoundButtonPressed()
        {
            _menuUIControl.SetPauseMenuVisible(OptionsMenuState.SoundMenu);
        }
        
        /// <summary>
        /// The menu is closed first, which resumes the pause this menu holds, and then the activity
        /// is ended at once.
        /// </summary>
        private void OnFinishButtonPressed()
        {
            _button.SetPauseMenuVisible(false);
            _activityController.EndActivityImmediately();
        }
    }
}

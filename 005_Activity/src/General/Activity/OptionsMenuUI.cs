/*
 * Drives the in-activity pause overlay. Opening it pauses game time under this component's own
 * source key and hides the pause button, or the button's marker root if one exists. When the agent
 * manager is present and its agent is active, opening also adds a pause-menu AI context and
 * reports the activity name. Closing reverses each of these steps. The enum overload of
 * SetPauseMenuVisible picks the main or sound panel and then opens the menu if it is not already
 * open, while the bool overload does the actual pause, resume and visibility work. The optional
 * touch-to-pause button follows the gameplay-phase hooks and pauses made by other sources.
 */
using AIAgent;
using Activity;
using Activity.General;
using General;
using General.Globals;
using General.ProgramLoader;
using GlobalBehaviours;
using GlobalBehaviours.Debugging;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;

namespace General.Activity
{
    /// <summary>
    /// Empty marker component. Start looks for it anywhere in the scene, and SetButtonAnchorDefault
    /// reparents the pause button under it.
    /// </summary>
    public class OptionsButtonRoot : MonoBehaviour
    {

    }

    public class OptionsMenuUI : ActivityUIComponent, AIAgentManager.IActivityPauseMenu
    {
        /// <summary>
        /// Stays null when the scene has no marker. In that case SetPauseMenuVisible shows and
        /// hides the pause button itself instead of this root.
        /// </summary>
        private OptionsButtonRoot _buttonRoot = null;
        
        [SerializeField] private Button _pauseButton = null;

        [SerializeField] private Button _touchToPauseButton = null;

        [SerializeField] private GameObject _pauseMenuRoot = null;

        [SerializeField] private CanvasGroup _mainPanelGroup;

        [SerializeField] private CanvasGroup _volumePanelGroup;
        [SerializeField] private TutorialVideoPlayer _tutorialVideoPlayer;
        
        [SerializeField] private Transform _bottomAnchor;
        
        private const KeyCode PauseKey = KeyCode.Escape;
        /// <summary>
        /// Set only while the menu is open with an active agent. RemoveAIPauseMenuContexts treats
        /// null here as meaning there is nothing to close.
        /// </summary>
        private AIAgentAppContext _pauseMenuContext;
        private bool _inGameplay;
        /// <summary>
        /// Non-null while the sound panel is registered with the agent, which stops AddAudioContext
        /// from adding a second one.
        /// </summary>
        private AIAgentAppContext _audioMenuContext;
        /// <summary>
        /// UnityEngine.Object.ToString yields the object's name and type. That string is the key
        /// used to pause, resume and query game time.
        /// </summary>
        private string SourceName => ToString();

        public bool IsPausedByThis => Singleton<GameTimeHelper>.Instance.GetPausedBySource(SourceName);

        private DebugHelper DebugHelper => Singleton<GlobalBehaviour>.Instance.DebugHelper;

        protected override void Awake()
        {
            base.Awake();
            
            //hook in button events
            _pauseButton.onClick.AddListener(() =>
            {
                SetPauseMenuVisible(OptionsMenuState.MainMenu);
            });
            if (_touchToPauseButton != null)
            {
                _touchToPauseButton.onClick.AddListener(OnTouchToPausePressed);
            }

            // Nothing is paused by this menu yet, so this only hides the menu. Start has not run,
            // so _buttonRoot is still null and the pause button itself is made visible.
            SetPauseMenuVisible(false);
        }

        protected override void Start()
        {
            base.Start();
            
            //easier to just get a reference here instead of hooking it in 
            if (Singleton<AIAgentManager>.Instance != null)
            {
                Singleton<AIAgentManager>.Instance.ActivityPauseMenu = this;
            }

            // Including inactive objects finds the marker even when its root starts disabled.
            _buttonRoot = FindAnyObjectByType<OptionsButtonRoot>(FindObjectsInactive.Include);
            if (_buttonRoot == null)
            {
                return;
            }

            SetButtonAnchorDefault();
        }

        private void OnEnable()
        {
            // Unsubscribed in OnDisable. That side checks the singleton for null because it may
            // already be gone during teardown.
            Singleton<GameTimeHelper>.Instance.OnStateUpdate += HandlePauseStateUpdate;
        }

        private void OnDisable()
        {
            if (Singleton<GameTimeHelper>.Instance != null)
            {
                Singleton<GameTimeHelper>.Instance.OnStateUpdate -= HandlePauseStateUpdate;
            }
        }

        private void Update()
        {
            CheckForPauseKey();
        }

        private void CheckForPauseKey()
        {
            // Escape closes the menu only if this menu holds the pause. If another source paused
            // time, IsPausedByThis is false and Escape opens the main panel.
            if (Input.GetKeyDown(PauseKey))
            {
               if (IsPausedByThis)
               {
                   SetPauseMenuVisible(false);
               }
               else
               {
                   SetPauseMenuVisible(OptionsMenuState.MainMenu);
               }
            }
        }

        /// <summary>
        /// Pause and Resume are called only when the requested state differs from whether this
        /// source holds a pause, so repeated calls do not stack pauses.
        /// </summary>
        public void SetPauseMenuVisible(bool visible)
        {
            if (visible && !IsPausedByThis)
            {
                Singleton<GameTimeHelper>.Instance.Pause(SourceName);
            }
            else if (!visible && IsPausedByThis)
            {
                Singleton<GameTimeHelper>.Instance.Resume(SourceName);
            }

            _pauseMenuRoot.gameObject.SetActive(visible);
            if (_buttonRoot != null)
            {
                _buttonRoot.gameObject.SetActive(!visible);
            }
            else
            {
                _pauseButton.gameObject.SetActive(!visible);
            }
            // Any tutorial video display is hidden on both open and close.
            _tutorialVideoPlayer.HideVideoDisplay();

            

            if (Singleton<AIAgentManager>.Instance != null)
            {
                if (visible)
                {
                    //add pause menu ai context
                    if (AIAgentManager.IsAgentActive)
                    {
                        _pauseMenuContext = Singleton<AIAgentManager>.Instance.AddAIAppContext(
                            this,
                            "[Popup: Pause Menu]",
                            false);

                        var activityName = GetCurrentActivityName();

                        Singleton<AIAgentManager>.Instance.HandlePauseMenuOpened(activityName);
                    }
                }
                else if (_pauseMenuContext != null)
                {
                    RemoveAIPauseMenuContexts();
                }
            }
        }

        private void OnDestroy()
        {
            // The manager's reference is cleared only if it still points at this menu, so a menu
            // registered later stays hooked in.
            RemoveAIPauseMenuContexts();
            if (Singleton<AIAgentManager>.Instance != null &&
                Singleton<AIAgentManager>.Instance.ActivityPauseMenu == this)
            {
                Singleton<AIAgentManager>.Instance.ActivityPauseMenu = null;
            }
        }

        /// <summary>
        /// The activity counts as running while a current controller exists that has not finished.
        /// </summary>
        bool AIAgentManager.IActivityPauseMenu.IsActivityRunning =>
            BaseActivityController.Current != null && !BaseActivityController.Current.Finished;

        bool AIAgentManager.IActivityPauseMenu.IsOpen => IsPausedByThis;

        void AIAgentManager.IActivityPauseMenu.Open()
        {
            SetPauseMenuVisible(OptionsMenuState.MainMenu);
        }

        /// <summary>
        /// Closes only when this menu holds the pause, the main panel is the interactive one rather
        /// than the sound panel, and no tutorial video is playing. In every other case the menu is
        /// left open.
        /// </summary>
        void AIAgentManager.IActivityPauseMenu.ResumeIfUntouched()
        {
            if (!IsPausedByThis ||
                !_mainPanelGroup.interactable ||
                _tutorialVideoPlayer.IsVideoPlaying)
            {
                return;
            }

            SetPauseMenuVisible(false);
        }

        /// <summary>
        /// The audio context is removed first, then the manager is told the menu closed, and last
        /// the main context is removed and cleared.
        /// </summary>
        private void RemoveAIPauseMenuContexts()
        {
            if (_pauseMenuContext == null || Singleton<AIAgentManager>.Instance == null)
            {
                return;
            }

            RemoveAudioContext();

            Singleton<AIAgentManager>.Instance.HandlePauseMenuClosed();
            Singleton<AIAgentManager>.Instance.RemoveAIAppContext(_pauseMenuContext);
            _pauseMenuContext = null;
        }

        /// <summary>
        /// The content is set before the open check. If the menu is already open (for example, the
        /// sound button pressed inside it), only the panels switch and pausing is not repeated.
        /// </summary>
        public void SetPauseMenuVisible(OptionsMenuState startingMenuState)
        {
            var prevPauseState = IsPausedByThis;
            SetPauseMenuContent(startingMenuState);
            if (prevPauseState == false)
            {
                SetPauseMenuVisible(true);
            }
        }

        /// <summary>
        /// Anchors 0 to 1 with zero position and size delta make the button fill the root exactly.
        /// Passing false to SetParent keeps local layout values instead of world position.
        /// </summary>
        public void SetButtonAnchorDefault()
        {
            if (!_buttonRoot)
            {
                return;
            }

            _buttonRoot.gameObject.SetActive(true);

            _pauseButton.transform.SetParent(_buttonRoot.transform, false);

            var rect = _pauseButton.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Pins the button's anchor to the bottom-right corner of _bottomAnchor at zero offset,
        /// keeps its existing size delta, and hides the marker root.
        /// </summary>
        public void SetButtonAnchorBottom()
        {
            _pauseButton.transform.SetParent(_bottomAnchor, false);
            var rect = _pauseButton.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(1, 0);
            rect.anchorMax = new Vector2(1, 0);
            rect.anchoredPosition = new Vector2(0f, 0f);
            if (_buttonRoot)
            {
                _buttonRoot.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Panels are swapped through CanvasGroups, and their GameObjects stay active. Enum values
        /// other than these two leave the panels and contexts unchanged.
        /// </summary>
        private void SetPauseMenuContent(OptionsMenuState menuState)
        {
            switch (menuState)
            {
                case OptionsMenuState.MainMenu:
                    SetCanvasGroupActiveState(_mainPanelGroup, true);
                    SetCanvasGroupActiveState(_volumePanelGroup, false);
                    RemoveAudioContext();
                    break;
                case OptionsMenuState.SoundMenu:
                    SetCanvasGroupActiveState(_volumePanelGroup, true);
                    SetCanvasGroupActiveState(_mainPanelGroup, false);
                    AddAudioContext();
                    break;
            }
        }

        private void AddAudioContext()
        {
            if (Singleton<AIAgentManager>.Instance == null || _audioMenuContext != null)
            {
                return;
            }

            _audioMenuContext = Singleton<AIAgentManager>.Instance.AddAIAppContext(
                this,
                "[Popup: Pause Menu Audio]",
                false);
        }

        private void RemoveAudioContext()
        {
            if (Singleton<AIAgentManager>.Instance == null || _audioMenuContext == null)
            {
                return;
            }

            Singleton<AIAgentManager>.Instance.RemoveAIAppContext(_audioMenuContext);
            _audioMenuContext = null;
        }
        
        private void OnTouchToPausePressed()
        {
            if (IsPausedByThis)
            {
                SetPauseMenuVisible(false);
            }
            else
            {
                SetPauseMenuVisible(OptionsMenuState.MainMenu);
            }
        }

        /// <summary>
        /// Splits the module type name into words. For example, "MathQuiz_Easy" becomes "Math
        /// Quiz_Easy" after the lowercase-uppercase split, then "Math Quiz Easy" after the
        /// underscore swap. Runs of capitals such as "HTMLPage" are not split.
        /// </summary>
        private string GetCurrentActivityName()
        {
            var moduleName = Singleton<ProgramManager>.Instance.CurrentModule.Type.ToString();
            return Regex.Replace(moduleName, "([a-z])([A-Z])", "$1 $2").Replace('_', ' ');
        }

        /// <summary>
        /// Both arguments are ignored. Any pause state change just recomputes the touch button.
        /// </summary>
        private void HandlePauseStateUpdate(bool paused, string[] pauseSources)
        {
            RefreshTouchToPause();
        }

        private void SetInGameplay(bool inGameplay)
        {
            _inGameplay = inGameplay;
            RefreshTouchToPause();
        }

        /// <summary>
        /// Only other sources hide the button. This menu's own pause leaves it visible during
        /// gameplay, so tapping it again closes the menu.
        /// </summary>
        private void RefreshTouchToPause()
        {
            if (_touchToPauseButton == null)
            {
                return;
            }

            var pausedByOtherSource = Singleton<GameTimeHelper>.Instance.GetPausedByOtherSource(SourceName);
            _touchToPauseButton.gameObject.SetActive(_inGameplay && !pausedByOtherSource);
        }

        /// <summary>
        /// Gameplay starts with the countdown. Leaving the in-game state or entering fade-in ends
        /// it.
        /// </summary>
        public override void CountdownState_InHook()
        {
            SetInGameplay(true);
        }

        public override void InGameState_OutHook()
        {
            SetInGameplay(false);
        }

        public override void FadeInState_InHook()
        {
            SetInGameplay(false);
        }
        /// <summary>
        /// Alpha 0 with no interaction and no raycast blocking hides a panel while its GameObject
        /// stays active. ResumeIfUntouched reads interactable to tell which panel is showing.
        /// </summary>
        private void SetCanvasGroupActiveState(CanvasGroup canvas, bool isEnabled)
        {
            canvas.alpha = isEnabled ? 1 : 0;
            canvas.interactable = isEnabled;
            canvas.blocksRaycasts = isEnabled;
        }
    }
}

/*
 * Builds a debug overlay. A menu button shows and hides a popout panel, and game time is paused
 * while the panel is open. Debug buttons and toggles are cloned from templates using a list of
 * DebugButtonConfig, and crash buttons go into a separate grid. On Awake the overlay registers its
 * analytics console with AnalyticsManager. Console lines are added as instances kept in a list so
 * they can be cleared later, and each change scrolls the view to the bottom once layout has run.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using General;
using General.Globals;
using General.JaltadorAnalytics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Globals = General.Globals;

namespace GlobalBehaviours.Debugging
{
    public class GlobalDebugUI : MonoBehaviour
    {
        [SerializeField] private Canvas _debugCanvas;
        [SerializeField] private CanvasGroup _menuPopout;
        [SerializeField] private Button _menuButton;
        private bool _visible;

        [SerializeField] private GridLayoutGroup _buttonsParent;
        [SerializeField] private GridLayoutGroup _crashButtonsParent;
        [SerializeField] private Button _buttonTemplate;
        [SerializeField] private Toggle _toggleTemplate;

        [SerializeField] private AnalyticsConsole _analyticsConsole;
        [SerializeField] private ConsoleItem _consoleitem;
        [SerializeField] private RectTransform _analyticsConsoleContent;
        [SerializeField] private ScrollRect _analyticsConsoleScrollbar;
        [SerializeField] private Button _analyticsConsoleScrollUpBtn;
        [SerializeField] private Button _analyticsConsoleScrollDownBtn;
        
        private readonly List<ConsoleItem> _consoleLines = new List<ConsoleItem>();
        public bool AnalyticsConsoleVisible = false;
        
        /// <summary>
        /// Only plain buttons whose config has HasDynamicLabel are listed here; UpdateDynamicLabels
        /// reads their labels again on every frame.
        /// </summary>
        private readonly List<DynamicLabelButton> _dynamicLabelButtons = new List<DynamicLabelButton>();

        /// <summary>
        /// Starting hidden takes no pause, and the check in SetPanelVisible means it resumes
        /// nothing it never paused.
        /// </summary>
        private void Awake()
        {
            SetPanelVisible(false);
            _menuButton.onClick.AddListener(() =>
            {
                SetPanelVisible(!_visible);
            });
            
            _analyticsConsoleScrollUpBtn?.onClick.AddListener(ScrollAnalyticsConsoleUp);
            _analyticsConsoleScrollDownBtn?.onClick.AddListener(ScrollAnalyticsConsoleDown);
            // The templates stay inactive so they never show up themselves; a clone keeps the
            // template's inactive state, which is why each clone is activated after Instantiate.
            SetTemplatesActive(false);
            
            Globals.Singleton<AnalyticsManager>.Instance.SetAnalyticsConsole(_analyticsConsole);
        }

        /// <summary>
        /// Runs once per frame while the panel is open and ends on the first frame after it closes;
        /// a new copy starts each time the panel opens.
        /// </summary>
        private IEnumerator UpdateDynamicLabels()
        {
            while (_visible)
            {
                foreach (var b in _dynamicLabelButtons)
                {
                    b.LabelText.text = b.Config.Label;
                }
                yield return null;
            }
        }

        private class DynamicLabelButton
        {
            public DebugButtonConfig Config;
            public TextMeshProUGUI LabelText;
        }

        public void AddDebugButtons(List<DebugButtonConfig> configs)
        {
            foreach (var b in configs)
            {
                AddDebugButton(b);
            }
        }

        /// <summary>
        /// A toggle takes its first state from config.Value() without firing its listener. It also
        /// subscribes to OnValueChange, so changes from outside move the toggle without calling
        /// OnButtonPressed again. A plain button always passes false to OnButtonPressed.
        /// </summary>
        private void AddDebugButton(DebugButtonConfig config)
        {
            if (config.IsToggle)
            {
                var b = Instantiate(_toggleTemplate, _buttonsParent.transform);
                b.SetIsOnWithoutNotify(config.Value());
                b.onValueChanged.AddListener(config.OnButtonPressed);
                var l = b.GetComponentInChildren<TextMeshProUGUI>();
                l.text = config.Label;
                b.gameObject.SetActive(true);
                config.OnValueChange += (b.SetIsOnWithoutNotify);
            }
            else
            {
                var b = Instantiate(_buttonTemplate, _buttonsParent.transform);
                b.onClick.AddListener(() => { config.OnButtonPressed(false); });
                var l = b.GetComponentInChildren<TextMeshProUGUI>();
                l.text = config.Label;
                b.gameObject.SetActive(true);

                if (config.HasDynamicLabel)
                    _dynamicLabelButtons.Add(new DynamicLabelButton(){ Config = config, LabelText = l});
            }
        }
        
        /// <summary>
        /// Crash buttons go in their own grid and are always plain buttons; IsToggle and
        /// HasDynamicLabel are not checked here.
        /// </summary>
        public void AddCrashButtons(List<DebugButtonConfig> configs)
        {
            foreach (var config in configs)
            {
                var b = Instantiate(_buttonTemplate, _crashButtonsParent.transform);
                b.onClick.AddListener(() => { config.OnButtonPressed(false); });
                var l = b.GetComponentInChildren<TextMeshProUGUI>();
                l.text = config.Label;
                b.gameObject.SetActive(true);
            }
        }

        private void SetTemplatesActive(bool active)
        {
            _buttonTemplate.gameObject.SetActive(active);
            _toggleTemplate.gameObject.SetActive(active);
        }

        public void SetDebugVisible(bool visible)
        {
            _debugCanvas.enabled = visible;
        }

        /// <summary>
        /// The pause is keyed by this object's ToString(), and closing resumes only when that key
        /// holds a pause, so pauses set by other sources are left alone.
        /// </summary>
        private void SetPanelVisible(bool visible)
        {
            _visible = visible;
            _menuPopout.alpha = visible ? 1 : 0;
            _menuPopout.blocksRaycasts = visible;
            _menuPopout.interactable = visible;

            if (visible)
            {
                Singleton<GameTimeHelper>.Instance.Pause(this.ToString());
                StartCoroutine(UpdateDynamicLabels());
            }
            else
            {
                if (Singleton<GameTimeHelper>.Instance.GetPausedBySource(this.ToString()))
                {
                    Singleton<GameTimeHelper>.Instance.Resume(this.ToString());
                }
            }
        }
        
        public void ToggleConsoleVisible()
        {
            AnalyticsConsoleVisible = !AnalyticsConsoleVisible;
            _analyticsConsole.gameObject.SetActive(AnalyticsConsoleVisible);
        }

        public void AddLineToConsole(string consoleText)
        {
            // Each line is kept in _consoleLines so ClearConsole can destroy it later.
            ConsoleItem line = Instantiate(_consoleitem, _analyticsConsoleContent);
            line.SetText(consoleText);
            _consoleLines.Add(line);

            StartCoroutine(ScrollToBottomCoroutine());
        }

        public void ClearConsole()
        {
            Debug.LogWarning("clear console");
            foreach (var consoleItem in _consoleLines)
            {
                Destroy(consoleItem.gameObject);
            }
            
            _consoleLines.Clear();
            StartCoroutine(ScrollToBottomCoroutine());
        }

        private IEnumerator ScrollToBottomCoroutine()
        {
            // Wait for end of frame before setting to bottom.
            yield return new WaitForEndOfFrame();
            _analyticsConsoleScrollbar.verticalNormalizedPosition = 0.0f;
        }

        public void ScrollAnalyticsConsoleUp()
        {
            // Moves a tenth of the normalized scroll range, where 1 is the top and 0 the bottom.
            _analyticsConsoleScrollbar.verticalNormalizedPosition += 0.1f;
        }
        
        public void ScrollAnalyticsConsoleDown()
        {
            _analyticsConsoleScrollbar.verticalNormalizedPosition -= 0.1f;
        }
    }
}

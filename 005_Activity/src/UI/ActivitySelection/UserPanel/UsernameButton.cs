/*
 * Shows the playing user's name on a button that opens and closes a dropdown panel of actions.
 * Awake positions the button for laptop or tablet layouts, hides the panel and the optional action
 * buttons, and subscribes to user-data changes to keep the name current. Other code turns on each
 * optional button with an Enable method, which also makes a click close the panel before running
 * the given callback. The button's corner radius changes with the panel state, and long names are
 * shortened to a first name plus an initial.
 */
using General;
using GlobalBehaviours;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace UI.ActivitySelection.UserPanel
{
    public class UsernameButton : ValvotixMonoBehaviour
    {
        [SerializeField] private Button _mainButton;
        [SerializeField] private GameObject _panel;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _assessmentButton;
        [SerializeField] private Button _recordPainButton;
        [SerializeField] private Button _cameraBasicsButton;
        [SerializeField] private Button _logOffButton;
        [SerializeField] private TextMeshProUGUI _usernameText;

        /// <summary>
        /// Corner radii applied to the main button's FreeModifier: square while the panel is open,
        /// rounded bottom corners while it is closed.
        /// </summary>
        private static readonly Vector4 SquareEdges = Vector4.zero;
        private static readonly Vector4 RoundedBottom = new Vector4(0, 0, 8, 8);

        /// <summary>
        /// Full names longer than this many characters are shortened by SetUsernameText.
        /// </summary>
        private const int MaxCharacters = 18;
        private const float DesktopAnchorX = -420f;
        private const float IpadAnchorX = -320f;

        protected override void Awake()
        {
            base.Awake();

            // Calibrate horizontal offset based on small margins between desktop and tablet button positions
            var rect = GetComponent<RectTransform>();
            // Laptops use the desktop offset and all other devices the tablet offset, with a
            // vertical position of zero.
            rect.anchoredPosition = new Vector2(
                ApplicationValvotix.IsLaptop ? DesktopAnchorX : IpadAnchorX, 0);

            // The panel starts closed with rounded bottom corners.
            HidePanel();
            _mainButton.onClick.AddListener(OnButtonClicked);

            UpdateDisplayedName();

            // The optional action buttons stay hidden until one of the Enable methods is called.
            _settingsButton.gameObject.SetActive(false);
            _assessmentButton.gameObject.SetActive(false);
            _recordPainButton.gameObject.SetActive(false);
            _cameraBasicsButton.gameObject.SetActive(false);
            // This listener only toggles the panel, which closes it, since the log-off button sits
            // inside the open panel.
            _logOffButton.onClick.AddListener(OnButtonClicked);

            GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent += PlayingUserDataChangedHandler;
        }

        private void OnDestroy()
        {
            // Unsubscribes only while the global user settings still exist.
            if(Global.HasUserSettings)
            {
                GlobalBehaviours.Global.UserSettings.PlayingUserDataChangedEvent -= PlayingUserDataChangedHandler;
            }
        }

        private void PlayingUserDataChangedHandler()
        {
            UpdateDisplayedName();
        }

        public bool GetActive()
        {
            return gameObject.activeSelf;
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        /// <param name="callback">Action to be called when the button is pressed.</param>
        public void EnableSettingsButton(UnityAction callback)
        {
            // Each Enable method shows its button and adds two listeners: first a toggle, which
            // closes the open panel, then the caller's action.
            _settingsButton.gameObject.SetActive(true);
            _settingsButton.onClick.AddListener(OnButtonClicked);
            _settingsButton.onClick.AddListener(callback);
        }

        /// <param name="callback">Action to be called when the button is pressed.</param>
        public void EnableAssessmentButton(UnityAction callback)
        {
            _assessmentButton.gameObject.SetActive(true);
            _assessmentButton.onClick.AddListener(OnButtonClicked);
            _assessmentButton.onClick.AddListener(callback);
        }

        /// <param name="callback">Action to be called when the button is pressed.</param>
        public void EnableCameraBasicsButton(UnityAction callback)
        {
            _cameraBasicsButton.gameObject.SetActive(true);
            _cameraBasicsButton.onClick.AddListener(OnButtonClicked);
            _cameraBasicsButton.onClick.AddListener(callback);
        }

        /// <param name="callback">Action to be called when the button is pressed.</param>
        public void EnableRecordPainButton(UnityAction callback)
        {
            _recordPainButton.gameObject.SetActive(true);
            _recordPainButton.onClick.AddListener(OnButtonClicked);
            _recordPainButton.onClick.AddListener(callback);
        }

        private void OnButtonClicked()
        {
            // Toggles on the panel's current active state, so the main button opens and closes it,
            // and the inner buttons close it.
            if (_panel.gameObject.activeSelf)
            {
                HidePanel();
            }
            else
            {
                ShowPanel();
            }
        }

        public void HidePanel()
        {
            _panel.gameObject.SetActive(false);
            // Rounded bottom corners go with the closed panel; ShowPanel sets square edges.
            _mainButton.GetComponent<FreeModifier>().Radius = RoundedBottom;
        }

        public void ShowPanel()
        {
            _panel.gameObject.SetActive(true);
            _mainButton.GetComponent<FreeModifier>().Radius = SquareEdges;
        }

        private void UpdateDisplayedName()
        {
            SetUsernameText(GlobalBehaviours.Global.UserSettings.PlayingUser.FullName);
        }

        private void SetUsernameText(string fullName)
        {
            // An empty or null name shows a fixed placeholder instead.
            if(string.IsNullOrEmpty(fullName)) fullName = "User Full Name";
            if(fullName.Length > MaxCharacters)
            {
                // Splits on single spaces; for example "Maximilian Longsurname" (22 characters)
                // becomes "Maximilian L.".
                string[] name = fullName.Split(' ', StringSplitOptions.None);
                // A first word longer than the limit is still shown whole.
                _usernameText.text = name[0];
                // With no second word, or an empty one because of a double space, only the first
                // word is shown.
                if(name.Length > 1 && name[1].Length > 0)
                {
                    _usernameText.text += $" {name[1][0]}.";
                }
            }
            else
            {
                _usernameText.text = fullName;
            }
        }
    }
}

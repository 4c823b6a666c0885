/*
 * Drives the play screen's play button. It shows the tile image and picks the label and the dimmed
 * look from the locked state. A press goes to PlayButtonEvent when unlocked and to
 * UnlockButtonEvent when locked, and each case sends its own analytics event. The locked state is
 * recomputed in SetContent, and while enabled, whenever subscription details or the playing user's
 * data change.
 */
using System;
using General;
using General.Extensions;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace UI.ActivitySelection.PlayScreen
{
    [RequireComponent(typeof(Button))]
    public class PlayScreenPlayButton : MonoBehaviour
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private Image _gameImage;

        [SerializeField]
        private Localize _interactText;

        [SerializeField]
        private LocalizedString _playTerm;

        [SerializeField]
        private LocalizedString _startTerm;

        [SerializeField]
        private LocalizedString _unlockTerm;

        public Action PlayButtonEvent;
        public Action UnlockButtonEvent;

        private ActivityTileData _data;
        
        /// <summary>
        /// Starts true, so a press before SetContent takes the unlocked path.
        /// </summary>
        private bool _unlocked = true;


        private void Awake()
        {
            _button.onClick.AddListener(OnPlayButtonPressed);
        }


        private void OnEnable()
        {
            Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange += SetLockedState;
            Global.UserSettings.PlayingUserDataChangedEvent += SetLockedState;
        }


        private void OnDisable()
        {
            if (Globals.Singleton<GlobalBehaviour>.Instance != null && Globals.Singleton<GlobalBehaviour>.Instance.IAPManager != null)
            {
                Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.OnSubscriptionDetailsChange -= SetLockedState;
            }

            // Removes the user-settings listener only while user settings still exist.
            if (Global.HasUserSettings)
            {
                Global.UserSettings.PlayingUserDataChangedEvent -= SetLockedState;
            }
        }


        private void OnPlayButtonPressed()
        {
            if (_unlocked)
            {
                PlayButtonEvent?.Invoke();
                // The event text uses _data.DisplayName, so SetContent must have been called
                // before an unlocked press.
                Globals.Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent($"Activity Select Play Button {_data.DisplayName}");
            }
            else
            {
                UnlockButtonEvent?.Invoke();
                Globals.Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent($"Activity Select Locked Play Button Open Subscription");
            }
        }


        public void SetContent(ActivityTileData data)
        {
            _data = data;
            _gameImage.sprite = data.ActivityTileImage;

            SetLockedState();
        }
        
        
        private void SetLockedState()
        {
            // Unlocked when there is no tile data, the tile is free, or the user is premium.
            _unlocked = !(bool) _data || _data.IsFreeToPlay || Globals.Singleton<GlobalBehaviour>.Instance.IAPManager.IsPremium;
            // A locked tile image is dimmed to 70% opacity.
            _gameImage.SetAlpha(_unlocked ? 1f : 0.7f);
            // An admin sees the start term and other users see the play term; a locked tile shows
            // the unlock term for everyone.
            LocalizedString playText = Global.UserSettings.LoggedInUserIsAdmin ? _startTerm : _playTerm;
            _interactText.Term = _unlocked ? playText.mTerm : _unlockTerm.mTerm;
        }
    }
}

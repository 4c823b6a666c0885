using System;
using Activity.Temple;
using AIAgent;
using General.Configuration;
using General.Extensions;
using General.Globals;
using General.Localization;
using General.Pain;
using General.PlayHistory;
using General.Save.Compatibility;
using GlobalBehaviours;
using UI.General;
using UnityEngine;
using WCF;
using WCF.Commands;
using Object = UnityEngine.Object;

namespace General.Save
{
    /// <summary>
    /// Holds the signed-in account and the user currently playing, which can differ; the playing
    /// user drives stance, side, range of motion, language and pain data.
    /// </summary>
    public class UserSettings
    {
        // User Related variables
        public event Action SwitchedPlayingUserEvent = () => {};
        public event Action PlayingUserDataChangedEvent = () => {};

        private User _playingUser = new();
        public  User PlayingUser {
            get => _playingUser;
            private set {
                if (_playingUser == value) { return; }

                // True when the old and new playing users share an ID; only when this is false are
                // the session overrides cleared.
                bool isSwitchingToDifferentUser = _playingUser != null && _playingUser.ID == value.ID;

                // Unsubscribing before reassigning keeps the handler attached to one user object
                // at a time, so a replaced user never raises change events here.
                if (_playingUser != null) {
                    _playingUser.UserInfoChangedEvent -= PlayingUserInfoChangedHandler;
                }
                
                _playingUser = value;
                _playingUser.UserInfoChangedEvent += PlayingUserInfoChangedHandler;

                if (!isSwitchingToDifferentUser) {
                    ClearSessionOverrides();
                }
            }
        }
        /// <summary>
        /// Starts as an empty User, so callers can read it before Initialize without a null check;
        /// HasValidID tells a real account apart.
        /// </summary>
        public User LoggedInUser { get; private set; } = new();

        /// <summary>
        /// Session-only override of the Playing user's saved stance for the current trial/sample run.
        /// Never persisted and cleared whenever the playing user changes (login/logout/user switch).
        /// </summary>
        public SimpleStance? ActiveStance;

        /// <summary>
        /// Session-only override of the Playing user's saved playing side for the current trial/sample run.
        /// Never persisted and cleared whenever the playing user changes (login/logout/user switch).
        /// </summary>
        public Side? ActivePlayingSide;

        /// <summary>
        /// Session-only override of the Playing user's saved RangeOfMotion for, currently, the Temple trial.
        /// Never persisted and cleared whenever the playing user changes (login/logout/user switch).
        /// </summary>
        public RangeOfMotionContainer ActiveRoM;

        /// <summary>
        /// Effective stance for the current session: the session override if present, otherwise the playing user's saved stance.
        /// </summary>
        public SimpleStance Stance => ActiveStance ?? PlayingUser.SavedStance;

        /// <summary>
        /// Effective playing side for the current session: the session override if present, otherwise the playing user's saved side.
        /// </summary>
        public Side PlayingSide => ActivePlayingSide ?? PlayingUser.SavedPlayingSide;

        /// <summary>
        /// The ROM used during Gameplay: the session override if a ROM-sliders activity (Temple) is running, otherwise the playing user's saved RangeOfMotion.
        /// </summary>
        public RangeOfMotionContainer RangeOfMotion => ActiveRoM ?? PlayingUser.SavedRoM;

        /// <summary>
        /// Resets all three session overrides, so Stance, PlayingSide and RangeOfMotion fall back
        /// to the playing user's saved values.
        /// </summary>
        public void ClearSessionOverrides() {
            ActiveStance = null;
            ActivePlayingSide = null;
            ActiveRoM = null;
        }

        /// <summary>
        /// Runs on every change to the playing user's info, so listeners and the AI hints always
        /// reflect the latest language and name.
        /// </summary>
        private void PlayingUserInfoChangedHandler() {
            PlayingUserDataChangedEvent();
            UpdateProfileAIHints();
        }

        public bool LoggedInUserIsAdmin => LoggedInUser.Type == UserType.Clinician;

        /// <summary>
        /// Compares IDs rather than references, so two separate User objects for the same account
        /// count as the same user.
        /// </summary>
        public bool PlayingUserIsLoggedInUser => LoggedInUser.ID == PlayingUser.ID;

        // Used By NPC Dialog so that we know what stage the account upgrade process is at.
        public enum UserUpgradeStatus {
            None,
            Upgraded // When the account has just been upgraded
        }

        /// <summary>
        /// Setting this always raises LoggedInUserUpgradeStatusChanged, even when the value is
        /// unchanged.
        /// </summary>
        public UserUpgradeStatus LoggedInUserUpgradeStatus
        {
            get { return _loggedInUserUpgradeStatus; }
            set {
                _loggedInUserUpgradeStatus = value;
                LoggedInUserUpgradeStatusChanged(value);
            }
        }
        private UserUpgradeStatus _loggedInUserUpgradeStatus;
        public event Action<UserUpgradeStatus> LoggedInUserUpgradeStatusChanged = (UserUpgradeStatus _) => {};

        public TimeSessionTracker TimeSessionTracker { get; set; }


        // Save Data
        private const string SettingsGroupName = "UserSettings";
        private const string LoggedInUserKey = "LoggedInUser";
        private readonly AppSettings _appSettings;

        // Account Data Syncing
        public readonly SyncedUserSaveData SyncedUserSaveData = new();
        private readonly SaveData _systemSaveDataManager = SaveData.GetSystemSaveData();

        // Pain Management
        public readonly PainManager Pain = new();


        public UserSettings(AppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        /// <summary>
        /// LoadUserData runs first so a saved login is restored; newUser is used only when nothing
        /// valid was loaded.
        /// </summary>
        public void Initialize(User newUser)
        {
            LoadUserData(); // If no data, it will just not load, and we'll set the user as null after.

            if (!LoggedInUser.HasValidID) {
                SetLoggedInAndPlayingUser(newUser);
            }

            // The local save is loaded for whichever user ended up playing, the restored one or
            // newUser.
            SyncedUserSaveData.LoadLocalUserSaveData(false, PlayingUser);
        }
        
        public void SetPlayingUserToBeSameAsLoggedInUser() => SetPlayingUser(LoggedInUser);
        
        /// <summary>
        /// The playing user is set before the logged-in user, so PlayingUserIsLoggedInUser may read
        /// false while SetPlayingUser's events fire.
        /// </summary>
        public void SetLoggedInAndPlayingUser(User newUser, bool isSignUp = false)
        {
            SetPlayingUser(newUser, isSignUp);

            SetLoggedInUser(newUser);
        }

        /// <summary>
        /// AI capabilities and pain tracking are released before the users are replaced with empty
        /// ones, so nothing is left bound to the old account.
        /// </summary>
        public void ClearLoggedInUser() {
            CleanupProfileAICapabilities();
            Pain.HandleUserChanged(null);
            LoggedInUser = new User();
            PlayingUser = new User();
        }

        /// <summary>
        /// Throws on null; every other user is accepted and saved straight away.
        /// </summary>
        public void SetLoggedInUser(User newUser)
        {
            if (newUser == null) { throw new Exception("Cannot set LoggedInUser to null"); }
            var oldUser = LoggedInUser;
            // Moves the save-on-change subscription to the new user so edits to it are written to
            // disk.
            if (newUser != oldUser){
                newUser.UserInfoChangedEvent += LoggedInUserDataChanged;
                if (oldUser != null) {
                    oldUser.UserInfoChangedEvent -= LoggedInUserDataChanged;
                }
            }
            
            // Same ID but moving from a non-clinician to a clinician type marks the account as
            // just upgraded.
            if (oldUser != null && oldUser.ID == newUser.ID) { // Check whether the same user has upgraded their account
                if (oldUser.Type != UserType.Clinician && newUser.Type == UserType.Clinician) {
                    LoggedInUserUpgradeStatus = UserUpgradeStatus.Upgraded;
                }
            }

            LoggedInUser = newUser;
            SaveLoggedInUser();
        }

        /// <summary>
        /// Throws on null; a user without a valid ID is treated as a sign-out.
        /// </summary>
        public void SetPlayingUser(User newUser, bool isSignUp = false) {
            if (newUser == null) { throw new Exception("Cannot set PlayingUser to null"); }
            
            User oldUser = PlayingUser;
            // Only a change of ID counts as a switch; passing a fresh object for the same account
            // just refreshes data.
            bool isSwitchingToDifferentUser = !(newUser.ID == oldUser.ID);
            // A switch closes the current time session and starts a new session ID, so play time
            // is not credited to the wrong user.
            if (isSwitchingToDifferentUser) {
                if (TimeSessionTracker != null) {
                    TimeSessionTracker.FinishAndSendSession();
                }

                _appSettings.GenerateNewSessionID();
            }

            // Apply any language change the user made while signed out before the user becomes active.
            bool didApplyPendingLanguage = newUser.HasValidID && ApplyPendingLanguageChange(newUser);

            // The pending language is applied to newUser before it becomes PlayingUser, so every
            // step below sees the updated language.
            PlayingUser = newUser;

            // With no valid ID, AI capabilities are removed and the method stops; no language,
            // sync or pain setup runs.
            if (!PlayingUser.HasValidID) {
                CleanupProfileAICapabilities();
                if (isSwitchingToDifferentUser) {
                    // This is for when the user logs out, we want to clear the tables and refresh the UI
                    SwitchedPlayingUserEvent();
                }
                return;
            }

            if (isSwitchingToDifferentUser) {
                // This is so that we can see between the tables for loggedInUser, and playingUser
                PlayHistoryManager.Instance.UserChanged();
                
                //Sync Play-info if connected to internet
                PortalService.Instance.SyncPlayData();
            }

            // The language was changed locally and has to be pushed to the server as a profile
            // edit.
            if (didApplyPendingLanguage) {
                SyncUserProfileToPortal();
            }

            new LanguageSaveData().SetLanguage(PlayingUser.Language);

            // Runs after the language is set so the synced save data belongs to the new user.
            SyncedUserSaveData.SyncSaveData(isSwitchingToDifferentUser, isSignUp, PlayingUser);

            Pain.HandleUserChanged(PlayingUser);

            if (isSwitchingToDifferentUser) {
                SwitchedPlayingUserEvent(); // This is for when the user logs in, we want to refresh the tables and refresh the UI
                
            } else {
                PlayingUserDataChangedEvent(); // This is for if we just switched the settings around, Eg. setPlayingSideToBeSameAsLoggedInUser, so that only the UI needs to be refreshed.
            }
            
            // Runs last so the AI hints read the final user data.
            SetupProfileAICapabilities();
            
        }
        
        private void LoggedInUserDataChanged()
        {
            SaveLoggedInUser();
        }

        /// <summary>
        /// A missing key or file leaves the defaults in place; any other load error deletes the
        /// whole UserSettings file so the next start does not fail the same way.
        /// </summary>
        private void LoadUserData()
        {
            // Attempt to load from save;
            // When PlayerPrefs.DeleteAll() is used, KeyNotFoundException takes priority over FileNotFoundException
            try {
                var loggedInUser = _systemSaveDataManager.Load<User>(SettingsGroupName, LoggedInUserKey);
                loggedInUser.UserInfoChangedEvent += LoggedInUserDataChanged;
                LoggedInUser = loggedInUser;
                PlayingUser = loggedInUser;
            } catch (Exception exception) {
                switch (exception) {
                    case System.Collections.Generic.KeyNotFoundException _:
                        Debug.LogWarning($"Key not Found: {LoggedInUserKey}");
                        break;
                    case System.IO.FileNotFoundException _:
                        // No file yet, 
                        Debug.Log($"No File Found: {SettingsGroupName}");
                        break;
                    default:
                        Debug.LogError(
                            $"Loading user data broke unexpectedly: {exception}. Deleting save file.");
                        _systemSaveDataManager.DeleteFileForKeyGroup(SettingsGroupName);
                        break;
                }
            }
        }

        private void SaveLoggedInUser()
        {
            _systemSaveDataManager.Save<User>(SettingsGroupName, LoggedInUserKey, LoggedInUser);
        }

        /// <summary>
        /// Returns true only the first time it is called, then records the intro as seen.
        /// Clinicians are tracked per ID in AppSettings; other users in the synced AI save. Returns
        /// false when there is no AI save.
        /// </summary>
        public bool TryClaimHomeScreenIntro()
        {
            if (LoggedInUserIsAdmin)
            {
                var clinicianId = LoggedInUser.ID;
                if (_appSettings.HasClinicianSeenHomeScreenIntro(clinicianId))
                {
                    return false;
                }
                _appSettings.MarkClinicianSawHomeScreenIntro(clinicianId);
                return true;
            }

            var aiSave = SyncedUserSaveData?.Data?.AIAgent;
            if (aiSave == null || aiSave.HasSeenHomeScreenIntro)
            {
                return false;
            }
            aiSave.HasSeenHomeScreenIntro = true;
            SyncedUserSaveData.SaveUserSaveData();
            return true;
        }

        // Per-clinician (AppSettings), survives logout/sign-up failure for SignUp's once-per-session rule.
        public bool SignUpVoiceIntroAlreadySpent => LoggedInUser != null
                                                    && LoggedInUserIsAdmin
                                                    && _appSettings.HasClinicianSeenAIIntro(LoggedInUser.ID);

        // Marks both SignUp's voice intro and the home-screen intro so it doesn't replay after sign-out/failure.
        public void MarkSignUpVoiceIntroSpent()
        {
            // Only clinician accounts are marked; for anyone else nothing is recorded.
            if (LoggedInUser == null || !LoggedInUserIsAdmin)
            {
                return;
            }
            _appSettings.MarkClinicianSawAIIntro(LoggedInUser.ID);
            _appSettings.MarkClinicianSawHomeScreenIntro(LoggedInUser.ID);
        }
        
        public void ResumeSavedSession() => Pain.HandleUserChanged(PlayingUser);

        public bool CameraBasicsPending
        {
            get => SyncedUserSaveData?.Data?.UserAppState?.CameraBasicsPending ?? false;
            set
            {
                var appState = SyncedUserSaveData?.Data?.UserAppState;
                // A write is skipped when the value is unchanged or there is no save data yet, so
                // the save file is not rewritten for nothing.
                if (appState == null || appState.CameraBasicsPending == value) { return; }
                appState.CameraBasicsPending = value;
                SyncedUserSaveData.SaveUserSaveData();
            }
        }


        public bool HasSeenVoiceIntroPopup
        {
            get => SyncedUserSaveData?.Data?.AIAgent?.HasSeenVoiceIntroPopup ?? false;
            set => SetAIAgentFlag(value, aiSave => aiSave.HasSeenVoiceIntroPopup, (aiSave, v) => aiSave.HasSeenVoiceIntroPopup = v);
        }

        public bool HasSeenPrivacyPopup
        {
            get => SyncedUserSaveData?.Data?.AIAgent?.HasSeenPrivacyPopup ?? false;
            set => SetAIAgentFlag(value, aiSave => aiSave.HasSeenPrivacyPopup, (aiSave, v) => aiSave.HasSeenPrivacyPopup = v);
        }

        public bool ConversationLogConsent
        {
            get => SyncedUserSaveData?.Data?.AIAgent?.ConversationLogConsent ?? false;
            set
            {
                if (SetAIAgentFlag(value, aiSave => aiSave.ConversationLogConsent, (aiSave, v) => aiSave.ConversationLogConsent = v))
                {
                    ConversationLogConsentChanged?.Invoke();
                }
            }
        }

        public event Action ConversationLogConsentChanged;

        /// <summary>
        /// Writes the flag and saves only when it changes; returns true only then, so
        /// ConversationLogConsentChanged fires on real changes only.
        /// </summary>
        private bool SetAIAgentFlag(bool value, Func<UserSaveData.AIAgentSaveData, bool> get, Action<UserSaveData.AIAgentSaveData, bool> set)
        {
            var aiSave = SyncedUserSaveData?.Data?.AIAgent;
            if (aiSave == null || get(aiSave) == value) { return false; }
            set(aiSave, value);
            SyncedUserSaveData.SaveUserSaveData();
            return true;
        }


        /// <summary>
        /// Clinicians must always log in; others skip it only with a valid token, no pending
        /// update, an enabled account and accepted terms.
        /// </summary>
        public bool MaySkipLogin()
        {
            return Singleton<AppSettings>.Instance.HasValidApiToken &&
                   !Singleton<AppSettings>.Instance.NewVersionAvailable &&
                   !Singleton<AppSettings>.Instance.UserDisabled &&
                   LoggedInUser.AgreedToTermsOfService &&
                   LoggedInUser.Type != UserType.Clinician;
        }

        public bool HasDiscountedPricing() {
            return PlayingUser.HasDiscountPromoCode || HasActivePromoPeriod();
        }

        /// <summary>
        /// Indicates whether the current user has an active promotional period.
        /// </summary>
        /// <returns>
        /// True if the user currently has an active promotional period, otherwise false.
        /// </returns>
        public bool HasActivePromoPeriod() {
            // Both an active promo period and an active trial subscription are required.
            return SyncedUserSaveData.Data.PromoPeriod.CurrentPeriod != InAppPurchase.PromoPeriod.Period.None &&
                   Singleton<GlobalBehaviour>.Instance.IAPManager.SubscriptionDetails.IsActiveTrial;
        }

        // Track AI functionality capabilities dynamically
        private AIAgent.AIAgentCapability _aiLanguageCapability;
        private AIAgent.AIAgentCapability _aiFirstNameCapability;

        /// <summary>
        /// Sets up AI capabilities for the current playing user's profile if they don't already exist.
        /// </summary>
        public void SetupProfileAICapabilities()
        {
            // Without an AI agent manager, no capabilities are added and the existing fields are
            // left as they are.
            if (!AIAgentManager.Instance)
            {
                return;
            }

            // Add AI functionality for language selection if not already present
            if (_aiLanguageCapability == null)
            {
                _aiLanguageCapability = AIAgentManager.Instance.AddAIFunctionality(
                    actionKey: "change_language",
                    aiHint: "",
                    callback: (string value) => 
                    {
                        // Parsing ignores case; an unknown language name is dropped with no change
                        // and no notification.
                        if (Enum.TryParse<Language>(value, true, out Language language))
                        {
                            ChangePlayingUserLanguage(language);
                            ProfileChangeNotificationQueue.Enqueue("Notifications/LanguageChanged");
                        }
                    }
                );
            }

            if (_aiLanguageCapability != null)
            {
                _aiLanguageCapability.HideWhenPopupOpen = true;
            }

            // Add AI functionality for first name change if not already present
            if (_aiFirstNameCapability == null)
            {
                _aiFirstNameCapability = AIAgentManager.Instance.AddAIFunctionality(
                    actionKey: "change_name",
                    aiHint: "",
                    callback: (string value) => 
                    {
                        // Blank names are ignored; valid names are trimmed before being saved and
                        // synced.
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            PlayingUser.FirstName = value.Trim();
                            SyncUserProfileToPortal();
                            ProfileChangeNotificationQueue.Enqueue("Notifications/NameChanged");
                        }
                    }
                );
            }

            if (_aiFirstNameCapability != null)
            {
                _aiFirstNameCapability.HideWhenPopupOpen = true;
            }
            
            // Update the hints to reflect current user data
            UpdateProfileAIHints();
        }

        /// <summary>
        /// Updates the AI hints for profile-related capabilities based on the current playing user's data.
        /// </summary>
        public void UpdateProfileAIHints()
        {
            if (_aiLanguageCapability != null)
            {
                var currentLanguage = PlayingUser.Language;
                _aiLanguageCapability.AIHint = $"Current: {currentLanguage}";
            }

            if (_aiFirstNameCapability != null)
            {
                var currentName = PlayingUser.FirstName;
                _aiFirstNameCapability.AIHint = $"Current: {currentName}";
            }
        }

        /// <summary>
        /// Removes the profile-related AI functionalities when no user is logged in.
        /// </summary>
        public void CleanupProfileAICapabilities()
        {
            // If the manager is gone, the fields keep their old capabilities and nothing is
            // removed.
            if (!AIAgentManager.Instance)
            {
                return;
            }

            if (_aiLanguageCapability != null)
            {
                AIAgentManager.Instance.RemoveAIFunctionality(_aiLanguageCapability);
                _aiLanguageCapability = null;
            }

            if (_aiFirstNameCapability != null)
            {
                AIAgentManager.Instance.RemoveAIFunctionality(_aiFirstNameCapability);
                _aiFirstNameCapability = null;
            }
        }

        /// <summary>
        /// Changes the playing user's language preference and persists the change remotely.
        /// </summary>
        /// <param name="language">The language to set.</param>
        public void ChangePlayingUserLanguage(Language language)
        {
            // The device language is always updated, even with no signed-in user; the user profile
            // is only changed when the ID is valid.
            var languageSaveData = new LanguageSaveData();
            languageSaveData.SetLanguage(language);

            if (!PlayingUser.HasValidID)
            {
                return;
            }

            PlayingUser.Language = language;

            // While signed in, the language is saved server-side and the pending save (set while signed out) is no longer needed.
            if (Singleton<AppSettings>.Instance.HasValidApiToken)
            {
                languageSaveData.ClearPendingUserLanguage();
            }
            else
            {
                // Not signed in now; the language only exists locally until the user signs in again,
                // at which point SetPlayingUser applies and syncs it.
                languageSaveData.SavePendingUserLanguage(PlayingUser.ID, language);
            }
            
            SyncUserProfileToPortal();
        }

        /// <summary>
        /// Applies a language the user selected while signed out (e.g. via AI) to their user data,
        /// so it is synced to the server on the next save/login.
        /// </summary>
        private static bool ApplyPendingLanguageChange(User user)
        {
            var languageSaveData = new LanguageSaveData();
            // If no pending language matches this user's ID, any pending entry is cleared, so
            // another user's choice is never applied later.
            if (!languageSaveData.TryGetPendingUserLanguage(user.ID, out var language))
            {
                languageSaveData.ClearPendingUserLanguage();
                return false;
            }

            user.Language = language;

            // Without a valid token the pending language stays saved until the next sign-in.
            if (!Singleton<AppSettings>.Instance.HasValidApiToken)
            {
                return false;
            }

            // Saved server-side during login. Clear the pending save
            languageSaveData.ClearPendingUserLanguage();
            return true;
        }

        /// <summary>
        /// The hints always update; the server edit only happens while the API token is valid.
        /// </summary>
        private void SyncUserProfileToPortal()
        {
            UpdateProfileAIHints();

            // Save changes to server if logged in
            if (Singleton<AppSettings>.Instance.HasValidApiToken) {
                var editUserParams = new EditUserParams(PlayingUser);  
                PortalService.Instance.EditUser(editUserParams, forUserId: PlayingUser.ID);
            }
        }
    }
}

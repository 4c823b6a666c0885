using System;
using System.Collections.Generic;
using static BrowserApp.BrowserAppCommunicator;
using Branding;
using General.Configuration;
using General.Debugging;
using General.Encryption;
using General.Encryption.IEncryptionHelper;
using General.Globals;
using General.Localization;
using General.Save;
using General.Utilities;
using GlobalBehaviours;
using InAppPurchase;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;


namespace General
{
    public class AppSettings : Singleton<AppSettings>
    {
        private const string SettingsGroupName = "AppSettings";
        private const string CurrentUsernameKey = "CurrentUsername";
        private const string CurrentUsernameEncryptedKey = "CurrentUsernameEncrypted";
        private const string LoginModeKey = "LoginModeKey";
        private const string ApiTokenKey_Deprecated = "ApiToken";
        private const string ApiTokenEncryptedKey = "ApiTokenEncrypted";
        private const string ApiTokenExpiryKey = "ApiTokenExpiry";
        private const string SubscriptionDetailsKey = "SubscriptionDetails";
        private const string CurrentUserFullNameKey = "CurrentUserFullName";
        private const string CurrentUserFullNameEncryptedKey = "CurrentUserFullNameEncrypted";
        private const string SavedUsersEncryptedKey = "SavedUsersEncrypted";
        private const string UserDisabledKey = "UserDisabled";
        private const string SelectedWebcamKey = "SelectedWebcam";
        private const string SelectedMicrophoneKey = "SelectedMicrophone";
        private const string MicrophoneEverWorkedKey = "MicrophoneEverWorked";
        private const string MicrophoneAccessRequestedKey = "MicrophoneAccessRequested";
        private const string MirrorInputKey = "MirrorInput";
        private const string WakeWordEnabledKey = "WakeWordEnabled";
        private const string ReviewRequestsKey = "ReviewRequests";
        private const string CliniciansSawHomeScreenIntroKey = "CliniciansSawHomeScreenIntro";
        private const string CliniciansSawAIIntroKey = "CliniciansSawAIIntro";
        private const string HomeStoryDaysKey = "HomeStoryDays";

        private readonly SaveData _saveData = SaveData.GetSystemSaveData();

        private static readonly IEncryptionHelper EncryptionHelper;
        
        public static string SessionId { get; private set; }

        #region general fields
        public static string VersionForPortal
        {
            get
            {
                if (ApplicationValvotix.IsWindows)
                    return StartupArgsParser.ProductVersion;

                return DebugUtils.AppVersion;
            }
        }

        public static string SubscriptionTermsOfServiceUrl
        {
            get
            {
                if (ApplicationValvotix.IsApple)
                {
                    return "https://www.apple.com/legal/internet-services/itunes/dev/stdeula/";
                }

                if (LanguageSaveData.CurrentLanguage == Language.French)
                {
                    return "https://files.product.example/docs/Agreement_and_Terms_of_Service_Fr.pdf";
                }

                return "https://files.product.example/docs/Agreement_and_Terms_of_Service.pdf";
            }
        }

        public UserSettings UserSettings { get; private set; }

        DateTime _apiTokenExpiry = DateTime.MinValue;
        string _currentUsername = string.Empty;
        string _apiToken;
        SubscriptionDetails _subscriptionDetails;
        bool _newVersionAvailable;
        bool _userDisabled;
        LoginMode _loginMode;
        List<string> _savedUsers;
        string _selectedWebcam;
        string _selectedMicrophone;
        bool _microphoneEverWorked;
        bool _microphoneAccessRequested;
        bool _mirrorInput;
        bool _wakeWordEnabled;

        /// <summary>
        /// Sample timestamps (UTC) of in-app review requests, for throttling. Appended on each request.
        /// </summary>
        List<DateTime> _reviewRequests = new List<DateTime>();

        /// <summary>Clinician IDs that have already seen the home-screen progress-chart intro.</summary>
        List<int> _cliniciansSawHomeScreenIntro = new List<int>();

        /// <summary>Clinician IDs that have already seen the AI (NOVI) introduction.</summary>
        List<int> _cliniciansSawAIIntro = new List<int>();

        /// <summary>
        /// Which program key (User.LinkedToPlayingUser) each carousel-day story was last shown for
        /// (UTC date), so day-complete stories are throttled to once per program per 24 hours.
        /// </summary>
        Dictionary<string, DateTime> _homeStoryDays = new Dictionary<string, DateTime>();

        public Action<bool> VersionAvailabilityChangedEvent = _ => { };

        public event Action OnSubscriptionDetailsChange;

        public Action<bool> UserDisabledStatusChangedEvent = _ => { };

        #endregion general fields

        #region properties

        public string CurrentUsername
        {
            get => _currentUsername;
            set
            {
                _currentUsername = value;

                // Encrypt username and save it, we do not use the field '_currentUsername' directly
                // because it is used for caching.
                try
                {
                    string encryptedUsername = !string.IsNullOrEmpty(value)
                        ? EncryptionHelper.Encrypt(value)
                        : string.Empty;
                    // Only the encrypted form is written; an empty or null name is stored as an
                    // empty string without encrypting.
                    _saveData.Save(SettingsGroupName, CurrentUsernameEncryptedKey, encryptedUsername);
                }
                catch (Exception ex)
                {
                    // On failure the in-memory value is already set, so this session keeps the new
                    // name even though it was not persisted.
                    Debug.LogError($"Failed to encrypt or save username: {ex}");
                }
            }
        }

        public LoginMode LoginMode
        {
            get => _loginMode;
            set
            {
                _loginMode = value;
                
                _saveData.Save(SettingsGroupName, LoginModeKey, value);
            }
        }

        public bool HasValidApiToken => !string.IsNullOrEmpty(_apiToken) && DateTime.UtcNow < ApiTokenExpiry;

        /// <summary>
        /// Called when the portal rejects a token with a 401 TokenExpiredFault - the *server's* keys
        /// are the authority here, so the token is unusable regardless of what the local expiry
        /// clock says. Expires it locally (so HasValidApiToken fails and Ping falls through to the
        /// re-login path) without touching the token itself _ <paramref name="tokenUsed"/> guards
        /// against wiping a freshly-acquired token when a burst of in-flight calls all 401 at once
        /// (the first one's re-login replaces the credentials before the rest are handled).
        /// </summary>
        public void HandleServerTokenExpired(string tokenUsed)
        {
            // Ignores stale 401s: only the token currently held and still valid locally is
            // expired.
            if (string.IsNullOrEmpty(tokenUsed) || tokenUsed != ApiToken || !HasValidApiToken)
                return;

            Debug.LogWarning($"[AppSettings] Portal rejected the API token as expired (local expiry was {ApiTokenExpiry:u}); treating it as expired until the next login.");
            // Moving expiry to now makes HasValidApiToken false while keeping the token string for
            // comparison.
            ApiTokenExpiry = DateTime.UtcNow;
        }

        public string ApiToken
        {
            get => _apiToken;
            set
            {
                _apiToken = value;
            
                // Encrypt token and save it, we do not use the field '_apiToken' directly
                // because it is used for caching.
                try
                {
                    string encryptedToken = !string.IsNullOrEmpty(value)
                        ? EncryptionHelper.Encrypt(value)
                        : string.Empty;
                    _saveData.Save(SettingsGroupName, ApiTokenEncryptedKey, encryptedToken);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Failed to encrypt or save ApiToken: {ex}");
                }
            }
        }

        public SubscriptionDetails SubscriptionDetails
        {
            get => _subscriptionDetails;
            set
            {
                // Equal details are skipped, so listeners fire only on a real change; a first
                // assignment while null always fires and saves, even with null.
                if (_subscriptionDetails != null && _subscriptionDetails.Equals(value))
                {
                    return;
                }
                
                _subscriptionDetails = value;
                
                // Listeners run before the save, so a listener that throws stops the value being
                // persisted.
                OnSubscriptionDetailsChange?.Invoke();
                
                _saveData.Save(SettingsGroupName, SubscriptionDetailsKey, value);
            }
        }

        public DateTime ApiTokenExpiry
        {
            get => _apiTokenExpiry;
            set
            {
                _apiTokenExpiry = value;
                _saveData.Save(SettingsGroupName, ApiTokenExpiryKey, value);
            }
        }

        public List<string> SavedUsersEncrypted
        {
            get => _savedUsers;
            set
            {
                _savedUsers = value;
                _saveData.Save(SettingsGroupName, SavedUsersEncryptedKey, value);
            }
        }

        public bool NewVersionAvailable
        {
            get => _newVersionAvailable;
            set
            {
                _newVersionAvailable = value;
                // Not persisted; this flag is rebuilt from each ping response.
                VersionAvailabilityChangedEvent.Invoke(value);
            }
        }
        
        public bool UserDisabled
        {
            get => _userDisabled;
            set
            {
                _userDisabled = value;
                
                if(_userDisabled) Debug.Log("Setting User Disabled State: " + value);

                UserDisabledStatusChangedEvent.Invoke(_userDisabled);
                _saveData.Save(SettingsGroupName, UserDisabledKey, value);
            }
        }

        public string SelectedWebcam
        {
            get => _selectedWebcam;
            set
            {
                _selectedWebcam = value;
                _saveData.Save(SettingsGroupName, SelectedWebcamKey, value);
            }
        }

        public string SelectedMicrophone
        {
            get => _selectedMicrophone;
            set
            {
                _selectedMicrophone = value;
                _saveData.Save(SettingsGroupName, SelectedMicrophoneKey, value);
            }
        }

        public bool HasMicrophoneEverWorked
        {
            get => _microphoneEverWorked;
            set
            {
                _microphoneEverWorked = value;
                _saveData.Save(SettingsGroupName, MicrophoneEverWorkedKey, value);
            }
        }

        /// <summary>
        /// Whether microphone access has been requested at some point. This remains true if the request
        /// is denied and therefore we won't request again after denial.
        /// </summary>
        public bool MicrophoneAccessRequested
        {
            get => _microphoneAccessRequested;
            set
            {
                // Only a change is saved; once true it stays true so a denied request is not
                // repeated.
                if (_microphoneAccessRequested == value)
                {
                    return;
                }
                _microphoneAccessRequested = value;
                _saveData.Save(SettingsGroupName, MicrophoneAccessRequestedKey, value);
            }
        }

        public bool MirrorInput
        {
            get => _mirrorInput;
            set
            {
                _mirrorInput = value;
                _saveData.Save(SettingsGroupName, MirrorInputKey, value);
            }
        }

        /// <summary>
        /// Controls whether the assistant reacts to the trigger word (e.g. "Hey NOVI") for hands-free
        /// activation. The push-to-talk trigger still works when this is off.
        /// </summary>
        public bool WakeWordEnabled
        {
            get => _wakeWordEnabled;
            set
            {
                if (_wakeWordEnabled == value)
                {
                    return;
                }

                _wakeWordEnabled = value;
                _saveData.Save(SettingsGroupName, WakeWordEnabledKey, value);
            }
        }

        /// <summary>
        /// Sample timestamps (UTC) of in-app review requests, used to rate-limit how often the OS review
        /// prompt is requested. Persisted as a list; the service prunes entries outside its rolling window.
        /// </summary>
        public List<DateTime> ReviewRequests
        {
            get => _reviewRequests;
            set
            {
                _reviewRequests = value;
                _saveData.Save(SettingsGroupName, ReviewRequestsKey, value);
            }
        }

        /// <summary>Whether the given clinician has seen the home-screen progress-chart intro before.</summary>
        public bool HasClinicianSeenHomeScreenIntro(int clinicianId)
        {
            return _cliniciansSawHomeScreenIntro.Contains(clinicianId);
        }

        /// <summary>Records that the clinician has now seen the home-screen progress-chart intro.</summary>
        public void MarkClinicianSawHomeScreenIntro(int clinicianId)
        {
            // -1 is never recorded, so a missing clinician ID cannot mark the intro as seen.
            if (clinicianId == -1
                || _cliniciansSawHomeScreenIntro.Contains(clinicianId))
            {
                return;
            }

            _cliniciansSawHomeScreenIntro.Add(clinicianId);
            _saveData.Save(SettingsGroupName, CliniciansSawHomeScreenIntroKey, _cliniciansSawHomeScreenIntro);
        }

        /// <summary>Whether the given clinician has seen the AI introduction before.</summary>
        public bool HasClinicianSeenAIIntro(int clinicianId)
        {
            return _cliniciansSawAIIntro.Contains(clinicianId);
        }

        /// <summary>Records that the clinician has now seen the AI introduction.</summary>
        public void MarkClinicianSawAIIntro(int clinicianId)
        {
            if (clinicianId == -1
                || _cliniciansSawAIIntro.Contains(clinicianId))
            {
                return;
            }

            _cliniciansSawAIIntro.Add(clinicianId);
            _saveData.Save(SettingsGroupName, CliniciansSawAIIntroKey, _cliniciansSawAIIntro);
        }

        /// <summary>
        /// Program key -> UTC date its day-complete story was last shown. Used to throttle the
        /// carousel's day-finished stories to once per program per 24 hours. Persisted as a JSON map.
        /// </summary>
        public Dictionary<string, DateTime> HomeStoryDays
        {
            get => _homeStoryDays;
            set
            {
                // Null becomes an empty map, so the getter never returns null after a set.
                _homeStoryDays = value ?? new Dictionary<string, DateTime>();
                _saveData.Save(SettingsGroupName, HomeStoryDaysKey, _homeStoryDays);
            }
        }

        #endregion properties

        static AppSettings()
        {
            // The static constructor runs before any instance, so the encryption helper exists
            // before Awake loads encrypted values.
            EncryptionHelper = EncryptionHelperFactory.CreateEncryptionHelper();
            SessionId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Call before each new login - stamps a fresh GUID so server logs can tie together every
        /// request made during that login's lifecycle.
        /// </summary>
        public void GenerateNewSessionID()
        {
            SessionId = Guid.NewGuid().ToString();
        }

        protected override void Awake()
        {
            LoadUserData();
            LoadGlobalData();
            InitializeUserSettings();
        }

        void LoadUserData()
        {
            // For this brand no user credentials, token, subscription or disabled flag are loaded;
            // they keep their defaults.
            if (DebugUtils.Brand == Brand.BraleRix) return;

            var unencryptedCurrentUsername = _saveData.Load<string>(SettingsGroupName, CurrentUsernameKey, null);
            var encryptedCurrentUsername =
                _saveData.Load<string>(SettingsGroupName, CurrentUsernameEncryptedKey, null);
            
            // Migration: a plain name with no encrypted copy is re-saved encrypted via the setter,
            // then the plain key is removed.
            if(string.IsNullOrEmpty(encryptedCurrentUsername) && !string.IsNullOrEmpty(unencryptedCurrentUsername))
            {
                // Encrypt and set username
                CurrentUsername = unencryptedCurrentUsername;
                
                // Delete unencrypted username key
                _saveData.DeleteKey(SettingsGroupName, CurrentUsernameKey);
            }
            else if(!string.IsNullOrEmpty(encryptedCurrentUsername))
            {
                // Decrypt and set username
                _currentUsername = EncryptionHelper.Decrypt(_saveData.Load<string>(SettingsGroupName, CurrentUsernameEncryptedKey, null));
            }
            
            // The token is loaded before its expiry, so HasValidApiToken reflects both only after
            // this method ends.
            LoadApiToken();
            _apiTokenExpiry = _saveData.Load(SettingsGroupName, ApiTokenExpiryKey, DateTime.MinValue);
            _subscriptionDetails = _saveData.Load<SubscriptionDetails>(SettingsGroupName, SubscriptionDetailsKey, null);
            _userDisabled = _saveData.Load(SettingsGroupName, UserDisabledKey, false);
        }

        void LoadGlobalData()
        {
            _loginMode = _saveData.Load(SettingsGroupName, LoginModeKey, LoginMode.EmailUsernamePassword);
            _savedUsers = _saveData.Load<List<string>>(SettingsGroupName, SavedUsersEncryptedKey, null);
            _selectedWebcam = _saveData.Load<string>(SettingsGroupName, SelectedWebcamKey, null);
            _selectedMicrophone = _saveData.Load<string>(SettingsGroupName, SelectedMicrophoneKey, null);
            _microphoneEverWorked = _saveData.Load(SettingsGroupName, MicrophoneEverWorkedKey, false);
            _microphoneAccessRequested = _saveData.Load(SettingsGroupName, MicrophoneAccessRequestedKey, false);
            _mirrorInput = _saveData.Load(SettingsGroupName, MirrorInputKey, false);
            // Wake word defaults to on when nothing has been saved.
            _wakeWordEnabled = _saveData.Load(SettingsGroupName, WakeWordEnabledKey, true);
            _reviewRequests = _saveData.Load(SettingsGroupName, ReviewRequestsKey, new List<DateTime>());
            _cliniciansSawHomeScreenIntro = _saveData.Load(SettingsGroupName, CliniciansSawHomeScreenIntroKey, new List<int>());
            _cliniciansSawAIIntro = _saveData.Load(SettingsGroupName, CliniciansSawAIIntroKey, new List<int>());
            _homeStoryDays = _saveData.Load(SettingsGroupName, HomeStoryDaysKey, new Dictionary<string, DateTime>());
        }

        /// <summary>
        /// Assumes LoadUserData has already been called, and that local data has been loaded for CurrentUsername (except
        /// for RemoteCare Today which ignores this anyway)
        /// </summary>
        void InitializeUserSettings()
        {
            UserSettings = new UserSettings(this);

            var encryptedCurrentUserName = _saveData.Load<string>(SettingsGroupName, CurrentUserFullNameEncryptedKey, null);
            var unencryptedCurrentUserName =
                _saveData.Load<string>(SettingsGroupName, CurrentUserFullNameKey, null);

            string fullName = "";
            if (string.IsNullOrEmpty(encryptedCurrentUserName) && !string.IsNullOrEmpty(unencryptedCurrentUserName))
            {
                // If there is no encrypted value but there is an unencrypted value, this means that the user had 
                // an unencrypted name saving which should be deleted and this value can just be returned.
                fullName = unencryptedCurrentUserName;
                
                // Delete unencrypted value
                _saveData.DeleteKey(SettingsGroupName, CurrentUserFullNameKey);
            }
            else if (!string.IsNullOrEmpty(encryptedCurrentUserName))
            {
                // If there is an encrypted value this should be decrypted and returned 
                fullName = EncryptionHelper.Decrypt(_saveData.Load<string>(SettingsGroupName, CurrentUserFullNameEncryptedKey, null));
            }
            
            // Only the first two space-separated words are used; a single-word or empty name
            // leaves both first and last name empty, and words after the second are dropped.
            var names = fullName.Split(' ');
            var firstName = "";
            var lastName = "";
            if (names.Length > 0 && names.Length >= 2)
            {
                firstName = names[0];
                lastName = names[1];
            }

            var user = new User()
            {
                FirstName = firstName,
                LastName = lastName,
                Email = CurrentUsername
            };
                
            UserSettings.Initialize(user);
        }
        
        public void ClearLoggedInUser(bool keepCurrentUsername = false)
        {
            if (!keepCurrentUsername)
            {
                CurrentUsername = string.Empty;
                LoginMode = LoginMode.EmailUsernamePassword;
            }
            
            ApiToken = string.Empty;
            // default is DateTime.MinValue, so HasValidApiToken is false straight away.
            ApiTokenExpiry = default;
        }
        
        void LoadApiToken()
        {
            // Some older builds of the app saved the api token unencrypted, check if the encrypted
            // token exists and otherwise load the old token and then delete theh key
            if (!_saveData.KeyExists(SettingsGroupName, ApiTokenEncryptedKey))
            {
                // Setting through the property re-saves the old plain token encrypted before the
                // plain key is deleted; a missing old key yields an empty encrypted value.
                ApiToken = _saveData.Load<string>(SettingsGroupName, ApiTokenKey_Deprecated, null);
                _saveData.DeleteKey(SettingsGroupName, ApiTokenKey_Deprecated);
                return;
            }
            
            var encryptedToken = _saveData.Load<string>(SettingsGroupName, ApiTokenEncryptedKey, null);
            try
            {
                _apiToken = !string.IsNullOrEmpty(encryptedToken) ? EncryptionHelper.Decrypt(encryptedToken) : string.Empty;
            }
            catch (Exception ex)
            {
                // On decrypt failure _apiToken keeps its prior value, null at startup, so the user
                // must log in again.
                Debug.LogError($"Could not decrypt: {DebugUtils.CensorApiToken(encryptedToken)} Exception: {ex}");
            }
        }
        public void ProcessValidatedToken(WCFPingResponse response, bool isSignUp = false)
        {
            Debug.Log("ValidatedToken: " + DebugUtils.CensorApiToken(response.Token) 
                                         + " | ours: " + DebugUtils.CensorApiToken(ApiToken)
                                         + ". Expiry: " + response.TokenExpiry.ToShortDateString() + " "
                                         + response.TokenExpiry.ToShortTimeString() + " UTC");

            // Check for time discrepancy between device clock and server time
            var timeDifference = DateTime.UtcNow - response.TokenExpiry;
            bool isExpirySet = response.TokenExpiry > DateTime.MinValue;
            // Only a device clock more than an hour past the expiry triggers the warning; for
            // example an expiry 3 hours ago logs 3.0.
            bool isDeviceSignificantlyAheadOfServer = timeDifference > TimeSpan.FromHours(1);
            if (isExpirySet && isDeviceSignificantlyAheadOfServer)
            {
                Debug.LogWarning($"[AppSettings] Token expiry is {timeDifference.TotalHours:F1} hours in the past! " +
                    $"Device time may be incorrect. Expiry: {response.TokenExpiry:u}, Now: {DateTime.UtcNow:u}");
            }

            // There was a bug where if you spammed the login and so started multiple pings, you could end up here
            // multiple times, and ApiToken could differ from response.Token, so we need to be defensive against that.
            // This won't perfectly fix the user because currentUserId will be incorrect until next login/sign-up since
            // CurrentUser is set from the first time this method was called, but only the token is actually important.
            if (response.Token != ApiToken)
                return;
            
            ApiTokenExpiry = response.TokenExpiry;
            SubscriptionDetails = new SubscriptionDetails
            {
                Type = response.ActiveSubscriptionType,
                Plan = response.PaidSubscriptionPlan,
                Store = response.PaidSubscriptionStore,
                Status = response.PaidSubscriptionStatus,
                RenewalStatus = response.PaidSubscriptionRenewalStatus,
                ValidRenewal = response.PaidSubscriptionRenewal.HasValue,
                Renewal = response.PaidSubscriptionRenewal ?? default,
                ValidTrialExpiry = response.TrialExpiry.HasValue,
                TrialExpiry = response.TrialExpiry ?? default,
            };
            
            // Any status other than the two valid ones is reported as a new version being
            // available.
            NewVersionAvailable = response.ProductVersionStatus != ProductVersionStatus.Valid &&
                                  response.ProductVersionStatus != ProductVersionStatus.ValidButMoreRecentExists;
            UserDisabled = response.UserDisabled;
            
            var responsePlayingUser = GetResponsePlayingUser(response);
            // Different logged-in and playing users are set separately; with no PlayingUser the
            // IDs match and one call sets both.
            if (response.User.Id != responsePlayingUser.Id)
            {
                // This uses response.PlayingUser directly, which the branch reaches only when it
                // differs from the user, so it is not null here.
                Global.UserSettings.SetLoggedInUser(response.User.ConvertToUser());
                Global.UserSettings.SetPlayingUser(response.PlayingUser.ConvertToUser(), isSignUp);
            }
            else
            {
                Global.UserSettings.SetLoggedInAndPlayingUser(response.User.ConvertToUser(), isSignUp);
            }
        }

        public static WCFUser GetResponsePlayingUser(WCFPingResponse response)
        {
            // A response without a separate playing user means the logged-in user is also the one
            // playing.
            return response.PlayingUser ?? response.User;
        }
    }
}

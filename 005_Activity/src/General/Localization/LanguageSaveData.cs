/*
 * Stores and resolves the interface language. InitializeLocalization registers the I2Languages
 * resource asset with the localization manager, then applies the saved language, or the device
 * language when nothing is saved. GetLanguage chooses by priority: the BraleRix brand forces
 * English, a valid API token defers to the playing user's language, and otherwise the saved value
 * is used. A separate pending key group holds a language tied to one user id until it is read and
 * cleared. CurrentLanguage is static and shared by every instance, while each instance holds its
 * own save-data handle.
 */
using System.Globalization;
using General.Debugging;
using General.Globals;
using General.Save;
using OBTENEX.Portal.Lib;
using I2.Loc;
using UnityEngine;
using UnityEngine.Profiling;

namespace General.Localization
{
    public class LanguageSaveData
    {
        private const string SaveKeyGroup = "Localization/I2Languages";
        private const string LanguageKeyName = "Language";
        private static bool _isInitialized;

        private readonly SaveData _saveData = SaveData.GetSystemSaveData();
        
        public static Language CurrentLanguage { get; private set; }

        /// <summary>
        /// Builds a new CultureInfo on every read. French maps to fr-CA and every other language
        /// maps to en-US.
        /// </summary>
        public static CultureInfo CultureInfoFromLanguage
        {
            get
            {
                return CurrentLanguage switch
                {
                    Language.French => new CultureInfo("fr-CA"),
                    _ => new CultureInfo("en-US")
                };
            }
        }
        
        public static void InitializeLocalization()
        {
            // The flag is set only in SetLanguage, so once a language has been chosen explicitly
            // this call does nothing.
            if (_isInitialized)
            {
                return;
            }

            LoadLocalization();
            var langSave = new LanguageSaveData();
            var lang = langSave.GetSavedLanguage();
            // Applies the language to the I2 manager and to the static CurrentLanguage without
            // writing anything to save data.
            LocalizationManager.CurrentLanguageCode = lang.GetLanguageCode();
            CurrentLanguage = lang;
        }

        private static void LoadLocalization()
        {
            Debug.Log("Loading Localization Data from Resources");
            var localizationData = Resources.Load<LanguageSourceAsset>("I2Languages");
            // A missing asset is logged and skipped. Language selection still runs, but no terms
            // from this asset are registered.
            if (localizationData == null)
            {
                Debug.LogError("Failed to load localization data");
                return;
            }
            
            Debug.Log($"Loaded Localization Data: {localizationData.SourceData.mTerms.Count} terms");
            LocalizationManager.Sources.Add(localizationData.SourceData);
        }

        public Language GetLanguage()
        {
            if (DebugUtils.Brand == Branding.Brand.BraleRix)
            {
                return Language.English;
            }
            
            // With a valid API token, the playing user's stored language takes precedence over the
            // device-local save.
            if (AppSettings.Instance.HasValidApiToken)
            {
                return AppSettings.Instance.UserSettings.PlayingUser.Language;
            }

            return GetSavedLanguage();
        }

        private Language GetSavedLanguage()
        {
            // The device language is the default, so a first run with nothing saved follows the
            // OS. For example, a French system yields French and a German one yields English.
            return _saveData.Load(SaveKeyGroup, LanguageKeyName, GetSystemLanguage());
        }

        private const string PendingKeyGroup = "Localization/PendingUserLanguage";
        private const string PendingUserIdKey = "UserId";
        private const string PendingLanguageKey = "Language";

        /// <summary>
        /// The user id and the language share one key group, so ClearPendingUserLanguage removes
        /// both by deleting that group's file.
        /// </summary>
        public void SavePendingUserLanguage(int userId, Language language)
        {
            _saveData.Save(PendingKeyGroup, PendingUserIdKey, userId, true);
            _saveData.Save(PendingKeyGroup, LanguageKeyName, language, true);
        }

        /// <summary>
        /// Returns true only when a pending entry exists and was saved for this same user id. For
        /// example, an entry saved for user 7 makes a call with 5 return false, and language stays
        /// English.
        /// </summary>
        public bool TryGetPendingUserLanguage(int userId, out Language language)
        {
            language = Language.English;
            if (!_saveData.KeyExists(PendingKeyGroup, PendingUserIdKey))
            {
                return false;
            }

            var savedUserId = _saveData.Load(PendingKeyGroup, PendingUserIdKey, -1);
            if (savedUserId != userId)
            {
                return false;
            }

            language = _saveData.Load(PendingKeyGroup, LanguageKeyName, Language.English);
            return true;
        }

        public void ClearPendingUserLanguage()
        {
            if (_saveData.KeyExists(PendingKeyGroup, PendingUserIdKey))
            {
                _saveData.DeleteFileForKeyGroup(PendingKeyGroup);
            }
        }

        /// <summary>
        /// Setting _isInitialized stops later InitializeLocalization calls from overriding this
        /// choice. The I2 code is updated whenever it differs. The save happens only when
        /// CurrentLanguage itself changes and saveData is true, so passing the already-current
        /// language writes nothing.
        /// </summary>
        public void SetLanguage(Language language, bool saveData = true)
        {
            _isInitialized = true;
            if (LocalizationManager.CurrentLanguageCode != language.GetLanguageCode())
            {
                LocalizationManager.CurrentLanguageCode = language.GetLanguageCode();
            }

            if (CurrentLanguage != language)
            {
                CurrentLanguage = language;
                if (saveData)
                {
                    _saveData.Save(SaveKeyGroup, LanguageKeyName, language, true);
                }
            }
        }

        /// <summary>
        /// Only English and French system languages are mapped; any other device language becomes
        /// English.
        /// </summary>
        private Language GetSystemLanguage()
        {
            return Application.systemLanguage switch
            {
                SystemLanguage.English => Language.English,
                SystemLanguage.French => Language.French,
                _ => Language.English // Default to English
            };
        }
        
        /// <summary>
        /// Maps CurrentLanguage to a Culture value, defaulting to en for anything unmapped.
        /// </summary>
        public static Culture GetCulture()
        {
            return CurrentLanguage switch
            {
                Language.English => Culture.en,
                Language.French => Culture.fr,
                _ => Culture.en
            };
        }
    }
}

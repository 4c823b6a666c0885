/*
 * A form field showing a dropdown of every Language value that lets the user change the app
 * language. On enable it reads the effective language from LanguageSaveData and displays it
 * without saving; a pick in the dropdown saves it. Setting a language updates every active
 * LanguageSelect so they stay in sync. The choice is then stored on the playing user's settings
 * when that user has a valid id, or in local save data otherwise. The dropdown index is cast
 * straight to Language, so option order must match the enum's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.Debugging;
using UI.Form;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace General.Localization
{
    public class LanguageSelect : FormField
    {
        [SerializeField] private LocalizeDropdown _dropdownLocalizer;
        [SerializeField] private TMP_Dropdown _languageDropdown;

        public Language Value { get; private set; }
        
        private const string LanguageKeyFormat = "Options/Language/{0}";

        private LanguageSaveData _languageSaveData;
        
        protected override void Start()
        {
            base.Start();
            // Only user changes reach this listener. Programmatic updates go through
            // SetValueWithoutNotify, so they never loop back into saving.
            _languageDropdown.onValueChanged.AddListener(SetLanguageFromCode);
        }

        /// <summary>
        /// Hidden for the BraleRix brand, where the language is fixed to English.
        /// </summary>
        protected new void OnEnable()
        {
            if (DebugUtils.Brand == Branding.Brand.BraleRix)
            {
                gameObject.SetActive(false);
                return;
            }
            
            // The helper is created lazily here because OnEnable runs before Start.
            CheckLoadSaveData();
            // Passing false only reflects the current language in the dropdown and never writes it
            // back.
            SetLanguage(_languageSaveData.GetLanguage(), false);
        }
        
        private bool _prepared;

        /// <summary>
        /// Fills the localized dropdown terms once per component, one key per enum value in
        /// declaration order, for example Options/Language/English then Options/Language/French.
        /// </summary>
        private void PrepareLanguageOptions()
        {
            if (_prepared)
            {
                return;
            }
            _dropdownLocalizer._Terms = new List<string>();
            var languages = ((Language[])Enum.GetValues(typeof(Language)))
                .Cast<Language>();
            foreach (var language in languages)
            {
                _dropdownLocalizer._Terms.Add(GetKeyForLanguage(language));
            }
            _dropdownLocalizer.UpdateLocalizationTMPro();

            _prepared = true;
        }
        
        private void CheckLoadSaveData()
        {
            if (_languageSaveData != null)
            {
                return;
            }
            
            _languageSaveData = new LanguageSaveData();
        }

        private void SetLanguageFromCode(int languageCode)
        {
            // The dropdown index is cast straight to Language, so index and enum value must line
            // up.
            SetLanguage((Language)languageCode, true);
        }

        public void SetLanguage(Language language, bool save)
        {
            CheckLoadSaveData();
            Value = language;
            // FindObjectsByType skips inactive objects by default, so the explicit call below also
            // covers this object when it is inactive.
            foreach (var dropdownSelect in FindObjectsByType<LanguageSelect>(FindObjectsSortMode.None))
            {
                dropdownSelect.UpdateDisplayedLanguage(language);
            }
            UpdateDisplayedLanguage(language);
            
            if (!save)
            {
                return;
            }

            // A user with a valid id gets the change through their user settings. Otherwise it
            // goes to device-local storage via LanguageSaveData, which also applies the language.
            if (GlobalBehaviours.Global.HasUserSettings && GlobalBehaviours.Global.UserSettings.PlayingUser.HasValidID)
            {
                GlobalBehaviours.Global.UserSettings.ChangePlayingUserLanguage(Value);
            }
            else
            {
                _languageSaveData.SetLanguage(Value);
            }
        }
        
        public void UpdateDisplayedLanguage(Language language)
        {
            PrepareLanguageOptions();
            _languageDropdown.SetValueWithoutNotify((int)language);
        }

        private string GetKeyForLanguage(Language language)
        {
            return string.Format(LanguageKeyFormat, language);
        }
        
        /// <summary>
        /// Every selection, including the initial one, counts as valid.
        /// </summary>
        public override bool Validate()
        {
            return true;
        }
    }
}

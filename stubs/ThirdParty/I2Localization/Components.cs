// Stand-in for I2 Localization's components (I2.Loc.Localize, LocalizedString, LocalizationParamsManager,
// RegisterGlobalParameters): a Localize looks its term up, fills in the {[NAME]} parameters of the
// parameter managers on its object and the global ones, and writes the text to its object's text component.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    [System.Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        /// <summary>The term's translation.</summary>
        public override string ToString() => LocalizationManager.GetTranslation(mTerm);
    }

    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;

        /// <summary>Text put before the translation.</summary>
        public string TermPrefix { get; set; }

        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        /// <summary>The text last written, after the lookup and the parameters.</summary>
        internal string LastText { get; private set; }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary)) mTerm = primary;
            OnLocalize(true);
        }

        public void OnLocalize(bool Force = false)
        {
            if (!enabled && !Force) return;
            if (LocalizeTargets.WriteAudio(this)) return;
            var text = LocalizationManager.GetTranslation(mTerm);
            if (text == null) return;
            foreach (var manager in GetComponents<LocalizationParamsManager>())
            {
                text = manager.Apply(text);
            }
            LastText = TermPrefix + LocalizationManager.ApplyGlobalParameters(text);
            LocalizeTargets.Write(this, LastText);
        }

        protected virtual void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalizeEvent;
            OnLocalize();
        }

        protected virtual void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalizeEvent;
        }

        private void OnLocalizeEvent() => OnLocalize();
    }

    public class LocalizationParamsManager : MonoBehaviour
    {
        private struct ParamValue
        {
            public string Name;
            public string Value;
        }

        private readonly List<ParamValue> _Params = new List<ParamValue>();

        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            var index = _Params.FindIndex(p => p.Name == ParamName);
            var value = new ParamValue { Name = ParamName, Value = ParamValue };
            if (index >= 0) _Params[index] = value;
            else _Params.Add(value);
            if (!localize) return;
            foreach (var target in GetComponents<Localize>())
            {
                target.OnLocalize();
            }
        }

        public string GetParameterValue(string ParamName)
        {
            var index = _Params.FindIndex(p => p.Name == ParamName);
            return index >= 0 ? _Params[index].Value : null;
        }

        internal string Apply(string text) => LocalizationManager.ApplyParameters(text, GetParameterValue);
    }

    /// <summary>A parameter source for every localized text while it is enabled.</summary>
    public abstract class RegisterGlobalParameters : MonoBehaviour
    {
        public virtual void OnEnable()
        {
            if (!LocalizationManager.ParamManagers.Contains(this)) LocalizationManager.ParamManagers.Add(this);
        }

        public virtual void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }

        public virtual string GetParameterValue(string ParamName) => null;
    }

    /// <summary>Shows each of its terms, translated, as the options of the dropdown on its object, again at each
    /// language change from its start until it is destroyed.</summary>
    public class LocalizeDropdown : MonoBehaviour
    {
        public List<string> _Terms = new List<string>();

        private void Start() => LocalizationManager.OnLocalizeEvent += UpdateLocalizationTMPro;

        private void OnDestroy() => LocalizationManager.OnLocalizeEvent -= UpdateLocalizationTMPro;

        public void UpdateLocalizationTMPro()
        {
            var dropdown = GetComponent<TMPro.TMP_Dropdown>();
            if (dropdown == null) return;
            dropdown.options.Clear();
            foreach (var term in _Terms)
            {
                dropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(LocalizationManager.GetTranslation(term) ?? term));
            }
            dropdown.RefreshShownValue();
        }
    }

    /// <summary>A term table kept as an asset.</summary>
    public class LanguageSourceAsset : ScriptableObject
    {
        public LanguageSourceData SourceData = new LanguageSourceData();
    }
}

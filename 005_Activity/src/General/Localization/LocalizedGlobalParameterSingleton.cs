/*
 * Supplies global localization parameters through a singleton object. Initialize only reads
 * Instance; the singleton's Awake then makes sure a GlobalLocalizationParameters component exists
 * on the same GameObject, adding one if needed. That component answers parameter lookups,
 * resolving APP_NAME to the app name from DebugUtils.
 */
using General.Debugging;
using General.Globals;
using I2.Loc;
using UnityEngine;

namespace General.Localization
{
    public class LocalizedGlobalParamaterSingleton : Singleton<LocalizedGlobalParamaterSingleton>
    {
        private GlobalLocalizationParameters _localizationParameters;
        
        public static void Initialize()
        {
            // Reading Instance is the whole effect; the value itself is discarded.
            var _ = Instance;
        }
        
        protected override void Awake()
        {
            base.Awake();
            InitializeLocalization();
        }
        
        void InitializeLocalization()
        {
            if (_localizationParameters != null)
            {
                return;
            }
            
            _localizationParameters = gameObject.GetComponent<GlobalLocalizationParameters>();
            if (_localizationParameters == null)
            {
                _localizationParameters = gameObject.AddComponent<GlobalLocalizationParameters>();
            }
        }
    }
    
    public class GlobalLocalizationParameters : RegisterGlobalParameters
    {
        public override string GetParameterValue (string ParamName) 
        {
            // Only APP_NAME is answered; every other parameter name returns null.
            return ParamName switch
            {
                "APP_NAME" => DebugUtils.AppName,
                _ => null
            };
        }
    }
}

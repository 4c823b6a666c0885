/*
 * At scene start, forces English and saves it when the build's brand is BraleRix; for any other
 * brand it does nothing.
 */
using General.Debugging;
using UnityEngine;

namespace General.Localization
{
    public class SetStartupLanguage : MonoBehaviour
    {
        private void Start()
        {
            if (DebugUtils.Brand == Branding.Brand.BraleRix)
            {
                var save = new LanguageSaveData();
                save.SetLanguage(Language.English);
                return;
            }
        }
    }
}

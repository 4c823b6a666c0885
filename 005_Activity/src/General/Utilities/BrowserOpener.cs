/*
 * Opens a URL in the browser, joining the path onto the portal base (the QA base in the editor)
 * unless isPortalUrl is false, then minimizes the app window.
 */
using General.Debugging;
using General.Globals;
using GlobalBehaviours;
using UnityEngine;

namespace General.Utilities
{
    public static class BrowserOpener
    {
        public static void OpenUrl(string path, bool isPortalUrl = true)
        {
            Application.OpenURL(isPortalUrl
                                    ? UrlUtils.Combine(Application.isEditor ? DebugUtils.PortalQaUrl : DebugUtils.PortalUrl, path)
                                    : path);
            
            Singleton<GlobalBehaviour>.Instance.Window.MinimizeWindow();
        }
    }
}

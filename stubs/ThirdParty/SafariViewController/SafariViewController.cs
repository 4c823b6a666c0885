// Stand-in for the iOS in-app browser wrapper (SFSafariViewController) that the sign-in plugin
// ships: only the event the game listens to. No browser is shown here, so it never fires.
using System;

namespace Auth.GoogleAuth
{
    public static class SafariViewController
    {
        /// <summary>Raised when the player closes the in-app browser.</summary>
        public static event Action DidFinish { add { } remove { } }
    }
}

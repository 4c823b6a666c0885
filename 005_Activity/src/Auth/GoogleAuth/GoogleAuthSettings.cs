using UnityEngine;

namespace Auth.GoogleAuth
{
    /// <summary>
    /// The Google sign-in asset GoogleAuthController loads from the resources and hands to the
    /// sign-in client.
    /// </summary>
    [CreateAssetMenu(fileName = "GoogleAuthSettings", menuName = "Google Sign-In/GoogleAuthSettings")]
    public class GoogleAuthSettings : ScriptableObject
    {
    }
}

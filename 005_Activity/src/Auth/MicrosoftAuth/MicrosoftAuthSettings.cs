/*
 * Holds the Microsoft sign-in configuration as a Unity asset: the QA and production client IDs,
 * the scopes requested, and flags for cancellation and the web-auth session. Callers read
 * ClientId, which chooses between the two stored IDs by the current environment.
 */
using System.Collections.Generic;
using UnityEngine;
using General.Debugging;

namespace Auth.MicrosoftAuth
{
    [CreateAssetMenu(fileName = "MicrosoftAuthSettings", menuName = "Microsoft Sign-In/MicrosoftAuthSettings")]
    public class MicrosoftAuthSettings : ScriptableObject
    {
        [Header("Entra app-registration client IDs (public client, no secret)")]
        [Tooltip("QA client ID — matches Microsoft:TelmeVia:SSOClientId in the Portal appsettings.json.")]
        [SerializeField] private string ClientIdQa;
        [Tooltip("Production client ID — matches Microsoft:TelmeVia:SSOClientId in appsettings.Production.json.")]
        [SerializeField] private string ClientIdProd;

        [Header("Options")]
        public List<string> Scopes;

        [Tooltip("`MicrosoftAuth.Cancel()` must be called manually. The `User cancelled` callback will not fire automatically when the user returns to the app without completing sign-in.")]
        public bool ManualCancellation;

        [Tooltip("Use ASWebAuthenticationSession on macOS and iOS instead of the default web browser. Required for passing App Store review.")]
        public bool UseASWebAuthenticationSession;

        /// <summary>
        /// Only the Live environment gets the production ID; every other environment, QA included,
        /// resolves to ClientIdQa.
        /// </summary>
        public string ClientId => DebugUtils.Environment == DebugUtils.EnvironmentType.Live ? ClientIdProd : ClientIdQa;

        public MicrosoftAuthSettings()
        {
            // These are defaults for a new asset, and values saved in the asset replace them when
            // Unity loads it.
            Scopes = new List<string> { "openid", "email", "profile" };

            UseASWebAuthenticationSession = true;
        }
    }
}

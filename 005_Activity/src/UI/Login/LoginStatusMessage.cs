/*
 * Maps each status mode to a localization term key and assigns it to the localizer, which shows
 * the translated text. A separate call shows or hides the message object.
 */
using System;
using General;
using I2.Loc;
using UnityEngine;

namespace UI.Login
{
    /// <summary>
    /// Handles displaying different text for different connection error types.
    /// </summary>
    public class LoginStatusMessage : ValvotixMonoBehaviour
    {
        public enum Mode { ConnectionError, UserDisabled, SessionExpired, Maintenance };

        [SerializeField] private Localize _textLocalizer;

        public void SetText(Mode mode)
        {
            var term = mode switch
            {
                Mode.ConnectionError => "Login/Warnings/NoInternet",
                Mode.UserDisabled => "Login/Warnings/UserDisabled",
                Mode.SessionExpired => "Login/Warnings/SessionExpired",
                Mode.Maintenance => "Login/Warnings/Maintenance",
                _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
            };
            _textLocalizer.Term = term;
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }
}

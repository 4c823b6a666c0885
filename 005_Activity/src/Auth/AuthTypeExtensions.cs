/*
 * Maps a portal LoginMode to the matching AuthType and throws ArgumentOutOfRangeException for any
 * mode without a case, so only the four SSO modes convert.
 */
using System;
using OBTENEX.Portal.Lib;

namespace Auth
{
    public static class AuthTypeExtensions
    {
        public static AuthType ToAuthType(this LoginMode loginMode)
        {
            return loginMode switch
            {
                LoginMode.AppleSSO => AuthType.Apple,
                LoginMode.GoogleSSO => AuthType.Google,
                LoginMode.MicrosoftSSO => AuthType.Microsoft,
                LoginMode.BraleRix => AuthType.BraleRix,
                _ => throw new ArgumentOutOfRangeException(nameof(loginMode), loginMode, null)
            };
        }
    }
}

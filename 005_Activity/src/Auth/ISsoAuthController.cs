/*
 * Events an SSO sign-in controller raises: completion with status, response and request, then
 * errors and loading changes.
 */
using System;

namespace Auth
{
    public interface ISsoAuthController
    {
        event Action<WCF.Status, OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse, OBTENEX.Portal.Contract.WCFModels.WCFSSOLoginRequest> OnComplete;
        event Action<string> OnError;
        event Action<bool> OnLoading;
    }
}

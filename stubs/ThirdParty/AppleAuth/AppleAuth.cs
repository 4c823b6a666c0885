// Stand-in for the Sign in with Apple plug-in (AppleAuth and its .Enums, .Extensions, .Interfaces,
// .Native namespaces): a sign-in service that never signs in. No platform is supported, and a login
// request is answered at once with a failed error; no credential is ever produced.
using System;
using AppleAuth.Enums;
using AppleAuth.Interfaces;

namespace AppleAuth.Enums
{
    [Flags]
    public enum LoginOptions
    {
        IncludeFullName = 1,
        IncludeEmail = 2
    }

    public enum AuthorizationErrorCode
    {
        Canceled = 1001,
        Failed = 1004
    }
}

namespace AppleAuth.Interfaces
{
    public interface IAppleError
    {
        int Code { get; }
    }

    public interface ICredential
    {
        string User { get; }
    }

    public interface IPersonName
    {
        string GivenName { get; }
        string FamilyName { get; }
    }

    public interface IAppleIDCredential : ICredential
    {
        byte[] IdentityToken { get; }
        IPersonName FullName { get; }
    }

    public interface IPasswordCredential : ICredential
    {
    }

    public interface IPayloadDeserializer
    {
    }

    public interface IAppleAuthManager
    {
        void Update();

        void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);
    }
}

namespace AppleAuth.Extensions
{
    public static class AppleErrorExtensions
    {
        public static AuthorizationErrorCode GetAuthorizationErrorCode(this IAppleError error)
        {
            return (AuthorizationErrorCode)error.Code;
        }
    }
}

namespace AppleAuth.Native
{
    public class PayloadDeserializer : IPayloadDeserializer
    {
    }
}

namespace AppleAuth
{
    public struct AppleAuthLoginArgs
    {
        public readonly LoginOptions Options;
        public readonly string Nonce;

        public AppleAuthLoginArgs(LoginOptions options, string nonce = null)
        {
            Options = options;
            Nonce = nonce;
        }
    }

    public class AppleAuthManager : IAppleAuthManager
    {
        private sealed class AppleError : IAppleError
        {
            public int Code => (int)AuthorizationErrorCode.Failed;

            public override string ToString() => "Sign in with Apple is not available here.";
        }

        /// <summary>No platform here offers native Sign in with Apple.</summary>
        public static bool IsCurrentPlatformSupported => false;

        public AppleAuthManager(IPayloadDeserializer payloadDeserializer)
        {
        }

        public void Update()
        {
        }

        public void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback)
        {
            errorCallback?.Invoke(new AppleError());
        }
    }
}

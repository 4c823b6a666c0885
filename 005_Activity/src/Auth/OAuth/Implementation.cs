/*
 * Ways to run the OAuth flow: deep link, loopback, or middleware.
 */
namespace Auth.OAuth
{
    public enum Implementation
    {
        DeepLinking,
        LoopbackFlow,
        AuthorizationMiddleware
    }
}

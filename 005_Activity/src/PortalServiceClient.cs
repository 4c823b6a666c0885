/*
 * Exposes each portal service operation as an event-based call: a public ...Async method starts
 * the request, and a matching ...Completed event later delivers the response or the error. The
 * public ...Async method lazily builds three cached delegates and hands them to
 * ClientBase.InvokeAsync. The begin delegate unpacks the argument array and calls the explicit
 * interface Begin method, which forwards to the WCF channel. The end delegate packs the typed
 * response into an object array, and the completed callback wraps that array in typed event args
 * and raises the event.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading;
using OBTENEX.Portal.Contract.WCFModels;

public partial class PortalServiceClient : ClientBase<IPortalService>, IPortalService
{
    /// <summary>
    /// Explicit implementation, so it is reachable only through an IPortalService reference, as
    /// OnEndValidateToken does. EditorBrowsable Advanced keeps it out of default IntelliSense
    /// listings. It passes the IAsyncResult from the matching Begin call to the channel, which
    /// returns the WCFPingResponse or rethrows the fault the call produced.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFPingResponse IPortalService.EndValidateToken(IAsyncResult result)
    {
        return base.Channel.EndValidateToken(result);
    }

    /// <summary>
    /// Begin adapter that InvokeAsync calls with the argument array built in ValidateTokenAsync. It
    /// casts through the interface because the Begin method is implemented explicitly and is not
    /// visible on the class itself.
    /// </summary>
    private IAsyncResult OnBeginValidateToken(object[] inValues, AsyncCallback callback, object asyncState)
    {
        // The array is built in ValidateTokenAsync with exactly one element, so index 0 is the
        // request. A null request passes through the cast unchanged.
        WCFRequest request = (WCFRequest)inValues[0];
        return ((IPortalService)this).BeginValidateToken(request, callback, asyncState);
    }

    /// <summary>
    /// End adapter that InvokeAsync calls once the channel completes. The typed response is boxed
    /// into a one-element array because InvokeAsync carries results as object[]. If
    /// EndValidateToken throws, InvokeAsync records the exception as the Error of the completed
    /// args instead of results.
    /// </summary>
    private object[] OnEndValidateToken(IAsyncResult result)
    {
        WCFPingResponse retVal = ((IPortalService)this).EndValidateToken(result);
        return new object[] { retVal };
    }

    /// <summary>
    /// Runs through the SynchronizationContext captured by InvokeAsync when the call started, such
    /// as the UI thread of a desktop app, or the thread pool when there is none. Its state is the
    /// InvokeAsyncCompletedEventArgs built by ClientBase.
    /// </summary>
    private void OnValidateTokenCompleted(object state)
    {
        // With no subscriber, the response, the error and the cancellation flag are all dropped
        // without notice.
        if (ValidateTokenCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            // e.Results is null when e.Error is set. The typed event args receive the raw
            // one-element array, together with the error, the cancellation flag and the caller's
            // state, all unchanged.
            ValidateTokenCompleted(this, new ValidateTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    /// <summary>
    /// Convenience overload. The completed event will carry a null UserState, so handlers cannot
    /// tell apart overlapping ValidateToken calls started this way.
    /// </summary>
    public void ValidateTokenAsync(WCFRequest request)
    {
        ValidateTokenAsync(request, null);
    }

    /// <summary>
    /// Each delegate field is built on the first call and reused afterwards, so repeated calls
    /// create no new delegates. The method returns as soon as the call is queued, and the outcome
    /// arrives only through ValidateTokenCompleted.
    /// </summary>
    public void ValidateTokenAsync(WCFRequest request, object userState)
    {
        if (onBeginValidateTokenDelegate == null)
        {
            onBeginValidateTokenDelegate = new BeginOperationDelegate(OnBeginValidateToken);
        }
        if (onEndValidateTokenDelegate == null)
        {
            onEndValidateTokenDelegate = new EndOperationDelegate(OnEndValidateToken);
        }
        if (onValidateTokenCompletedDelegate == null)
        {
            onValidateTokenCompletedDelegate = new SendOrPostCallback(OnValidateTokenCompleted);
        }
        // Arguments are, in order: the begin delegate, its input array, the end delegate, the
        // completion callback and the caller state. InvokeAsync threads the same userState through
        // to the completed args.
        base.InvokeAsync(onBeginValidateTokenDelegate, new object[] { request }, onEndValidateTokenDelegate, onValidateTokenCompletedDelegate, userState);
    }

    /// <summary>
    /// Forwards the JSON flavour of token validation to the channel. It takes the same WCFRequest
    /// and returns the same WCFPingResponse as the ValidateToken pair, so on the client side only
    /// the channel method differs.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    IAsyncResult IPortalService.BeginJSONValidateToken(WCFRequest request, AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONValidateToken(request, callback, asyncState);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFPingResponse IPortalService.EndJSONValidateToken(IAsyncResult result)
    {
        return base.Channel.EndJSONValidateToken(result);
    }

    /// <summary>
    /// Same unpacking as OnBeginValidateToken: the array built in JSONValidateTokenAsync carries
    /// the WCFRequest at index 0.
    /// </summary>
    private IAsyncResult OnBeginJSONValidateToken(object[] inValues, AsyncCallback callback, object asyncState)
    {
        WCFRequest request = (WCFRequest)inValues[0];
        return ((IPortalService)this).BeginJSONValidateToken(request, callback, asyncState);
    }

    /// <summary>
    /// Wraps the WCFPingResponse for InvokeAsync. A fault from EndJSONValidateToken surfaces as the
    /// Error of JSONValidateTokenCompleted, not as an exception thrown to the caller.
    /// </summary>
    private object[] OnEndJSONValidateToken(IAsyncResult result)
    {
        WCFPingResponse retVal = ((IPortalService)this).EndJSONValidateToken(result);
        return new object[] { retVal };
    }

    /// <summary>
    /// State is the InvokeAsyncCompletedEventArgs from ClientBase. With no handler on
    /// JSONValidateTokenCompleted, the outcome is discarded.
    /// </summary>
    private void OnJSONValidateTokenCompleted(object state)
    {
        if (JSONValidateTokenCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            JSONValidateTokenCompleted(this, new JSONValidateTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    /// <summary>
    /// Delegates to the two-argument overload with a null userState.
    /// </summary>
    public void JSONValidateTokenAsync(WCFRequest request)
    {
        JSONValidateTokenAsync(request, null);
    }

    /// <summary>
    /// Lazily creates and caches the three JSONValidateToken delegates, then queues the call. The
    /// handler list of JSONValidateTokenCompleted is read only when the completion runs, so a
    /// handler attached after that point never sees this result.
    /// </summary>
    public void JSONValidateTokenAsync(WCFRequest request, object userState)
    {
        if (onBeginJSONValidateTokenDelegate == null)
        {
            onBeginJSONValidateTokenDelegate = new BeginOperationDelegate(OnBeginJSONValidateToken);
        }
        if (onEndJSONValidateTokenDelegate == null)
        {
            onEndJSONValidateTokenDelegate = new EndOperationDelegate(OnEndJSONValidateToken);
        }
        if (onJSONValidateTokenCompletedDelegate == null)
        {
            onJSONValidateTokenCompletedDelegate = new SendOrPostCallback(OnJSONValidateTokenCompleted);
        }
        // Until OnBeginJSONValidateToken reads it back, the single-element array is the only place
        // that holds the request.
        base.InvokeAsync(onBeginJSONValidateTokenDelegate, new object[] { request }, onEndJSONValidateTokenDelegate, onJSONValidateTokenCompletedDelegate, userState);
    }

    /// <summary>
    /// Channel forwarder for email checking. It takes a WCFCheckEmailRequest and yields a
    /// WCFCheckEmailResponse, and it is the only operation here that uses those types.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    IAsyncResult IPortalService.BeginJSONCheckEmail(WCFCheckEmailRequest request, AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONCheckEmail(request, callback, asyncState);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFCheckEmailResponse IPortalService.EndJSONCheckEmail(IAsyncResult result)
    {
        return base.Channel.EndJSONCheckEmail(result);
    }

    /// <summary>
    /// The cast relies on JSONCheckEmailAsync having placed a WCFCheckEmailRequest at index 0.
    /// </summary>
    private IAsyncResult OnBeginJSONCheckEmail(object[] inValues, AsyncCallback callback, object asyncState)
    {
        WCFCheckEmailRequest request = (WCFCheckEmailRequest)inValues[0];
        return ((IPortalService)this).BeginJSONCheckEmail(request, callback, asyncState);
    }

    private object[] OnEndJSONCheckEmail(IAsyncResult result)
    {
        WCFCheckEmailResponse retVal = ((IPortalService)this).EndJSONCheckEmail(result);
        return new object[] { retVal };
    }

    /// <summary>
    /// Raises JSONCheckEmailCompleted on the captured context. The args get e.Results, which holds
    /// the WCFCheckEmailResponse on success and is null after a fault.
    /// </summary>
    private void OnJSONCheckEmailCompleted(object state)
    {
        if (JSONCheckEmailCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            JSONCheckEmailCompleted(this, new JSONCheckEmailCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    public void JSONCheckEmailAsync(WCFCheckEmailRequest request)
    {
        JSONCheckEmailAsync(request, null);
    }

    /// <summary>
    /// Uses the same lazy caching as the other ...Async methods, but with the JSONCheckEmail
    /// adapters. Each operation keeps its own delegate fields, and crossing them would route one
    /// operation's results to another operation's event.
    /// </summary>
    public void JSONCheckEmailAsync(WCFCheckEmailRequest request, object userState)
    {
        if (onBeginJSONCheckEmailDelegate == null)
        {
            onBeginJSONCheckEmailDelegate = new BeginOperationDelegate(OnBeginJSONCheckEmail);
        }
        if (onEndJSONCheckEmailDelegate == null)
        {
            onEndJSONCheckEmailDelegate = new EndOperationDelegate(OnEndJSONCheckEmail);
        }
        if (onJSONCheckEmailCompletedDelegate == null)
        {
            onJSONCheckEmailCompletedDelegate = new SendOrPostCallback(OnJSONCheckEmailCompleted);
        }
        // userState is passed through untouched and appears as UserState on the
        // JSONCheckEmailCompleted args.
        base.InvokeAsync(onBeginJSONCheckEmailDelegate, new object[] { request }, onEndJSONCheckEmailDelegate, onJSONCheckEmailCompletedDelegate, userState);
    }

    /// <summary>
    /// Forwards the plain Login call. It shares WCFLoginRequest and WCFLoginResponse with
    /// JSONLogin, and its response type with the three SSO calls further down.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    IAsyncResult IPortalService.BeginLogin(WCFLoginRequest request, AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginLogin(request, callback, asyncState);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFLoginResponse IPortalService.EndLogin(IAsyncResult result)
    {
        return base.Channel.EndLogin(result);
    }

    /// <summary>
    /// Reads back the WCFLoginRequest that LoginAsync placed in the one-element array.
    /// </summary>
    private IAsyncResult OnBeginLogin(object[] inValues, AsyncCallback callback, object asyncState)
    {
        WCFLoginRequest request = (WCFLoginRequest)inValues[0];
        return ((IPortalService)this).BeginLogin(request, callback, asyncState);
    }

    private object[] OnEndLogin(IAsyncResult result)
    {
        WCFLoginResponse retVal = ((IPortalService)this).EndLogin(result);
        return new object[] { retVal };
    }

    private void OnLoginCompleted(object state)
    {
        if (LoginCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            LoginCompleted(this, new LoginCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    /// <summary>
    /// Starts a login with no caller state, so concurrent logins started this way cannot be matched
    /// to their completions by UserState.
    /// </summary>
    public void LoginAsync(WCFLoginRequest request)
    {
        LoginAsync(request, null);
    }

    /// <summary>
    /// The first call caches OnBeginLogin, OnEndLogin and OnLoginCompleted in their fields. Later
    /// calls reuse them and go straight to InvokeAsync.
    /// </summary>
    public void LoginAsync(WCFLoginRequest request, object userState)
    {
        if (onBeginLoginDelegate == null)
        {
            onBeginLoginDelegate = new BeginOperationDelegate(OnBeginLogin);
        }
        if (onEndLoginDelegate == null)
        {
            onEndLoginDelegate = new EndOperationDelegate(OnEndLogin);
        }
        if (onLoginCompletedDelegate == null)
        {
            onLoginCompletedDelegate = new SendOrPostCallback(OnLoginCompleted);
        }
        base.InvokeAsync(onBeginLoginDelegate, new object[] { request }, onEndLoginDelegate, onLoginCompletedDelegate, userState);
    }

    /// <summary>
    /// JSON login forwarder with the same request and response types as the Login pair; only the
    /// channel method it calls is different.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    IAsyncResult IPortalService.BeginJSONLogin(WCFLoginRequest request, AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONLogin(request, callback, asyncState);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFLoginResponse IPortalService.EndJSONLogin(IAsyncResult result)
    {
        return base.Channel.EndJSONLogin(result);
    }

    /// <summary>
    /// Begin adapter for JSONLogin; index 0 holds the request from JSONLoginAsync.
    /// </summary>
    private IAsyncResult OnBeginJSONLogin(object[] inValues, AsyncCallback callback, object asyncState)
    {
        WCFLoginRequest request = (WCFLoginRequest)inValues[0];
        return ((IPortalService)this).BeginJSONLogin(request, callback, asyncState);
    }

    private object[] OnEndJSONLogin(IAsyncResult result)
    {
        WCFLoginResponse retVal = ((IPortalService)this).EndJSONLogin(result);
        return new object[] { retVal };
    }

    private void OnJSONLoginCompleted(object state)
    {
        if (JSONLoginCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            JSONLoginCompleted(this, new JSONLoginCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    public void JSONLoginAsync(WCFLoginRequest request)
    {
        JSONLoginAsync(request, null);
    }

    /// <summary>
    /// Queues a JSON login and returns immediately. JSONLoginCompleted reports the
    /// WCFLoginResponse, or the error with null results.
    /// </summary>
    public void JSONLoginAsync(WCFLoginRequest request, object userState)
    {
        if (onBeginJSONLoginDelegate == null)
        {
            onBeginJSONLoginDelegate = new BeginOperationDelegate(OnBeginJSONLogin);
        }
        if (onEndJSONLoginDelegate == null)
        {
            onEndJSONLoginDelegate = new EndOperationDelegate(OnEndJSONLogin);
        }
        if (onJSONLoginCompletedDelegate == null)
        {
            onJSONLoginCompletedDelegate = new SendOrPostCallback(OnJSONLoginCompleted);
        }
        base.InvokeAsync(onBeginJSONLoginDelegate, new object[] { request }, onEndJSONLoginDelegate, onJSONLoginCompletedDelegate, userState);
    }

    /// <summary>
    /// SSO login forwarder. It takes a WCFSSOLoginRequest but returns the same WCFLoginResponse as
    /// Login and JSONLogin, so handlers can share response handling.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    IAsyncResult IPortalService.BeginJSONSSOLogin(WCFSSOLoginRequest request, AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONSSOLogin(request, callback, asyncState);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFLoginResponse IPortalService.EndJSONSSOLogin(IAsyncResult result)
    {
        return base.Channel.EndJSONSSOLogin(result);
    }

    /// <summary>
    /// Casts index 0 back to WCFSSOLoginRequest; the array comes from JSONSSOLoginAsync.
    /// </summary>
    private IAsyncResult OnBeginJSONSSOLogin(object[] inValues, AsyncCallback callback, object asyncState)
    {
        WCFSSOLoginRequest request = (WCFSSOLoginRequest)inValues[0];
        return ((IPortalService)this).BeginJSONSSOLogin(request, callback, asyncState);
    }

    private object[] OnEndJSONSSOLogin(IAsyncResult result)
    {
        WCFLoginResponse retVal = ((IPortalService)this).EndJSONSSOLogin(result);
        return new object[] { retVal };
    }

    private void OnJSONSSOLoginCompleted(object state)
    {
        if (JSONSSOLoginCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            JSONSSOLoginCompleted(this, new JSONSSOLoginCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    public void JSONSSOLoginAsync(WCFSSOLoginRequest request)
    {
        JSONSSOLoginAsync(request, null);
    }

    /// <summary>
    /// Caches the JSONSSOLogin delegates on first use, then hands them to InvokeAsync together with
    /// the caller's state.
    /// </summary>
    public void JSONSSOLoginAsync(WCFSSOLoginRequest request, object userState)
    {
        if (onBeginJSONSSOLoginDelegate == null)
        {
            onBeginJSONSSOLoginDelegate = new BeginOperationDelegate(OnBeginJSONSSOLogin);
        }
        if (onEndJSONSSOLoginDelegate == null)
        {
            onEndJSONSSOLoginDelegate = new EndOperationDelegate(OnEndJSONSSOLogin);
        }
        if (onJSONSSOLoginCompletedDelegate == null)
        {
            onJSONSSOLoginCompletedDelegate = new SendOrPostCallback(OnJSONSSOLoginCompleted);
        }
        base.InvokeAsync(onBeginJSONSSOLoginDelegate, new object[] { request }, onEndJSONSSOLoginDelegate, onJSONSSOLoginCompletedDelegate, userState);
    }

    /// <summary>
    /// Another operation that takes a WCFSSOLoginRequest and returns a WCFLoginResponse. "Async" is
    /// part of the operation name, and the client still wraps it in a Begin/End pair plus an
    /// ...Async method, which gives JSONGetAsyncSSOLoginAsync.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    IAsyncResult IPortalService.BeginJSONGetAsyncSSOLogin(WCFSSOLoginRequest request, AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONGetAsyncSSOLogin(request, callback, asyncState);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFLoginResponse IPortalService.EndJSONGetAsyncSSOLogin(IAsyncResult result)
    {
        return base.Channel.EndJSONGetAsyncSSOLogin(result);
    }

    private IAsyncResult OnBeginJSONGetAsyncSSOLogin(object[] inValues, AsyncCallback callback, object asyncState)
    {
        // The request sits at index 0, placed there by JSONGetAsyncSSOLoginAsync.
        WCFSSOLoginRequest request = (WCFSSOLoginRequest)inValues[0];
        return ((IPortalService)this).BeginJSONGetAsyncSSOLogin(request, callback, asyncState);
    }

    private object[] OnEndJSONGetAsyncSSOLogin(IAsyncResult result)
    {
        WCFLoginResponse retVal = ((IPortalService)this).EndJSONGetAsyncSSOLogin(result);
        return new object[] { retVal };
    }

    private void OnJSONGetAsyncSSOLoginCompleted(object state)
    {
        if (JSONGetAsyncSSOLoginCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            JSONGetAsyncSSOLoginCompleted(this, new JSONGetAsyncSSOLoginCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    public void JSONGetAsyncSSOLoginAsync(WCFSSOLoginRequest request)
    {
        JSONGetAsyncSSOLoginAsync(request, null);
    }

    /// <summary>
    /// Follows the same pattern of three lazily built delegate fields as the other SSO operations.
    /// The fields are separate, so each operation's completion reaches only its own event.
    /// </summary>
    public void JSONGetAsyncSSOLoginAsync(WCFSSOLoginRequest request, object userState)
    {
        if (onBeginJSONGetAsyncSSOLoginDelegate == null)
        {
            onBeginJSONGetAsyncSSOLoginDelegate = new BeginOperationDelegate(OnBeginJSONGetAsyncSSOLogin);
        }
        if (onEndJSONGetAsyncSSOLoginDelegate == null)
        {
            onEndJSONGetAsyncSSOLoginDelegate = new EndOperationDelegate(OnEndJSONGetAsyncSSOLogin);
        }
        if (onJSONGetAsyncSSOLoginCompletedDelegate == null)
        {
            onJSONGetAsyncSSOLoginCompletedDelegate = new SendOrPostCallback(OnJSONGetAsyncSSOLoginCompleted);
        }
        base.InvokeAsync(onBeginJSONGetAsyncSSOLoginDelegate, new object[] { request }, onEndJSONGetAsyncSSOLoginDelegate, onJSONGetAsyncSSOLoginCompletedDelegate, userState);
    }

    /// <summary>
    /// Uses the same request and response types as JSONSSOLogin and JSONGetAsyncSSOLogin, so only
    /// the channel method distinguishes the three.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    IAsyncResult IPortalService.BeginJSONGetSSOLoginByNonce(WCFSSOLoginRequest request, AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONGetSSOLoginByNonce(request, callback, asyncState);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFLoginResponse IPortalService.EndJSONGetSSOLoginByNonce(IAsyncResult result)
    {
        return base.Channel.EndJSONGetSSOLoginByNonce(result);
    }

    private IAsyncResult OnBeginJSONGetSSOLoginByNonce(object[] inValues, AsyncCallback callback, object asyncState)
    {
        WCFSSOLoginRequest request = (WCFSSOLoginRequest)inValues[0];
        return ((IPortalService)this).BeginJSONGetSSOLoginByNonce(request, callback, asyncState);
    }

    private object[] OnEndJSONGetSSOLoginByNonce(IAsyncResult result)
    {
        WCFLoginResponse retVal = ((IPortalService)this).EndJSONGetSSOLoginByNonce(result);
        return new object[] { retVal };
    }

    /// <summary>
    /// Raises JSONGetSSOLoginByNonceCompleted on the captured context; e.Cancelled and e.UserState
    /// are copied exactly as received.
    /// </summary>
    private void OnJSONGetSSOLoginByNonceCompleted(object state)
    {
        if (JSONGetSSOLoginByNonceCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            JSONGetSSOLoginByNonceCompleted(this, new JSONGetSSOLoginByNonceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    public void JSONGetSSOLoginByNonceAsync(WCFSSOLoginRequest request)
    {
        JSONGetSSOLoginByNonceAsync(request, null);
    }

    public void JSONGetSSOLoginByNonceAsync(WCFSSOLoginRequest request, object userState)
    {
        if (onBeginJSONGetSSOLoginByNonceDelegate == null)
        {
            onBeginJSONGetSSOLoginByNonceDelegate = new BeginOperationDelegate(OnBeginJSONGetSSOLoginByNonce);
        }
        if (onEndJSONGetSSOLoginByNonceDelegate == null)
        {
            onEndJSONGetSSOLoginByNonceDelegate = new EndOperationDelegate(OnEndJSONGetSSOLoginByNonce);
        }
        if (onJSONGetSSOLoginByNonceCompletedDelegate == null)
        {
            onJSONGetSSOLoginByNonceCompletedDelegate = new SendOrPostCallback(OnJSONGetSSOLoginByNonceCompleted);
        }
        base.InvokeAsync(onBeginJSONGetSSOLoginByNonceDelegate, new object[] { request }, onEndJSONGetSSOLoginByNonceDelegate, onJSONGetSSOLoginByNonceCompletedDelegate, userState);
    }

    /// <summary>
    /// Full sign-up forwarder that takes a WCFFullSignUpRequest and yields a WCFFullSignUpResponse.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    IAsyncResult IPortalService.BeginJSONFullSignUp(WCFFullSignUpRequest request, AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONFullSignUp(request, callback, asyncState);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFFullSignUpResponse IPortalService.EndJSONFullSignUp(IAsyncResult result)
    {
        return base.Channel.EndJSONFullSignUp(result);
    }

    private IAsyncResult OnBeginJSONFullSignUp(object[] inValues, AsyncCallback callback, object asyncState)
    {
        WCFFullSignUpRequest request = (WCFFullSignUpRequest)inValues[0];
        return ((IPortalService)this).BeginJSONFullSignUp(request, callback, asyncState);
    }

    /// <summary>
    /// The single WCFFullSignUpResponse becomes element 0 of the results array that reaches
    /// JSONFullSignUpCompletedEventArgs.
    /// </summary>
    private object[] OnEndJSONFullSignUp(IAsyncResult result)
    {
        WCFFullSignUpResponse retVal = ((IPortalService)this).EndJSONFullSignUp(result);
        return new object[] { retVal };
    }

    private void OnJSONFullSignUpCompleted(object state)
    {
        if (JSONFullSignUpCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            JSONFullSignUpCompleted(this, new JSONFullSignUpCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    public void JSONFullSignUpAsync(WCFFullSignUpRequest request)
    {
        JSONFullSignUpAsync(request, null);
    }

    /// <summary>
    /// Queues the sign-up. A fault from EndJSONFullSignUp is delivered through the Error of
    /// JSONFullSignUpCompleted rather than thrown here.
    /// </summary>
    public void JSONFullSignUpAsync(WCFFullSignUpRequest request, object userState)
    {
        if (onBeginJSONFullSignUpDelegate == null)
        {
            onBeginJSONFullSignUpDelegate = new BeginOperationDelegate(OnBeginJSONFullSignUp);
        }
        if (onEndJSONFullSignUpDelegate == null)
        {
            onEndJSONFullSignUpDelegate = new EndOperationDelegate(OnEndJSONFullSignUp);
        }
        if (onJSONFullSignUpCompletedDelegate == null)
        {
            onJSONFullSignUpCompletedDelegate = new SendOrPostCallback(OnJSONFullSignUpCompleted);
        }
        base.InvokeAsync(onBeginJSONFullSignUpDelegate, new object[] { request }, onEndJSONFullSignUpDelegate, onJSONFullSignUpCompletedDelegate, userState);
    }

    /// <summary>
    /// Forwards name updates: a WCFSetNameRequest goes in and a WCFSetNameResponse comes out.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    IAsyncResult IPortalService.BeginJSONSetName(WCFSetNameRequest request, AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONSetName(request, callback, asyncState);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    WCFSetNameResponse IPortalService.EndJSONSetName(IAsyncResult result)
    {
        return base.Channel.EndJSONSetName(result);
    }

    private IAsyncResult OnBeginJSONSetName(object[] inValues, AsyncCallback callback, object asyncState)
    {
        WCFSetNameRequest request = (WCFSetNameRequest)inValues[0];
        return ((IPortalService)this).BeginJSONSetName(request, callback, asyncState);
    }

    private object[] OnEndJSONSetName(IAsyncResult result)
    {
        WCFSetNameResponse retVal = ((IPortalService)this).EndJSONSetName(result);
        return new object[] { retVal };
    }

    private void OnJSONSetNameCompleted(object state)
    {
        if (JSONSetNameCompleted != null)
        {
            InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
            // e.Results holds the WCFSetNameResponse only on success. After a fault it is null and
            // e.Error carries the exception.
            JSONSetNameCompleted(this, new JSONSetNameCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }

    public void JSONSetNameAsync(WCFSetNameRequest request)
    {
        JSONSetNameAsync(request, null);
    }

    /// <summary>
    /// Follows the same recipe as every operation above. An added operation needs the same set of
    /// parts: a pair of interface forwarders, three adapters, three cached delegate fields, an
    /// event and the two ...Async overloads.
    /// </summary>
    public void JSONSetNameAsync(WCFSetNameRequest request, object userState)
    {
        if (onBeginJSONSetNameDelegate == null)
        {
            onBeginJSONSetNameDelegate = new BeginOperationDelegate(OnBeginJSONSetName);
        }
        if (onEndJSONSetNameDelegate == null)
        {
            onEndJSONSetNameDelegate = new EndOperationDelegate(OnEndJSONSetName);
        }
        if (onJSONSetNameCompletedDelegate == null)
        {
            onJSONSetNameCompletedDelegate = new SendOrPostCallback(OnJSONSetNameCompleted);
        }
        // Hands the JSONSetName adapters and the request to InvokeAsync; the method returns before
        // the service replies.
        base.InvokeAsync(onBeginJSONSetNameDelegate, new object[] { request }, onEndJSONSetNameDelegate, onJSONSetNameCompletedDelegate, userState);
    }
}

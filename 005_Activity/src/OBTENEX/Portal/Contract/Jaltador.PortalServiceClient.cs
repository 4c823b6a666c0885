/*
 * Calls portal operations through a WCF ClientBase proxy in two styles: explicit IPortalService
 * Begin/End members that pass straight to base.Channel, and event-based ...Async methods that
 * report through ...Completed events. Each ...Async call builds and caches three delegates the
 * first time it runs, then gives them to ClientBase.InvokeAsync. InvokeAsync runs the OnBegin
 * wrapper, then the OnEnd wrapper, then posts the OnCompleted wrapper through the synchronization
 * context captured for the call. OnBegin unpacks the single request, OnEnd packs the single
 * response into a one-element array, and OnCompleted turns it into typed event arguments. Warning
 * 1591, missing XML comments on public members, is off for the whole file.
 */
#pragma warning disable 1591
    

    public partial class PortalServiceClient : System.ServiceModel.ClientBase<IPortalService>, IPortalService
    {
    
    /// <summary>
    /// Last step of the event-based EnableIndependentAccessV3 call. ClientBase posts it with the
    /// InvokeAsyncCompletedEventArgs it built, so in a UI application it runs on the thread that
    /// started the call, not on a WCF I/O thread.
    /// </summary>
    private void OnJSONEnableIndependentAccessV3Completed(object state) {
        // Read the event once per check; with no subscriber the response, any error and the user
        // state of this call are simply not delivered to anyone.
        if ((this.JSONEnableIndependentAccessV3Completed != null)) {
            // The state object is always the InvokeAsyncCompletedEventArgs that InvokeAsync passes
            // to the SendOrPostCallback, so this cast cannot meet another type on this path.
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            // e.Results is the array made by the matching OnEnd wrapper, so index 0 holds the
            // service response; after a failure the exception arrives in e.Error instead of being
            // thrown here.
            this.JSONEnableIndependentAccessV3Completed(this, new JSONEnableIndependentAccessV3CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Convenience overload: passing null as the user state means two overlapping calls of this
    /// operation cannot be told apart inside the Completed handler.
    /// </summary>
    public void JSONEnableIndependentAccessV3Async(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV3 request) {
        this.JSONEnableIndependentAccessV3Async(request, null);
    }
    
    /// <summary>
    /// Starts the call and returns at once; the outcome comes only through
    /// JSONEnableIndependentAccessV3Completed, never as a return value or a thrown service fault.
    /// </summary>
    public void JSONEnableIndependentAccessV3Async(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV3 request, object userState) {
        // The three delegates are made on the first call and kept in instance fields, so repeated
        // calls reuse the same objects instead of allocating new ones each time.
        if ((this.onBeginJSONEnableIndependentAccessV3Delegate == null)) {
            this.onBeginJSONEnableIndependentAccessV3Delegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONEnableIndependentAccessV3);
        }
        if ((this.onEndJSONEnableIndependentAccessV3Delegate == null)) {
            this.onEndJSONEnableIndependentAccessV3Delegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONEnableIndependentAccessV3);
        }
        // The completion callback is a SendOrPostCallback because InvokeAsync posts it to the
        // captured synchronization context rather than calling it directly.
        if ((this.onJSONEnableIndependentAccessV3CompletedDelegate == null)) {
            this.onJSONEnableIndependentAccessV3CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONEnableIndependentAccessV3Completed);
        }
        // The request travels as element 0 of a new object array; OnBegin reads it back from that
        // exact index, so the two must stay in step if parameters are ever added.
        base.InvokeAsync(this.onBeginJSONEnableIndependentAccessV3Delegate, new object[] {
                    request}, this.onEndJSONEnableIndependentAccessV3Delegate, this.onJSONEnableIndependentAccessV3CompletedDelegate, userState);
    }
    
    /// <summary>
    /// Explicit interface member, reachable only through an IPortalService reference; the
    /// EditorBrowsable attribute keeps it out of the default IntelliSense list so callers see the
    /// event-based method first.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONDeactivateIndependentAccess(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
        // Hands the call to the channel that ClientBase opens on demand; callback and asyncState
        // pass through untouched, so the caller's callback receives the channel's IAsyncResult.
        return base.Channel.BeginJSONDeactivateIndependentAccess(request, callback, asyncState);
    }
    
    /// <summary>
    /// Must receive the IAsyncResult returned by the matching Begin call; it blocks until the reply
    /// arrives and rethrows any fault or communication exception from the call.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONDeactivateIndependentAccess(System.IAsyncResult result) {
        return base.Channel.EndJSONDeactivateIndependentAccess(result);
    }
    
    /// <summary>
    /// Adapter from the untyped BeginOperationDelegate shape to the typed Begin member; it goes
    /// through the interface cast because the Begin method is only reachable as an explicit
    /// implementation.
    /// </summary>
    private System.IAsyncResult OnBeginJSONDeactivateIndependentAccess(object[] inValues, System.AsyncCallback callback, object asyncState) {
        // Index 0 is where JSONDeactivateIndependentAccessAsync put the request; a null request
        // casts to null and is sent on to the channel as it is.
        OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONDeactivateIndependentAccess(request, callback, asyncState);
    }
    
    /// <summary>
    /// Called by ClientBase once the Begin step completes; an exception thrown here is caught by
    /// InvokeAsync and reported as the Error of the completed event.
    /// </summary>
    private object[] OnEndJSONDeactivateIndependentAccess(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONDeactivateIndependentAccess(result);
        // A one-element array because InvokeAsyncCompletedEventArgs carries results as object[];
        // the typed event arguments read the response back from it.
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Turns the posted InvokeAsyncCompletedEventArgs into
    /// JSONDeactivateIndependentAccessCompletedEventArgs, carrying the results, error, cancelled
    /// flag and user state across unchanged.
    /// </summary>
    private void OnJSONDeactivateIndependentAccessCompleted(object state) {
        if ((this.JSONDeactivateIndependentAccessCompleted != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONDeactivateIndependentAccessCompleted(this, new JSONDeactivateIndependentAccessCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Same as the two-argument overload with a null user state.
    /// </summary>
    public void JSONDeactivateIndependentAccessAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
        this.JSONDeactivateIndependentAccessAsync(request, null);
    }
    
    /// <summary>
    /// For example, JSONDeactivateIndependentAccessAsync(req, "row7") later raises the Completed
    /// event whose UserState is "row7", letting one handler match each reply to the call that
    /// caused it.
    /// </summary>
    public void JSONDeactivateIndependentAccessAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState) {
        if ((this.onBeginJSONDeactivateIndependentAccessDelegate == null)) {
            this.onBeginJSONDeactivateIndependentAccessDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONDeactivateIndependentAccess);
        }
        if ((this.onEndJSONDeactivateIndependentAccessDelegate == null)) {
            this.onEndJSONDeactivateIndependentAccessDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONDeactivateIndependentAccess);
        }
        if ((this.onJSONDeactivateIndependentAccessCompletedDelegate == null)) {
            this.onJSONDeactivateIndependentAccessCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONDeactivateIndependentAccessCompleted);
        }
        base.InvokeAsync(this.onBeginJSONDeactivateIndependentAccessDelegate, new object[] {
                    request}, this.onEndJSONDeactivateIndependentAccessDelegate, this.onJSONDeactivateIndependentAccessCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Begin half of the DeactivateAccount operation; like the other Begin members it adds no logic
    /// and relies entirely on the channel.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONDeactivateAccount(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONDeactivateAccount(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONDeactivateAccount(System.IAsyncResult result) {
        return base.Channel.EndJSONDeactivateAccount(result);
    }
    
    /// <summary>
    /// Unpacks the request from index 0 of the array built in JSONDeactivateAccountAsync and starts
    /// the typed Begin call.
    /// </summary>
    private System.IAsyncResult OnBeginJSONDeactivateAccount(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONDeactivateAccount(request, callback, asyncState);
    }
    
    /// <summary>
    /// Completes the channel call and wraps its WCFPingResponse so ClientBase can store it in the
    /// results array.
    /// </summary>
    private object[] OnEndJSONDeactivateAccount(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONDeactivateAccount(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Raised on the captured context; if no handler is attached when this runs, the outcome of the
    /// DeactivateAccount call is dropped.
    /// </summary>
    private void OnJSONDeactivateAccountCompleted(object state) {
        if ((this.JSONDeactivateAccountCompleted != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONDeactivateAccountCompleted(this, new JSONDeactivateAccountCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Starts DeactivateAccount with no user state.
    /// </summary>
    public void JSONDeactivateAccountAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
        this.JSONDeactivateAccountAsync(request, null);
    }
    
    /// <summary>
    /// The lazy delegate creation is not locked, so calls from several threads at once may each
    /// create a delegate; both point at the same method, so either one works.
    /// </summary>
    public void JSONDeactivateAccountAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState) {
        if ((this.onBeginJSONDeactivateAccountDelegate == null)) {
            this.onBeginJSONDeactivateAccountDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONDeactivateAccount);
        }
        if ((this.onEndJSONDeactivateAccountDelegate == null)) {
            this.onEndJSONDeactivateAccountDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONDeactivateAccount);
        }
        if ((this.onJSONDeactivateAccountCompletedDelegate == null)) {
            this.onJSONDeactivateAccountCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONDeactivateAccountCompleted);
        }
        // InvokeAsync returns before the service replies; the caller learns the result only
        // through JSONDeactivateAccountCompleted.
        base.InvokeAsync(this.onBeginJSONDeactivateAccountDelegate, new object[] {
                    request}, this.onEndJSONDeactivateAccountDelegate, this.onJSONDeactivateAccountCompletedDelegate, userState);
    }

    /// <summary>
    /// Begin half of ReactivateAccount, forwarded to the channel with the caller's callback and
    /// state.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONReactivateAccount(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONReactivateAccount(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONReactivateAccount(System.IAsyncResult result)
    {
        return base.Channel.EndJSONReactivateAccount(result);
    }
    
    /// <summary>
    /// Reached only through InvokeAsync, which hands it the array built in
    /// JSONReactivateAccountAsync.
    /// </summary>
    private System.IAsyncResult OnBeginJSONReactivateAccount(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONReactivateAccount(request, callback, asyncState);
    }
    
    /// <summary>
    /// The WCFPingResponse goes into slot 0, the slot the event arguments read from.
    /// </summary>
    private object[] OnEndJSONReactivateAccount(System.IAsyncResult result)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONReactivateAccount(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// The handler is checked, not the event arguments, so no arguments object is built when nobody
    /// listens.
    /// </summary>
    private void OnJSONReactivateAccountCompleted(object state)
    {
        if ((this.JSONReactivateAccountCompleted != null))
        {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONReactivateAccountCompleted(this, new JSONReactivateAccountCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Passes a null user state to the full overload.
    /// </summary>
    public void JSONReactivateAccountAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request)
    {
        this.JSONReactivateAccountAsync(request, null);
    }
    
    /// <summary>
    /// Builds the three ReactivateAccount delegates on first use and then starts the call.
    /// </summary>
    public void JSONReactivateAccountAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState)
    {
        if ((this.onBeginJSONReactivateAccountDelegate == null))
        {
            this.onBeginJSONReactivateAccountDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONReactivateAccount);
        }
        if ((this.onEndJSONReactivateAccountDelegate == null))
        {
            this.onEndJSONReactivateAccountDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONReactivateAccount);
        }
        if ((this.onJSONReactivateAccountCompletedDelegate == null))
        {
            this.onJSONReactivateAccountCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONReactivateAccountCompleted);
        }
        // The same cached delegates serve every later ReactivateAccount call on this client
        // instance.
        base.InvokeAsync(this.onBeginJSONReactivateAccountDelegate, new object[] {
                    request}, this.onEndJSONReactivateAccountDelegate, this.onJSONReactivateAccountCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Begin half of DeleteAccount; the reply type is the same WCFPingResponse used by the
    /// deactivate and reactivate operations.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONDeleteAccount(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONDeleteAccount(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONDeleteAccount(System.IAsyncResult result)
    {
        return base.Channel.EndJSONDeleteAccount(result);
    }
    
    /// <summary>
    /// Casts the first array element back to WCFRequest, the type JSONDeleteAccountAsync placed
    /// there.
    /// </summary>
    private System.IAsyncResult OnBeginJSONDeleteAccount(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONDeleteAccount(request, callback, asyncState);
    }
    
    /// <summary>
    /// Blocks only until the already-started call finishes; ClientBase calls it after the Begin
    /// step has signalled completion.
    /// </summary>
    private object[] OnEndJSONDeleteAccount(System.IAsyncResult result)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONDeleteAccount(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Copies Results, Error, Cancelled and UserState into JSONDeleteAccountCompletedEventArgs for
    /// the subscriber.
    /// </summary>
    private void OnJSONDeleteAccountCompleted(object state)
    {
        if ((this.JSONDeleteAccountCompleted != null))
        {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONDeleteAccountCompleted(this, new JSONDeleteAccountCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Starts DeleteAccount with no user state.
    /// </summary>
    public void JSONDeleteAccountAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request)
    {
        this.JSONDeleteAccountAsync(request, null);
    }
    
    /// <summary>
    /// Each operation has its own set of three cached delegates; none are shared between
    /// operations.
    /// </summary>
    public void JSONDeleteAccountAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState)
    {
        if ((this.onBeginJSONDeleteAccountDelegate == null))
        {
            this.onBeginJSONDeleteAccountDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONDeleteAccount);
        }
        if ((this.onEndJSONDeleteAccountDelegate == null))
        {
            this.onEndJSONDeleteAccountDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONDeleteAccount);
        }
        if ((this.onJSONDeleteAccountCompletedDelegate == null))
        {
            this.onJSONDeleteAccountCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONDeleteAccountCompleted);
        }
        // Element 0 of the new array is the request; OnBeginJSONDeleteAccount depends on that
        // order.
        base.InvokeAsync(this.onBeginJSONDeleteAccountDelegate, new object[] {
                    request}, this.onEndJSONDeleteAccountDelegate, this.onJSONDeleteAccountCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Begin half of EditUserV2, which takes a WCFCreateEditUserRequestV2 instead of the plain
    /// WCFRequest used by the account operations.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONEditUserV2(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request, System.AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONEditUserV2(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse IPortalService.EndJSONEditUserV2(System.IAsyncResult result)
    {
        return base.Channel.EndJSONEditUserV2(result);
    }
    
    /// <summary>
    /// Unpacks the WCFCreateEditUserRequestV2; a request of another type at index 0 would make this
    /// cast throw InvalidCastException.
    /// </summary>
    private System.IAsyncResult OnBeginJSONEditUserV2(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request = ((OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONEditUserV2(request, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the WCFCreateEditUserResponse; EditUserV2 and EditUserV3 share this response type
    /// despite different request types.
    /// </summary>
    private object[] OnEndJSONEditUserV2(System.IAsyncResult result)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse retVal = ((IPortalService)(this)).EndJSONEditUserV2(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Builds JSONEditUserV2CompletedEventArgs from the posted state when a handler is attached.
    /// </summary>
    private void OnJSONEditUserV2Completed(object state)
    {
        if ((this.JSONEditUserV2Completed != null))
        {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONEditUserV2Completed(this, new JSONEditUserV2CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Starts EditUserV2 with no user state.
    /// </summary>
    public void JSONEditUserV2Async(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request)
    {
        this.JSONEditUserV2Async(request, null);
    }
    
    /// <summary>
    /// Creates the EditUserV2 delegates on first use, then starts the call.
    /// </summary>
    public void JSONEditUserV2Async(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request, object userState)
    {
        if ((this.onBeginJSONEditUserV2Delegate == null))
        {
            this.onBeginJSONEditUserV2Delegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONEditUserV2);
        }
        if ((this.onEndJSONEditUserV2Delegate == null))
        {
            this.onEndJSONEditUserV2Delegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONEditUserV2);
        }
        if ((this.onJSONEditUserV2CompletedDelegate == null))
        {
            this.onJSONEditUserV2CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONEditUserV2Completed);
        }
        // Returns at once; the edit result arrives only through JSONEditUserV2Completed.
        base.InvokeAsync(this.onBeginJSONEditUserV2Delegate, new object[] {
                    request}, this.onEndJSONEditUserV2Delegate, this.onJSONEditUserV2CompletedDelegate, userState);
    }
    
    /// <summary>
    /// Begin half of EditUserV3, taking a WCFCreateEditUserRequestV3.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONEditUserV3(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONEditUserV3(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse IPortalService.EndJSONEditUserV3(System.IAsyncResult result)
    {
        return base.Channel.EndJSONEditUserV3(result);
    }
    
    /// <summary>
    /// Index 0 holds the WCFCreateEditUserRequestV3 placed there by JSONEditUserV3Async.
    /// </summary>
    private System.IAsyncResult OnBeginJSONEditUserV3(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request = ((OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONEditUserV3(request, callback, asyncState);
    }
    
    /// <summary>
    /// Stores the WCFCreateEditUserResponse as the single element of the results array.
    /// </summary>
    private object[] OnEndJSONEditUserV3(System.IAsyncResult result)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse retVal = ((IPortalService)(this)).EndJSONEditUserV3(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Raises JSONEditUserV3Completed on the captured context when a handler is attached.
    /// </summary>
    private void OnJSONEditUserV3Completed(object state)
    {
        if ((this.JSONEditUserV3Completed != null))
        {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONEditUserV3Completed(this, new JSONEditUserV3CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Starts EditUserV3 with no user state.
    /// </summary>
    public void JSONEditUserV3Async(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request)
    {
        this.JSONEditUserV3Async(request, null);
    }
    
    /// <summary>
    /// Its delegate fields are separate from the EditUserV2 ones, so both operations can run at
    /// once on the same client.
    /// </summary>
    public void JSONEditUserV3Async(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request, object userState)
    {
        if ((this.onBeginJSONEditUserV3Delegate == null))
        {
            this.onBeginJSONEditUserV3Delegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONEditUserV3);
        }
        if ((this.onEndJSONEditUserV3Delegate == null))
        {
            this.onEndJSONEditUserV3Delegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONEditUserV3);
        }
        if ((this.onJSONEditUserV3CompletedDelegate == null))
        {
            this.onJSONEditUserV3CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONEditUserV3Completed);
        }
        // Starts the EditUserV3 call with the cached delegates.
        base.InvokeAsync(this.onBeginJSONEditUserV3Delegate, new object[] {
                    request}, this.onEndJSONEditUserV3Delegate, this.onJSONEditUserV3CompletedDelegate, userState);
    }
    
    /// <summary>
    /// Begin half of SetAIFeaturePreference, sending a WCFSetAIFeaturePreferenceRequest.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONSetAIFeaturePreference(OBTENEX.Portal.Contract.WCFModels.WCFSetAIFeaturePreferenceRequest request, System.AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONSetAIFeaturePreference(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSetAIFeaturePreference(System.IAsyncResult result)
    {
        return base.Channel.EndJSONSetAIFeaturePreference(result);
    }
    
    /// <summary>
    /// Casts element 0 back to WCFSetAIFeaturePreferenceRequest, then starts the typed Begin call.
    /// </summary>
    private System.IAsyncResult OnBeginJSONSetAIFeaturePreference(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFSetAIFeaturePreferenceRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFSetAIFeaturePreferenceRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONSetAIFeaturePreference(request, callback, asyncState);
    }
    
    /// <summary>
    /// The reply is a WCFPingResponse, wrapped as the only element of the results array.
    /// </summary>
    private object[] OnEndJSONSetAIFeaturePreference(System.IAsyncResult result)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSetAIFeaturePreference(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Delivers the SetAIFeaturePreference outcome, including any error, to subscribers on the
    /// captured context.
    /// </summary>
    private void OnJSONSetAIFeaturePreferenceCompleted(object state)
    {
        if ((this.JSONSetAIFeaturePreferenceCompleted != null))
        {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONSetAIFeaturePreferenceCompleted(this, new JSONSetAIFeaturePreferenceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Starts SetAIFeaturePreference with no user state.
    /// </summary>
    public void JSONSetAIFeaturePreferenceAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetAIFeaturePreferenceRequest request)
    {
        this.JSONSetAIFeaturePreferenceAsync(request, null);
    }
    
    /// <summary>
    /// Creates the SetAIFeaturePreference delegates on first use and reuses them afterwards.
    /// </summary>
    public void JSONSetAIFeaturePreferenceAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetAIFeaturePreferenceRequest request, object userState)
    {
        if ((this.onBeginJSONSetAIFeaturePreferenceDelegate == null))
        {
            this.onBeginJSONSetAIFeaturePreferenceDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONSetAIFeaturePreference);
        }
        if ((this.onEndJSONSetAIFeaturePreferenceDelegate == null))
        {
            this.onEndJSONSetAIFeaturePreferenceDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONSetAIFeaturePreference);
        }
        if ((this.onJSONSetAIFeaturePreferenceCompletedDelegate == null))
        {
            this.onJSONSetAIFeaturePreferenceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSetAIFeaturePreferenceCompleted);
        }
        // The call runs in the background; this method returns before the preference is sent.
        base.InvokeAsync(this.onBeginJSONSetAIFeaturePreferenceDelegate, new object[] {
                    request}, this.onEndJSONSetAIFeaturePreferenceDelegate, this.onJSONSetAIFeaturePreferenceCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Begin half of ResendInvitation, taking a WCFResendInvitationRequest.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONResendInvitation(OBTENEX.Portal.Contract.WCFModels.WCFResendInvitationRequest request, System.AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONResendInvitation(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONResendInvitation(System.IAsyncResult result)
    {
        return base.Channel.EndJSONResendInvitation(result);
    }
    
    /// <summary>
    /// Unpacks the WCFResendInvitationRequest from the array built in JSONResendInvitationAsync.
    /// </summary>
    private System.IAsyncResult OnBeginJSONResendInvitation(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFResendInvitationRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFResendInvitationRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONResendInvitation(request, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the WCFPingResponse returned by the channel.
    /// </summary>
    private object[] OnEndJSONResendInvitation(System.IAsyncResult result)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONResendInvitation(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Raises JSONResendInvitationCompleted with the results, error, cancelled flag and user state.
    /// </summary>
    private void OnJSONResendInvitationCompleted(object state)
    {
        if ((this.JSONResendInvitationCompleted != null))
        {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONResendInvitationCompleted(this, new JSONResendInvitationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Starts ResendInvitation with no user state.
    /// </summary>
    public void JSONResendInvitationAsync(OBTENEX.Portal.Contract.WCFModels.WCFResendInvitationRequest request)
    {
        this.JSONResendInvitationAsync(request, null);
    }
    
    /// <summary>
    /// Creates the ResendInvitation delegates on first use, then starts the call.
    /// </summary>
    public void JSONResendInvitationAsync(OBTENEX.Portal.Contract.WCFModels.WCFResendInvitationRequest request, object userState)
    {
        if ((this.onBeginJSONResendInvitationDelegate == null))
        {
            this.onBeginJSONResendInvitationDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONResendInvitation);
        }
        if ((this.onEndJSONResendInvitationDelegate == null))
        {
            this.onEndJSONResendInvitationDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONResendInvitation);
        }
        if ((this.onJSONResendInvitationCompletedDelegate == null))
        {
            this.onJSONResendInvitationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONResendInvitationCompleted);
        }
        // Element 0 carries the request to OnBeginJSONResendInvitation.
        base.InvokeAsync(this.onBeginJSONResendInvitationDelegate, new object[] {
                    request}, this.onEndJSONResendInvitationDelegate, this.onJSONResendInvitationCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Begin half of CancelInvitation; unlike ResendInvitation it takes the plain WCFRequest.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONCancelInvitation(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
    {
        return base.Channel.BeginJSONCancelInvitation(request, callback, asyncState);
    }
    
    /// <summary>
    /// Must be given the IAsyncResult from BeginJSONCancelInvitation; it rethrows any fault from
    /// the call.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONCancelInvitation(System.IAsyncResult result)
    {
        return base.Channel.EndJSONCancelInvitation(result);
    }
    
    /// <summary>
    /// Casts index 0 back to WCFRequest and starts the typed Begin call.
    /// </summary>
    private System.IAsyncResult OnBeginJSONCancelInvitation(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONCancelInvitation(request, callback, asyncState);
    }
    
    /// <summary>
    /// Packs the WCFPingResponse into the one-element results array.
    /// </summary>
    private object[] OnEndJSONCancelInvitation(System.IAsyncResult result)
    {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONCancelInvitation(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Delivers the CancelInvitation outcome to subscribers; with none attached it is discarded.
    /// </summary>
    private void OnJSONCancelInvitationCompleted(object state)
    {
        if ((this.JSONCancelInvitationCompleted != null))
        {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONCancelInvitationCompleted(this, new JSONCancelInvitationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Starts CancelInvitation with a null user state through the two-argument overload.
    /// </summary>
    public void JSONCancelInvitationAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
        this.JSONCancelInvitationAsync(request, null);
    }
}


#pragma warning restore 1591

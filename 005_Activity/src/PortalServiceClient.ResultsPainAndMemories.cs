public partial class PortalServiceClient : System.ServiceModel.ClientBase<IPortalService>, IPortalService {
    
    /// <summary>
    /// Starts the set-memory call in event-based style. The begin, end and completion delegates are
    /// each created the first time they are needed and kept in fields, so later calls on the same
    /// client reuse them. ClientBase.InvokeAsync then runs begin, then end, then completion, in
    /// that order. The request goes into element 0 of the argument array, which is the slot the
    /// begin handler reads.
    /// </summary>
    public void JSONSetAIMemoryAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetAIMemoryRequest request, object userState) {
        if ((this.onBeginJSONSetAIMemoryDelegate == null)) {
            this.onBeginJSONSetAIMemoryDelegate = new BeginOperationDelegate(this.OnBeginJSONSetAIMemory);
        }
        if ((this.onEndJSONSetAIMemoryDelegate == null)) {
            this.onEndJSONSetAIMemoryDelegate = new EndOperationDelegate(this.OnEndJSONSetAIMemory);
        }
        if ((this.onJSONSetAIMemoryCompletedDelegate == null)) {
            this.onJSONSetAIMemoryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSetAIMemoryCompleted);
        }
        // InvokeAsync returns at once. The result, or any exception thrown by the end step,
        // reaches the caller only through the completion callback. That callback is posted to the
        // synchronization context that was current when the call started.
        base.InvokeAsync(this.onBeginJSONSetAIMemoryDelegate, new object[] {
                    request}, this.onEndJSONSetAIMemoryDelegate, this.onJSONSetAIMemoryCompletedDelegate, userState);
    }
    
    /// <summary>
    /// This is an explicit interface member, so it can be reached only through an IPortalService
    /// reference, and the attribute hides it from the editor's basic member list. It passes the
    /// request, callback and state straight to the channel, which starts the remote call and
    /// returns the IAsyncResult that EndJSONGetAIMemories needs later.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONGetAIMemories(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONGetAIMemories(request, callback, asyncState);
    }
    
    /// <summary>
    /// Must be given the IAsyncResult returned by the matching begin call. The channel finishes the
    /// call here, so a transport or service fault shows up as an exception thrown from this call.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryListResponse IPortalService.EndJSONGetAIMemories(System.IAsyncResult result) {
        return base.Channel.EndJSONGetAIMemories(result);
    }
    
    /// <summary>
    /// Adapter with the BeginOperationDelegate shape that InvokeAsync expects. It casts element 0
    /// of the untyped array back to WCFRequest and calls the explicit interface member. The cast to
    /// IPortalService is needed because explicit members cannot be called directly on this. Any
    /// other type in slot 0 throws InvalidCastException, while a null passes through as a null
    /// request.
    /// </summary>
    private System.IAsyncResult OnBeginJSONGetAIMemories(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONGetAIMemories(request, callback, asyncState);
    }
    
    /// <summary>
    /// Adapter with the EndOperationDelegate shape. It finishes the call and wraps the typed list
    /// response in a one-element array, which InvokeAsync passes to the completion callback as
    /// Results.
    /// </summary>
    private object[] OnEndJSONGetAIMemories(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryListResponse retVal = ((IPortalService)(this)).EndJSONGetAIMemories(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Runs as the SendOrPostCallback that InvokeAsync posts, and state is the
    /// InvokeAsyncCompletedEventArgs that ClientBase builds. If nothing has subscribed, nothing
    /// happens, so that call's result and any error are dropped without notice.
    /// </summary>
    private void OnJSONGetAIMemoriesCompleted(object state) {
        if ((this.JSONGetAIMemoriesCompleted != null)) {
            // Copies the generic results, error, cancel flag and user state into this operation's
            // own event args type, which is what JSONGetAIMemoriesCompleted handlers receive.
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.JSONGetAIMemoriesCompleted(this, new JSONGetAIMemoriesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Convenience overload that passes a null user state. Calls made this way cannot be told apart
    /// by their state in the completed handler.
    /// </summary>
    public void JSONGetAIMemoriesAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
        this.JSONGetAIMemoriesAsync(request, null);
    }
    
    /// <summary>
    /// Same lazy setup as the set-memory call: each delegate field is filled only while it is still
    /// null, so each is created once per client instance and then shared by every later call.
    /// </summary>
    public void JSONGetAIMemoriesAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState) {
        if ((this.onBeginJSONGetAIMemoriesDelegate == null)) {
            this.onBeginJSONGetAIMemoriesDelegate = new BeginOperationDelegate(this.OnBeginJSONGetAIMemories);
        }
        if ((this.onEndJSONGetAIMemoriesDelegate == null)) {
            this.onEndJSONGetAIMemoriesDelegate = new EndOperationDelegate(this.OnEndJSONGetAIMemories);
        }
        if ((this.onJSONGetAIMemoriesCompletedDelegate == null)) {
            this.onJSONGetAIMemoriesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONGetAIMemoriesCompleted);
        }
        // The array order must match what OnBeginJSONGetAIMemories reads, with index 0 holding the
        // request. Adding a parameter means changing both places together.
        base.InvokeAsync(this.onBeginJSONGetAIMemoriesDelegate, new object[] {
                    request}, this.onEndJSONGetAIMemoriesDelegate, this.onJSONGetAIMemoriesCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Forwards the time session to the channel's begin call. The remote call's WCFPingResponse is
    /// read later through EndPostTimeSession with the IAsyncResult returned here.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginPostTimeSession(OBTENEX.Portal.Contract.WCFModels.WCFTimeSession timeSession, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginPostTimeSession(timeSession, callback, asyncState);
    }
    
    /// <summary>
    /// Finishes the time-session post on the channel. It must receive the IAsyncResult from
    /// BeginPostTimeSession, and a failed call throws here instead of returning a response.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndPostTimeSession(System.IAsyncResult result) {
        return base.Channel.EndPostTimeSession(result);
    }
    
    /// <summary>
    /// Reads the time session from slot 0 of the array built by PostTimeSessionAsync. A value of
    /// another type there throws InvalidCastException before the channel is called.
    /// </summary>
    private System.IAsyncResult OnBeginPostTimeSession(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFTimeSession timeSession = ((OBTENEX.Portal.Contract.WCFModels.WCFTimeSession)(inValues[0]));
        return ((IPortalService)(this)).BeginPostTimeSession(timeSession, callback, asyncState);
    }
    
    /// <summary>
    /// The local type must match the WCFPingResponse that EndPostTimeSession declares. The
    /// one-element array becomes e.Results in OnPostTimeSessionCompleted.
    /// </summary>
    private object[] OnEndPostTimeSession(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndPostTimeSession(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Raised on the context captured when the call started. With no PostTimeSessionCompleted
    /// subscriber, the ping response and any error are discarded.
    /// </summary>
    private void OnPostTimeSessionCompleted(object state) {
        if ((this.PostTimeSessionCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            // The user state passed to PostTimeSessionAsync comes back unchanged in the new event
            // args, which lets a handler match a completion to the call that started it.
            this.PostTimeSessionCompleted(this, new PostTimeSessionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Passes a null user state, so every completion from this overload carries the same null
    /// state.
    /// </summary>
    public void PostTimeSessionAsync(OBTENEX.Portal.Contract.WCFModels.WCFTimeSession timeSession) {
        this.PostTimeSessionAsync(timeSession, null);
    }
    
    /// <summary>
    /// For example, two calls PostTimeSessionAsync(s1, "a") and PostTimeSessionAsync(s2, "b")
    /// create the three delegates on the first call only. Each call still gets its own completion,
    /// carrying "a" or "b" respectively.
    /// </summary>
    public void PostTimeSessionAsync(OBTENEX.Portal.Contract.WCFModels.WCFTimeSession timeSession, object userState) {
        if ((this.onBeginPostTimeSessionDelegate == null)) {
            this.onBeginPostTimeSessionDelegate = new BeginOperationDelegate(this.OnBeginPostTimeSession);
        }
        if ((this.onEndPostTimeSessionDelegate == null)) {
            this.onEndPostTimeSessionDelegate = new EndOperationDelegate(this.OnEndPostTimeSession);
        }
        if ((this.onPostTimeSessionCompletedDelegate == null)) {
            this.onPostTimeSessionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPostTimeSessionCompleted);
        }
        // Packs the time session as the single argument and passes the cached delegates and user
        // state to ClientBase.
        base.InvokeAsync(this.onBeginPostTimeSessionDelegate, new object[] {
                    timeSession}, this.onEndPostTimeSessionDelegate, this.onPostTimeSessionCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Takes the same WCFTimeSession type as BeginPostTimeSession but calls a separate interface
    /// operation. Its completion goes to JSONPostTimeSessionCompleted, never to
    /// PostTimeSessionCompleted.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONPostTimeSession(OBTENEX.Portal.Contract.WCFModels.WCFTimeSession request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONPostTimeSession(request, callback, asyncState);
    }
    
    /// <summary>
    /// Finishes the separate time-session operation and returns its WCFPingResponse, or throws if
    /// the remote call failed.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONPostTimeSession(System.IAsyncResult result) {
        return base.Channel.EndJSONPostTimeSession(result);
    }
    
    /// <summary>
    /// Reads slot 0 as a WCFTimeSession, which is the same cast as OnBeginPostTimeSession. It then
    /// routes to the separate begin member, so mixing up the two handlers would send data to the
    /// wrong operation.
    /// </summary>
    private System.IAsyncResult OnBeginJSONPostTimeSession(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFTimeSession request = ((OBTENEX.Portal.Contract.WCFModels.WCFTimeSession)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONPostTimeSession(request, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the ping response in the one-element array that JSONPostTimeSessionCompletedEventArgs
    /// receives as its results.
    /// </summary>
    private object[] OnEndJSONPostTimeSession(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONPostTimeSession(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Fires JSONPostTimeSessionCompleted only when a handler is attached, using the state object
    /// posted by InvokeAsync.
    /// </summary>
    private void OnJSONPostTimeSessionCompleted(object state) {
        if ((this.JSONPostTimeSessionCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.JSONPostTimeSessionCompleted(this, new JSONPostTimeSessionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void JSONPostTimeSessionAsync(OBTENEX.Portal.Contract.WCFModels.WCFTimeSession request) {
        this.JSONPostTimeSessionAsync(request, null);
    }
    
    /// <summary>
    /// Keeps its own three delegate fields, separate from those of PostTimeSessionAsync. The two
    /// time-session calls therefore never share callbacks, even though they carry the same payload
    /// type.
    /// </summary>
    public void JSONPostTimeSessionAsync(OBTENEX.Portal.Contract.WCFModels.WCFTimeSession request, object userState) {
        if ((this.onBeginJSONPostTimeSessionDelegate == null)) {
            this.onBeginJSONPostTimeSessionDelegate = new BeginOperationDelegate(this.OnBeginJSONPostTimeSession);
        }
        if ((this.onEndJSONPostTimeSessionDelegate == null)) {
            this.onEndJSONPostTimeSessionDelegate = new EndOperationDelegate(this.OnEndJSONPostTimeSession);
        }
        if ((this.onJSONPostTimeSessionCompletedDelegate == null)) {
            this.onJSONPostTimeSessionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONPostTimeSessionCompleted);
        }
        // Index 0 of this array is what OnBeginJSONPostTimeSession casts back to WCFTimeSession.
        base.InvokeAsync(this.onBeginJSONPostTimeSessionDelegate, new object[] {
                    request}, this.onEndJSONPostTimeSessionDelegate, this.onJSONPostTimeSessionCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Starts the channel call that posts a WCFJSOResult and gives back the IAsyncResult that
    /// EndPostJSOResults needs.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginPostJSOResults(OBTENEX.Portal.Contract.WCFModels.WCFJSOResult jsoResult, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginPostJSOResults(jsoResult, callback, asyncState);
    }
    
    /// <summary>
    /// Completes the result post and returns a WCFPingResponse. Exceptions from the remote side are
    /// thrown here.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndPostJSOResults(System.IAsyncResult result) {
        return base.Channel.EndPostJSOResults(result);
    }
    
    /// <summary>
    /// Casts slot 0 of the argument array to WCFJSOResult. PostJSOResultsAsync puts the caller's
    /// value there and nothing else.
    /// </summary>
    private System.IAsyncResult OnBeginPostJSOResults(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFJSOResult jsoResult = ((OBTENEX.Portal.Contract.WCFModels.WCFJSOResult)(inValues[0]));
        return ((IPortalService)(this)).BeginPostJSOResults(jsoResult, callback, asyncState);
    }
    
    /// <summary>
    /// Turns the typed ping response into the object array that InvokeAsync later exposes as
    /// e.Results.
    /// </summary>
    private object[] OnEndPostJSOResults(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndPostJSOResults(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Builds PostJSOResultsCompletedEventArgs only when PostJSOResultsCompleted has a subscriber.
    /// Otherwise the outcome, including an error, is lost.
    /// </summary>
    private void OnPostJSOResultsCompleted(object state) {
        if ((this.PostJSOResultsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.PostJSOResultsCompleted(this, new PostJSOResultsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Overload with no user state, which forwards null to the two-argument form.
    /// </summary>
    public void PostJSOResultsAsync(OBTENEX.Portal.Contract.WCFModels.WCFJSOResult jsoResult) {
        this.PostJSOResultsAsync(jsoResult, null);
    }
    
    /// <summary>
    /// Creates the begin, end and completion delegates on the first call and reuses the stored ones
    /// after that, then hands everything to InvokeAsync.
    /// </summary>
    public void PostJSOResultsAsync(OBTENEX.Portal.Contract.WCFModels.WCFJSOResult jsoResult, object userState) {
        if ((this.onBeginPostJSOResultsDelegate == null)) {
            this.onBeginPostJSOResultsDelegate = new BeginOperationDelegate(this.OnBeginPostJSOResults);
        }
        if ((this.onEndPostJSOResultsDelegate == null)) {
            this.onEndPostJSOResultsDelegate = new EndOperationDelegate(this.OnEndPostJSOResults);
        }
        if ((this.onPostJSOResultsCompletedDelegate == null)) {
            this.onPostJSOResultsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPostJSOResultsCompleted);
        }
        base.InvokeAsync(this.onBeginPostJSOResultsDelegate, new object[] {
                    jsoResult}, this.onEndPostJSOResultsDelegate, this.onPostJSOResultsCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Forwards a WCFHomeResult to the channel's begin call for the home-results operation.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONPostHomeResults(OBTENEX.Portal.Contract.WCFModels.WCFHomeResult request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONPostHomeResults(request, callback, asyncState);
    }
    
    /// <summary>
    /// Ends the home-results call with the IAsyncResult from its begin call and returns the
    /// WCFPingResponse.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONPostHomeResults(System.IAsyncResult result) {
        return base.Channel.EndJSONPostHomeResults(result);
    }
    
    /// <summary>
    /// Unpacks the WCFHomeResult from slot 0. An empty argument array would throw
    /// IndexOutOfRangeException here, but JSONPostHomeResultsAsync always supplies one element.
    /// </summary>
    private System.IAsyncResult OnBeginJSONPostHomeResults(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFHomeResult request = ((OBTENEX.Portal.Contract.WCFModels.WCFHomeResult)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONPostHomeResults(request, callback, asyncState);
    }
    
    /// <summary>
    /// Returns the home-results ping response as a one-element array, the form that InvokeAsync
    /// carries to the completion callback.
    /// </summary>
    private object[] OnEndJSONPostHomeResults(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONPostHomeResults(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Converts the posted InvokeAsyncCompletedEventArgs into JSONPostHomeResultsCompletedEventArgs
    /// for subscribers. With no subscriber it does nothing.
    /// </summary>
    private void OnJSONPostHomeResultsCompleted(object state) {
        if ((this.JSONPostHomeResultsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.JSONPostHomeResultsCompleted(this, new JSONPostHomeResultsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void JSONPostHomeResultsAsync(OBTENEX.Portal.Contract.WCFModels.WCFHomeResult request) {
        this.JSONPostHomeResultsAsync(request, null);
    }
    
    /// <summary>
    /// Same delegate caching as the other calls, using the three home-results fields. The request
    /// ends up at index 0 of the argument array.
    /// </summary>
    public void JSONPostHomeResultsAsync(OBTENEX.Portal.Contract.WCFModels.WCFHomeResult request, object userState) {
        if ((this.onBeginJSONPostHomeResultsDelegate == null)) {
            this.onBeginJSONPostHomeResultsDelegate = new BeginOperationDelegate(this.OnBeginJSONPostHomeResults);
        }
        if ((this.onEndJSONPostHomeResultsDelegate == null)) {
            this.onEndJSONPostHomeResultsDelegate = new EndOperationDelegate(this.OnEndJSONPostHomeResults);
        }
        if ((this.onJSONPostHomeResultsCompletedDelegate == null)) {
            this.onJSONPostHomeResultsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONPostHomeResultsCompleted);
        }
        base.InvokeAsync(this.onBeginJSONPostHomeResultsDelegate, new object[] {
                    request}, this.onEndJSONPostHomeResultsDelegate, this.onJSONPostHomeResultsCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Forwards a WCFRoundResult to the channel. Unlike most calls here, its end step yields a
    /// WCFResponse rather than a WCFPingResponse.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginPostRoundResults(OBTENEX.Portal.Contract.WCFModels.WCFRoundResult roundResults, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginPostRoundResults(roundResults, callback, asyncState);
    }
    
    /// <summary>
    /// Returns a WCFResponse. OnEndPostRoundResults and the completed event args depend on this
    /// return type.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFResponse IPortalService.EndPostRoundResults(System.IAsyncResult result) {
        return base.Channel.EndPostRoundResults(result);
    }
    
    /// <summary>
    /// Casts slot 0 to WCFRoundResult before calling the explicit interface begin member.
    /// </summary>
    private System.IAsyncResult OnBeginPostRoundResults(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFRoundResult roundResults = ((OBTENEX.Portal.Contract.WCFModels.WCFRoundResult)(inValues[0]));
        return ((IPortalService)(this)).BeginPostRoundResults(roundResults, callback, asyncState);
    }
    
    /// <summary>
    /// Holds the result as WCFResponse, which matches the declared return of EndPostRoundResults,
    /// and wraps it for the completion step.
    /// </summary>
    private object[] OnEndPostRoundResults(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFResponse retVal = ((IPortalService)(this)).EndPostRoundResults(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Raises PostRoundResultsCompleted on the captured context, passing through the error and
    /// cancel flag from ClientBase unchanged.
    /// </summary>
    private void OnPostRoundResultsCompleted(object state) {
        if ((this.PostRoundResultsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.PostRoundResultsCompleted(this, new PostRoundResultsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void PostRoundResultsAsync(OBTENEX.Portal.Contract.WCFModels.WCFRoundResult roundResults) {
        this.PostRoundResultsAsync(roundResults, null);
    }
    
    /// <summary>
    /// Builds the round-results delegates once per client, then starts the call with the round
    /// results as the only argument.
    /// </summary>
    public void PostRoundResultsAsync(OBTENEX.Portal.Contract.WCFModels.WCFRoundResult roundResults, object userState) {
        if ((this.onBeginPostRoundResultsDelegate == null)) {
            this.onBeginPostRoundResultsDelegate = new BeginOperationDelegate(this.OnBeginPostRoundResults);
        }
        if ((this.onEndPostRoundResultsDelegate == null)) {
            this.onEndPostRoundResultsDelegate = new EndOperationDelegate(this.OnEndPostRoundResults);
        }
        if ((this.onPostRoundResultsCompletedDelegate == null)) {
            this.onPostRoundResultsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPostRoundResultsCompleted);
        }
        base.InvokeAsync(this.onBeginPostRoundResultsDelegate, new object[] {
                    roundResults}, this.onEndPostRoundResultsDelegate, this.onPostRoundResultsCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Starts the system-specs save on the channel with the given WCFSystemSpecs request.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONSaveSystemSpecs(OBTENEX.Portal.Contract.WCFModels.WCFSystemSpecs request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONSaveSystemSpecs(request, callback, asyncState);
    }
    
    /// <summary>
    /// Completes the system-specs save and returns a WCFPingResponse, or throws if the remote call
    /// failed.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSaveSystemSpecs(System.IAsyncResult result) {
        return base.Channel.EndJSONSaveSystemSpecs(result);
    }
    
    /// <summary>
    /// Reads the WCFSystemSpecs request back from slot 0, where JSONSaveSystemSpecsAsync placed it.
    /// </summary>
    private System.IAsyncResult OnBeginJSONSaveSystemSpecs(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFSystemSpecs request = ((OBTENEX.Portal.Contract.WCFModels.WCFSystemSpecs)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONSaveSystemSpecs(request, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the specs-save response for InvokeAsync, which passes it on as Results in the
    /// completion state.
    /// </summary>
    private object[] OnEndJSONSaveSystemSpecs(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSaveSystemSpecs(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Notifies JSONSaveSystemSpecsCompleted subscribers. The user state given at call time is
    /// returned with the results.
    /// </summary>
    private void OnJSONSaveSystemSpecsCompleted(object state) {
        if ((this.JSONSaveSystemSpecsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.JSONSaveSystemSpecsCompleted(this, new JSONSaveSystemSpecsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void JSONSaveSystemSpecsAsync(OBTENEX.Portal.Contract.WCFModels.WCFSystemSpecs request) {
        this.JSONSaveSystemSpecsAsync(request, null);
    }
    
    /// <summary>
    /// Creates each specs-save delegate the first time it is needed, then runs the begin, end and
    /// completion sequence through InvokeAsync.
    /// </summary>
    public void JSONSaveSystemSpecsAsync(OBTENEX.Portal.Contract.WCFModels.WCFSystemSpecs request, object userState) {
        if ((this.onBeginJSONSaveSystemSpecsDelegate == null)) {
            this.onBeginJSONSaveSystemSpecsDelegate = new BeginOperationDelegate(this.OnBeginJSONSaveSystemSpecs);
        }
        if ((this.onEndJSONSaveSystemSpecsDelegate == null)) {
            this.onEndJSONSaveSystemSpecsDelegate = new EndOperationDelegate(this.OnEndJSONSaveSystemSpecs);
        }
        if ((this.onJSONSaveSystemSpecsCompletedDelegate == null)) {
            this.onJSONSaveSystemSpecsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSaveSystemSpecsCompleted);
        }
        base.InvokeAsync(this.onBeginJSONSaveSystemSpecsDelegate, new object[] {
                    request}, this.onEndJSONSaveSystemSpecsDelegate, this.onJSONSaveSystemSpecsCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Sends a WCFLogPainDataRequest through the channel's begin call for logging pain data.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONLogPainData(OBTENEX.Portal.Contract.WCFModels.WCFLogPainDataRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONLogPainData(request, callback, asyncState);
    }
    
    /// <summary>
    /// Finishes the pain-data log call with the matching IAsyncResult and returns the
    /// WCFPingResponse.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONLogPainData(System.IAsyncResult result) {
        return base.Channel.EndJSONLogPainData(result);
    }
    
    /// <summary>
    /// Casts slot 0 to WCFLogPainDataRequest. This is a different request type from the WCFRequest
    /// read by OnBeginJSONGetPainData.
    /// </summary>
    private System.IAsyncResult OnBeginJSONLogPainData(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFLogPainDataRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFLogPainDataRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONLogPainData(request, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the logging response in a one-element array for the completion step.
    /// </summary>
    private object[] OnEndJSONLogPainData(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONLogPainData(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Raises JSONLogPainDataCompleted only when it has a subscriber, converting ClientBase's
    /// generic completion state first.
    /// </summary>
    private void OnJSONLogPainDataCompleted(object state) {
        if ((this.JSONLogPainDataCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.JSONLogPainDataCompleted(this, new JSONLogPainDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void JSONLogPainDataAsync(OBTENEX.Portal.Contract.WCFModels.WCFLogPainDataRequest request) {
        this.JSONLogPainDataAsync(request, null);
    }
    
    /// <summary>
    /// Same lazy creation of the three delegates as the other calls, using the pain-data logging
    /// fields, before InvokeAsync starts the call.
    /// </summary>
    public void JSONLogPainDataAsync(OBTENEX.Portal.Contract.WCFModels.WCFLogPainDataRequest request, object userState) {
        if ((this.onBeginJSONLogPainDataDelegate == null)) {
            this.onBeginJSONLogPainDataDelegate = new BeginOperationDelegate(this.OnBeginJSONLogPainData);
        }
        if ((this.onEndJSONLogPainDataDelegate == null)) {
            this.onEndJSONLogPainDataDelegate = new EndOperationDelegate(this.OnEndJSONLogPainData);
        }
        if ((this.onJSONLogPainDataCompletedDelegate == null)) {
            this.onJSONLogPainDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONLogPainDataCompleted);
        }
        base.InvokeAsync(this.onBeginJSONLogPainDataDelegate, new object[] {
                    request}, this.onEndJSONLogPainDataDelegate, this.onJSONLogPainDataCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Reads pain data. It takes the plain WCFRequest type that the memory-list read also uses, and
    /// its end step yields a WCFPainDataResponse.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONGetPainData(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONGetPainData(request, callback, asyncState);
    }
    
    /// <summary>
    /// Returns the WCFPainDataResponse after the remote read finishes, or throws if it failed.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse IPortalService.EndJSONGetPainData(System.IAsyncResult result) {
        return base.Channel.EndJSONGetPainData(result);
    }
    
    /// <summary>
    /// Casts slot 0 to WCFRequest. Any WCFRequest instance is accepted here, the same as in
    /// OnBeginJSONGetAIMemories.
    /// </summary>
    private System.IAsyncResult OnBeginJSONGetPainData(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONGetPainData(request, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the pain-data response so that JSONGetPainDataCompletedEventArgs receives it through
    /// e.Results.
    /// </summary>
    private object[] OnEndJSONGetPainData(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse retVal = ((IPortalService)(this)).EndJSONGetPainData(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Delivers the pain-data read result, error or cancel flag to JSONGetPainDataCompleted
    /// subscribers on the captured context.
    /// </summary>
    private void OnJSONGetPainDataCompleted(object state) {
        if ((this.JSONGetPainDataCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.JSONGetPainDataCompleted(this, new JSONGetPainDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void JSONGetPainDataAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
        this.JSONGetPainDataAsync(request, null);
    }
    
    /// <summary>
    /// Reuses the stored pain-data read delegates after the first call, and starts the call with
    /// the request in slot 0.
    /// </summary>
    public void JSONGetPainDataAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState) {
        if ((this.onBeginJSONGetPainDataDelegate == null)) {
            this.onBeginJSONGetPainDataDelegate = new BeginOperationDelegate(this.OnBeginJSONGetPainData);
        }
        if ((this.onEndJSONGetPainDataDelegate == null)) {
            this.onEndJSONGetPainDataDelegate = new EndOperationDelegate(this.OnEndJSONGetPainData);
        }
        if ((this.onJSONGetPainDataCompletedDelegate == null)) {
            this.onJSONGetPainDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONGetPainDataCompleted);
        }
        base.InvokeAsync(this.onBeginJSONGetPainDataDelegate, new object[] {
                    request}, this.onEndJSONGetPainDataDelegate, this.onJSONGetPainDataCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Forwards a WCFRomCalibration to the channel's save call. Its end step yields a WCFResponse,
    /// like the round-results operation.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginSaveRomCalibration(OBTENEX.Portal.Contract.WCFModels.WCFRomCalibration wcfRom, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginSaveRomCalibration(wcfRom, callback, asyncState);
    }
    
    /// <summary>
    /// Completes the calibration save with the IAsyncResult from its begin call and returns a
    /// WCFResponse.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFResponse IPortalService.EndSaveRomCalibration(System.IAsyncResult result) {
        return base.Channel.EndSaveRomCalibration(result);
    }
    
    /// <summary>
    /// Casts slot 0 of the argument array to WCFRomCalibration before calling the explicit
    /// interface begin member.
    /// </summary>
    private System.IAsyncResult OnBeginSaveRomCalibration(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFRomCalibration wcfRom = ((OBTENEX.Portal.Contract.WCFModels.WCFRomCalibration)(inValues[0]));
        return ((IPortalService)(this)).BeginSaveRomCalibration(wcfRom, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the calibration save's WCFResponse in a one-element array, the form InvokeAsync
    /// expects from an end delegate.
    /// </summary>
    private object[] OnEndSaveRomCalibration(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFResponse retVal = ((IPortalService)(this)).EndSaveRomCalibration(result);
        return new object[] {
                retVal};
    }
}

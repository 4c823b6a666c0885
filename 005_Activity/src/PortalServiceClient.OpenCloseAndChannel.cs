public partial class PortalServiceClient : System.ServiceModel.ClientBase<IPortalService>, IPortalService
{
    /// <summary>
    /// Starts the heartbeat call without blocking the caller. The outcome arrives later through the
    /// completion callback, and userState is handed back there unchanged so a caller can tell
    /// several pending calls apart.
    /// </summary>
    public void JSONRCTHeartbeatAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState)
    {
        // Each of the three delegates is built on the first call only and then kept in its field,
        // so later calls reuse the same instances.
        if ((this.onBeginJSONRCTHeartbeatDelegate == null))
        {
            this.onBeginJSONRCTHeartbeatDelegate = new BeginOperationDelegate(this.OnBeginJSONRCTHeartbeat);
        }
        if ((this.onEndJSONRCTHeartbeatDelegate == null))
        {
            this.onEndJSONRCTHeartbeatDelegate = new EndOperationDelegate(this.OnEndJSONRCTHeartbeat);
        }
        if ((this.onJSONRCTHeartbeatCompletedDelegate == null))
        {
            this.onJSONRCTHeartbeatCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONRCTHeartbeatCompleted);
        }
        // InvokeAsync runs the begin delegate with this one-element argument array. When the
        // operation finishes it runs the end delegate, then posts the completion callback through
        // the synchronization context captured at this call, so handlers run on the caller's
        // context, for example a UI thread.
        base.InvokeAsync(this.onBeginJSONRCTHeartbeatDelegate, new object[] {
                    request}, this.onEndJSONRCTHeartbeatDelegate, this.onJSONRCTHeartbeatCompletedDelegate, userState);
    }
    
    /// <summary>
    /// This explicit interface member is reachable only through an IPortalService reference, and
    /// the attribute hides it from default code completion. It is the begin half of the Begin/End
    /// pair that the event-based JSONSSOUserVerifyAsync below is built on.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONSSOUserVerify(OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyRequest request, System.AsyncCallback callback, object asyncState)
    {
        // base.Channel is created on first access through the CreateChannel override near the end
        // of this class, so the call lands in the nested PortalServiceClientChannel.
        return base.Channel.BeginJSONSSOUserVerify(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyResponse IPortalService.EndJSONSSOUserVerify(System.IAsyncResult result)
    {
        // Must receive the IAsyncResult returned by the matching BeginJSONSSOUserVerify. A fault
        // or transport error from the call is thrown here rather than in the begin step.
        return base.Channel.EndJSONSSOUserVerify(result);
    }
    
    /// <summary>
    /// Adapter with the BeginOperationDelegate signature, so InvokeAsync can start the operation
    /// from an untyped argument array.
    /// </summary>
    private System.IAsyncResult OnBeginJSONSSOUserVerify(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        // Index 0 holds the request because JSONSSOUserVerifyAsync builds a one-element array
        // containing only it. An array of another shape or type would fail at this cast.
        OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyRequest)(inValues[0]));
        // The cast to the interface is required because the begin method is an explicit
        // implementation and cannot be called by name on the class itself.
        return ((IPortalService)(this)).BeginJSONSSOUserVerify(request, callback, asyncState);
    }
    
    /// <summary>
    /// Adapter with the EndOperationDelegate signature. It turns the typed response into the object
    /// array that InvokeAsync carries to the completion callback.
    /// </summary>
    private object[] OnEndJSONSSOUserVerify(System.IAsyncResult result)
    {
        // An exception thrown by the end call escapes this adapter and is recorded by InvokeAsync
        // as the Error of the completion arguments instead of reaching the caller directly.
        OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyResponse retVal = ((IPortalService)(this)).EndJSONSSOUserVerify(result);
        // The single element becomes the Results array of the InvokeAsyncCompletedEventArgs that
        // OnJSONSSOUserVerifyCompleted receives.
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Runs on the synchronization context captured when the call started, and state is always the
    /// InvokeAsyncCompletedEventArgs built by InvokeAsync.
    /// </summary>
    private void OnJSONSSOUserVerifyCompleted(object state)
    {
        // With no handler attached, nothing is raised, and the response or any error from the end
        // step is not passed on anywhere.
        if ((this.JSONSSOUserVerifyCompleted != null))
        {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            // Results, Error, Cancelled and UserState are copied as they are, so a handler should
            // check Error before using the response.
            this.JSONSSOUserVerifyCompleted(this, new JSONSSOUserVerifyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Convenience overload that passes a null userState. Two pending calls started this way cannot
    /// be told apart by their state in the handler.
    /// </summary>
    public void JSONSSOUserVerifyAsync(OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyRequest request)
    {
        // Delegates to the two-argument overload so both entry points share one code path.
        this.JSONSSOUserVerifyAsync(request, null);
    }
    
    /// <summary>
    /// Same three-step pattern as the heartbeat method above: create the delegates lazily, pack the
    /// request into an array, and hand everything to InvokeAsync.
    /// </summary>
    public void JSONSSOUserVerifyAsync(OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyRequest request, object userState)
    {
        // The delegate fields are assigned once and then reused, so their values stay the same for
        // the client's lifetime.
        if ((this.onBeginJSONSSOUserVerifyDelegate == null))
        {
            this.onBeginJSONSSOUserVerifyDelegate = new BeginOperationDelegate(this.OnBeginJSONSSOUserVerify);
        }
        if ((this.onEndJSONSSOUserVerifyDelegate == null))
        {
            this.onEndJSONSSOUserVerifyDelegate = new EndOperationDelegate(this.OnEndJSONSSOUserVerify);
        }
        if ((this.onJSONSSOUserVerifyCompletedDelegate == null))
        {
            this.onJSONSSOUserVerifyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSSOUserVerifyCompleted);
        }
        // The request goes in as the array's only element, matching the inValues[0] read in
        // OnBeginJSONSSOUserVerify.
        base.InvokeAsync(this.onBeginJSONSSOUserVerifyDelegate, new object[] {
                    request}, this.onEndJSONSSOUserVerifyDelegate, this.onJSONSSOUserVerifyCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Begin adapter for opening the client. inValues is ignored because opening takes no
    /// arguments, and OpenAsync passes null for it.
    /// </summary>
    private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        // Goes through the client's own ICommunicationObject implementation, so the client moves
        // through its communication states asynchronously instead of blocking.
        return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
    }
    
    /// <summary>
    /// End adapter for opening. Any failure to open is thrown by EndOpen here and then surfaces as
    /// Error in OpenCompleted.
    /// </summary>
    private object[] OnEndOpen(System.IAsyncResult result)
    {
        ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
        // Opening produces no values, so null is returned and the completion arguments carry no
        // Results.
        return null;
    }
    
    /// <summary>
    /// Reports the end of an OpenAsync call to subscribers of OpenCompleted, on the captured
    /// context.
    /// </summary>
    private void OnOpenCompleted(object state)
    {
        if ((this.OpenCompleted != null))
        {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            // A plain AsyncCompletedEventArgs is enough here because an open has no result to hand
            // over, only an error, a cancel flag and the user state.
            this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Overload with a null userState.
    /// </summary>
    public void OpenAsync()
    {
        this.OpenAsync(null);
    }
    
    /// <summary>
    /// Reuses the lazy delegate caching used by the operation methods, so repeated OpenAsync calls
    /// allocate no new delegates.
    /// </summary>
    public void OpenAsync(object userState)
    {
        if ((this.onBeginOpenDelegate == null))
        {
            this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
        }
        if ((this.onEndOpenDelegate == null))
        {
            this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
        }
        if ((this.onOpenCompletedDelegate == null))
        {
            this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
        }
        // null is passed as the argument array since OnBeginOpen takes nothing from it.
        base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Begin adapter for closing the client. Like the open adapter, it ignores inValues.
    /// </summary>
    private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState)
    {
        // BeginClose starts an orderly close of the communication object instead of aborting it.
        return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
    }
    
    /// <summary>
    /// End adapter for closing. Errors raised while closing are thrown by EndClose here and
    /// reported as Error in CloseCompleted.
    /// </summary>
    private object[] OnEndClose(System.IAsyncResult result)
    {
        ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
        // Closing yields no values, so no Results are attached.
        return null;
    }
    
    /// <summary>
    /// Reports the end of a CloseAsync call to subscribers of CloseCompleted, on the captured
    /// context.
    /// </summary>
    private void OnCloseCompleted(object state)
    {
        if ((this.CloseCompleted != null))
        {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            // Only the error, the cancel flag and the user state are passed on, since closing has
            // no result.
            this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Overload with a null userState.
    /// </summary>
    public void CloseAsync()
    {
        this.CloseAsync(null);
    }
    
    /// <summary>
    /// Same caching and InvokeAsync pattern as OpenAsync, wired to the close adapters.
    /// </summary>
    public void CloseAsync(object userState)
    {
        if ((this.onBeginCloseDelegate == null))
        {
            this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
        }
        if ((this.onEndCloseDelegate == null))
        {
            this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
        }
        if ((this.onCloseCompletedDelegate == null))
        {
            this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
        }
        // No argument array is needed, because OnBeginClose reads nothing from inValues.
        base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
    }
    
    /// <summary>
    /// ClientBase calls this to build the object behind base.Channel. Overriding it replaces the
    /// default channel with the nested class below, which sends every operation through ChannelBase
    /// by operation name.
    /// </summary>
    protected override IPortalService CreateChannel()
    {
        // The nested channel receives this client, so it works over the client's own channel
        // stack.
        return new PortalServiceClientChannel(this);
    }

    private partial class PortalServiceClientChannel : ChannelBase<IPortalService>, IPortalService
    {
        
        /// <summary>
        /// Passing the client to ChannelBase ties each BeginInvoke and EndInvoke below to that
        /// client's inner channel.
        /// </summary>
        public PortalServiceClientChannel(System.ServiceModel.ClientBase<IPortalService> client) : 
                base(client)
        {
        }
        
        /// <summary>
        /// Operation with no request parameters, so the argument array is empty.
        /// </summary>
        public System.IAsyncResult BeginJSONPing(System.AsyncCallback callback, object asyncState)
        {
            // The array length must match the operation's parameter count, which is zero here.
            object[] _args = new object[0];
            // The string must match the operation name in the IPortalService contract, because
            // ChannelBase looks the operation up by this name. The callback fires on completion,
            // and asyncState comes back as AsyncState on the result.
            System.IAsyncResult _result = base.BeginInvoke("JSONPing", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Completes the ping and returns the typed response. It must be given the IAsyncResult
        /// from BeginJSONPing.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFResponse EndJSONPing(System.IAsyncResult result)
        {
            // This array receives out or ref values from the reply. Its length of zero matches an
            // operation with none.
            object[] _args = new object[0];
            // EndInvoke returns the reply as object, and the cast fixes it to the contract's
            // return type. A fault from the service is thrown here.
            OBTENEX.Portal.Contract.WCFModels.WCFResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFResponse)(base.EndInvoke("JSONPing", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Same single-argument shape as the other one-request operations: the request fills slot 0
        /// and is sent under the name ValidateToken.
        /// </summary>
        public System.IAsyncResult BeginValidateToken(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("ValidateToken", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply is cast to WCFPingResponse, which is also the reply type of several setter
        /// operations below.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndValidateToken(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("ValidateToken", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Takes the same request type as ValidateToken but uses a different operation name, so the
        /// two are dispatched to separate operations.
        /// </summary>
        public System.IAsyncResult BeginJSONValidateToken(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONValidateToken", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Same reply type as EndValidateToken. Only the operation name passed to EndInvoke
        /// differs, and it must match the one used in the begin call.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONValidateToken(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONValidateToken", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFCheckEmailRequest under the name JSONCheckEmail.
        /// </summary>
        public System.IAsyncResult BeginJSONCheckEmail(OBTENEX.Portal.Contract.WCFModels.WCFCheckEmailRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONCheckEmail", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply is cast to WCFCheckEmailResponse. Any other reply type would fail at the cast.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFCheckEmailResponse EndJSONCheckEmail(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFCheckEmailResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFCheckEmailResponse)(base.EndInvoke("JSONCheckEmail", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Login and JSONLogin, the next pair, both take WCFLoginRequest, so only the operation
        /// name decides which one the service runs.
        /// </summary>
        public System.IAsyncResult BeginLogin(OBTENEX.Portal.Contract.WCFModels.WCFLoginRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("Login", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFLoginResponse, the same reply type used by every login-style operation in
        /// this class.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse EndLogin(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse)(base.EndInvoke("Login", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// JSON-named counterpart of Login, built with the same one-slot argument array.
        /// </summary>
        public System.IAsyncResult BeginJSONLogin(OBTENEX.Portal.Contract.WCFModels.WCFLoginRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONLogin", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The name passed to EndInvoke matches the begin call, and the same rule holds for every
        /// Begin/End pair in this class.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse EndJSONLogin(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse)(base.EndInvoke("JSONLogin", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Takes a WCFSSOLoginRequest. The next two operations reuse this request type under
        /// different names.
        /// </summary>
        public System.IAsyncResult BeginJSONSSOLogin(OBTENEX.Portal.Contract.WCFModels.WCFSSOLoginRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSSOLogin", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply is cast to WCFLoginResponse like the plain login operations.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse EndJSONSSOLogin(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse)(base.EndInvoke("JSONSSOLogin", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Same request type as JSONSSOLogin, dispatched under the name JSONGetAsyncSSOLogin.
        /// </summary>
        public System.IAsyncResult BeginJSONGetAsyncSSOLogin(OBTENEX.Portal.Contract.WCFModels.WCFSSOLoginRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONGetAsyncSSOLogin", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFLoginResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse EndJSONGetAsyncSSOLogin(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse)(base.EndInvoke("JSONGetAsyncSSOLogin", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// A third operation over WCFSSOLoginRequest, so the argument array alone does not
        /// distinguish these calls; the name string does.
        /// </summary>
        public System.IAsyncResult BeginJSONGetSSOLoginByNonce(OBTENEX.Portal.Contract.WCFModels.WCFSSOLoginRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONGetSSOLoginByNonce", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFLoginResponse, matching the other WCFSSOLoginRequest operations.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse EndJSONGetSSOLoginByNonce(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse)(base.EndInvoke("JSONGetSSOLoginByNonce", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFFullSignUpRequest as the single argument.
        /// </summary>
        public System.IAsyncResult BeginJSONFullSignUp(OBTENEX.Portal.Contract.WCFModels.WCFFullSignUpRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONFullSignUp", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply has its own type, WCFFullSignUpResponse, rather than the shared ping response.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFFullSignUpResponse EndJSONFullSignUp(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFFullSignUpResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFFullSignUpResponse)(base.EndInvoke("JSONFullSignUp", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFSetNameRequest under the name JSONSetName.
        /// </summary>
        public System.IAsyncResult BeginJSONSetName(OBTENEX.Portal.Contract.WCFModels.WCFSetNameRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSetName", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFSetNameResponse rather than the generic ping response used by most setters
        /// here.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFSetNameResponse EndJSONSetName(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFSetNameResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFSetNameResponse)(base.EndInvoke("JSONSetName", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Setter operation whose request carries its own model type, sent as the only argument.
        /// </summary>
        public System.IAsyncResult BeginJSONSetPlayingSideAndStance(OBTENEX.Portal.Contract.WCFModels.WCFSetPlayingSideAndStanceRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSetPlayingSideAndStance", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Like most setters in this class, the reply is cast to WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSetPlayingSideAndStance(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSetPlayingSideAndStance", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFSetExerciseOptionsRequest under the name JSONSetExerciseOptions.
        /// </summary>
        public System.IAsyncResult BeginJSONSetExerciseOptions(OBTENEX.Portal.Contract.WCFModels.WCFSetExerciseOptionsRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSetExerciseOptions", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSetExerciseOptions(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSetExerciseOptions", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFSetPromoCodeRequest as the single argument.
        /// </summary>
        public System.IAsyncResult BeginJSONSetPromoCode(OBTENEX.Portal.Contract.WCFModels.WCFSetPromoCodeRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSetPromoCode", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSetPromoCode(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSetPromoCode", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Takes a WCFSetLastReviewRequest, and the operation name passed to BeginInvoke is the
        /// full method name without the Begin prefix.
        /// </summary>
        public System.IAsyncResult BeginJSONSetLastAppleReviewRequest(OBTENEX.Portal.Contract.WCFModels.WCFSetLastReviewRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSetLastAppleReviewRequest", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSetLastAppleReviewRequest(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSetLastAppleReviewRequest", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFSetGettingStartedShownRequest under the name
        /// JSONSetGettingStartedShownRequest.
        /// </summary>
        public System.IAsyncResult BeginJSONSetGettingStartedShownRequest(OBTENEX.Portal.Contract.WCFModels.WCFSetGettingStartedShownRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSetGettingStartedShownRequest", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSetGettingStartedShownRequest(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSetGettingStartedShownRequest", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Takes the base WCFRequest, the same type used by the heartbeat and by several get
        /// operations below.
        /// </summary>
        public System.IAsyncResult BeginJSONAcceptTermsOfUse(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONAcceptTermsOfUse", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONAcceptTermsOfUse(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONAcceptTermsOfUse", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Setter half of the JSONSetTelmeViaGoal / JSONGetTelmeViaGoal pair, taking a
        /// WCFSetTelmeViaGoalRequest.
        /// </summary>
        public System.IAsyncResult BeginJSONSetTelmeViaGoal(OBTENEX.Portal.Contract.WCFModels.WCFSetTelmeViaGoalRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSetTelmeViaGoal", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns only WCFPingResponse, not the stored value; reading it back needs
        /// JSONGetTelmeViaGoal.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSetTelmeViaGoal(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSetTelmeViaGoal", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Getter half of the pair; it sends only the base WCFRequest.
        /// </summary>
        public System.IAsyncResult BeginJSONGetTelmeViaGoal(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONGetTelmeViaGoal", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The value comes back typed as WCFTelmeViaGoalResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaGoalResponse EndJSONGetTelmeViaGoal(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaGoalResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaGoalResponse)(base.EndInvoke("JSONGetTelmeViaGoal", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFSetAIMemoryRequest under the name JSONSetAIMemory.
        /// </summary>
        public System.IAsyncResult BeginJSONSetAIMemory(OBTENEX.Portal.Contract.WCFModels.WCFSetAIMemoryRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSetAIMemory", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Unlike most setters here, the reply has its own type, WCFAIMemoryResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryResponse EndJSONSetAIMemory(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryResponse)(base.EndInvoke("JSONSetAIMemory", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends the base WCFRequest. The list comes back in the end call.
        /// </summary>
        public System.IAsyncResult BeginJSONGetAIMemories(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONGetAIMemories", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply is cast to WCFAIMemoryListResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryListResponse EndJSONGetAIMemories(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryListResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryListResponse)(base.EndInvoke("JSONGetAIMemories", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// The argument is a WCFTimeSession model itself rather than a request wrapper. It is sent
        /// as the only array element.
        /// </summary>
        public System.IAsyncResult BeginPostTimeSession(OBTENEX.Portal.Contract.WCFModels.WCFTimeSession timeSession, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = timeSession;
            System.IAsyncResult _result = base.BeginInvoke("PostTimeSession", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndPostTimeSession(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("PostTimeSession", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Same argument type as PostTimeSession, dispatched under the separate name
        /// JSONPostTimeSession.
        /// </summary>
        public System.IAsyncResult BeginJSONPostTimeSession(OBTENEX.Portal.Contract.WCFModels.WCFTimeSession request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONPostTimeSession", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse, like its non-JSON counterpart.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONPostTimeSession(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONPostTimeSession", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFJSOResult as the only argument under the name PostJSOResults.
        /// </summary>
        public System.IAsyncResult BeginPostJSOResults(OBTENEX.Portal.Contract.WCFModels.WCFJSOResult jsoResult, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = jsoResult;
            System.IAsyncResult _result = base.BeginInvoke("PostJSOResults", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndPostJSOResults(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("PostJSOResults", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFHomeResult under the name JSONPostHomeResults.
        /// </summary>
        public System.IAsyncResult BeginJSONPostHomeResults(OBTENEX.Portal.Contract.WCFModels.WCFHomeResult request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONPostHomeResults", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONPostHomeResults(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONPostHomeResults", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFRoundResult under the name PostRoundResults.
        /// </summary>
        public System.IAsyncResult BeginPostRoundResults(OBTENEX.Portal.Contract.WCFModels.WCFRoundResult roundResults, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = roundResults;
            System.IAsyncResult _result = base.BeginInvoke("PostRoundResults", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply is the base WCFResponse rather than WCFPingResponse, so the cast differs from
        /// the neighbouring post operations.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFResponse EndPostRoundResults(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFResponse)(base.EndInvoke("PostRoundResults", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFSystemSpecs model under the name JSONSaveSystemSpecs.
        /// </summary>
        public System.IAsyncResult BeginJSONSaveSystemSpecs(OBTENEX.Portal.Contract.WCFModels.WCFSystemSpecs request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONSaveSystemSpecs", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFPingResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSaveSystemSpecs(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSaveSystemSpecs", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Write half of the JSONLogPainData / JSONGetPainData pair, taking a
        /// WCFLogPainDataRequest.
        /// </summary>
        public System.IAsyncResult BeginJSONLogPainData(OBTENEX.Portal.Contract.WCFModels.WCFLogPainDataRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONLogPainData", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns only WCFPingResponse. The stored data is read through JSONGetPainData.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONLogPainData(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONLogPainData", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Read half of the pair; it sends the base WCFRequest.
        /// </summary>
        public System.IAsyncResult BeginJSONGetPainData(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONGetPainData", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The data comes back typed as WCFPainDataResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse EndJSONGetPainData(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse)(base.EndInvoke("JSONGetPainData", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFRomCalibration model under the name SaveRomCalibration.
        /// </summary>
        public System.IAsyncResult BeginSaveRomCalibration(OBTENEX.Portal.Contract.WCFModels.WCFRomCalibration wcfRom, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = wcfRom;
            System.IAsyncResult _result = base.BeginInvoke("SaveRomCalibration", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns the base WCFResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFResponse EndSaveRomCalibration(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFResponse)(base.EndInvoke("SaveRomCalibration", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Operation with several scalar parameters. Each int is boxed into the object array before
        /// sending.
        /// </summary>
        public System.IAsyncResult BeginGetProgram(int moduleId, int programId, int clientId, System.AsyncCallback callback, object asyncState)
        {
            // Three slots for three parameters. Their order must follow the contract's parameter
            // order, because the values are matched by position, not by name.
            object[] _args = new object[3];
            _args[0] = moduleId;
            _args[1] = programId;
            _args[2] = clientId;
            // For example, moduleId 4, programId 7 and clientId 9 travel as the array [4, 7, 9]
            // under the name GetProgram.
            System.IAsyncResult _result = base.BeginInvoke("GetProgram", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFProgramResponse, the same reply type as ChangeModuleConfigs.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse EndGetProgram(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse)(base.EndInvoke("GetProgram", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Mixes two strings with an array of level configurations. The whole array is a single
        /// element of the argument array.
        /// </summary>
        public System.IAsyncResult BeginCalculateDifficulty(string moduleType, string version, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations, System.AsyncCallback callback, object asyncState)
        {
            // Three slots: moduleType, version and configurations, in that order.
            object[] _args = new object[3];
            _args[0] = moduleType;
            _args[1] = version;
            _args[2] = configurations;
            System.IAsyncResult _result = base.BeginInvoke("CalculateDifficulty", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply is cast to WCFCalculateDifficultyResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFCalculateDifficultyResponse EndCalculateDifficulty(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFCalculateDifficultyResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFCalculateDifficultyResponse)(base.EndInvoke("CalculateDifficulty", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Takes two ints and the same WCFLevelConfiguration array type as CalculateDifficulty.
        /// </summary>
        public System.IAsyncResult BeginGenerateLevelByDifficulty(int levelId, int difficulty, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations, System.AsyncCallback callback, object asyncState)
        {
            // The slot order levelId, difficulty, configurations must match the contract, so
            // swapping the two ints would send each value to the other parameter.
            object[] _args = new object[3];
            _args[0] = levelId;
            _args[1] = difficulty;
            _args[2] = configurations;
            System.IAsyncResult _result = base.BeginInvoke("GenerateLevelByDifficulty", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply is cast to WCFGenerateLevelByDifficultyResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFGenerateLevelByDifficultyResponse EndGenerateLevelByDifficulty(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFGenerateLevelByDifficultyResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFGenerateLevelByDifficultyResponse)(base.EndInvoke("GenerateLevelByDifficulty", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// The widest operation here, with five parameters of mixed types packed into one array.
        /// </summary>
        public System.IAsyncResult BeginChangeModuleConfigs(int moduleid, string stance, string playingSide, int levelid, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations, System.AsyncCallback callback, object asyncState)
        {
            // Five slots, filled in declaration order. Note that levelid goes in slot 3 after the
            // two strings, not next to moduleid.
            object[] _args = new object[5];
            _args[0] = moduleid;
            _args[1] = stance;
            _args[2] = playingSide;
            _args[3] = levelid;
            _args[4] = configurations;
            // Sent under the name ChangeModuleConfigs with all five values in the order above.
            System.IAsyncResult _result = base.BeginInvoke("ChangeModuleConfigs", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// Returns WCFProgramResponse, so the caller gets back the same shape of data that
        /// GetProgram returns.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse EndChangeModuleConfigs(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse)(base.EndInvoke("ChangeModuleConfigs", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Sends a WCFUserListRequest under the name JSONGetUserList.
        /// </summary>
        public System.IAsyncResult BeginJSONGetUserList(OBTENEX.Portal.Contract.WCFModels.WCFUserListRequest request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONGetUserList", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply is cast to WCFUserListResponse.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFUserListResponse EndJSONGetUserList(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFUserListResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFUserListResponse)(base.EndInvoke("JSONGetUserList", _args, result)));
            return _result;
        }
        
        /// <summary>
        /// Takes a WCFCreateEditUserRequestV2, and the operation name keeps its V2 suffix.
        /// </summary>
        public System.IAsyncResult BeginJSONCreateUserAdvancedV2(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request, System.AsyncCallback callback, object asyncState)
        {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONCreateUserAdvancedV2", _args, callback, asyncState);
            return _result;
        }
        
        /// <summary>
        /// The reply type WCFCreateEditUserResponse has no V2 suffix, even though the request type
        /// does.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse EndJSONCreateUserAdvancedV2(System.IAsyncResult result)
        {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse)(base.EndInvoke("JSONCreateUserAdvancedV2", _args, result)));
            return _result;
        }
    }
}

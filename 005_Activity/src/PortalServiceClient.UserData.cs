public partial class PortalServiceClient : System.ServiceModel.ClientBase<IPortalService>, IPortalService {
        /// <summary>
        /// Starts the cancel-invitation call without blocking. The request and userState go to
        /// ClientBase.InvokeAsync, and the outcome reaches subscribers later through the completed
        /// callback rather than as a return value.
        /// </summary>
        public void JSONCancelInvitationAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState)
        {
            // The three delegates are built on the first call and kept in instance fields. Later
            // calls reuse the same instances instead of allocating new ones each time.
            if ((this.onBeginJSONCancelInvitationDelegate == null))
            {
                this.onBeginJSONCancelInvitationDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONCancelInvitation);
            }
            if ((this.onEndJSONCancelInvitationDelegate == null))
            {
                this.onEndJSONCancelInvitationDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONCancelInvitation);
            }
            // Wrapping OnJSONCancelInvitationCompleted as a SendOrPostCallback lets ClientBase
            // post the completion through the synchronization context captured when the call
            // started. Handlers registered from a UI thread therefore run on that thread.
            if ((this.onJSONCancelInvitationCompletedDelegate == null))
            {
                this.onJSONCancelInvitationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONCancelInvitationCompleted);
            }
            // The request travels as the only element of an object array, and
            // OnBeginJSONCancelInvitation reads it back from index 0. The array layout here and
            // the cast there must stay in step.
            base.InvokeAsync(this.onBeginJSONCancelInvitationDelegate, new object[] {
                        request}, this.onEndJSONCancelInvitationDelegate, this.onJSONCancelInvitationCompletedDelegate, userState);
        }

        /// <summary>
        /// EditorBrowsable Advanced hides this member from IntelliSense. Callers are steered toward
        /// the event-based JSONEditLoginInfoAsync instead of this Begin/End pair.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONEditLoginInfo(OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoRequest request, System.AsyncCallback callback, object asyncState)
        {
            // Forwards to the channel proxy, which sends the request to the service. The callback
            // and asyncState pass through untouched, so the caller's own completion logic still
            // runs.
            return base.Channel.BeginJSONEditLoginInfo(request, callback, asyncState);
        }
        
        /// <summary>
        /// Must be given the IAsyncResult returned by the matching BeginJSONEditLoginInfo. A fault
        /// from the service or the transport is thrown here, not at Begin.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoResponse IPortalService.EndJSONEditLoginInfo(System.IAsyncResult result)
        {
            return base.Channel.EndJSONEditLoginInfo(result);
        }
        
        /// <summary>
        /// Adapter with the BeginOperationDelegate signature that InvokeAsync requires. It unpacks
        /// the untyped argument array and calls the typed Begin method.
        /// </summary>
        private System.IAsyncResult OnBeginJSONEditLoginInfo(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoRequest)(inValues[0]));
            // The cast to IPortalService is needed because BeginJSONEditLoginInfo is an explicit
            // interface implementation. Such members cannot be called through a class-typed
            // reference.
            return ((IPortalService)(this)).BeginJSONEditLoginInfo(request, callback, asyncState);
        }
        
        /// <summary>
        /// Adapter for EndOperationDelegate. ClientBase calls it when the channel operation
        /// finishes and keeps the returned array as the result set.
        /// </summary>
        private object[] OnEndJSONEditLoginInfo(System.IAsyncResult result)
        {
            // If EndJSONEditLoginInfo throws, ClientBase catches the exception and reports it
            // through the completed event args' Error. In that case no result array is produced.
            OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoResponse retVal = ((IPortalService)(this)).EndJSONEditLoginInfo(result);
            // The single response is packed into a one-element array because that array is what
            // later arrives as e.Results. For example, a successful call yields Results = {
            // response }, with the response at index 0.
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs through the posted synchronization context once the call ends, whether it succeeded
        /// or failed. The state argument is the InvokeAsyncCompletedEventArgs that ClientBase
        /// built.
        /// </summary>
        private void OnJSONEditLoginInfoCompleted(object state) {
            // With no subscriber, the completion is dropped. The response and any error are never
            // observed, and nothing is thrown.
            if ((this.JSONEditLoginInfoCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                // Copies the untyped results, error, cancellation flag and userState into the
                // operation-specific args type. Handlers then get data for this operation alone.
                this.JSONEditLoginInfoCompleted(this, new JSONEditLoginInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload. Because it passes null as userState, handlers cannot tell
        /// overlapping calls of this operation apart by e.UserState.
        /// </summary>
        public void JSONEditLoginInfoAsync(OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoRequest request) {
            this.JSONEditLoginInfoAsync(request, null);
        }
        
        /// <summary>
        /// userState comes back unchanged in the completed event args. It is the way to match
        /// several overlapping calls that share the one JSONEditLoginInfoCompleted handler.
        /// </summary>
        public void JSONEditLoginInfoAsync(OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoRequest request, object userState) {
            // The fields stay set for the life of the client, so this block does work only on the
            // first call for this operation.
            if ((this.onBeginJSONEditLoginInfoDelegate == null)) {
                this.onBeginJSONEditLoginInfoDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONEditLoginInfo);
            }
            if ((this.onEndJSONEditLoginInfoDelegate == null)) {
                this.onEndJSONEditLoginInfoDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONEditLoginInfo);
            }
            if ((this.onJSONEditLoginInfoCompletedDelegate == null)) {
                this.onJSONEditLoginInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONEditLoginInfoCompleted);
            }
            // Control returns to the caller as soon as InvokeAsync has begun the channel
            // operation. The response arrives later through OnJSONEditLoginInfoCompleted.
            base.InvokeAsync(this.onBeginJSONEditLoginInfoDelegate, new object[] {
                        request}, this.onEndJSONEditLoginInfoDelegate, this.onJSONEditLoginInfoCompletedDelegate, userState);
        }

        /// <summary>
        /// Same forwarding shape as the edit-login pair. This operation takes the base WCFRequest
        /// and yields a WCFTimeZoneResponse.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONGetTimeZoneList(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginJSONGetTimeZoneList(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFTimeZoneResponse IPortalService.EndJSONGetTimeZoneList(System.IAsyncResult result)
        {
            // The response type here must match the one OnEndJSONGetTimeZoneList declares, or that
            // adapter will not compile.
            return base.Channel.EndJSONGetTimeZoneList(result);
        }
        
        private System.IAsyncResult OnBeginJSONGetTimeZoneList(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            // The typed parameter of JSONGetTimeZoneListAsync guarantees that this cast succeeds.
            // A null request passes through the cast as null and goes on to the channel.
            OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONGetTimeZoneList(request, callback, asyncState);
        }
        
        private object[] OnEndJSONGetTimeZoneList(System.IAsyncResult result)
        {
            // Runs on the thread where the channel completes, not on the caller's context. Only
            // the later posted callback is marshalled back.
            OBTENEX.Portal.Contract.WCFModels.WCFTimeZoneResponse retVal = ((IPortalService)(this)).EndJSONGetTimeZoneList(result);
            return new object[] {
                    retVal};
        }
        
        private void OnJSONGetTimeZoneListCompleted(object state) {
            // No handler is attached by default, so a time-zone call made before subscribing to
            // JSONGetTimeZoneListCompleted loses its result.
            if ((this.JSONGetTimeZoneListCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                // e.Results is the one-element array from OnEndJSONGetTimeZoneList. It is null
                // when e.Error is set.
                this.JSONGetTimeZoneListCompleted(this, new JSONGetTimeZoneListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Trace: JSONGetTimeZoneListAsync(req) calls the overload with userState null. That
        /// overload builds { req }, OnBegin reads index 0, OnEnd returns { response }, and the
        /// handler receives that array with UserState null.
        /// </summary>
        public void JSONGetTimeZoneListAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
            this.JSONGetTimeZoneListAsync(request, null);
        }
        
        public void JSONGetTimeZoneListAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState) {
            if ((this.onBeginJSONGetTimeZoneListDelegate == null)) {
                this.onBeginJSONGetTimeZoneListDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONGetTimeZoneList);
            }
            if ((this.onEndJSONGetTimeZoneListDelegate == null)) {
                this.onEndJSONGetTimeZoneListDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONGetTimeZoneList);
            }
            if ((this.onJSONGetTimeZoneListCompletedDelegate == null)) {
                this.onJSONGetTimeZoneListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONGetTimeZoneListCompleted);
            }
            // The delegate fields passed here were filled by the three checks above, so
            // InvokeAsync never receives a null delegate from this method.
            base.InvokeAsync(this.onBeginJSONGetTimeZoneListDelegate, new object[] {
                        request}, this.onEndJSONGetTimeZoneListDelegate, this.onJSONGetTimeZoneListCompletedDelegate, userState);
        }

        /// <summary>
        /// Begin half of the subscription-setup operation. It takes a WCFAppleSubscriptionRequest
        /// rather than the base WCFRequest.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONSetupAppleSubscription(OBTENEX.Portal.Contract.WCFModels.WCFAppleSubscriptionRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginJSONSetupAppleSubscription(request, callback, asyncState);
        }
        
        /// <summary>
        /// Returns WCFPingResponse, the same response type used by the save, log and heartbeat
        /// operations. Those handlers receive that same type.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSetupAppleSubscription(System.IAsyncResult result)
        {
            return base.Channel.EndJSONSetupAppleSubscription(result);
        }
        
        private System.IAsyncResult OnBeginJSONSetupAppleSubscription(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            // The cast type must match the parameter type of JSONSetupAppleSubscriptionAsync.
            // Changing one without the other makes every call fail at this cast.
            OBTENEX.Portal.Contract.WCFModels.WCFAppleSubscriptionRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFAppleSubscriptionRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONSetupAppleSubscription(request, callback, asyncState);
        }
        
        private object[] OnEndJSONSetupAppleSubscription(System.IAsyncResult result)
        {
            // Exceptions from here do not reach the caller of JSONSetupAppleSubscriptionAsync.
            // They are captured and delivered through the completed event.
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSetupAppleSubscription(result);
            return new object[] {
                    retVal};
        }
        
        private void OnJSONSetupAppleSubscriptionCompleted(object state) {
            // Subscriptions to JSONSetupAppleSubscriptionCompleted are read at the moment each
            // call completes, so a handler added after the call started still receives its result.
            if ((this.JSONSetupAppleSubscriptionCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONSetupAppleSubscriptionCompleted(this, new JSONSetupAppleSubscriptionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Delegates to the two-argument overload with a null userState. It shares the same cached
        /// delegates and the same completion path.
        /// </summary>
        public void JSONSetupAppleSubscriptionAsync(OBTENEX.Portal.Contract.WCFModels.WCFAppleSubscriptionRequest request) {
            this.JSONSetupAppleSubscriptionAsync(request, null);
        }
        
        /// <summary>
        /// Each call runs independently through InvokeAsync. Overlapping calls each raise their own
        /// completed event, in whatever order the service replies.
        /// </summary>
        public void JSONSetupAppleSubscriptionAsync(OBTENEX.Portal.Contract.WCFModels.WCFAppleSubscriptionRequest request, object userState) {
            if ((this.onBeginJSONSetupAppleSubscriptionDelegate == null)) {
                this.onBeginJSONSetupAppleSubscriptionDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONSetupAppleSubscription);
            }
            if ((this.onEndJSONSetupAppleSubscriptionDelegate == null)) {
                this.onEndJSONSetupAppleSubscriptionDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONSetupAppleSubscription);
            }
            if ((this.onJSONSetupAppleSubscriptionCompletedDelegate == null)) {
                this.onJSONSetupAppleSubscriptionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSetupAppleSubscriptionCompleted);
            }
            // The request object is placed in the array, not copied by this code. Changes made to
            // it after this call may race with the outgoing call.
            base.InvokeAsync(this.onBeginJSONSetupAppleSubscriptionDelegate, new object[] {
                        request}, this.onEndJSONSetupAppleSubscriptionDelegate, this.onJSONSetupAppleSubscriptionCompletedDelegate, userState);
        }

        /// <summary>
        /// Begin half of the V2 user-data save. It carries a WCFUserDataRequest and is distinct
        /// from any other save operation on the interface.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONSaveUserDataV2(OBTENEX.Portal.Contract.WCFModels.WCFUserDataRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginJSONSaveUserDataV2(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSaveUserDataV2(System.IAsyncResult result)
        {
            // A WCFPingResponse here only tells the caller that the call completed. The saved data
            // is not echoed back in this response type.
            return base.Channel.EndJSONSaveUserDataV2(result);
        }
        
        private System.IAsyncResult OnBeginJSONSaveUserDataV2(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            // The element at index 0 is the only input. InvokeAsync passes no other arguments to
            // this operation.
            OBTENEX.Portal.Contract.WCFModels.WCFUserDataRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFUserDataRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONSaveUserDataV2(request, callback, asyncState);
        }
        
        private object[] OnEndJSONSaveUserDataV2(System.IAsyncResult result)
        {
            // Pairs with BeginJSONSaveUserDataV2. The IAsyncResult ties this End call to the exact
            // Begin that produced it.
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSaveUserDataV2(result);
            return new object[] {
                    retVal};
        }
        
        private void OnJSONSaveUserDataV2Completed(object state) {
            if ((this.JSONSaveUserDataV2Completed != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                // Handlers should check e.Error before reading the result. A failed save still
                // raises this event, with the error filled in.
                this.JSONSaveUserDataV2Completed(this, new JSONSaveUserDataV2CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Without a userState, a handler that serves several saves cannot tell which save
        /// finished.
        /// </summary>
        public void JSONSaveUserDataV2Async(OBTENEX.Portal.Contract.WCFModels.WCFUserDataRequest request) {
            this.JSONSaveUserDataV2Async(request, null);
        }
        
        /// <summary>
        /// Same lazy-delegate setup as the other operations. Each operation keeps its own three
        /// fields, so operations never share delegates.
        /// </summary>
        public void JSONSaveUserDataV2Async(OBTENEX.Portal.Contract.WCFModels.WCFUserDataRequest request, object userState) {
            if ((this.onBeginJSONSaveUserDataV2Delegate == null)) {
                this.onBeginJSONSaveUserDataV2Delegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONSaveUserDataV2);
            }
            if ((this.onEndJSONSaveUserDataV2Delegate == null)) {
                this.onEndJSONSaveUserDataV2Delegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONSaveUserDataV2);
            }
            if ((this.onJSONSaveUserDataV2CompletedDelegate == null)) {
                this.onJSONSaveUserDataV2CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSaveUserDataV2Completed);
            }
            // InvokeAsync returns immediately. The save has not reached the service when this
            // method returns.
            base.InvokeAsync(this.onBeginJSONSaveUserDataV2Delegate, new object[] {
                        request}, this.onEndJSONSaveUserDataV2Delegate, this.onJSONSaveUserDataV2CompletedDelegate, userState);
        }

        /// <summary>
        /// Begin half of the user-data fetch. It pairs with WCFUserDataResponse as its result type.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONGetUserData(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginJSONGetUserData(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFUserDataResponse IPortalService.EndJSONGetUserData(System.IAsyncResult result)
        {
            // Blocks until the reply arrives if called before the operation has finished. In the
            // event-based path, ClientBase calls it only after completion.
            return base.Channel.EndJSONGetUserData(result);
        }
        
        private System.IAsyncResult OnBeginJSONGetUserData(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
            // Goes through the explicit IPortalService implementation above, which then forwards
            // to base.Channel.
            return ((IPortalService)(this)).BeginJSONGetUserData(request, callback, asyncState);
        }
        
        private object[] OnEndJSONGetUserData(System.IAsyncResult result)
        {
            OBTENEX.Portal.Contract.WCFModels.WCFUserDataResponse retVal = ((IPortalService)(this)).EndJSONGetUserData(result);
            // The response object is the whole payload. Handlers read it from the first array
            // slot, via the typed args.
            return new object[] {
                    retVal};
        }
        
        private void OnJSONGetUserDataCompleted(object state) {
            if ((this.JSONGetUserDataCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                // This handler runs once per started call. Starting two fetches with different
                // userState values raises two events, which can be told apart by e.UserState.
                this.JSONGetUserDataCompleted(this, new JSONGetUserDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void JSONGetUserDataAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
            this.JSONGetUserDataAsync(request, null);
        }
        
        /// <summary>
        /// The request here is the base WCFRequest type, the same one accepted by the time-zone,
        /// heartbeat and Telme-prompt operations.
        /// </summary>
        public void JSONGetUserDataAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState) {
            if ((this.onBeginJSONGetUserDataDelegate == null)) {
                this.onBeginJSONGetUserDataDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONGetUserData);
            }
            if ((this.onEndJSONGetUserDataDelegate == null)) {
                this.onEndJSONGetUserDataDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONGetUserData);
            }
            if ((this.onJSONGetUserDataCompletedDelegate == null)) {
                this.onJSONGetUserDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONGetUserDataCompleted);
            }
            // The completion callback passed here is what moves the result back to the caller's
            // synchronization context.
            base.InvokeAsync(this.onBeginJSONGetUserDataDelegate, new object[] {
                        request}, this.onEndJSONGetUserDataDelegate, this.onJSONGetUserDataCompletedDelegate, userState);
        }

        /// <summary>
        /// Begin half of the TelmeViaMasterPrompt fetch. It accepts the base WCFRequest.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONGetTelmeViaMasterPrompt(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginJSONGetTelmeViaMasterPrompt(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaMasterPromptResponse IPortalService.EndJSONGetTelmeViaMasterPrompt(System.IAsyncResult result)
        {
            // Yields WCFTelmeViaMasterPromptResponse. This is the only operation in this part
            // whose End returns that type.
            return base.Channel.EndJSONGetTelmeViaMasterPrompt(result);
        }
        
        private System.IAsyncResult OnBeginJSONGetTelmeViaMasterPrompt(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            // The cast depends on the request having been placed at inValues[0] by
            // JSONGetTelmeViaMasterPromptAsync.
            OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
            // The asyncState forwarded here is ClientBase's internal context, not the caller's
            // userState. The userState is held separately and returned in the event args.
            return ((IPortalService)(this)).BeginJSONGetTelmeViaMasterPrompt(request, callback, asyncState);
        }
        
        private object[] OnEndJSONGetTelmeViaMasterPrompt(System.IAsyncResult result)
        {
            OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaMasterPromptResponse retVal = ((IPortalService)(this)).EndJSONGetTelmeViaMasterPrompt(result);
            // A one-element array again. The event args type for this operation receives exactly
            // this array as Results.
            return new object[] {
                    retVal};
        }
        
        private void OnJSONGetTelmeViaMasterPromptCompleted(object state) {
            if ((this.JSONGetTelmeViaMasterPromptCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                // e.Cancelled and e.UserState are copied as given by ClientBase. This method adds
                // no checks of its own.
                this.JSONGetTelmeViaMasterPromptCompleted(this, new JSONGetTelmeViaMasterPromptCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void JSONGetTelmeViaMasterPromptAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
            this.JSONGetTelmeViaMasterPromptAsync(request, null);
        }
        
        /// <summary>
        /// The delegate fields are shared by every call on this client, so once set they keep
        /// pointing at this instance's methods.
        /// </summary>
        public void JSONGetTelmeViaMasterPromptAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState) {
            if ((this.onBeginJSONGetTelmeViaMasterPromptDelegate == null)) {
                this.onBeginJSONGetTelmeViaMasterPromptDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONGetTelmeViaMasterPrompt);
            }
            if ((this.onEndJSONGetTelmeViaMasterPromptDelegate == null)) {
                this.onEndJSONGetTelmeViaMasterPromptDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONGetTelmeViaMasterPrompt);
            }
            if ((this.onJSONGetTelmeViaMasterPromptCompletedDelegate == null)) {
                this.onJSONGetTelmeViaMasterPromptCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONGetTelmeViaMasterPromptCompleted);
            }
            // Arguments are positional in InvokeAsync: begin delegate, inputs, end delegate,
            // completion callback, then userState.
            base.InvokeAsync(this.onBeginJSONGetTelmeViaMasterPromptDelegate, new object[] {
                        request}, this.onEndJSONGetTelmeViaMasterPromptDelegate, this.onJSONGetTelmeViaMasterPromptCompletedDelegate, userState);
        }

        /// <summary>
        /// Begin half of the conversation-message log call. It takes a
        /// WCFLogConversationMessageRequest.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONLogTelmeViaConversationMessage(OBTENEX.Portal.Contract.WCFModels.WCFLogConversationMessageRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginJSONLogTelmeViaConversationMessage(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONLogTelmeViaConversationMessage(System.IAsyncResult result)
        {
            // Returns the shared WCFPingResponse type, so handlers for this event receive the same
            // type as the save and heartbeat handlers.
            return base.Channel.EndJSONLogTelmeViaConversationMessage(result);
        }
        
        private System.IAsyncResult OnBeginJSONLogTelmeViaConversationMessage(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            // A null message request is passed on as null. Whether the service accepts null is up
            // to the service.
            OBTENEX.Portal.Contract.WCFModels.WCFLogConversationMessageRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFLogConversationMessageRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONLogTelmeViaConversationMessage(request, callback, asyncState);
        }
        
        private object[] OnEndJSONLogTelmeViaConversationMessage(System.IAsyncResult result)
        {
            // If the channel faulted, the exception is thrown here and ClientBase turns it into
            // e.Error for the completed handler.
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONLogTelmeViaConversationMessage(result);
            return new object[] {
                    retVal};
        }
        
        private void OnJSONLogTelmeViaConversationMessageCompleted(object state) {
            // Handlers attached to JSONLogTelmeViaConversationMessageCompleted receive only
            // completions of this log call, never those of other operations.
            if ((this.JSONLogTelmeViaConversationMessageCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONLogTelmeViaConversationMessageCompleted(this, new JSONLogTelmeViaConversationMessageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Fire-and-observe overload. The log call proceeds even if nobody is subscribed to its
        /// completion.
        /// </summary>
        public void JSONLogTelmeViaConversationMessageAsync(OBTENEX.Portal.Contract.WCFModels.WCFLogConversationMessageRequest request) {
            this.JSONLogTelmeViaConversationMessageAsync(request, null);
        }
        
        public void JSONLogTelmeViaConversationMessageAsync(OBTENEX.Portal.Contract.WCFModels.WCFLogConversationMessageRequest request, object userState) {
            if ((this.onBeginJSONLogTelmeViaConversationMessageDelegate == null)) {
                this.onBeginJSONLogTelmeViaConversationMessageDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONLogTelmeViaConversationMessage);
            }
            if ((this.onEndJSONLogTelmeViaConversationMessageDelegate == null)) {
                this.onEndJSONLogTelmeViaConversationMessageDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONLogTelmeViaConversationMessage);
            }
            if ((this.onJSONLogTelmeViaConversationMessageCompletedDelegate == null)) {
                // Created at most once per client. Its target is
                // OnJSONLogTelmeViaConversationMessageCompleted on this same instance.
                this.onJSONLogTelmeViaConversationMessageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONLogTelmeViaConversationMessageCompleted);
            }
            base.InvokeAsync(this.onBeginJSONLogTelmeViaConversationMessageDelegate, new object[] {
                        request}, this.onEndJSONLogTelmeViaConversationMessageDelegate, this.onJSONLogTelmeViaConversationMessageCompletedDelegate, userState);
        }

        /// <summary>
        /// Begin half of the play-data fetch. It takes a WCFPlayDataRequest, the only request type
        /// of that kind among these operations.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONGetPlayData(OBTENEX.Portal.Contract.WCFModels.WCFPlayDataRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginJSONGetPlayData(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPlayDataResponse IPortalService.EndJSONGetPlayData(System.IAsyncResult result)
        {
            // Returns WCFPlayDataResponse. The typed event args for this operation expose it from
            // the Results array.
            return base.Channel.EndJSONGetPlayData(result);
        }
        
        private System.IAsyncResult OnBeginJSONGetPlayData(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            // The cast must name WCFPlayDataRequest to match JSONGetPlayDataAsync. A base
            // WCFRequest placed at index 0 would fail here.
            OBTENEX.Portal.Contract.WCFModels.WCFPlayDataRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFPlayDataRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONGetPlayData(request, callback, asyncState);
        }
        
        private object[] OnEndJSONGetPlayData(System.IAsyncResult result)
        {
            // Called once per Begin. Calling it twice for the same IAsyncResult is not part of the
            // flow that InvokeAsync drives.
            OBTENEX.Portal.Contract.WCFModels.WCFPlayDataResponse retVal = ((IPortalService)(this)).EndJSONGetPlayData(result);
            return new object[] {
                    retVal};
        }
        
        private void OnJSONGetPlayDataCompleted(object state) {
            if ((this.JSONGetPlayDataCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                // The sender passed to handlers is this client instance, so one handler can serve
                // several clients and tell them apart by sender.
                this.JSONGetPlayDataCompleted(this, new JSONGetPlayDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// A null userState, as in every one-argument overload in this part.
        /// </summary>
        public void JSONGetPlayDataAsync(OBTENEX.Portal.Contract.WCFModels.WCFPlayDataRequest request) {
            this.JSONGetPlayDataAsync(request, null);
        }
        
        public void JSONGetPlayDataAsync(OBTENEX.Portal.Contract.WCFModels.WCFPlayDataRequest request, object userState) {
            // After the first call, these checks cost only field reads.
            if ((this.onBeginJSONGetPlayDataDelegate == null)) {
                this.onBeginJSONGetPlayDataDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONGetPlayData);
            }
            if ((this.onEndJSONGetPlayDataDelegate == null)) {
                this.onEndJSONGetPlayDataDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONGetPlayData);
            }
            if ((this.onJSONGetPlayDataCompletedDelegate == null)) {
                this.onJSONGetPlayDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONGetPlayDataCompleted);
            }
            // Completion comes back later through OnJSONGetPlayDataCompleted. Nothing from the
            // reply is available when this method returns.
            base.InvokeAsync(this.onBeginJSONGetPlayDataDelegate, new object[] {
                        request}, this.onEndJSONGetPlayDataDelegate, this.onJSONGetPlayDataCompletedDelegate, userState);
        }

        /// <summary>
        /// Begin half of the RCTHeartbeat call. It takes the base WCFRequest.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONRCTHeartbeat(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginJSONRCTHeartbeat(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONRCTHeartbeat(System.IAsyncResult result)
        {
            // Returns WCFPingResponse, like the other operations whose reply serves only to
            // confirm completion.
            return base.Channel.EndJSONRCTHeartbeat(result);
        }
        
        private System.IAsyncResult OnBeginJSONRCTHeartbeat(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
            // Same index-0 unpacking as every other OnBegin adapter. The heartbeat has a single
            // request argument.
            return ((IPortalService)(this)).BeginJSONRCTHeartbeat(request, callback, asyncState);
        }
        
        private object[] OnEndJSONRCTHeartbeat(System.IAsyncResult result)
        {
            // Wrapping the result in an array is required even for a single value, because
            // EndOperationDelegate returns object[].
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONRCTHeartbeat(result);
            return new object[] {
                    retVal};
        }
        
        private void OnJSONRCTHeartbeatCompleted(object state) {
            // With no subscriber, heartbeat results and faults go unseen, so failures of this call
            // surface only to attached handlers.
            if ((this.JSONRCTHeartbeatCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONRCTHeartbeatCompleted(this, new JSONRCTHeartbeatCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes null as userState to the two-argument JSONRCTHeartbeatAsync, so any handler sees
        /// e.UserState as null for calls made through this overload.
        /// </summary>
        public void JSONRCTHeartbeatAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
            this.JSONRCTHeartbeatAsync(request, null);
        }
}

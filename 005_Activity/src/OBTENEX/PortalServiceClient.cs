    
    
    public partial class PortalServiceClient : System.ServiceModel.ClientBase<IPortalService>, IPortalService {
        
        /// <summary>
        /// Explicit implementation of the interface's begin half. It hands the request, callback
        /// and state straight to base.Channel, the proxy that ClientBase builds for its endpoint,
        /// and returns the IAsyncResult that identifies the pending call. Because the
        /// implementation is explicit, it can only be reached through an IPortalService reference,
        /// which is why the private helpers below cast this before calling it. The EditorBrowsable
        /// Advanced attribute hides it from default IntelliSense listings, so callers are pointed
        /// toward the event-based Async method instead.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONSetPlayingSideAndStance(OBTENEX.Portal.Contract.WCFModels.WCFSetPlayingSideAndStanceRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJSONSetPlayingSideAndStance(request, callback, asyncState);
        }
        
        /// <summary>
        /// End half of the same pair. It must receive the IAsyncResult returned by
        /// BeginJSONSetPlayingSideAndStance on this client. The channel then yields the service's
        /// ping response, or rethrows any fault or communication error raised while the call was in
        /// flight.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSetPlayingSideAndStance(System.IAsyncResult result) {
            return base.Channel.EndJSONSetPlayingSideAndStance(result);
        }

        /// <summary>
        /// Adapter that matches ClientBase's BeginOperationDelegate signature, which passes
        /// arguments as an untyped object array. It unpacks that array and starts the call through
        /// the explicit interface member.
        /// </summary>
        private System.IAsyncResult OnBeginJSONSetPlayingSideAndStance(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // The array comes from JSONSetPlayingSideAndStanceAsync and holds exactly one element,
            // so index 0 is the request. A null request passes this cast and is forwarded
            // unchanged.
            OBTENEX.Portal.Contract.WCFModels.WCFSetPlayingSideAndStanceRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFSetPlayingSideAndStanceRequest)(inValues[0]));
            // The cast to IPortalService is required because the Begin method is an explicit
            // interface implementation and cannot be called by name on this.
            return ((IPortalService)(this)).BeginJSONSetPlayingSideAndStance(request, callback, asyncState);
        }
        
        /// <summary>
        /// Adapter for EndOperationDelegate. InvokeAsync calls it after the channel signals
        /// completion, and whatever array it returns becomes the Results of the completion state.
        /// </summary>
        private object[] OnEndJSONSetPlayingSideAndStance(System.IAsyncResult result) {
            // If this end call throws, InvokeAsync catches the exception and reports it through
            // the completed event's Error property, so it does not escape to the code that started
            // the call.
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSetPlayingSideAndStance(result);
            // Wrapping the single response in a one-element array fixes the layout that the
            // completed event args read: Results has length 1, and Results[0] is the
            // WCFPingResponse.
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// SendOrPostCallback that InvokeAsync runs once the operation has finished. It is posted
        /// through the AsyncOperation created when the call started, so if a synchronization
        /// context such as a UI thread was captured, handlers run on that context rather than on
        /// the thread that completed the network call.
        /// </summary>
        private void OnJSONSetPlayingSideAndStanceCompleted(object state) {
            // With no subscriber, the result is dropped silently, including any error. Callers
            // must attach to JSONSetPlayingSideAndStanceCompleted before starting the call if they
            // want to see the outcome.
            if ((this.JSONSetPlayingSideAndStanceCompleted != null)) {
                // InvokeAsync posts its own InvokeAsyncCompletedEventArgs as the callback state,
                // so this cast matches what arrives here.
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                // Results, Error, Cancelled and UserState are copied into the operation-specific
                // args type. Its Results is the one-element array built by
                // OnEndJSONSetPlayingSideAndStance. The userState passed to the Async method comes
                // back here, which lets a handler tell overlapping calls apart.
                this.JSONSetPlayingSideAndStanceCompleted(this, new JSONSetPlayingSideAndStanceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload that starts the call with no user state, so handlers receive a null
        /// UserState.
        /// </summary>
        public void JSONSetPlayingSideAndStanceAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetPlayingSideAndStanceRequest request) {
            this.JSONSetPlayingSideAndStanceAsync(request, null);
        }
        
        /// <summary>
        /// Event-based entry point. It returns as soon as the call is queued, and the outcome
        /// arrives only through JSONSetPlayingSideAndStanceCompleted.
        /// </summary>
        public void JSONSetPlayingSideAndStanceAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetPlayingSideAndStanceRequest request, object userState) {
            // The three delegates are created on first use and cached in fields, so later calls
            // reuse the same instances instead of allocating new ones. Each delegate wraps a fixed
            // method of this instance, so if two racing first calls each create one, the two
            // behave identically.
            if ((this.onBeginJSONSetPlayingSideAndStanceDelegate == null)) {
                this.onBeginJSONSetPlayingSideAndStanceDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONSetPlayingSideAndStance);
            }
            // The end adapter is cached in the same way, because InvokeAsync needs both the begin
            // and end delegates to drive one call.
            if ((this.onEndJSONSetPlayingSideAndStanceDelegate == null)) {
                this.onEndJSONSetPlayingSideAndStanceDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONSetPlayingSideAndStance);
            }
            // The completion callback is typed as SendOrPostCallback because InvokeAsync delivers
            // it through AsyncOperation posting rather than calling it directly.
            if ((this.onJSONSetPlayingSideAndStanceCompletedDelegate == null)) {
                this.onJSONSetPlayingSideAndStanceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSetPlayingSideAndStanceCompleted);
            }
            // InvokeAsync chains the pieces in order. It calls the begin delegate with the
            // one-element argument array, calls the end delegate when the channel completes, and
            // then posts the completion callback with userState attached.
            base.InvokeAsync(this.onBeginJSONSetPlayingSideAndStanceDelegate, new object[] {
                        request}, this.onEndJSONSetPlayingSideAndStanceDelegate, this.onJSONSetPlayingSideAndStanceCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Same begin forwarding as the other operations, here for WCFSetExerciseOptionsRequest.
        /// The channel belongs to this client instance, so every operation in this class goes out
        /// through the same endpoint configuration.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONSetExerciseOptions(OBTENEX.Portal.Contract.WCFModels.WCFSetExerciseOptionsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJSONSetExerciseOptions(request, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the same WCFPingResponse type as the playing side and stance operation. The End
        /// call must be paired with the IAsyncResult from BeginJSONSetExerciseOptions, not with one
        /// produced by a different operation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSetExerciseOptions(System.IAsyncResult result) {
            return base.Channel.EndJSONSetExerciseOptions(result);
        }

        /// <summary>
        /// Invoked by InvokeAsync with the argument array prepared in JSONSetExerciseOptionsAsync.
        /// </summary>
        private System.IAsyncResult OnBeginJSONSetExerciseOptions(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index 0 holds the WCFSetExerciseOptionsRequest placed there by the Async method. Any
            // other type in that slot would raise InvalidCastException at this line.
            OBTENEX.Portal.Contract.WCFModels.WCFSetExerciseOptionsRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFSetExerciseOptionsRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONSetExerciseOptions(request, callback, asyncState);
        }
        
        /// <summary>
        /// The one-element array returned here is what JSONSetExerciseOptionsCompletedEventArgs
        /// receives as Results.
        /// </summary>
        private object[] OnEndJSONSetExerciseOptions(System.IAsyncResult result) {
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSetExerciseOptions(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises JSONSetExerciseOptionsCompleted on the context captured when the call started,
        /// and is skipped entirely when nothing is subscribed.
        /// </summary>
        private void OnJSONSetExerciseOptionsCompleted(object state) {
            if ((this.JSONSetExerciseOptionsCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONSetExerciseOptionsCompleted(this, new JSONSetExerciseOptionsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes a null userState, so several overlapping calls made through this overload cannot
        /// be told apart by UserState in the handler.
        /// </summary>
        public void JSONSetExerciseOptionsAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetExerciseOptionsRequest request) {
            this.JSONSetExerciseOptionsAsync(request, null);
        }
        
        /// <summary>
        /// Queues the exercise options call. Each operation keeps its own trio of cached delegates,
        /// so calls for different operations can be in flight at the same time without sharing
        /// callbacks or event args types.
        /// </summary>
        public void JSONSetExerciseOptionsAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetExerciseOptionsRequest request, object userState) {
            if ((this.onBeginJSONSetExerciseOptionsDelegate == null)) {
                this.onBeginJSONSetExerciseOptionsDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONSetExerciseOptions);
            }
            if ((this.onEndJSONSetExerciseOptionsDelegate == null)) {
                this.onEndJSONSetExerciseOptionsDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONSetExerciseOptions);
            }
            if ((this.onJSONSetExerciseOptionsCompletedDelegate == null)) {
                this.onJSONSetExerciseOptionsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSetExerciseOptionsCompleted);
            }
            // Starts the call; this method returns before any response has arrived from the
            // service.
            base.InvokeAsync(this.onBeginJSONSetExerciseOptionsDelegate, new object[] {
                        request}, this.onEndJSONSetExerciseOptionsDelegate, this.onJSONSetExerciseOptionsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the promo code request to the channel as given. Nothing in this client inspects
        /// or alters the request object before it is sent.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONSetPromoCode(OBTENEX.Portal.Contract.WCFModels.WCFSetPromoCodeRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJSONSetPromoCode(request, callback, asyncState);
        }
        
        /// <summary>
        /// Yields the ping response for the promo code call. Anything the service reports about the
        /// code has to be read from that response or from the error the channel rethrows.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSetPromoCode(System.IAsyncResult result) {
            return base.Channel.EndJSONSetPromoCode(result);
        }

        /// <summary>
        /// Unpacks the promo code request from the one-element argument array and starts the begin
        /// half through the interface.
        /// </summary>
        private System.IAsyncResult OnBeginJSONSetPromoCode(object[] inValues, System.AsyncCallback callback, object asyncState) {
            OBTENEX.Portal.Contract.WCFModels.WCFSetPromoCodeRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFSetPromoCodeRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONSetPromoCode(request, callback, asyncState);
        }
        
        /// <summary>
        /// Runs after completion and wraps the ping response so that Results[0] holds it for the
        /// promo code event args.
        /// </summary>
        private object[] OnEndJSONSetPromoCode(System.IAsyncResult result) {
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSetPromoCode(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Turns the generic completion state into JSONSetPromoCodeCompletedEventArgs and raises
        /// JSONSetPromoCodeCompleted, but only when at least one handler is attached.
        /// </summary>
        private void OnJSONSetPromoCodeCompleted(object state) {
            if ((this.JSONSetPromoCodeCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONSetPromoCodeCompleted(this, new JSONSetPromoCodeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the promo code call with a null userState.
        /// </summary>
        public void JSONSetPromoCodeAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetPromoCodeRequest request) {
            this.JSONSetPromoCodeAsync(request, null);
        }
        
        /// <summary>
        /// Creates the promo code delegates once per client instance, then queues the call. The
        /// result is delivered only through the completed event.
        /// </summary>
        public void JSONSetPromoCodeAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetPromoCodeRequest request, object userState) {
            if ((this.onBeginJSONSetPromoCodeDelegate == null)) {
                this.onBeginJSONSetPromoCodeDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONSetPromoCode);
            }
            if ((this.onEndJSONSetPromoCodeDelegate == null)) {
                this.onEndJSONSetPromoCodeDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONSetPromoCode);
            }
            if ((this.onJSONSetPromoCodeCompletedDelegate == null)) {
                this.onJSONSetPromoCodeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSetPromoCodeCompleted);
            }
            base.InvokeAsync(this.onBeginJSONSetPromoCodeDelegate, new object[] {
                        request}, this.onEndJSONSetPromoCodeDelegate, this.onJSONSetPromoCodeCompletedDelegate, userState);
        }
        
        /// <summary>
        /// The request type here is WCFSetLastReviewRequest, whose name differs from the
        /// operation's name. The same type has to appear in the cast inside
        /// OnBeginJSONSetLastAppleReviewRequest and in both Async overloads, or the cast at
        /// dispatch time fails.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONSetLastAppleReviewRequest(OBTENEX.Portal.Contract.WCFModels.WCFSetLastReviewRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJSONSetLastAppleReviewRequest(request, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the last review request call and returns a WCFPingResponse, like the other
        /// setter operations in this class.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSetLastAppleReviewRequest(System.IAsyncResult result) {
            return base.Channel.EndJSONSetLastAppleReviewRequest(result);
        }

        /// <summary>
        /// Recovers the WCFSetLastReviewRequest from slot 0 of the array built by
        /// JSONSetLastAppleReviewRequestAsync.
        /// </summary>
        private System.IAsyncResult OnBeginJSONSetLastAppleReviewRequest(object[] inValues, System.AsyncCallback callback, object asyncState) {
            OBTENEX.Portal.Contract.WCFModels.WCFSetLastReviewRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFSetLastReviewRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONSetLastAppleReviewRequest(request, callback, asyncState);
        }
        
        /// <summary>
        /// Packs the ping response into a single-element array, which is the Results layout
        /// expected by JSONSetLastAppleReviewRequestCompletedEventArgs.
        /// </summary>
        private object[] OnEndJSONSetLastAppleReviewRequest(System.IAsyncResult result) {
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSetLastAppleReviewRequest(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Delivers the outcome of the last review request through its event. An error from the end
        /// call reaches handlers here through e.Error rather than as a thrown exception.
        /// </summary>
        private void OnJSONSetLastAppleReviewRequestCompleted(object state) {
            if ((this.JSONSetLastAppleReviewRequestCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONSetLastAppleReviewRequestCompleted(this, new JSONSetLastAppleReviewRequestCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void JSONSetLastAppleReviewRequestAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetLastReviewRequest request) {
            this.JSONSetLastAppleReviewRequestAsync(request, null);
        }
        
        /// <summary>
        /// Lazily builds the three delegates for this operation, then hands them to InvokeAsync
        /// together with the single request and the caller's userState.
        /// </summary>
        public void JSONSetLastAppleReviewRequestAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetLastReviewRequest request, object userState) {
            if ((this.onBeginJSONSetLastAppleReviewRequestDelegate == null)) {
                this.onBeginJSONSetLastAppleReviewRequestDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONSetLastAppleReviewRequest);
            }
            if ((this.onEndJSONSetLastAppleReviewRequestDelegate == null)) {
                this.onEndJSONSetLastAppleReviewRequestDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONSetLastAppleReviewRequest);
            }
            if ((this.onJSONSetLastAppleReviewRequestCompletedDelegate == null)) {
                this.onJSONSetLastAppleReviewRequestCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSetLastAppleReviewRequestCompleted);
            }
            base.InvokeAsync(this.onBeginJSONSetLastAppleReviewRequestDelegate, new object[] {
                        request}, this.onEndJSONSetLastAppleReviewRequestDelegate, this.onJSONSetLastAppleReviewRequestCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Begin half for the getting-started-shown flag. As with every other operation in this
        /// class, it adds no logic beyond forwarding to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONSetGettingStartedShownRequest(OBTENEX.Portal.Contract.WCFModels.WCFSetGettingStartedShownRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJSONSetGettingStartedShownRequest(request, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the ping response for the getting-started-shown call, or rethrows whatever error
        /// the channel recorded while the call was in flight.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSetGettingStartedShownRequest(System.IAsyncResult result) {
            return base.Channel.EndJSONSetGettingStartedShownRequest(result);
        }

        /// <summary>
        /// Takes the WCFSetGettingStartedShownRequest from the first and only element of inValues.
        /// </summary>
        private System.IAsyncResult OnBeginJSONSetGettingStartedShownRequest(object[] inValues, System.AsyncCallback callback, object asyncState) {
            OBTENEX.Portal.Contract.WCFModels.WCFSetGettingStartedShownRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFSetGettingStartedShownRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONSetGettingStartedShownRequest(request, callback, asyncState);
        }
        
        /// <summary>
        /// Result packing for the getting-started-shown call; the array always has exactly one
        /// element.
        /// </summary>
        private object[] OnEndJSONSetGettingStartedShownRequest(System.IAsyncResult result) {
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSetGettingStartedShownRequest(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises JSONSetGettingStartedShownRequestCompleted with the copied Results, Error,
        /// Cancelled and UserState, or does nothing when the event has no subscribers.
        /// </summary>
        private void OnJSONSetGettingStartedShownRequestCompleted(object state) {
            if ((this.JSONSetGettingStartedShownRequestCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONSetGettingStartedShownRequestCompleted(this, new JSONSetGettingStartedShownRequestCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void JSONSetGettingStartedShownRequestAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetGettingStartedShownRequest request) {
            this.JSONSetGettingStartedShownRequestAsync(request, null);
        }
        
        /// <summary>
        /// Same queuing pattern as the other operations: cache the delegates on first use, then let
        /// InvokeAsync run begin, end and completion in sequence.
        /// </summary>
        public void JSONSetGettingStartedShownRequestAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetGettingStartedShownRequest request, object userState) {
            if ((this.onBeginJSONSetGettingStartedShownRequestDelegate == null)) {
                this.onBeginJSONSetGettingStartedShownRequestDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONSetGettingStartedShownRequest);
            }
            if ((this.onEndJSONSetGettingStartedShownRequestDelegate == null)) {
                this.onEndJSONSetGettingStartedShownRequestDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONSetGettingStartedShownRequest);
            }
            if ((this.onJSONSetGettingStartedShownRequestCompletedDelegate == null)) {
                this.onJSONSetGettingStartedShownRequestCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSetGettingStartedShownRequestCompleted);
            }
            base.InvokeAsync(this.onBeginJSONSetGettingStartedShownRequestDelegate, new object[] {
                        request}, this.onEndJSONSetGettingStartedShownRequestDelegate, this.onJSONSetGettingStartedShownRequestCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Accepting the terms of use takes the base WCFRequest type with no operation-specific
        /// request class, so only the fields that WCFRequest carries are sent.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONAcceptTermsOfUse(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJSONAcceptTermsOfUse(request, callback, asyncState);
        }
        
        /// <summary>
        /// The acknowledgement comes back as a WCFPingResponse, the same type returned by the
        /// setter operations.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONAcceptTermsOfUse(System.IAsyncResult result) {
            return base.Channel.EndJSONAcceptTermsOfUse(result);
        }

        /// <summary>
        /// Casts slot 0 to WCFRequest. Any subclass of WCFRequest would also pass this cast.
        /// </summary>
        private System.IAsyncResult OnBeginJSONAcceptTermsOfUse(object[] inValues, System.AsyncCallback callback, object asyncState) {
            OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONAcceptTermsOfUse(request, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the acceptance response for JSONAcceptTermsOfUseCompletedEventArgs.
        /// </summary>
        private object[] OnEndJSONAcceptTermsOfUse(System.IAsyncResult result) {
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONAcceptTermsOfUse(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Routes the terms-of-use outcome to JSONAcceptTermsOfUseCompleted through the captured
        /// synchronization context.
        /// </summary>
        private void OnJSONAcceptTermsOfUseCompleted(object state) {
            if ((this.JSONAcceptTermsOfUseCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONAcceptTermsOfUseCompleted(this, new JSONAcceptTermsOfUseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void JSONAcceptTermsOfUseAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
            this.JSONAcceptTermsOfUseAsync(request, null);
        }
        
        /// <summary>
        /// Queues the terms-of-use call. If JSONAcceptTermsOfUseCompleted is not subscribed
        /// beforehand, a failure here goes unnoticed.
        /// </summary>
        public void JSONAcceptTermsOfUseAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState) {
            if ((this.onBeginJSONAcceptTermsOfUseDelegate == null)) {
                this.onBeginJSONAcceptTermsOfUseDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONAcceptTermsOfUse);
            }
            if ((this.onEndJSONAcceptTermsOfUseDelegate == null)) {
                this.onEndJSONAcceptTermsOfUseDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONAcceptTermsOfUse);
            }
            if ((this.onJSONAcceptTermsOfUseCompletedDelegate == null)) {
                this.onJSONAcceptTermsOfUseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONAcceptTermsOfUseCompleted);
            }
            base.InvokeAsync(this.onBeginJSONAcceptTermsOfUseDelegate, new object[] {
                        request}, this.onEndJSONAcceptTermsOfUseDelegate, this.onJSONAcceptTermsOfUseCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Begin half for storing the goal. The WCFSetTelmeViaGoalRequest object is forwarded
        /// without being changed.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONSetTelmeViaGoal(OBTENEX.Portal.Contract.WCFModels.WCFSetTelmeViaGoalRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJSONSetTelmeViaGoal(request, callback, asyncState);
        }
        
        /// <summary>
        /// The goal write returns only a WCFPingResponse, not the stored goal.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFPingResponse IPortalService.EndJSONSetTelmeViaGoal(System.IAsyncResult result) {
            return base.Channel.EndJSONSetTelmeViaGoal(result);
        }

        /// <summary>
        /// Unpacks the goal request that JSONSetTelmeViaGoalAsync placed at index 0.
        /// </summary>
        private System.IAsyncResult OnBeginJSONSetTelmeViaGoal(object[] inValues, System.AsyncCallback callback, object asyncState) {
            OBTENEX.Portal.Contract.WCFModels.WCFSetTelmeViaGoalRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFSetTelmeViaGoalRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONSetTelmeViaGoal(request, callback, asyncState);
        }
        
        /// <summary>
        /// The ping response becomes Results[0] for JSONSetTelmeViaGoalCompletedEventArgs.
        /// </summary>
        private object[] OnEndJSONSetTelmeViaGoal(System.IAsyncResult result) {
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse retVal = ((IPortalService)(this)).EndJSONSetTelmeViaGoal(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises JSONSetTelmeViaGoalCompleted once the write has finished. A handler that then
        /// starts JSONGetTelmeViaGoalAsync issues the read only after the write's response has
        /// arrived.
        /// </summary>
        private void OnJSONSetTelmeViaGoalCompleted(object state) {
            if ((this.JSONSetTelmeViaGoalCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONSetTelmeViaGoalCompleted(this, new JSONSetTelmeViaGoalCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void JSONSetTelmeViaGoalAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetTelmeViaGoalRequest request) {
            this.JSONSetTelmeViaGoalAsync(request, null);
        }
        
        /// <summary>
        /// Builds and caches the goal-write delegates before queuing the call.
        /// </summary>
        public void JSONSetTelmeViaGoalAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetTelmeViaGoalRequest request, object userState) {
            if ((this.onBeginJSONSetTelmeViaGoalDelegate == null)) {
                this.onBeginJSONSetTelmeViaGoalDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONSetTelmeViaGoal);
            }
            if ((this.onEndJSONSetTelmeViaGoalDelegate == null)) {
                this.onEndJSONSetTelmeViaGoalDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONSetTelmeViaGoal);
            }
            if ((this.onJSONSetTelmeViaGoalCompletedDelegate == null)) {
                this.onJSONSetTelmeViaGoalCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONSetTelmeViaGoalCompleted);
            }
            // The goal is sent the same way. The response is a ping, so the stored goal has to be
            // read back with JSONGetTelmeViaGoalAsync.
            base.InvokeAsync(this.onBeginJSONSetTelmeViaGoalDelegate, new object[] {
                        request}, this.onEndJSONSetTelmeViaGoalDelegate, this.onJSONSetTelmeViaGoalCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Reading the goal sends only a base WCFRequest, so the request carries no goal data of
        /// its own.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONGetTelmeViaGoal(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJSONGetTelmeViaGoal(request, callback, asyncState);
        }
        
        /// <summary>
        /// The End half here is typed to WCFTelmeViaGoalResponse, which differs from the ping type
        /// used by the goal write.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaGoalResponse IPortalService.EndJSONGetTelmeViaGoal(System.IAsyncResult result) {
            return base.Channel.EndJSONGetTelmeViaGoal(result);
        }

        /// <summary>
        /// Slot 0 holds the WCFRequest passed to JSONGetTelmeViaGoalAsync.
        /// </summary>
        private System.IAsyncResult OnBeginJSONGetTelmeViaGoal(object[] inValues, System.AsyncCallback callback, object asyncState) {
            OBTENEX.Portal.Contract.WCFModels.WCFRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONGetTelmeViaGoal(request, callback, asyncState);
        }
        
        private object[] OnEndJSONGetTelmeViaGoal(System.IAsyncResult result) {
            // The single result element is a WCFTelmeViaGoalResponse rather than a ping. The
            // JSONGetTelmeViaGoalCompletedEventArgs built from it must expect that type.
            OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaGoalResponse retVal = ((IPortalService)(this)).EndJSONGetTelmeViaGoal(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Hands the goal response, or the error from the end call, to JSONGetTelmeViaGoalCompleted
        /// handlers on the captured context.
        /// </summary>
        private void OnJSONGetTelmeViaGoalCompleted(object state) {
            if ((this.JSONGetTelmeViaGoalCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONGetTelmeViaGoalCompleted(this, new JSONGetTelmeViaGoalCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the goal read with a null userState.
        /// </summary>
        public void JSONGetTelmeViaGoalAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request) {
            this.JSONGetTelmeViaGoalAsync(request, null);
        }
        
        public void JSONGetTelmeViaGoalAsync(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, object userState) {
            if ((this.onBeginJSONGetTelmeViaGoalDelegate == null)) {
                this.onBeginJSONGetTelmeViaGoalDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONGetTelmeViaGoal);
            }
            if ((this.onEndJSONGetTelmeViaGoalDelegate == null)) {
                this.onEndJSONGetTelmeViaGoalDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONGetTelmeViaGoal);
            }
            if ((this.onJSONGetTelmeViaGoalCompletedDelegate == null)) {
                this.onJSONGetTelmeViaGoalCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONGetTelmeViaGoalCompleted);
            }
            // The goal read is queued like the writes. Its result is available only inside
            // JSONGetTelmeViaGoalCompleted, not when this method returns.
            base.InvokeAsync(this.onBeginJSONGetTelmeViaGoalDelegate, new object[] {
                        request}, this.onEndJSONGetTelmeViaGoalDelegate, this.onJSONGetTelmeViaGoalCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Begin half for storing the AI memory data, forwarding the WCFSetAIMemoryRequest to the
        /// channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONSetAIMemory(OBTENEX.Portal.Contract.WCFModels.WCFSetAIMemoryRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginJSONSetAIMemory(request, callback, asyncState);
        }
        
        /// <summary>
        /// Unlike the ping-returning setters, this end call yields a WCFAIMemoryResponse.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryResponse IPortalService.EndJSONSetAIMemory(System.IAsyncResult result) {
            return base.Channel.EndJSONSetAIMemory(result);
        }

        /// <summary>
        /// Recovers the WCFSetAIMemoryRequest from the one-element argument array.
        /// </summary>
        private System.IAsyncResult OnBeginJSONSetAIMemory(object[] inValues, System.AsyncCallback callback, object asyncState) {
            OBTENEX.Portal.Contract.WCFModels.WCFSetAIMemoryRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFSetAIMemoryRequest)(inValues[0]));
            return ((IPortalService)(this)).BeginJSONSetAIMemory(request, callback, asyncState);
        }
        
        /// <summary>
        /// Results[0] here is a WCFAIMemoryResponse, so JSONSetAIMemoryCompletedEventArgs must read
        /// that type from the array.
        /// </summary>
        private object[] OnEndJSONSetAIMemory(System.IAsyncResult result) {
            OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryResponse retVal = ((IPortalService)(this)).EndJSONSetAIMemory(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises JSONSetAIMemoryCompleted with the copied completion state, but only when a
        /// handler is attached.
        /// </summary>
        private void OnJSONSetAIMemoryCompleted(object state) {
            if ((this.JSONSetAIMemoryCompleted != null)) {
                System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
                this.JSONSetAIMemoryCompleted(this, new JSONSetAIMemoryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the AI memory call with a null userState by delegating to the two-argument
        /// overload.
        /// </summary>
        public void JSONSetAIMemoryAsync(OBTENEX.Portal.Contract.WCFModels.WCFSetAIMemoryRequest request) {
            this.JSONSetAIMemoryAsync(request, null);
        }
    }


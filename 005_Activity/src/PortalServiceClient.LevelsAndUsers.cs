public partial class PortalServiceClient : System.ServiceModel.ClientBase<IPortalService>, IPortalService {
    /// <summary>
    /// Runs as the completion callback that InvokeAsync posts back through the
    /// SynchronizationContext captured when the call started, so under a UI context the handlers
    /// run on the thread that started the call. If nothing is subscribed to
    /// SaveRomCalibrationCompleted, the result is dropped without error. The state is the
    /// InvokeAsyncCompletedEventArgs built by ClientBase, and its Results, Error, Cancelled and
    /// UserState are passed on to the typed args.
    /// </summary>
    private void OnSaveRomCalibrationCompleted(object state) {
        if ((this.SaveRomCalibrationCompleted != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.SaveRomCalibrationCompleted(this, new SaveRomCalibrationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Passes a null userState, so handlers cannot tell overlapping SaveRomCalibration calls apart
    /// by e.UserState.
    /// </summary>
    public void SaveRomCalibrationAsync(OBTENEX.Portal.Contract.WCFModels.WCFRomCalibration wcfRom) {
        this.SaveRomCalibrationAsync(wcfRom, null);
    }
    
    /// <summary>
    /// Starts the save without blocking, and the outcome arrives only through
    /// SaveRomCalibrationCompleted. The three delegate fields are filled on the first call and
    /// reused on later calls, so repeated calls create no new delegates.
    /// </summary>
    public void SaveRomCalibrationAsync(OBTENEX.Portal.Contract.WCFModels.WCFRomCalibration wcfRom, object userState) {
        // The begin delegate receives the packed argument array below and turns it back into typed
        // arguments for the channel call.
        if ((this.onBeginSaveRomCalibrationDelegate == null)) {
            this.onBeginSaveRomCalibrationDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginSaveRomCalibration);
        }
        // The end delegate collects the reply once the channel signals completion.
        if ((this.onEndSaveRomCalibrationDelegate == null)) {
            this.onEndSaveRomCalibrationDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndSaveRomCalibration);
        }
        // This SendOrPostCallback is what ClientBase posts back to the caller's context with the
        // finished results.
        if ((this.onSaveRomCalibrationCompletedDelegate == null)) {
            this.onSaveRomCalibrationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveRomCalibrationCompleted);
        }
        // The object array is the only route from the caller's arguments to the begin delegate,
        // and its single slot holds wcfRom. userState travels with the call and comes back as
        // e.UserState.
        base.InvokeAsync(this.onBeginSaveRomCalibrationDelegate, new object[] {
                    wcfRom}, this.onEndSaveRomCalibrationDelegate, this.onSaveRomCalibrationCompletedDelegate, userState);
    }
    
    /// <summary>
    /// This is an explicit interface implementation, reachable only through an IPortalService
    /// reference, which is why the OnBegin adapters cast this before calling it. The attribute
    /// hides it from IntelliSense under default editor settings.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginGetProgram(int moduleId, int programId, int clientId, System.AsyncCallback callback, object asyncState) {
        // base.Channel sends the request. The IAsyncResult returned here must later be handed to
        // EndGetProgram to collect the response.
        return base.Channel.BeginGetProgram(moduleId, programId, clientId, callback, asyncState);
    }
    
    /// <summary>
    /// If called before the operation finishes, this blocks until it completes. Service faults and
    /// communication errors surface here as exceptions, not in the return value.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse IPortalService.EndGetProgram(System.IAsyncResult result) {
        return base.Channel.EndGetProgram(result);
    }
    
    /// <summary>
    /// This adapter matches ClientBase.BeginOperationDelegate and reads the array packed by
    /// GetProgramAsync by position, so the order there and here must agree. For example,
    /// GetProgramAsync(3, 7, 12) packs {3, 7, 12}, giving moduleId 3, programId 7 and clientId 12.
    /// Swapping two entries would quietly request a different program.
    /// </summary>
    private System.IAsyncResult OnBeginGetProgram(object[] inValues, System.AsyncCallback callback, object asyncState) {
        // These are unboxing casts: a slot holding null throws NullReferenceException, and a slot
        // holding a non-int throws InvalidCastException.
        int moduleId = ((int)(inValues[0]));
        int programId = ((int)(inValues[1]));
        int clientId = ((int)(inValues[2]));
        return ((IPortalService)(this)).BeginGetProgram(moduleId, programId, clientId, callback, asyncState);
    }
    
    /// <summary>
    /// ClientBase calls this after completion and wraps the single response in a one-element array
    /// that becomes e.Results. If EndGetProgram throws, ClientBase reports the exception as e.Error
    /// instead of results.
    /// </summary>
    private object[] OnEndGetProgram(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse retVal = ((IPortalService)(this)).EndGetProgram(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// This posts the GetProgram outcome to subscribers. The typed args receive the raw results
    /// array together with the error, the cancel flag and the caller's userState.
    /// </summary>
    private void OnGetProgramCompleted(object state) {
        // Reading the event field and finding it null means nobody is listening, so the finished
        // call is ignored.
        if ((this.GetProgramCompleted != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.GetProgramCompleted(this, new GetProgramCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Uses a null userState, so only call order, not state, can match overlapping GetProgram
    /// replies to requests.
    /// </summary>
    public void GetProgramAsync(int moduleId, int programId, int clientId) {
        this.GetProgramAsync(moduleId, programId, clientId, null);
    }
    
    /// <summary>
    /// The delegates are created on the first call and cached, so each later call reuses them.
    /// </summary>
    public void GetProgramAsync(int moduleId, int programId, int clientId, object userState) {
        if ((this.onBeginGetProgramDelegate == null)) {
            this.onBeginGetProgramDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginGetProgram);
        }
        if ((this.onEndGetProgramDelegate == null)) {
            this.onEndGetProgramDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndGetProgram);
        }
        if ((this.onGetProgramCompletedDelegate == null)) {
            this.onGetProgramCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProgramCompleted);
        }
        // The order moduleId, programId, clientId is what OnBeginGetProgram relies on at indices 0
        // to 2.
        base.InvokeAsync(this.onBeginGetProgramDelegate, new object[] {
                    moduleId,
                    programId,
                    clientId}, this.onEndGetProgramDelegate, this.onGetProgramCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Forwards the difficulty request to the channel with the configurations array as given.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginCalculateDifficulty(string moduleType, string version, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginCalculateDifficulty(moduleType, version, configurations, callback, asyncState);
    }
    
    /// <summary>
    /// Returns the WCFCalculateDifficultyResponse of the call started by the matching Begin and
    /// rethrows any failure of that call.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFCalculateDifficultyResponse IPortalService.EndCalculateDifficulty(System.IAsyncResult result) {
        return base.Channel.EndCalculateDifficulty(result);
    }
    
    /// <summary>
    /// The two string slots use reference casts, so a null passes through as null rather than
    /// throwing, and only a value of the wrong type throws. The configurations cast hands on the
    /// same array instance without copying it.
    /// </summary>
    private System.IAsyncResult OnBeginCalculateDifficulty(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string moduleType = ((string)(inValues[0]));
        string version = ((string)(inValues[1]));
        OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations = ((OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[])(inValues[2]));
        return ((IPortalService)(this)).BeginCalculateDifficulty(moduleType, version, configurations, callback, asyncState);
    }
    
    /// <summary>
    /// The one-element array carries the difficulty response into e.Results for
    /// OnCalculateDifficultyCompleted.
    /// </summary>
    private object[] OnEndCalculateDifficulty(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFCalculateDifficultyResponse retVal = ((IPortalService)(this)).EndCalculateDifficulty(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Raises CalculateDifficultyCompleted through the captured context. A failed call still
    /// arrives here, with Error set.
    /// </summary>
    private void OnCalculateDifficultyCompleted(object state) {
        if ((this.CalculateDifficultyCompleted != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.CalculateDifficultyCompleted(this, new CalculateDifficultyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Delegates to the full overload with a null userState.
    /// </summary>
    public void CalculateDifficultyAsync(string moduleType, string version, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations) {
        this.CalculateDifficultyAsync(moduleType, version, configurations, null);
    }
    
    /// <summary>
    /// Sends moduleType, version and configurations without waiting, and the reply comes back only
    /// through CalculateDifficultyCompleted.
    /// </summary>
    public void CalculateDifficultyAsync(string moduleType, string version, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations, object userState) {
        if ((this.onBeginCalculateDifficultyDelegate == null)) {
            this.onBeginCalculateDifficultyDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginCalculateDifficulty);
        }
        if ((this.onEndCalculateDifficultyDelegate == null)) {
            this.onEndCalculateDifficultyDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndCalculateDifficulty);
        }
        if ((this.onCalculateDifficultyCompletedDelegate == null)) {
            this.onCalculateDifficultyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCalculateDifficultyCompleted);
        }
        // The slots are 0 moduleType, 1 version and 2 configurations, the order
        // OnBeginCalculateDifficulty reads back.
        base.InvokeAsync(this.onBeginCalculateDifficultyDelegate, new object[] {
                    moduleType,
                    version,
                    configurations}, this.onEndCalculateDifficultyDelegate, this.onCalculateDifficultyCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Forwards levelId, difficulty and the configurations to the channel's begin call for level
    /// generation.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginGenerateLevelByDifficulty(int levelId, int difficulty, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGenerateLevelByDifficulty(levelId, difficulty, configurations, callback, asyncState);
    }
    
    /// <summary>
    /// Gives back the WCFGenerateLevelByDifficultyResponse for the IAsyncResult from the matching
    /// begin call.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFGenerateLevelByDifficultyResponse IPortalService.EndGenerateLevelByDifficulty(System.IAsyncResult result) {
        return base.Channel.EndGenerateLevelByDifficulty(result);
    }
    
    /// <summary>
    /// For example, GenerateLevelByDifficultyAsync(5, 2, cfg) packs {5, 2, cfg}, giving levelId 5
    /// and difficulty 2. Both ints are unboxed, so a swapped or null slot throws here instead of
    /// reaching the service.
    /// </summary>
    private System.IAsyncResult OnBeginGenerateLevelByDifficulty(object[] inValues, System.AsyncCallback callback, object asyncState) {
        int levelId = ((int)(inValues[0]));
        int difficulty = ((int)(inValues[1]));
        OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations = ((OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[])(inValues[2]));
        return ((IPortalService)(this)).BeginGenerateLevelByDifficulty(levelId, difficulty, configurations, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the generated-level response as the single result element.
    /// </summary>
    private object[] OnEndGenerateLevelByDifficulty(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFGenerateLevelByDifficultyResponse retVal = ((IPortalService)(this)).EndGenerateLevelByDifficulty(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Dispatches the generation outcome to GenerateLevelByDifficultyCompleted subscribers on the
    /// captured context.
    /// </summary>
    private void OnGenerateLevelByDifficultyCompleted(object state) {
        if ((this.GenerateLevelByDifficultyCompleted != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.GenerateLevelByDifficultyCompleted(this, new GenerateLevelByDifficultyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Uses a null userState, leaving overlapping generation requests indistinguishable in
    /// handlers.
    /// </summary>
    public void GenerateLevelByDifficultyAsync(int levelId, int difficulty, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations) {
        this.GenerateLevelByDifficultyAsync(levelId, difficulty, configurations, null);
    }
    
    /// <summary>
    /// Starts generation without blocking. Like the other async methods here, it fills its three
    /// cached delegates lazily before calling InvokeAsync.
    /// </summary>
    public void GenerateLevelByDifficultyAsync(int levelId, int difficulty, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations, object userState) {
        if ((this.onBeginGenerateLevelByDifficultyDelegate == null)) {
            this.onBeginGenerateLevelByDifficultyDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginGenerateLevelByDifficulty);
        }
        if ((this.onEndGenerateLevelByDifficultyDelegate == null)) {
            this.onEndGenerateLevelByDifficultyDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndGenerateLevelByDifficulty);
        }
        if ((this.onGenerateLevelByDifficultyCompletedDelegate == null)) {
            this.onGenerateLevelByDifficultyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGenerateLevelByDifficultyCompleted);
        }
        // Index order levelId, difficulty, configurations must match
        // OnBeginGenerateLevelByDifficulty.
        base.InvokeAsync(this.onBeginGenerateLevelByDifficultyDelegate, new object[] {
                    levelId,
                    difficulty,
                    configurations}, this.onEndGenerateLevelByDifficultyDelegate, this.onGenerateLevelByDifficultyCompletedDelegate, userState);
    }
    
    /// <summary>
    /// Forwards the five module-configuration arguments to the channel in declaration order.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginChangeModuleConfigs(int moduleid, string stance, string playingSide, int levelid, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginChangeModuleConfigs(moduleid, stance, playingSide, levelid, configurations, callback, asyncState);
    }
    
    /// <summary>
    /// The reply type is WCFProgramResponse, the same type GetProgram returns, so completion
    /// handlers for both operations receive the same response shape.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse IPortalService.EndChangeModuleConfigs(System.IAsyncResult result) {
        return base.Channel.EndChangeModuleConfigs(result);
    }
    
    /// <summary>
    /// Five slots of mixed types are read by position. For example, ChangeModuleConfigsAsync(4, s,
    /// p, 9, cfg) packs {4, s, p, 9, cfg}, so moduleid is 4 and levelid is 9. The strings stance
    /// and playingSide may be null, but null in either int slot throws on unboxing.
    /// </summary>
    private System.IAsyncResult OnBeginChangeModuleConfigs(object[] inValues, System.AsyncCallback callback, object asyncState) {
        int moduleid = ((int)(inValues[0]));
        string stance = ((string)(inValues[1]));
        string playingSide = ((string)(inValues[2]));
        int levelid = ((int)(inValues[3]));
        OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations = ((OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[])(inValues[4]));
        return ((IPortalService)(this)).BeginChangeModuleConfigs(moduleid, stance, playingSide, levelid, configurations, callback, asyncState);
    }
    
    /// <summary>
    /// Packs the program response returned by the module-config change into e.Results.
    /// </summary>
    private object[] OnEndChangeModuleConfigs(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse retVal = ((IPortalService)(this)).EndChangeModuleConfigs(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Raises ChangeModuleConfigsCompleted on the captured context with the results array, error,
    /// cancel flag and userState.
    /// </summary>
    private void OnChangeModuleConfigsCompleted(object state) {
        if ((this.ChangeModuleConfigsCompleted != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.ChangeModuleConfigsCompleted(this, new ChangeModuleConfigsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// The short overload passes null as userState.
    /// </summary>
    public void ChangeModuleConfigsAsync(int moduleid, string stance, string playingSide, int levelid, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations) {
        this.ChangeModuleConfigsAsync(moduleid, stance, playingSide, levelid, configurations, null);
    }
    
    /// <summary>
    /// Starts the module-config change without blocking, and the result is delivered only through
    /// ChangeModuleConfigsCompleted.
    /// </summary>
    public void ChangeModuleConfigsAsync(int moduleid, string stance, string playingSide, int levelid, OBTENEX.Portal.Contract.WCFModels.WCFLevelConfiguration[] configurations, object userState) {
        if ((this.onBeginChangeModuleConfigsDelegate == null)) {
            this.onBeginChangeModuleConfigsDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginChangeModuleConfigs);
        }
        if ((this.onEndChangeModuleConfigsDelegate == null)) {
            this.onEndChangeModuleConfigsDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndChangeModuleConfigs);
        }
        if ((this.onChangeModuleConfigsCompletedDelegate == null)) {
            this.onChangeModuleConfigsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnChangeModuleConfigsCompleted);
        }
        // The order here, moduleid, stance, playingSide, levelid, configurations, fixes the
        // indices 0 to 4 used in OnBeginChangeModuleConfigs.
        base.InvokeAsync(this.onBeginChangeModuleConfigsDelegate, new object[] {
                    moduleid,
                    stance,
                    playingSide,
                    levelid,
                    configurations}, this.onEndChangeModuleConfigsDelegate, this.onChangeModuleConfigsCompletedDelegate, userState);
    }
    
    /// <summary>
    /// The user-list call takes a single request object, forwarded as is to the channel.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONGetUserList(OBTENEX.Portal.Contract.WCFModels.WCFUserListRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONGetUserList(request, callback, asyncState);
    }
    
    /// <summary>
    /// Returns the WCFUserListResponse of the completed call, or throws the call's fault.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFUserListResponse IPortalService.EndJSONGetUserList(System.IAsyncResult result) {
        return base.Channel.EndJSONGetUserList(result);
    }
    
    /// <summary>
    /// A reference cast on slot 0, so a null request reaches the channel as null and only a wrong
    /// type throws here.
    /// </summary>
    private System.IAsyncResult OnBeginJSONGetUserList(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFUserListRequest request = ((OBTENEX.Portal.Contract.WCFModels.WCFUserListRequest)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONGetUserList(request, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the user-list response as the single entry of e.Results.
    /// </summary>
    private object[] OnEndJSONGetUserList(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFUserListResponse retVal = ((IPortalService)(this)).EndJSONGetUserList(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Hands the user-list outcome to JSONGetUserListCompleted handlers through the captured
    /// context.
    /// </summary>
    private void OnJSONGetUserListCompleted(object state) {
        if ((this.JSONGetUserListCompleted != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONGetUserListCompleted(this, new JSONGetUserListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Passes a null userState.
    /// </summary>
    public void JSONGetUserListAsync(OBTENEX.Portal.Contract.WCFModels.WCFUserListRequest request) {
        this.JSONGetUserListAsync(request, null);
    }
    
    /// <summary>
    /// Fetches the user list without blocking, and the answer comes back through
    /// JSONGetUserListCompleted.
    /// </summary>
    public void JSONGetUserListAsync(OBTENEX.Portal.Contract.WCFModels.WCFUserListRequest request, object userState) {
        if ((this.onBeginJSONGetUserListDelegate == null)) {
            this.onBeginJSONGetUserListDelegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONGetUserList);
        }
        if ((this.onEndJSONGetUserListDelegate == null)) {
            this.onEndJSONGetUserListDelegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONGetUserList);
        }
        if ((this.onJSONGetUserListCompletedDelegate == null)) {
            this.onJSONGetUserListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONGetUserListCompleted);
        }
        // The single slot holds request, matching index 0 in OnBeginJSONGetUserList.
        base.InvokeAsync(this.onBeginJSONGetUserListDelegate, new object[] {
                    request}, this.onEndJSONGetUserListDelegate, this.onJSONGetUserListCompletedDelegate, userState);
    }
    
    /// <summary>
    /// The V2 create-user call takes a WCFCreateEditUserRequestV2 and returns through the channel's
    /// begin/end pair.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONCreateUserAdvancedV2(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONCreateUserAdvancedV2(request, callback, asyncState);
    }
    
    /// <summary>
    /// V2 and V3 creation both end in WCFCreateEditUserResponse, so handlers of either can share
    /// response handling.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse IPortalService.EndJSONCreateUserAdvancedV2(System.IAsyncResult result) {
        return base.Channel.EndJSONCreateUserAdvancedV2(result);
    }
    
    /// <summary>
    /// Casts slot 0 back to the V2 request type. Passing a V3 request object through this path
    /// would throw InvalidCastException.
    /// </summary>
    private System.IAsyncResult OnBeginJSONCreateUserAdvancedV2(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request = ((OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONCreateUserAdvancedV2(request, callback, asyncState);
    }
    
    /// <summary>
    /// The creation response becomes the sole element of e.Results.
    /// </summary>
    private object[] OnEndJSONCreateUserAdvancedV2(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse retVal = ((IPortalService)(this)).EndJSONCreateUserAdvancedV2(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Notifies JSONCreateUserAdvancedV2Completed subscribers, and a failed create is reported
    /// through Error rather than thrown.
    /// </summary>
    private void OnJSONCreateUserAdvancedV2Completed(object state) {
        if ((this.JSONCreateUserAdvancedV2Completed != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONCreateUserAdvancedV2Completed(this, new JSONCreateUserAdvancedV2CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// The short overload passes a null userState.
    /// </summary>
    public void JSONCreateUserAdvancedV2Async(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request) {
        this.JSONCreateUserAdvancedV2Async(request, null);
    }
    
    /// <summary>
    /// Creates the user without blocking, reusing the cached V2 delegates after the first call.
    /// </summary>
    public void JSONCreateUserAdvancedV2Async(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request, object userState) {
        if ((this.onBeginJSONCreateUserAdvancedV2Delegate == null)) {
            this.onBeginJSONCreateUserAdvancedV2Delegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONCreateUserAdvancedV2);
        }
        if ((this.onEndJSONCreateUserAdvancedV2Delegate == null)) {
            this.onEndJSONCreateUserAdvancedV2Delegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONCreateUserAdvancedV2);
        }
        if ((this.onJSONCreateUserAdvancedV2CompletedDelegate == null)) {
            this.onJSONCreateUserAdvancedV2CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONCreateUserAdvancedV2Completed);
        }
        // Only the request travels in the array, and userState rides separately to return as
        // e.UserState.
        base.InvokeAsync(this.onBeginJSONCreateUserAdvancedV2Delegate, new object[] {
                    request}, this.onEndJSONCreateUserAdvancedV2Delegate, this.onJSONCreateUserAdvancedV2CompletedDelegate, userState);
    }
    
    /// <summary>
    /// This is the V3 counterpart of the create-user call and differs from V2 only in its request
    /// type.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONCreateUserAdvancedV3(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONCreateUserAdvancedV3(request, callback, asyncState);
    }
    
    /// <summary>
    /// Completes the V3 create-user call and returns the same response type as V2.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse IPortalService.EndJSONCreateUserAdvancedV3(System.IAsyncResult result) {
        return base.Channel.EndJSONCreateUserAdvancedV3(result);
    }
    
    /// <summary>
    /// Slot 0 must hold a WCFCreateEditUserRequestV3 or null. Any other type throws here.
    /// </summary>
    private System.IAsyncResult OnBeginJSONCreateUserAdvancedV3(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request = ((OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONCreateUserAdvancedV3(request, callback, asyncState);
    }
    
    /// <summary>
    /// Packs the V3 creation response for e.Results.
    /// </summary>
    private object[] OnEndJSONCreateUserAdvancedV3(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse retVal = ((IPortalService)(this)).EndJSONCreateUserAdvancedV3(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Raises JSONCreateUserAdvancedV3Completed on the captured context, separately from the V2
    /// event, so each version has its own subscribers.
    /// </summary>
    private void OnJSONCreateUserAdvancedV3Completed(object state) {
        if ((this.JSONCreateUserAdvancedV3Completed != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONCreateUserAdvancedV3Completed(this, new JSONCreateUserAdvancedV3CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// The V3 short overload passes null as userState.
    /// </summary>
    public void JSONCreateUserAdvancedV3Async(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request) {
        this.JSONCreateUserAdvancedV3Async(request, null);
    }
    
    /// <summary>
    /// Starts the V3 creation without blocking, and the result arrives through
    /// JSONCreateUserAdvancedV3Completed.
    /// </summary>
    public void JSONCreateUserAdvancedV3Async(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request, object userState) {
        if ((this.onBeginJSONCreateUserAdvancedV3Delegate == null)) {
            this.onBeginJSONCreateUserAdvancedV3Delegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONCreateUserAdvancedV3);
        }
        if ((this.onEndJSONCreateUserAdvancedV3Delegate == null)) {
            this.onEndJSONCreateUserAdvancedV3Delegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONCreateUserAdvancedV3);
        }
        if ((this.onJSONCreateUserAdvancedV3CompletedDelegate == null)) {
            this.onJSONCreateUserAdvancedV3CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONCreateUserAdvancedV3Completed);
        }
        // The single slot holds the V3 request read back at index 0.
        base.InvokeAsync(this.onBeginJSONCreateUserAdvancedV3Delegate, new object[] {
                    request}, this.onEndJSONCreateUserAdvancedV3Delegate, this.onJSONCreateUserAdvancedV3CompletedDelegate, userState);
    }
    
    /// <summary>
    /// Forwards the V2 independent-access request to the channel.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONEnableIndependentAccessV2(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV2 request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONEnableIndependentAccessV2(request, callback, asyncState);
    }
    
    /// <summary>
    /// Returns the WCFEnableIndependentAccessResponse for the V2 call, which is shared with the V3
    /// call below.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse IPortalService.EndJSONEnableIndependentAccessV2(System.IAsyncResult result) {
        return base.Channel.EndJSONEnableIndependentAccessV2(result);
    }
    
    /// <summary>
    /// Reference cast of slot 0 to the V2 request type: null passes through, and a wrong type
    /// throws.
    /// </summary>
    private System.IAsyncResult OnBeginJSONEnableIndependentAccessV2(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV2 request = ((OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV2)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONEnableIndependentAccessV2(request, callback, asyncState);
    }
    
    /// <summary>
    /// Wraps the V2 independent-access response as the single result.
    /// </summary>
    private object[] OnEndJSONEnableIndependentAccessV2(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse retVal = ((IPortalService)(this)).EndJSONEnableIndependentAccessV2(result);
        return new object[] {
                retVal};
    }
    
    /// <summary>
    /// Posts the V2 independent-access outcome to JSONEnableIndependentAccessV2Completed handlers.
    /// </summary>
    private void OnJSONEnableIndependentAccessV2Completed(object state) {
        if ((this.JSONEnableIndependentAccessV2Completed != null)) {
            System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IPortalService>.InvokeAsyncCompletedEventArgs)(state));
            this.JSONEnableIndependentAccessV2Completed(this, new JSONEnableIndependentAccessV2CompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    /// <summary>
    /// Passes a null userState.
    /// </summary>
    public void JSONEnableIndependentAccessV2Async(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV2 request) {
        this.JSONEnableIndependentAccessV2Async(request, null);
    }
    
    /// <summary>
    /// Enables independent access without blocking, caching the three V2 delegates on the first
    /// call.
    /// </summary>
    public void JSONEnableIndependentAccessV2Async(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV2 request, object userState) {
        if ((this.onBeginJSONEnableIndependentAccessV2Delegate == null)) {
            this.onBeginJSONEnableIndependentAccessV2Delegate = new System.ServiceModel.ClientBase<IPortalService>.BeginOperationDelegate(this.OnBeginJSONEnableIndependentAccessV2);
        }
        if ((this.onEndJSONEnableIndependentAccessV2Delegate == null)) {
            this.onEndJSONEnableIndependentAccessV2Delegate = new System.ServiceModel.ClientBase<IPortalService>.EndOperationDelegate(this.OnEndJSONEnableIndependentAccessV2);
        }
        if ((this.onJSONEnableIndependentAccessV2CompletedDelegate == null)) {
            this.onJSONEnableIndependentAccessV2CompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONEnableIndependentAccessV2Completed);
        }
        // The request sits at index 0, the slot OnBeginJSONEnableIndependentAccessV2 reads.
        base.InvokeAsync(this.onBeginJSONEnableIndependentAccessV2Delegate, new object[] {
                    request}, this.onEndJSONEnableIndependentAccessV2Delegate, this.onJSONEnableIndependentAccessV2CompletedDelegate, userState);
    }
    
    /// <summary>
    /// The V3 independent-access call forwards its WCFEnableIndependentAccessRequestV3 unchanged to
    /// the channel.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IPortalService.BeginJSONEnableIndependentAccessV3(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV3 request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginJSONEnableIndependentAccessV3(request, callback, asyncState);
    }
    
    /// <summary>
    /// Completes the V3 call and returns the same response type as V2, rethrowing any fault of that
    /// call.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse IPortalService.EndJSONEnableIndependentAccessV3(System.IAsyncResult result) {
        return base.Channel.EndJSONEnableIndependentAccessV3(result);
    }
    
    /// <summary>
    /// Slot 0 is cast to the V3 request type, so only a V3 request or null gets through without an
    /// exception.
    /// </summary>
    private System.IAsyncResult OnBeginJSONEnableIndependentAccessV3(object[] inValues, System.AsyncCallback callback, object asyncState) {
        OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV3 request = ((OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV3)(inValues[0]));
        return ((IPortalService)(this)).BeginJSONEnableIndependentAccessV3(request, callback, asyncState);
    }
    
    /// <summary>
    /// Delivers the V3 response as a one-element array, the shape ClientBase passes on as
    /// e.Results.
    /// </summary>
    private object[] OnEndJSONEnableIndependentAccessV3(System.IAsyncResult result) {
        OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse retVal = ((IPortalService)(this)).EndJSONEnableIndependentAccessV3(result);
        return new object[] {
                retVal};
    }
}

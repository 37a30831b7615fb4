namespace EvroRia.Net.DLBroker {
    using EvroRia.Net.DLBrokerAuth;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class BrokerService_30Client : System.ServiceModel.ClientBase<BrokerService_30>, BrokerService_30 {
        private System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate onBeginGetRequestsDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate onEndGetRequestsDelegate;
        
        private System.Threading.SendOrPostCallback onGetRequestsCompletedDelegate;

        private System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate onBeginUploadFilesDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate onEndUploadFilesDelegate;
        
        private System.Threading.SendOrPostCallback onUploadFilesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate onBeginUploadEventsDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate onEndUploadEventsDelegate;
        
        private System.Threading.SendOrPostCallback onUploadEventsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate onBeginDownloadPatchDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate onEndDownloadPatchDelegate;
        
        private System.Threading.SendOrPostCallback onDownloadPatchCompletedDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate onBeginGetUnitPackageDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate onEndGetUnitPackageDelegate;
        
        private System.Threading.SendOrPostCallback onGetUnitPackageCompletedDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate onBeginAuthenticateDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate onEndAuthenticateDelegate;
        
        private System.Threading.SendOrPostCallback onAuthenticateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate onBeginGetUserAuthorizationDelegate;
        
        private System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate onEndGetUserAuthorizationDelegate;
        
        private System.Threading.SendOrPostCallback onGetUserAuthorizationCompletedDelegate;

        private System.EventHandler<GetRequestsCompletedEventArgs> getRequestsCompleted;
        
        private System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> uploadFilesCompleted;
        
        private System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> uploadEventsCompleted;
        
        private System.EventHandler<DownloadPatchCompletedEventArgs> downloadPatchCompleted;
        
        private System.EventHandler<GetUnitPackageCompletedEventArgs> getUnitPackageCompleted;
        
        private System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> authenticateCompleted;
        
        private System.EventHandler<GetUserAuthorizationCompletedEventArgs> getUserAuthorizationCompleted;
        
        /// <summary>Mono's ClientBase completes an operation on its I/O thread: the completion goes to the caller's context, as .NET's does.</summary>
        private System.Threading.SendOrPostCallback InCallersContext(System.Threading.SendOrPostCallback callback) {
            System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current ?? new System.Threading.SynchronizationContext();
            return state => context.Post(callback, state);
        }
        
        public BrokerService_30Client() {
        }
        
        public BrokerService_30Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public BrokerService_30Client(string endpointConfigurationName, string remoteAddress) : 
                base(EvroRia.SOASecurity.BrokerEndpoint.CreateBinding(endpointConfigurationName), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            EvroRia.SOASecurity.BrokerEndpoint.AddCredentials(this.Endpoint, endpointConfigurationName);
        }
        
        public BrokerService_30Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public BrokerService_30Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public event System.EventHandler<GetRequestsCompletedEventArgs> GetRequestsCompleted {
            add {
                System.EventHandler<GetRequestsCompletedEventArgs> inValue = this.getRequestsCompleted;
                System.EventHandler<GetRequestsCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<GetRequestsCompletedEventArgs> value2 = ((System.EventHandler<GetRequestsCompletedEventArgs>)(System.Delegate.Combine(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.getRequestsCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
            remove {
                System.EventHandler<GetRequestsCompletedEventArgs> inValue = this.getRequestsCompleted;
                System.EventHandler<GetRequestsCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<GetRequestsCompletedEventArgs> value2 = ((System.EventHandler<GetRequestsCompletedEventArgs>)(System.Delegate.Remove(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.getRequestsCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
        }

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UploadFilesCompleted {
            add {
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> inValue = this.uploadFilesCompleted;
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> value2 = ((System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs>)(System.Delegate.Combine(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.uploadFilesCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
            remove {
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> inValue = this.uploadFilesCompleted;
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> value2 = ((System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs>)(System.Delegate.Remove(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.uploadFilesCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
        }

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UploadEventsCompleted {
            add {
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> inValue = this.uploadEventsCompleted;
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> value2 = ((System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs>)(System.Delegate.Combine(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.uploadEventsCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
            remove {
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> inValue = this.uploadEventsCompleted;
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> value2 = ((System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs>)(System.Delegate.Remove(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.uploadEventsCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
        }

        public event System.EventHandler<DownloadPatchCompletedEventArgs> DownloadPatchCompleted {
            add {
                System.EventHandler<DownloadPatchCompletedEventArgs> inValue = this.downloadPatchCompleted;
                System.EventHandler<DownloadPatchCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<DownloadPatchCompletedEventArgs> value2 = ((System.EventHandler<DownloadPatchCompletedEventArgs>)(System.Delegate.Combine(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.downloadPatchCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
            remove {
                System.EventHandler<DownloadPatchCompletedEventArgs> inValue = this.downloadPatchCompleted;
                System.EventHandler<DownloadPatchCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<DownloadPatchCompletedEventArgs> value2 = ((System.EventHandler<DownloadPatchCompletedEventArgs>)(System.Delegate.Remove(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.downloadPatchCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
        }

        public event System.EventHandler<GetUnitPackageCompletedEventArgs> GetUnitPackageCompleted {
            add {
                System.EventHandler<GetUnitPackageCompletedEventArgs> inValue = this.getUnitPackageCompleted;
                System.EventHandler<GetUnitPackageCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<GetUnitPackageCompletedEventArgs> value2 = ((System.EventHandler<GetUnitPackageCompletedEventArgs>)(System.Delegate.Combine(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.getUnitPackageCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
            remove {
                System.EventHandler<GetUnitPackageCompletedEventArgs> inValue = this.getUnitPackageCompleted;
                System.EventHandler<GetUnitPackageCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<GetUnitPackageCompletedEventArgs> value2 = ((System.EventHandler<GetUnitPackageCompletedEventArgs>)(System.Delegate.Remove(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.getUnitPackageCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
        }

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> AuthenticateCompleted {
            add {
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> inValue = this.authenticateCompleted;
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> value2 = ((System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs>)(System.Delegate.Combine(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.authenticateCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
            remove {
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> inValue = this.authenticateCompleted;
                System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> value2 = ((System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs>)(System.Delegate.Remove(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.authenticateCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
        }

        public event System.EventHandler<GetUserAuthorizationCompletedEventArgs> GetUserAuthorizationCompleted {
            add {
                System.EventHandler<GetUserAuthorizationCompletedEventArgs> inValue = this.getUserAuthorizationCompleted;
                System.EventHandler<GetUserAuthorizationCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<GetUserAuthorizationCompletedEventArgs> value2 = ((System.EventHandler<GetUserAuthorizationCompletedEventArgs>)(System.Delegate.Combine(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.getUserAuthorizationCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
            remove {
                System.EventHandler<GetUserAuthorizationCompletedEventArgs> inValue = this.getUserAuthorizationCompleted;
                System.EventHandler<GetUserAuthorizationCompletedEventArgs> comparand;
                do {
                    comparand = inValue;
                    System.EventHandler<GetUserAuthorizationCompletedEventArgs> value2 = ((System.EventHandler<GetUserAuthorizationCompletedEventArgs>)(System.Delegate.Remove(comparand, value)));
                    inValue = System.Threading.Interlocked.CompareExchange(ref this.getUserAuthorizationCompleted, value2, comparand);
                }
                while ((inValue != comparand));
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRequestsResponse BrokerService_30.GetRequests(GetRequestsRequest request) {
            return base.Channel.GetRequests(request);
        }
        
        /// <summary>
        /// Returns the list tools from the repository
        /// </summary>
        public byte[] GetRequests(string toolId, string version) {
            GetRequestsRequest inValue = new GetRequestsRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            GetRequestsResponse retVal = ((BrokerService_30)(this)).GetRequests(inValue);
            return retVal.GetRequestsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult BrokerService_30.BeginGetRequests(GetRequestsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetRequests(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetRequests(string toolId, string version, System.AsyncCallback callback, object asyncState) {
            GetRequestsRequest inValue = new GetRequestsRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            return ((BrokerService_30)(this)).BeginGetRequests(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRequestsResponse BrokerService_30.EndGetRequests(System.IAsyncResult result) {
            return base.Channel.EndGetRequests(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetRequests(System.IAsyncResult result) {
            GetRequestsResponse retVal = ((BrokerService_30)(this)).EndGetRequests(result);
            return retVal.GetRequestsResult;
        }
        
        private System.IAsyncResult OnBeginGetRequests(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string toolId = ((string)(inValues[0]));
            string version = ((string)(inValues[1]));
            return this.BeginGetRequests(toolId, version, callback, asyncState);
        }
        
        private object[] OnEndGetRequests(System.IAsyncResult result) {
            byte[] retVal = this.EndGetRequests(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetRequestsCompleted(object state) {
            if ((this.getRequestsCompleted != null)) {
                System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs)(state));
                this.getRequestsCompleted(this, new GetRequestsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Returns the list tools from the repository
        /// </summary>
        public void GetRequestsAsync(string toolId, string version) {
            this.GetRequestsAsync(toolId, version, null);
        }
        
        /// <summary>
        /// Returns the list tools from the repository
        /// </summary>
        public void GetRequestsAsync(string toolId, string version, object userState) {
            if ((this.onBeginGetRequestsDelegate == null)) {
                this.onBeginGetRequestsDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate(this.OnBeginGetRequests);
            }
            if ((this.onEndGetRequestsDelegate == null)) {
                this.onEndGetRequestsDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate(this.OnEndGetRequests);
            }
            if ((this.onGetRequestsCompletedDelegate == null)) {
                this.onGetRequestsCompletedDelegate = this.InCallersContext(this.OnGetRequestsCompleted);
            }
            base.InvokeAsync(this.onBeginGetRequestsDelegate, new object[] {
                        toolId,
                        version}, this.onEndGetRequestsDelegate, this.onGetRequestsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadFilesResponse BrokerService_30.UploadFiles(UploadFilesRequest request) {
            return base.Channel.UploadFiles(request);
        }
        
        /// <summary>
        /// Uploads Files of a particular Tool
        /// </summary>
        public void UploadFiles(string toolId, string version, byte[] content) {
            UploadFilesRequest inValue = new UploadFilesRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            inValue.content = content;
            ((BrokerService_30)(this)).UploadFiles(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult BrokerService_30.BeginUploadFiles(UploadFilesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUploadFiles(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUploadFiles(string toolId, string version, byte[] content, System.AsyncCallback callback, object asyncState) {
            UploadFilesRequest inValue = new UploadFilesRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            inValue.content = content;
            return ((BrokerService_30)(this)).BeginUploadFiles(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadFilesResponse BrokerService_30.EndUploadFiles(System.IAsyncResult result) {
            return base.Channel.EndUploadFiles(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUploadFiles(System.IAsyncResult result) {
            ((BrokerService_30)(this)).EndUploadFiles(result);
        }
        
        private System.IAsyncResult OnBeginUploadFiles(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string toolId = ((string)(inValues[0]));
            string version = ((string)(inValues[1]));
            byte[] content = ((byte[])(inValues[2]));
            return this.BeginUploadFiles(toolId, version, content, callback, asyncState);
        }
        
        private object[] OnEndUploadFiles(System.IAsyncResult result) {
            this.EndUploadFiles(result);
            return null;
        }
        
        private void OnUploadFilesCompleted(object state) {
            if ((this.uploadFilesCompleted != null)) {
                System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs)(state));
                this.uploadFilesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Uploads Files of a particular Tool
        /// </summary>
        public void UploadFilesAsync(string toolId, string version, byte[] content) {
            this.UploadFilesAsync(toolId, version, content, null);
        }
        
        /// <summary>
        /// Uploads Files of a particular Tool
        /// </summary>
        public void UploadFilesAsync(string toolId, string version, byte[] content, object userState) {
            if ((this.onBeginUploadFilesDelegate == null)) {
                this.onBeginUploadFilesDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate(this.OnBeginUploadFiles);
            }
            if ((this.onEndUploadFilesDelegate == null)) {
                this.onEndUploadFilesDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate(this.OnEndUploadFiles);
            }
            if ((this.onUploadFilesCompletedDelegate == null)) {
                this.onUploadFilesCompletedDelegate = this.InCallersContext(this.OnUploadFilesCompleted);
            }
            base.InvokeAsync(this.onBeginUploadFilesDelegate, new object[] {
                        toolId,
                        version,
                        content}, this.onEndUploadFilesDelegate, this.onUploadFilesCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadEventsResponse BrokerService_30.UploadEvents(UploadEventsRequest request) {
            return base.Channel.UploadEvents(request);
        }
        
        /// <summary>
        /// Uploads Events of a particular Tool
        /// </summary>
        public void UploadEvents(string toolId, string version, byte[] content) {
            UploadEventsRequest inValue = new UploadEventsRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            inValue.content = content;
            ((BrokerService_30)(this)).UploadEvents(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult BrokerService_30.BeginUploadEvents(UploadEventsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUploadEvents(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUploadEvents(string toolId, string version, byte[] content, System.AsyncCallback callback, object asyncState) {
            UploadEventsRequest inValue = new UploadEventsRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            inValue.content = content;
            return ((BrokerService_30)(this)).BeginUploadEvents(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadEventsResponse BrokerService_30.EndUploadEvents(System.IAsyncResult result) {
            return base.Channel.EndUploadEvents(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUploadEvents(System.IAsyncResult result) {
            ((BrokerService_30)(this)).EndUploadEvents(result);
        }
        
        private System.IAsyncResult OnBeginUploadEvents(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string toolId = ((string)(inValues[0]));
            string version = ((string)(inValues[1]));
            byte[] content = ((byte[])(inValues[2]));
            return this.BeginUploadEvents(toolId, version, content, callback, asyncState);
        }
        
        private object[] OnEndUploadEvents(System.IAsyncResult result) {
            this.EndUploadEvents(result);
            return null;
        }
        
        private void OnUploadEventsCompleted(object state) {
            if ((this.uploadEventsCompleted != null)) {
                System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs)(state));
                this.uploadEventsCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Uploads Events of a particular Tool
        /// </summary>
        public void UploadEventsAsync(string toolId, string version, byte[] content) {
            this.UploadEventsAsync(toolId, version, content, null);
        }
        
        /// <summary>
        /// Uploads Events of a particular Tool
        /// </summary>
        public void UploadEventsAsync(string toolId, string version, byte[] content, object userState) {
            if ((this.onBeginUploadEventsDelegate == null)) {
                this.onBeginUploadEventsDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate(this.OnBeginUploadEvents);
            }
            if ((this.onEndUploadEventsDelegate == null)) {
                this.onEndUploadEventsDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate(this.OnEndUploadEvents);
            }
            if ((this.onUploadEventsCompletedDelegate == null)) {
                this.onUploadEventsCompletedDelegate = this.InCallersContext(this.OnUploadEventsCompleted);
            }
            base.InvokeAsync(this.onBeginUploadEventsDelegate, new object[] {
                        toolId,
                        version,
                        content}, this.onEndUploadEventsDelegate, this.onUploadEventsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DownloadPatchResponse BrokerService_30.DownloadPatch(DownloadPatchRequest request) {
            return base.Channel.DownloadPatch(request);
        }
        
        /// <summary>
        /// Checks whether a tool requires a patch to execute or not and returns the patch from the repository into a byte [].
        /// </summary>
        public byte[] DownloadPatch(string toolId, string version) {
            DownloadPatchRequest inValue = new DownloadPatchRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            DownloadPatchResponse retVal = ((BrokerService_30)(this)).DownloadPatch(inValue);
            return retVal.DownloadPatchResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult BrokerService_30.BeginDownloadPatch(DownloadPatchRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDownloadPatch(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginDownloadPatch(string toolId, string version, System.AsyncCallback callback, object asyncState) {
            DownloadPatchRequest inValue = new DownloadPatchRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            return ((BrokerService_30)(this)).BeginDownloadPatch(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DownloadPatchResponse BrokerService_30.EndDownloadPatch(System.IAsyncResult result) {
            return base.Channel.EndDownloadPatch(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndDownloadPatch(System.IAsyncResult result) {
            DownloadPatchResponse retVal = ((BrokerService_30)(this)).EndDownloadPatch(result);
            return retVal.DownloadPatchResult;
        }
        
        private System.IAsyncResult OnBeginDownloadPatch(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string toolId = ((string)(inValues[0]));
            string version = ((string)(inValues[1]));
            return this.BeginDownloadPatch(toolId, version, callback, asyncState);
        }
        
        private object[] OnEndDownloadPatch(System.IAsyncResult result) {
            byte[] retVal = this.EndDownloadPatch(result);
            return new object[] {
                    retVal};
        }
        
        private void OnDownloadPatchCompleted(object state) {
            if ((this.downloadPatchCompleted != null)) {
                System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs)(state));
                this.downloadPatchCompleted(this, new DownloadPatchCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Checks whether a tool requires a patch to execute or not and returns the patch from the repository into a byte [].
        /// </summary>
        public void DownloadPatchAsync(string toolId, string version) {
            this.DownloadPatchAsync(toolId, version, null);
        }
        
        /// <summary>
        /// Checks whether a tool requires a patch to execute or not and returns the patch from the repository into a byte [].
        /// </summary>
        public void DownloadPatchAsync(string toolId, string version, object userState) {
            if ((this.onBeginDownloadPatchDelegate == null)) {
                this.onBeginDownloadPatchDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate(this.OnBeginDownloadPatch);
            }
            if ((this.onEndDownloadPatchDelegate == null)) {
                this.onEndDownloadPatchDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate(this.OnEndDownloadPatch);
            }
            if ((this.onDownloadPatchCompletedDelegate == null)) {
                this.onDownloadPatchCompletedDelegate = this.InCallersContext(this.OnDownloadPatchCompleted);
            }
            base.InvokeAsync(this.onBeginDownloadPatchDelegate, new object[] {
                        toolId,
                        version}, this.onEndDownloadPatchDelegate, this.onDownloadPatchCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUnitPackageResponse BrokerService_30.GetUnitPackage(GetUnitPackageRequest request) {
            return base.Channel.GetUnitPackage(request);
        }
        
        /// <summary>
        /// This is a hook function to provide extensibility to consumers.
        /// </summary>
        public byte[] GetUnitPackage(string toolId, string version, byte[] content) {
            GetUnitPackageRequest inValue = new GetUnitPackageRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            inValue.content = content;
            GetUnitPackageResponse retVal = ((BrokerService_30)(this)).GetUnitPackage(inValue);
            return retVal.GetUnitPackageResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult BrokerService_30.BeginGetUnitPackage(GetUnitPackageRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUnitPackage(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUnitPackage(string toolId, string version, byte[] content, System.AsyncCallback callback, object asyncState) {
            GetUnitPackageRequest inValue = new GetUnitPackageRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            inValue.content = content;
            return ((BrokerService_30)(this)).BeginGetUnitPackage(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUnitPackageResponse BrokerService_30.EndGetUnitPackage(System.IAsyncResult result) {
            return base.Channel.EndGetUnitPackage(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetUnitPackage(System.IAsyncResult result) {
            GetUnitPackageResponse retVal = ((BrokerService_30)(this)).EndGetUnitPackage(result);
            return retVal.GetUnitPackageResult;
        }
        
        private System.IAsyncResult OnBeginGetUnitPackage(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string toolId = ((string)(inValues[0]));
            string version = ((string)(inValues[1]));
            byte[] content = ((byte[])(inValues[2]));
            return this.BeginGetUnitPackage(toolId, version, content, callback, asyncState);
        }
        
        private object[] OnEndGetUnitPackage(System.IAsyncResult result) {
            byte[] retVal = this.EndGetUnitPackage(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUnitPackageCompleted(object state) {
            if ((this.getUnitPackageCompleted != null)) {
                System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs)(state));
                this.getUnitPackageCompleted(this, new GetUnitPackageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// This is a hook function to provide extensibility to consumers.
        /// </summary>
        public void GetUnitPackageAsync(string toolId, string version, byte[] content) {
            this.GetUnitPackageAsync(toolId, version, content, null);
        }
        
        /// <summary>
        /// This is a hook function to provide extensibility to consumers.
        /// </summary>
        public void GetUnitPackageAsync(string toolId, string version, byte[] content, object userState) {
            if ((this.onBeginGetUnitPackageDelegate == null)) {
                this.onBeginGetUnitPackageDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate(this.OnBeginGetUnitPackage);
            }
            if ((this.onEndGetUnitPackageDelegate == null)) {
                this.onEndGetUnitPackageDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate(this.OnEndGetUnitPackage);
            }
            if ((this.onGetUnitPackageCompletedDelegate == null)) {
                this.onGetUnitPackageCompletedDelegate = this.InCallersContext(this.OnGetUnitPackageCompleted);
            }
            base.InvokeAsync(this.onBeginGetUnitPackageDelegate, new object[] {
                        toolId,
                        version,
                        content}, this.onEndGetUnitPackageDelegate, this.onGetUnitPackageCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AuthenticateResponse BrokerService_30.Authenticate(AuthenticateRequest request) {
            return base.Channel.Authenticate(request);
        }
        
        /// <summary>
        /// This function is called for security verification before making any portal in Application to be used. 
        /// </summary>
        public void Authenticate(string toolId, string version, string user) {
            AuthenticateRequest inValue = new AuthenticateRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            inValue.user = user;
            ((BrokerService_30)(this)).Authenticate(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult BrokerService_30.BeginAuthenticate(AuthenticateRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAuthenticate(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAuthenticate(string toolId, string version, string user, System.AsyncCallback callback, object asyncState) {
            AuthenticateRequest inValue = new AuthenticateRequest();
            inValue.toolId = toolId;
            inValue.version = version;
            inValue.user = user;
            return ((BrokerService_30)(this)).BeginAuthenticate(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AuthenticateResponse BrokerService_30.EndAuthenticate(System.IAsyncResult result) {
            return base.Channel.EndAuthenticate(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndAuthenticate(System.IAsyncResult result) {
            ((BrokerService_30)(this)).EndAuthenticate(result);
        }
        
        private System.IAsyncResult OnBeginAuthenticate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string toolId = ((string)(inValues[0]));
            string version = ((string)(inValues[1]));
            string user = ((string)(inValues[2]));
            return this.BeginAuthenticate(toolId, version, user, callback, asyncState);
        }
        
        private object[] OnEndAuthenticate(System.IAsyncResult result) {
            this.EndAuthenticate(result);
            return null;
        }
        
        private void OnAuthenticateCompleted(object state) {
            if ((this.authenticateCompleted != null)) {
                System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs)(state));
                this.authenticateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// This function is called for security verification before making any portal in Application to be used. 
        /// </summary>
        public void AuthenticateAsync(string toolId, string version, string user) {
            this.AuthenticateAsync(toolId, version, user, null);
        }
        
        /// <summary>
        /// This function is called for security verification before making any portal in Application to be used. 
        /// </summary>
        public void AuthenticateAsync(string toolId, string version, string user, object userState) {
            if ((this.onBeginAuthenticateDelegate == null)) {
                this.onBeginAuthenticateDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate(this.OnBeginAuthenticate);
            }
            if ((this.onEndAuthenticateDelegate == null)) {
                this.onEndAuthenticateDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate(this.OnEndAuthenticate);
            }
            if ((this.onAuthenticateCompletedDelegate == null)) {
                this.onAuthenticateCompletedDelegate = this.InCallersContext(this.OnAuthenticateCompleted);
            }
            base.InvokeAsync(this.onBeginAuthenticateDelegate, new object[] {
                        toolId,
                        version,
                        user}, this.onEndAuthenticateDelegate, this.onAuthenticateCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUserAuthorizationResponse BrokerService_30.GetUserAuthorization(GetUserAuthorizationRequest request) {
            return base.Channel.GetUserAuthorization(request);
        }
        
        /// <summary>
        /// This function is called to obtain the authorization status user's id and password.
        /// </summary>
        public string GetUserAuthorization(ref string UserID, out string PhoneNumber, out string Email, out string Location, out string CountryCode, out string OrganizationType, out PrimarySOCDType PrimarySOCD, out PrimaryCANPCANType PrimaryCANPCAN, out ChildSOCDType[] ChildSOCD, out ChildCANPCANType[] ChildCANPCAN, out string[] BusinessUnit, out string errCode, out string errMsg) {
            GetUserAuthorizationRequest inValue = new GetUserAuthorizationRequest();
            inValue.UserID = UserID;
            GetUserAuthorizationResponse retVal = ((BrokerService_30)(this)).GetUserAuthorization(inValue);
            UserID = retVal.UserID;
            PhoneNumber = retVal.PhoneNumber;
            Email = retVal.Email;
            Location = retVal.Location;
            CountryCode = retVal.CountryCode;
            OrganizationType = retVal.OrganizationType;
            PrimarySOCD = retVal.PrimarySOCD;
            PrimaryCANPCAN = retVal.PrimaryCANPCAN;
            ChildSOCD = retVal.ChildSOCD;
            ChildCANPCAN = retVal.ChildCANPCAN;
            BusinessUnit = retVal.BusinessUnit;
            errCode = retVal.errCode;
            errMsg = retVal.errMsg;
            return retVal.Name;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult BrokerService_30.BeginGetUserAuthorization(GetUserAuthorizationRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUserAuthorization(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUserAuthorization(string UserID, System.AsyncCallback callback, object asyncState) {
            GetUserAuthorizationRequest inValue = new GetUserAuthorizationRequest();
            inValue.UserID = UserID;
            return ((BrokerService_30)(this)).BeginGetUserAuthorization(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUserAuthorizationResponse BrokerService_30.EndGetUserAuthorization(System.IAsyncResult result) {
            return base.Channel.EndGetUserAuthorization(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetUserAuthorization(System.IAsyncResult result, out string Name, out string PhoneNumber, out string Email, out string Location, out string CountryCode, out string OrganizationType, out PrimarySOCDType PrimarySOCD, out PrimaryCANPCANType PrimaryCANPCAN, out ChildSOCDType[] ChildSOCD, out ChildCANPCANType[] ChildCANPCAN, out string[] BusinessUnit, out string errCode, out string errMsg) {
            GetUserAuthorizationResponse retVal = ((BrokerService_30)(this)).EndGetUserAuthorization(result);
            Name = retVal.Name;
            PhoneNumber = retVal.PhoneNumber;
            Email = retVal.Email;
            Location = retVal.Location;
            CountryCode = retVal.CountryCode;
            OrganizationType = retVal.OrganizationType;
            PrimarySOCD = retVal.PrimarySOCD;
            PrimaryCANPCAN = retVal.PrimaryCANPCAN;
            ChildSOCD = retVal.ChildSOCD;
            ChildCANPCAN = retVal.ChildCANPCAN;
            BusinessUnit = retVal.BusinessUnit;
            errCode = retVal.errCode;
            errMsg = retVal.errMsg;
            return retVal.UserID;
        }
        
        private System.IAsyncResult OnBeginGetUserAuthorization(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string UserID = ((string)(inValues[0]));
            return this.BeginGetUserAuthorization(UserID, callback, asyncState);
        }
        
        private object[] OnEndGetUserAuthorization(System.IAsyncResult result) {
            string Name_out = this.GetDefaultValueForInitialization<string>();
            string PhoneNumber_out = this.GetDefaultValueForInitialization<string>();
            string Email_out = this.GetDefaultValueForInitialization<string>();
            string Location_out = this.GetDefaultValueForInitialization<string>();
            string CountryCode_out = this.GetDefaultValueForInitialization<string>();
            string OrganizationType_out = this.GetDefaultValueForInitialization<string>();
            PrimarySOCDType PrimarySOCD_out = this.GetDefaultValueForInitialization<PrimarySOCDType>();
            PrimaryCANPCANType PrimaryCANPCAN_out = this.GetDefaultValueForInitialization<PrimaryCANPCANType>();
            ChildSOCDType[] ChildSOCD_out = this.GetDefaultValueForInitialization<ChildSOCDType[]>();
            ChildCANPCANType[] ChildCANPCAN_out = this.GetDefaultValueForInitialization<ChildCANPCANType[]>();
            string[] BusinessUnit_out = this.GetDefaultValueForInitialization<string[]>();
            string errCode_out = this.GetDefaultValueForInitialization<string>();
            string errMsg_out = this.GetDefaultValueForInitialization<string>();
            string retVal = this.EndGetUserAuthorization(result, out Name_out, out PhoneNumber_out, out Email_out, out Location_out, out CountryCode_out, out OrganizationType_out, out PrimarySOCD_out, out PrimaryCANPCAN_out, out ChildSOCD_out, out ChildCANPCAN_out, out BusinessUnit_out, out errCode_out, out errMsg_out);
            return new object[] {
                    Name_out,
                    PhoneNumber_out,
                    Email_out,
                    Location_out,
                    CountryCode_out,
                    OrganizationType_out,
                    PrimarySOCD_out,
                    PrimaryCANPCAN_out,
                    ChildSOCD_out,
                    ChildCANPCAN_out,
                    BusinessUnit_out,
                    errCode_out,
                    errMsg_out,
                    retVal};
        }
        
        private void OnGetUserAuthorizationCompleted(object state) {
            if ((this.getUserAuthorizationCompleted != null)) {
                System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<BrokerService_30>.InvokeAsyncCompletedEventArgs)(state));
                this.getUserAuthorizationCompleted(this, new GetUserAuthorizationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// This function is called to obtain the authorization status user's id and password.
        /// </summary>
        public void GetUserAuthorizationAsync(string UserID) {
            this.GetUserAuthorizationAsync(UserID, null);
        }
        
        /// <summary>
        /// This function is called to obtain the authorization status user's id and password.
        /// </summary>
        public void GetUserAuthorizationAsync(string UserID, object userState) {
            if ((this.onBeginGetUserAuthorizationDelegate == null)) {
                this.onBeginGetUserAuthorizationDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.BeginOperationDelegate(this.OnBeginGetUserAuthorization);
            }
            if ((this.onEndGetUserAuthorizationDelegate == null)) {
                this.onEndGetUserAuthorizationDelegate = new System.ServiceModel.ClientBase<BrokerService_30>.EndOperationDelegate(this.OnEndGetUserAuthorization);
            }
            if ((this.onGetUserAuthorizationCompletedDelegate == null)) {
                this.onGetUserAuthorizationCompletedDelegate = this.InCallersContext(this.OnGetUserAuthorizationCompleted);
            }
            base.InvokeAsync(this.onBeginGetUserAuthorizationDelegate, new object[] {
                        UserID}, this.onEndGetUserAuthorizationDelegate, this.onGetUserAuthorizationCompletedDelegate, userState);
        }
    }
}

using System;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using EvroRia.Net.DLBroker;

namespace EvroRia.Net.DLBrokerAuth {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class BrokerService_30Client : System.ServiceModel.ClientBase<BrokerService_30>, BrokerService_30 {
        private BeginOperationDelegate onBeginGetRequestsDelegate;
        private EndOperationDelegate onEndGetRequestsDelegate;
        private System.Threading.SendOrPostCallback onGetRequestsCompletedDelegate;
        private BeginOperationDelegate onBeginUploadFilesDelegate;
        private EndOperationDelegate onEndUploadFilesDelegate;
        private System.Threading.SendOrPostCallback onUploadFilesCompletedDelegate;
        private BeginOperationDelegate onBeginUploadEventsDelegate;
        private EndOperationDelegate onEndUploadEventsDelegate;
        private System.Threading.SendOrPostCallback onUploadEventsCompletedDelegate;
        private BeginOperationDelegate onBeginDownloadPatchDelegate;
        private EndOperationDelegate onEndDownloadPatchDelegate;
        private System.Threading.SendOrPostCallback onDownloadPatchCompletedDelegate;
        private BeginOperationDelegate onBeginGetUnitPackageDelegate;
        private EndOperationDelegate onEndGetUnitPackageDelegate;
        private System.Threading.SendOrPostCallback onGetUnitPackageCompletedDelegate;
        private BeginOperationDelegate onBeginAuthenticateDelegate;
        private EndOperationDelegate onEndAuthenticateDelegate;
        private System.Threading.SendOrPostCallback onAuthenticateCompletedDelegate;
        private BeginOperationDelegate onBeginGetUserAuthorizationDelegate;
        private EndOperationDelegate onEndGetUserAuthorizationDelegate;
        private System.Threading.SendOrPostCallback onGetUserAuthorizationCompletedDelegate;

        public event System.EventHandler<GetRequestsCompletedEventArgs> GetRequestsCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UploadFilesCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UploadEventsCompleted;

        public event System.EventHandler<DownloadPatchCompletedEventArgs> DownloadPatchCompleted;

        public event System.EventHandler<GetUnitPackageCompletedEventArgs> GetUnitPackageCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> AuthenticateCompleted;

        public event System.EventHandler<GetUserAuthorizationCompletedEventArgs> GetUserAuthorizationCompleted;

        public BrokerService_30Client() {
        }

        public BrokerService_30Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public BrokerService_30Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public BrokerService_30Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public BrokerService_30Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRequestsResponse BrokerService_30.GetRequests(GetRequestsRequest request) {
            return base.Channel.GetRequests(request);
        }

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
            if ((this.GetRequestsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetRequestsCompleted(this, new GetRequestsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetRequestsAsync(string toolId, string version) {
            this.GetRequestsAsync(toolId, version, null);
        }

        public void GetRequestsAsync(string toolId, string version, object userState) {
            if ((this.onBeginGetRequestsDelegate == null)) {
                this.onBeginGetRequestsDelegate = new BeginOperationDelegate(this.OnBeginGetRequests);
            }
            if ((this.onEndGetRequestsDelegate == null)) {
                this.onEndGetRequestsDelegate = new EndOperationDelegate(this.OnEndGetRequests);
            }
            if ((this.onGetRequestsCompletedDelegate == null)) {
                this.onGetRequestsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetRequestsCompleted);
            }
            base.InvokeAsync(this.onBeginGetRequestsDelegate, new object[] {
                        toolId,
                        version}, this.onEndGetRequestsDelegate, this.onGetRequestsCompletedDelegate, userState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadFilesResponse BrokerService_30.UploadFiles(UploadFilesRequest request) {
            return base.Channel.UploadFiles(request);
        }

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
            if ((this.UploadFilesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UploadFilesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void UploadFilesAsync(string toolId, string version, byte[] content) {
            this.UploadFilesAsync(toolId, version, content, null);
        }

        public void UploadFilesAsync(string toolId, string version, byte[] content, object userState) {
            if ((this.onBeginUploadFilesDelegate == null)) {
                this.onBeginUploadFilesDelegate = new BeginOperationDelegate(this.OnBeginUploadFiles);
            }
            if ((this.onEndUploadFilesDelegate == null)) {
                this.onEndUploadFilesDelegate = new EndOperationDelegate(this.OnEndUploadFiles);
            }
            if ((this.onUploadFilesCompletedDelegate == null)) {
                this.onUploadFilesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUploadFilesCompleted);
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
            if ((this.UploadEventsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UploadEventsCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void UploadEventsAsync(string toolId, string version, byte[] content) {
            this.UploadEventsAsync(toolId, version, content, null);
        }

        public void UploadEventsAsync(string toolId, string version, byte[] content, object userState) {
            if ((this.onBeginUploadEventsDelegate == null)) {
                this.onBeginUploadEventsDelegate = new BeginOperationDelegate(this.OnBeginUploadEvents);
            }
            if ((this.onEndUploadEventsDelegate == null)) {
                this.onEndUploadEventsDelegate = new EndOperationDelegate(this.OnEndUploadEvents);
            }
            if ((this.onUploadEventsCompletedDelegate == null)) {
                this.onUploadEventsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUploadEventsCompleted);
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
            if ((this.DownloadPatchCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.DownloadPatchCompleted(this, new DownloadPatchCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void DownloadPatchAsync(string toolId, string version) {
            this.DownloadPatchAsync(toolId, version, null);
        }

        public void DownloadPatchAsync(string toolId, string version, object userState) {
            if ((this.onBeginDownloadPatchDelegate == null)) {
                this.onBeginDownloadPatchDelegate = new BeginOperationDelegate(this.OnBeginDownloadPatch);
            }
            if ((this.onEndDownloadPatchDelegate == null)) {
                this.onEndDownloadPatchDelegate = new EndOperationDelegate(this.OnEndDownloadPatch);
            }
            if ((this.onDownloadPatchCompletedDelegate == null)) {
                this.onDownloadPatchCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDownloadPatchCompleted);
            }
            base.InvokeAsync(this.onBeginDownloadPatchDelegate, new object[] {
                        toolId,
                        version}, this.onEndDownloadPatchDelegate, this.onDownloadPatchCompletedDelegate, userState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUnitPackageResponse BrokerService_30.GetUnitPackage(GetUnitPackageRequest request) {
            return base.Channel.GetUnitPackage(request);
        }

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
            if ((this.GetUnitPackageCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetUnitPackageCompleted(this, new GetUnitPackageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetUnitPackageAsync(string toolId, string version, byte[] content) {
            this.GetUnitPackageAsync(toolId, version, content, null);
        }

        public void GetUnitPackageAsync(string toolId, string version, byte[] content, object userState) {
            if ((this.onBeginGetUnitPackageDelegate == null)) {
                this.onBeginGetUnitPackageDelegate = new BeginOperationDelegate(this.OnBeginGetUnitPackage);
            }
            if ((this.onEndGetUnitPackageDelegate == null)) {
                this.onEndGetUnitPackageDelegate = new EndOperationDelegate(this.OnEndGetUnitPackage);
            }
            if ((this.onGetUnitPackageCompletedDelegate == null)) {
                this.onGetUnitPackageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUnitPackageCompleted);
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
            if ((this.AuthenticateCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AuthenticateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void AuthenticateAsync(string toolId, string version, string user) {
            this.AuthenticateAsync(toolId, version, user, null);
        }

        public void AuthenticateAsync(string toolId, string version, string user, object userState) {
            if ((this.onBeginAuthenticateDelegate == null)) {
                this.onBeginAuthenticateDelegate = new BeginOperationDelegate(this.OnBeginAuthenticate);
            }
            if ((this.onEndAuthenticateDelegate == null)) {
                this.onEndAuthenticateDelegate = new EndOperationDelegate(this.OnEndAuthenticate);
            }
            if ((this.onAuthenticateCompletedDelegate == null)) {
                this.onAuthenticateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAuthenticateCompleted);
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
            string Name;
            string PhoneNumber;
            string Email;
            string Location;
            string CountryCode;
            string OrganizationType;
            PrimarySOCDType PrimarySOCD;
            PrimaryCANPCANType PrimaryCANPCAN;
            ChildSOCDType[] ChildSOCD;
            ChildCANPCANType[] ChildCANPCAN;
            string[] BusinessUnit;
            string errCode;
            string errMsg;
            string retVal = this.EndGetUserAuthorization(result, out Name, out PhoneNumber, out Email, out Location, out CountryCode, out OrganizationType, out PrimarySOCD, out PrimaryCANPCAN, out ChildSOCD, out ChildCANPCAN, out BusinessUnit, out errCode, out errMsg);
            return new object[] {
                    Name,
                    PhoneNumber,
                    Email,
                    Location,
                    CountryCode,
                    OrganizationType,
                    PrimarySOCD,
                    PrimaryCANPCAN,
                    ChildSOCD,
                    ChildCANPCAN,
                    BusinessUnit,
                    errCode,
                    errMsg,
                    retVal};
        }

        private void OnGetUserAuthorizationCompleted(object state) {
            if ((this.GetUserAuthorizationCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetUserAuthorizationCompleted(this, new GetUserAuthorizationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetUserAuthorizationAsync(string UserID) {
            this.GetUserAuthorizationAsync(UserID, null);
        }

        public void GetUserAuthorizationAsync(string UserID, object userState) {
            if ((this.onBeginGetUserAuthorizationDelegate == null)) {
                this.onBeginGetUserAuthorizationDelegate = new BeginOperationDelegate(this.OnBeginGetUserAuthorization);
            }
            if ((this.onEndGetUserAuthorizationDelegate == null)) {
                this.onEndGetUserAuthorizationDelegate = new EndOperationDelegate(this.OnEndGetUserAuthorization);
            }
            if ((this.onGetUserAuthorizationCompletedDelegate == null)) {
                this.onGetUserAuthorizationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUserAuthorizationCompleted);
            }
            base.InvokeAsync(this.onBeginGetUserAuthorizationDelegate, new object[] {
                        UserID}, this.onEndGetUserAuthorizationDelegate, this.onGetUserAuthorizationCompletedDelegate, userState);
        }
    }
}

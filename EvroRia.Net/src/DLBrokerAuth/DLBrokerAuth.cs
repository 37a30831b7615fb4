#pragma warning disable 1591

namespace EvroRia.Net.DLBrokerAuth {
    using System.Xml.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diagnosticlink.evlelix.com")]
    public class PrimarySOCDType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string codeField;
        
        private string dealerTypeField;
        
        private string exportTypeField;
        
        private string[] customerProgramField;
        
        private string nameField;
        
        private string locationField;
        
        private string countryCodeField;
        
        private string primaryContactField;
        
        private string emailField;
        
        private string phoneField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string code {
            
            get {
                return this.codeField;
            }
            
            set {
                this.codeField = value;
                this.RaisePropertyChanged("code");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string DealerType {
            
            get {
                return this.dealerTypeField;
            }
            
            set {
                this.dealerTypeField = value;
                this.RaisePropertyChanged("DealerType");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ExportType {
            
            get {
                return this.exportTypeField;
            }
            
            set {
                this.exportTypeField = value;
                this.RaisePropertyChanged("ExportType");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomerProgram", Order=3)]
        public string[] CustomerProgram {
            
            get {
                return this.customerProgramField;
            }
            
            set {
                this.customerProgramField = value;
                this.RaisePropertyChanged("CustomerProgram");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            
            get {
                return this.nameField;
            }
            
            set {
                this.nameField = value;
                this.RaisePropertyChanged("name");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string location {
            
            get {
                return this.locationField;
            }
            
            set {
                this.locationField = value;
                this.RaisePropertyChanged("location");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string countryCode {
            
            get {
                return this.countryCodeField;
            }
            
            set {
                this.countryCodeField = value;
                this.RaisePropertyChanged("countryCode");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string primaryContact {
            
            get {
                return this.primaryContactField;
            }
            
            set {
                this.primaryContactField = value;
                this.RaisePropertyChanged("primaryContact");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string email {
            
            get {
                return this.emailField;
            }
            
            set {
                this.emailField = value;
                this.RaisePropertyChanged("email");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string phone {
            
            get {
                return this.phoneField;
            }
            
            set {
                this.phoneField = value;
                this.RaisePropertyChanged("phone");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="AuthenticateResponse", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class AuthenticateResponse {
        
        public AuthenticateResponse() {
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="Authenticate", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class AuthenticateRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public string toolId;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=1)]
        public string version;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=2)]
        public string user;
        
        public AuthenticateRequest() {
        }
        
        public AuthenticateRequest(string toolId, string version, string user) {
            this.toolId = toolId;
            this.version = version;
            this.user = user;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetUnitPackageResponse", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class GetUnitPackageResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public byte[] GetUnitPackageResult;
        
        public GetUnitPackageResponse() {
        }
        
        public GetUnitPackageResponse(byte[] GetUnitPackageResult) {
            this.GetUnitPackageResult = GetUnitPackageResult;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetUnitPackage", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class GetUnitPackageRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public string toolId;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=1)]
        public string version;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=2)]
        public byte[] content;
        
        public GetUnitPackageRequest() {
        }
        
        public GetUnitPackageRequest(string toolId, string version, byte[] content) {
            this.toolId = toolId;
            this.version = version;
            this.content = content;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="DownloadPatchResponse", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class DownloadPatchResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public byte[] DownloadPatchResult;
        
        public DownloadPatchResponse() {
        }
        
        public DownloadPatchResponse(byte[] DownloadPatchResult) {
            this.DownloadPatchResult = DownloadPatchResult;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="DownloadPatch", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class DownloadPatchRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public string toolId;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=1)]
        public string version;
        
        public DownloadPatchRequest() {
        }
        
        public DownloadPatchRequest(string toolId, string version) {
            this.toolId = toolId;
            this.version = version;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="UploadEventsResponse", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class UploadEventsResponse {
        
        public UploadEventsResponse() {
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="UploadEvents", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class UploadEventsRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public string toolId;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=1)]
        public string version;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=2)]
        public byte[] content;
        
        public UploadEventsRequest() {
        }
        
        public UploadEventsRequest(string toolId, string version, byte[] content) {
            this.toolId = toolId;
            this.version = version;
            this.content = content;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="UploadFilesResponse", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class UploadFilesResponse {
        
        public UploadFilesResponse() {
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="UploadFiles", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class UploadFilesRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public string toolId;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=1)]
        public string version;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=2)]
        public byte[] content;
        
        public UploadFilesRequest() {
        }
        
        public UploadFilesRequest(string toolId, string version, byte[] content) {
            this.toolId = toolId;
            this.version = version;
            this.content = content;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetRequestsResponse", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class GetRequestsResponse {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public byte[] GetRequestsResult;
        
        public GetRequestsResponse() {
        }
        
        public GetRequestsResponse(byte[] GetRequestsResult) {
            this.GetRequestsResult = GetRequestsResult;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetRequests", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class GetRequestsRequest {
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public string toolId;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=1)]
        public string version;
        
        public GetRequestsRequest() {
        }
        
        public GetRequestsRequest(string toolId, string version) {
            this.toolId = toolId;
            this.version = version;
        }
    }
}

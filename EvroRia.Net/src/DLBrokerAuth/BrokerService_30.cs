#pragma warning disable 1591

namespace EvroRia.Net.DLBrokerAuth {
    using EvroRia.Net.DLBroker;
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Name="BrokerService_3.0", Namespace="http://diagnosticlink.evlelix.com", ConfigurationName="DLBrokerAuth.BrokerService_30")]
    public interface BrokerService_30 {
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="GetRequests", ReplyAction="GetRequestsResponse")]
        GetRequestsResponse GetRequests(GetRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="GetRequests", ReplyAction="GetRequestsResponse")]
        System.IAsyncResult BeginGetRequests(GetRequestsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetRequestsResponse EndGetRequests(System.IAsyncResult result);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="UploadFiles", ReplyAction="UploadFilesResponse")]
        UploadFilesResponse UploadFiles(UploadFilesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="UploadFiles", ReplyAction="UploadFilesResponse")]
        System.IAsyncResult BeginUploadFiles(UploadFilesRequest request, System.AsyncCallback callback, object asyncState);
        
        UploadFilesResponse EndUploadFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="UploadEvents", ReplyAction="UploadEventsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        UploadEventsResponse UploadEvents(UploadEventsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="UploadEvents", ReplyAction="UploadEventsResponse")]
        System.IAsyncResult BeginUploadEvents(UploadEventsRequest request, System.AsyncCallback callback, object asyncState);
        
        UploadEventsResponse EndUploadEvents(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="DownloadPatch", ReplyAction="DownloadPatchResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        DownloadPatchResponse DownloadPatch(DownloadPatchRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="DownloadPatch", ReplyAction="DownloadPatchResponse")]
        System.IAsyncResult BeginDownloadPatch(DownloadPatchRequest request, System.AsyncCallback callback, object asyncState);
        
        DownloadPatchResponse EndDownloadPatch(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="GetUnitPackage", ReplyAction="GetUnitPackageResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUnitPackageResponse GetUnitPackage(GetUnitPackageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="GetUnitPackage", ReplyAction="GetUnitPackageResponse")]
        System.IAsyncResult BeginGetUnitPackage(GetUnitPackageRequest request, System.AsyncCallback callback, object asyncState);
        
        GetUnitPackageResponse EndGetUnitPackage(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="Authenticate", ReplyAction="AuthenticateResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AuthenticateResponse Authenticate(AuthenticateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="Authenticate", ReplyAction="AuthenticateResponse")]
        System.IAsyncResult BeginAuthenticate(AuthenticateRequest request, System.AsyncCallback callback, object asyncState);
        
        AuthenticateResponse EndAuthenticate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="GetUserAuthorization", ReplyAction="GetUserAuthorizationResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUserAuthorizationResponse GetUserAuthorization(GetUserAuthorizationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="GetUserAuthorization", ReplyAction="GetUserAuthorizationResponse")]
        System.IAsyncResult BeginGetUserAuthorization(GetUserAuthorizationRequest request, System.AsyncCallback callback, object asyncState);
        
        GetUserAuthorizationResponse EndGetUserAuthorization(System.IAsyncResult result);
    }
}

#pragma warning restore 1591

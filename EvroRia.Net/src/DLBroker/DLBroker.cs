// The broker's message and data contracts that neither DLBroker nor DLBrokerAuth held, and the
// completed-event arguments of the generated clients' asynchronous calls. The other contracts stand
// in DLBrokerAuth/DLBrokerAuth.cs; both namespaces use the one copy of each.
namespace EvroRia.Net.DLBroker {
    using System.ServiceModel;
    using EvroRia.Net.DLBrokerAuth;

    /// <summary>
    /// With no members, the XmlSerializer drops this element's contents. Only whether the element
    /// was present is kept.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diagnosticlink.evlelix.com")]
    public class PrimaryCANPCANType {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diagnosticlink.evlelix.com")]
    public class ChildSOCDType {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://diagnosticlink.evlelix.com")]
    public class ChildCANPCANType {
    }

    /// <summary>
    /// IsWrapped puts the body members inside one GetUserAuthorization element. The Order values
    /// fix their sequence on the wire, so they must match the service's schema.
    /// </summary>
    [MessageContractAttribute(WrapperName="GetUserAuthorization", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class GetUserAuthorizationRequest {

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public string UserID;
    }

    [MessageContractAttribute(WrapperName="GetUserAuthorizationResponse", WrapperNamespace="http://diagnosticlink.evlelix.com", IsWrapped=true)]
    public class GetUserAuthorizationResponse {

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=0)]
        public string Name;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=1)]
        public string UserID;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=2)]
        public string PhoneNumber;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=3)]
        public string Email;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=4)]
        public string Location;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=5)]
        public string CountryCode;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=6)]
        public string OrganizationType;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=7)]
        public PrimarySOCDType PrimarySOCD;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=8)]
        public PrimaryCANPCANType PrimaryCANPCAN;

        /// <summary>
        /// Each item is written as its own sibling ChildSOCD element, with no wrapping array
        /// element.
        /// </summary>
        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=9)]
        [System.Xml.Serialization.XmlElementAttribute("ChildSOCD")]
        public ChildSOCDType[] ChildSOCD;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=10)]
        [System.Xml.Serialization.XmlElementAttribute("ChildCANPCAN")]
        public ChildCANPCANType[] ChildCANPCAN;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=11)]
        [System.Xml.Serialization.XmlElementAttribute("BusinessUnit")]
        public string[] BusinessUnit;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=12)]
        public string errCode;

        [MessageBodyMemberAttribute(Namespace="http://diagnosticlink.evlelix.com", Order=13)]
        public string errMsg;
    }

    public class GetRequestsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public GetRequestsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public byte[] Result {
            get {
                // Throws when the call failed or was cancelled, so results are read only after a
                // successful reply.
                base.RaiseExceptionIfNecessary();
                // OnEndGetRequests wraps its one byte array in a one-element array.
                return ((byte[])(this.results[0]));
            }
        }
    }

    public class DownloadPatchCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public DownloadPatchCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public byte[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // OnEndDownloadPatch wraps its one byte array in a one-element array.
                return ((byte[])(this.results[0]));
            }
        }
    }

    public class GetUnitPackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public GetUnitPackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public byte[] Result {
            get {
                base.RaiseExceptionIfNecessary();
                // OnEndGetUnitPackage wraps its one byte array in a one-element array.
                return ((byte[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The synchronous GetUserAuthorization returns Name, but this Result returns UserID. Name is
    /// read from results[0].
    /// </summary>
    public class GetUserAuthorizationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public GetUserAuthorizationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>The user id, the last of the results (the other values come before it).</summary>
        public string Result {
            get {
                base.RaiseExceptionIfNecessary();
                // OnEndGetUserAuthorization puts Name at index 0 and the EndGetUserAuthorization
                // return value, the user id, at index 13. Reordering that array moves this index.
                return ((string)(this.results[13]));
            }
        }
    }
}

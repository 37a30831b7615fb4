// Stand-in server: the broker's SOAP 1.1 service BrokerService_3.0 (https://host:port/DiagnosticLinkAuthN for the
// log-on, /DiagnosticLink for the rest), as the broker client sends and reads it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace StandInServer
{
    internal sealed class Broker
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private static readonly XNamespace Dl = "http://diagnosticlink.evlelix.com";

        private const string AuthenticationFailed = "Authentication error: Authentication failed: the supplied credential is not right";

        private readonly Store store;

        public Broker(Store store)
        {
            this.store = store;
        }

        public void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            if (context.Request.HttpMethod != "POST" || (path != "/DiagnosticLinkAuthN" && path != "/DiagnosticLink"))
            {
                Program.Reply(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                return;
            }

            XElement envelope = XDocument.Load(new System.IO.MemoryStream(Program.ReadBody(context.Request))).Root;
            XElement call = envelope.Element(Soap + "Body").Elements().First();
            XElement security = envelope.Element(Soap + "Header")?.Element(Wsse + "Security");
            string operation = call.Name.LocalName;
            string transaction = Guid.NewGuid().ToString();
            Func<string, string> value = name => (string)call.Element(Dl + name);
            Func<string, byte[]> content = name => Convert.FromBase64String(value(name) ?? string.Empty);

            if (path == "/DiagnosticLinkAuthN")
            {
                string user = (string)security?.Element(Wsse + "UsernameToken")?.Element(Wsse + "Username");
                string password = (string)security?.Element(Wsse + "UsernameToken")?.Element(Wsse + "Password");
                string known;
                if (operation != "Authenticate" || user == null || user != value("user") || !store.Users.TryGetValue(user, out known) || known != password)
                {
                    Fault(context.Response, transaction, AuthenticationFailed);
                    return;
                }

                string token = Guid.NewGuid().ToString("N");
                store.Tokens[token] = user;
                Reply(context.Response, transaction, token, operation, null);
                return;
            }

            string tokenSent = (string)security?.Element(Wsse + "BinarySecurityToken");
            if (tokenSent == null || !store.Tokens.ContainsKey(tokenSent))
            {
                Fault(context.Response, transaction, AuthenticationFailed);
                return;
            }

            string toolId = value("toolId");
            switch (operation)
            {
                case "GetRequests":
                    Reply(context.Response, transaction, null, operation, store.GetRequests());
                    break;
                case "UploadEvents":
                    store.KeepEvents(toolId, content("content"));
                    Reply(context.Response, transaction, null, operation, null);
                    break;
                case "UploadFiles":
                    store.KeepFiles(toolId, Store.Unzip(content("content")));
                    Reply(context.Response, transaction, null, operation, null);
                    break;
                case "GetUnitPackage":
                    Dictionary<string, byte[]> request = Store.Unzip(content("content"));
                    byte[] depot, edex;
                    request.TryGetValue("request.xml", out depot);
                    request.TryGetValue("edexrequest.xml", out edex);
                    string application = (string)XDocument.Load(new System.IO.MemoryStream(depot ?? edex)).Root.Attribute("application");
                    Reply(context.Response, transaction, null, operation, store.Package(toolId, application, depot, edex, true));
                    break;
                default:
                    // DownloadPatch: no patch is held. GetUserAuthorization: not served.
                    Fault(context.Response, transaction, "DL7777");
                    break;
            }
        }

        private static void Reply(HttpListenerResponse response, string transaction, string token, string operation, byte[] result)
        {
            var header = new XElement(Soap + "Header", new XElement(Dl + "TransactionID", transaction));
            if (token != null)
            {
                header.Add(new XElement(Wsse + "Security", new XElement(Wsse + "BinarySecurityToken", token)));
            }

            var body = new XElement(Dl + (operation + "Response"));
            if (result != null)
            {
                body.Add(new XElement(Dl + (operation + "Result"), Convert.ToBase64String(result)));
            }

            Send(response, 200, new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), header, new XElement(Soap + "Body", body)));
        }

        private static void Fault(HttpListenerResponse response, string transaction, string text)
        {
            Send(response, 500, new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Header", new XElement(Dl + "TransactionID", transaction)),
                new XElement(Soap + "Body", new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", text)))));
        }

        private static void Send(HttpListenerResponse response, int status, XElement envelope)
        {
            Program.Reply(response, status, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(new XDocument(new XDeclaration("1.0", "utf-8", null), envelope).ToString()));
        }
    }
}

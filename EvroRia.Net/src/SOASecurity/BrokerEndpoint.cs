using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;

namespace EvroRia.SOASecurity
{
    /// <summary>
    /// The broker client's two endpoints, built in code: "Logon" (Authenticate) sends the user name
    /// and password and takes the security token from the reply; "Data" sends that token with each
    /// request. Both are SOAP 1.1 over HTTPS, and both read the transaction id from every reply and
    /// count the reply's bytes for Progress.
    /// </summary>
    public static class BrokerEndpoint
    {
        internal const string SecurityNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        internal const string BrokerNamespace = "http://diagnosticlink.evlelix.com";

        public static Binding CreateBinding(string endpointName)
        {
            // Only these two names are accepted; any other throws before a binding is built.
            if (endpointName != "Logon" && endpointName != "Data")
            {
                throw new ArgumentException("No broker endpoint " + endpointName, "endpointName");
            }

            // The counting element wraps the SOAP 1.1 UTF-8 text encoder, so every reply passes
            // through CountingEncoder before it is decoded.
            var encoding = new CountingEncodingBindingElement(new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8));
            // Both limits are raised together: the buffer size may not exceed the received-message
            // size, and the defaults would refuse large replies.
            var transport = new HttpsTransportBindingElement { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
            return new CustomBinding(encoding, transport) { Name = endpointName, SendTimeout = TimeSpan.FromMinutes(10), ReceiveTimeout = TimeSpan.FromMinutes(10) };
        }

        public static void AddCredentials(ServiceEndpoint endpoint, string endpointName)
        {
            // Every name other than "Logon" gets the token header.
            endpoint.Behaviors.Add(new CredentialsBehavior(endpointName == "Logon"));
        }

        private sealed class CredentialsBehavior : IEndpointBehavior
        {
            private readonly bool logon;

            public CredentialsBehavior(bool logon)
            {
                this.logon = logon;
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.MessageInspectors.Add(new CredentialsInspector(this.logon));
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }

        private sealed class CredentialsInspector : IClientMessageInspector
        {
            private readonly bool logon;

            public CredentialsInspector(bool logon)
            {
                this.logon = logon;
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                // The header reads LoginCredentials when the message is written, so each request
                // carries the values current at that moment.
                request.Headers.Add(new SecurityHeader(this.logon));
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
                // Both endpoints take the transaction id from any reply that carries one; a reply
                // without it leaves the previous value in place.
                int index = reply.Headers.FindHeader("TransactionID", BrokerNamespace);
                if (index >= 0)
                {
                    LoginCredentials.TransactionIdentifier = reply.Headers.GetHeader<string>(index);
                }

                index = reply.Headers.FindHeader("Security", SecurityNamespace);
                // The token is taken only on the log-on endpoint; a Security header in a Data
                // reply is ignored. With no token in the reply, the old value stays.
                if (this.logon && index >= 0)
                {
                    using (XmlDictionaryReader reader = reply.Headers.GetReaderAtHeader(index))
                    {
                        // The search stays inside the Security header, so a token element
                        // elsewhere in the reply is not picked up.
                        if (reader.ReadToDescendant("BinarySecurityToken", SecurityNamespace))
                        {
                            LoginCredentials.BinarySecurityTokenValue = reader.ReadElementContentAsString();
                        }
                    }
                }
            }
        }

        /// <summary>wsse:Security with the user name and password (log-on) or the security token.</summary>
        private sealed class SecurityHeader : MessageHeader
        {
            private readonly bool logon;

            public SecurityHeader(bool logon)
            {
                this.logon = logon;
            }

            public override string Name
            {
                get { return "Security"; }
            }

            public override string Namespace
            {
                get { return SecurityNamespace; }
            }

            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                if (this.logon)
                {
                    writer.WriteStartElement("UsernameToken", SecurityNamespace);
                    // A missing user name or password is written as an empty element, not left
                    // out.
                    writer.WriteElementString("Username", SecurityNamespace, LoginCredentials.LogonUserName ?? string.Empty);
                    writer.WriteElementString("Password", SecurityNamespace, LoginCredentials.LogonPassword ?? string.Empty);
                    writer.WriteEndElement();
                }
                else
                {
                    // Before a log-on has set a token, an empty token element is sent.
                    writer.WriteElementString("BinarySecurityToken", SecurityNamespace, LoginCredentials.BinarySecurityTokenValue ?? string.Empty);
                }
            }
        }

        /// <summary>The text encoder, reporting the size of each reply and the bytes read of it.</summary>
        private sealed class CountingEncodingBindingElement : MessageEncodingBindingElement
        {
            private readonly MessageEncodingBindingElement inner;

            public CountingEncodingBindingElement(MessageEncodingBindingElement inner)
            {
                this.inner = inner;
            }

            public override MessageVersion MessageVersion
            {
                get { return this.inner.MessageVersion; }
                set { this.inner.MessageVersion = value; }
            }

            public override MessageEncoderFactory CreateMessageEncoderFactory()
            {
                return new CountingEncoderFactory(this.inner.CreateMessageEncoderFactory());
            }

            public override BindingElement Clone()
            {
                // The clone wraps a clone of the inner element, so copied bindings keep counting.
                return new CountingEncodingBindingElement((MessageEncodingBindingElement)this.inner.Clone());
            }

            public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
            {
                // The transport looks up its message encoder among the binding parameters; without
                // this entry it would fall back to its own encoder and skip the counting.
                context.BindingParameters.Add(this);
                return context.BuildInnerChannelFactory<TChannel>();
            }

            public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
            {
                return context.CanBuildInnerChannelFactory<TChannel>();
            }

            public override T GetProperty<T>(BindingContext context)
            {
                // The inner encoder's answer wins; only when it has none is the rest of the stack
                // asked.
                return this.inner.GetProperty<T>(context) ?? context.GetInnerProperty<T>();
            }
        }

        private sealed class CountingEncoderFactory : MessageEncoderFactory
        {
            private readonly MessageEncoder encoder;

            public CountingEncoderFactory(MessageEncoderFactory inner)
            {
                this.encoder = new CountingEncoder(inner.Encoder);
            }

            public override MessageEncoder Encoder
            {
                get { return this.encoder; }
            }

            public override MessageVersion MessageVersion
            {
                get { return this.encoder.MessageVersion; }
            }
        }

        private sealed class CountingEncoder : MessageEncoder
        {
            private readonly MessageEncoder inner;

            public CountingEncoder(MessageEncoder inner)
            {
                this.inner = inner;
            }

            public override string ContentType
            {
                get { return this.inner.ContentType; }
            }

            public override string MediaType
            {
                get { return this.inner.MediaType; }
            }

            public override MessageVersion MessageVersion
            {
                get { return this.inner.MessageVersion; }
            }

            public override bool IsContentTypeSupported(string contentType)
            {
                return this.inner.IsContentTypeSupported(contentType);
            }

            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
            {
                // A buffered reply arrives whole, so its size and the bytes read are reported
                // together.
                Progress.OnContentSizeChanged(buffer.Count);
                Progress.OnReadBytes(buffer.Count);
                return this.inner.ReadMessage(buffer, bufferManager, contentType);
            }

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
            {
                // A streamed reply is copied into memory in 8 KB pieces, so progress is reported
                // while it is read, before decoding. A 20000-byte reply reports 8192, 8192, then
                // 3616.
                var copy = new MemoryStream();
                var part = new byte[8192];
                int read;
                // -1 when the stream cannot report its length.
                Progress.OnContentSizeChanged(stream.CanSeek ? stream.Length : -1);
                while ((read = stream.Read(part, 0, part.Length)) > 0)
                {
                    copy.Write(part, 0, read);
                    Progress.OnReadBytes(read);
                }

                // The copy is rewound, or the inner encoder would read from its end.
                copy.Position = 0;
                return this.inner.ReadMessage(copy, maxSizeOfHeaders, contentType);
            }

            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
            {
                // Outgoing messages are not counted.
                return this.inner.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
            }

            public override void WriteMessage(Message message, Stream stream)
            {
                this.inner.WriteMessage(message, stream);
            }
        }
    }
}

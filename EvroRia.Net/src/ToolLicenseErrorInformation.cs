using System.Xml;

namespace EvroRia.Net
{
    /// <summary>
    /// A class containing the details for erroring a tool license operation.
    /// </summary>
    public class ToolLicenseErrorInformation
    {
        private readonly string id;
        private readonly string message;
        private readonly string severity;

        /// <summary>
        /// Gets the id of the error.
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Gets the message describing the error.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
        }

        /// <summary>
        /// Gets the severity of the error.
        /// </summary>
        public string Severity
        {
            get
            {
                return severity;
            }
        }

        /// <summary>
        /// All three values are taken as text straight from the "id", "message" and "severity"
        /// attributes. Severity is not parsed, so callers compare it as a string.
        /// </summary>
        internal ToolLicenseErrorInformation(XmlNode node)
        {
            this.id = Utility.GetAttribute(node, "id");
            this.message = Utility.GetAttribute(node, "message");
            this.severity = Utility.GetAttribute(node, "severity");
        }
    }
}

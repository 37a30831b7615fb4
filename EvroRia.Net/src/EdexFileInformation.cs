using System;
using System.IO;
using System.Xml;
using EvroRia.Common;
using EvroRia.Net.Properties;
using EvroRia.Security.Cryptography;
using System.Globalization;

namespace EvroRia.Net
{
    /// <summary>
    /// Encapsulates information about an EDEX file that should be downloaded from a station.
    /// </summary>
    public class EdexFileInformation
    {
        //This enumeration defines the type of ECU file that should be retrieved.
        private readonly EdexSettingsType fileType;

        //This field contains the name of the file that the EdexFileInformation object is holding.
        private readonly string fileName;

        //This field is the numeric response code from the server.
        private readonly string responseCode;

        //This field is a text description of the response code from the server.
        private readonly string responseDescription;

        //holds the edex configuration information
        private readonly EdexConfigurationInformation configurationInformation;

        //Holds the load error occured when loading of the EdexFileInformation object.
        private readonly System.Collections.ArrayList loadErrors = new System.Collections.ArrayList();

        /// <summary>
        /// Gets the file type
        /// </summary>
        public EdexSettingsType FileType
        {
            get
            {
                return fileType;
            }
        }

        /// <summary>
        /// Gets the file name
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// Gets the response code
        /// </summary>
        public string ResponseCode
        {
            get
            {
                return responseCode;
            }
        }

        /// <summary>
        /// Gets the response description
        /// </summary>
        public string ResponseDescription
        {
            get
            {
                return responseDescription;
            }
        }

        /// <summary>
        /// Gets whether the Edex file has errors or not
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // Only response code "0" counts as success. The file also counts as failed without
                // a file name, with any load error, or with no configuration loaded.
                if (!responseCode.Equals("0") || string.IsNullOrEmpty(fileName) || loadErrors.Count > 0 || configurationInformation == null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the status text of the Edex file. If the edex file loaded with no errors the status text will be a simple 
        /// Okay message. However, if there are errors, the error will be returned as response code - response description.
        /// </summary>
        public string StatusText
        {
            get
            {
                // Messages are chosen in priority order: the server response first, then load
                // errors, then a generic message.
                if (!HasErrors)
                {
                    return Resources.SettingsInformationOK;
                }
                else
                {
                    if (!responseCode.Equals("0"))
                    {
                        return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", ResponseCode, ResponseDescription);
                    }
                    else
                    {
                        if (loadErrors.Count > 0)
                        {
                            // Each error object is rendered with ToString, one per line.
                            return string.Join(Environment.NewLine, loadErrors.ToArray());
                        }
                        else
                        {
                            return Resources.EdexFileInformationError;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the edex configuration information
        /// </summary>
        public EdexConfigurationInformation ConfigurationInformation
        {
            get
            {
                return configurationInformation;
            }
        }

        /// <summary>
        /// Gets the load errors which occured while loading the EdexConfigurationInformation
        /// </summary>
        public System.Collections.ArrayList LoadErrors
        {
            get
            {
                return loadErrors;
            }
        }

        /// <summary>
        /// Constructs a new EdexFileInformation object.
        /// </summary>
        /// <param name="type">The type of file.</param>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="responseCode">The response code from the file server.</param>
        /// <param name="responseDescription">The string response description.</param>
        internal EdexFileInformation(string type, string fileName, string responseCode, string responseDescription)
        {
            // An unrecognised type maps to None rather than throwing. Write then stores "None" for
            // it.
            if (!Enum.TryParse<EdexSettingsType>(type, true, out fileType))
                fileType = EdexSettingsType.None;

            this.fileName = fileName;
            this.responseCode = responseCode;
            this.responseDescription = responseDescription;

            // The configuration file is read from disk here in the constructor, also when the
            // object is built from an XML node. A null response code throws NullReferenceException
            // at this point.
            if (string.IsNullOrEmpty(fileName) || !this.responseCode.Equals("0"))
            {
                configurationInformation = null;
            }
            else
            {
                // The fileName in this case holds the encrypted name and it has to be put back if we are going to use it.
                configurationInformation = EdexConfigurationXmlDocument.Deserialize(Path.Combine(Directories.DrumrollDownloadData, FileEncryptionProvider.EncryptFileName(this.fileName)), loadErrors);
            }
        }

        /// <summary>
        /// Constructs a new EdexFileInformation object from an xml node.
        /// </summary>
        /// <param name="node">The xml node that holds the edex file information.</param>
        internal EdexFileInformation(XmlNode node)
            : this(node.Attributes["type"].Value, node.Attributes["filename"].Value, node.Attributes["responseCode"].Value, node.Attributes["description"].Value)
        {
        }

        /// <summary>
        /// Serializes this object to the given xml node.
        /// </summary>
        /// <param name="node">The xml node onto which to serialzie this object.</param>
        internal void Write(XmlNode node)
        {
            // The type is written as the enum name. The constructor parses it with case ignored.
            Utility.CreateAttribute(node, "type", fileType.ToString());
            Utility.CreateAttribute(node, "filename", fileName);
            Utility.CreateAttribute(node, "responseCode", responseCode);
            Utility.CreateAttribute(node, "description", responseDescription);
        }
    }
}

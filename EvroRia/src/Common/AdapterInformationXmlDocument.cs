using System;
using System.Collections;
using System.Xml;

namespace EvroRia.Common
{
    /// <summary>
    /// The adapter information document (class "adapterInformation", version 1): each Adapter
    /// element names an adapter and holds its Property elements (name, value).
    /// </summary>
    internal sealed class AdapterInformationXmlDocument : DrumrollXmlDocument
    {
        private const string SupportedDocumentClass = "adapterInformation";

        /// <summary>Reads the file into the adapter information; what goes wrong is added to the errors.</summary>
        public static void Deserialize(AdapterInformation information, string path, ArrayList errors)
        {
            AdapterInformationXmlDocument doc = new AdapterInformationXmlDocument();
            doc.Load(path);
            if (doc.LoadErrors.Count == 0)
            {
                if (doc.DocumentClass != SupportedDocumentClass || doc.SchemaVersion != 1)
                {
                    doc.ReportError(new NotSupportedException("XML data is of an incorrect class or version"));
                }
                else
                {
                    foreach (XmlElement adapter in doc.SelectNodesFromRoot("Adapter"))
                    {
                        foreach (XmlElement property in adapter.SelectNodes("Property"))
                        {
                            information.SetProperty(adapter.GetAttribute("name"), property.GetAttribute("name"), property.GetAttribute("value"));
                        }
                    }
                }
            }
            errors.AddRange(doc.LoadErrors);
        }
    }
}

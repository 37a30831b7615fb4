/*
 * Describes one flashware part number together with the parameter parts prohibited with it. It
 * converts to and from an XML node whose "item" and "version" attributes hold the part and whose
 * "parameter" children hold the prohibited parts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SapiLayer1;

namespace EvroRia.Net
{
    public class EdexIncompatibilityFlashwareItem
    {
        private readonly List<Part> parameters;

        public Part PartNumber { get; private set; }

        public IEnumerable<Part> ProhibitedParameters
        {
            get
            {
                return parameters;
            }
        }

        public EdexIncompatibilityFlashwareItem(Part partNumber, IEnumerable<Part> parameters)
        {
            PartNumber = partNumber;
            // ToList copies the sequence, so the lazy Select from Deserialize runs once here and
            // later changes to the caller's source do not reach this item.
            this.parameters = parameters.ToList();
        }

        internal static EdexIncompatibilityFlashwareItem Deserialize(XmlNode flashwareNode)
        {
            // A missing "item" or "version" attribute makes the indexer return null, so .Value
            // throws NullReferenceException.
            Part partNumber = new Part(flashwareNode.Attributes["item"].Value, flashwareNode.Attributes["version"].Value);

            XmlNodeList parameterNodes = flashwareNode.SelectNodes("parameter");
            IEnumerable<Part> parameters = parameterNodes.OfType<XmlNode>()
                .Select(node => { return new Part(node.Attributes["item"].Value, node.Attributes["version"].Value); });

            return new EdexIncompatibilityFlashwareItem(partNumber, parameters);
        }

        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "item", PartNumber.Number);
            // The "000" format pads a numeric version to three digits; for example, 7 is written
            // as "007".
            Utility.CreateAttribute(node, "version",
                string.Format(CultureInfo.InvariantCulture, "{0:000}", PartNumber.Version));

            foreach (Part parameter in ProhibitedParameters)
            {
                XmlNode parameterNode = Utility.CreateNode(node, "parameter");
                Utility.CreateAttribute(parameterNode, "item", parameter.Number);
                Utility.CreateAttribute(parameterNode, "version",
                    string.Format(CultureInfo.InvariantCulture, "{0:000}", parameter.Version));
            }
        }
    }
}

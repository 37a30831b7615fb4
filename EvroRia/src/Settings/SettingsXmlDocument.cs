using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Schema;
using System.Linq;
using Crypto = EvroRia.Security.Cryptography;

using EvroRia.Common;
using EvroRia.Design;

namespace EvroRia.Settings
{
    /// <summary>Document that reads and writes Assistant settings files.</summary>
    public class SettingsXmlDocument : DrumrollXmlDocument
    {
        #region Version 1.1 values

        /// <summary>5.1 schema version number, the first supported version.</summary>
        private const int Drumroll1_0 = 1;
        /// <summary>Current version to use for the schema version.</summary>
        private const int CurrentVersion = 1;
        /// <summary>Document class supported by this document.</summary>
        private const string SupportedDocumentClass = "settings";
        /// <summary>Name of the node that an object is written within.</summary>
        private const string ObjectNodeTag = "Object";
        /// <summary>Name of the attribute that holds an object type.</summary>
        private const string TypeAttribute = "type";
        /// <summary>Name of the attribute that holds an item name.</summary>
        private const string NameAttribute = "name";
        /// <summary>Name of the node that a property is written within.</summary>
        private const string PropertyNodeTag = "Property";
        /// <summary>Name of the attribute indicating value should be set after children.</summary>
        private const string ControlsAttribute = "controls";
        /// <summary>Value used when an object value is valid.</summary>
        private const string YesValue = "true";
        /// <summary>Value used when an object value is invalid.</summary>
        private const string NoValue = "false";
        #endregion

        /// <summary>Private constructor used to create an array of settings info.</summary>
        private SettingsXmlDocument(ArrayList settings)
            : base(SupportedDocumentClass, CurrentVersion, false)
        {
            // Every element must be a SettingInformation, or the foreach cast throws; each becomes
            // one Object element under the root, in list order.
            foreach (SettingInformation info in settings)
            {
                this.AppendChildUnderRoot(this.WriteObject(info));
            }
        }

        /// <summary>Private constructor used to write a single object.</summary>
        private SettingsXmlDocument(object setting)
            : base(SupportedDocumentClass, CurrentVersion, false)
        {
            // Wraps one object in the same document layout, so DeserializeObject can read the
            // result back.
            this.AppendChildUnderRoot(this.WriteObject(setting));
        }

        /// <summary>Private constructor used to read an array of settings.</summary>
        private SettingsXmlDocument()
        {
            // nothing
        }

        /// <summary>Checks the version number and issues a warning if necessary.</summary>
        protected override void InternalLoad()
        {
            // The base load runs first so that DocumentClass reflects the loaded data before it is
            // compared.
            base.InternalLoad();
            if (this.DocumentClass != SettingsXmlDocument.SupportedDocumentClass)
            {
                ReportError(new NotSupportedException("XML data is of an incorrect class"));
            }
        }

        #region Schemas
        /// <summary>Reports schema errors to the appropriate stream.</summary>
        /// <param name="name">Name of the schema to find.</param>
        /// <returns>A schema instance for use with an document.</returns>
        protected override XmlSchema GetSchema(string name)
        {
            XmlSchema schema = null;
            try
            {

                // load the schema assuming it exists within this assembly
                Stream data = GetType().Assembly.GetManifestResourceStream(
                    string.Format(
                        CultureInfo.InvariantCulture, "EvroRia.Common.{0}", name));
                // A missing resource returns null rather than reporting an error.
                if (data != null)
                {
                    // Compile problems arrive through ShowCompileError; a parse failure is
                    // reported by the catch below, and null is returned.
                    schema = XmlSchema.Read(data, ShowCompileError);
                }
            }
            catch (XmlSchemaException error)
            {
                ReportError(error);
            }
            return schema;
        }

        /// <summary>Shows an errors that occurred during schema compilation.</summary>
        /// <param name="sender">Error sender.</param>
        /// <param name="e">Schema error information.</param>
        private void ShowCompileError(object sender, ValidationEventArgs e)
        {
            ReportError(e.Exception);
        }
        #endregion

        /// <summary>Deserializes data from the given file.</summary>
        /// <param name="path">File to obtain input from.</param>
        /// <param name="loadErrors">Errors that occurred while reading settings.</param>
        /// <returns>Available settings within the file.</returns>
        public static ArrayList Deserialize(string path, out ArrayList loadErrors)
        {
            ArrayList objects = new ArrayList();
            SettingsXmlDocument doc = new SettingsXmlDocument();

            try
            {
                // Only TypeInitializationException is caught below; I/O and XML parse errors from
                // Load reach the caller.
                doc.Load(path);
                if (doc.DocumentClass != SettingsXmlDocument.SupportedDocumentClass)
                {
                    doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
                }
                else
                {
                    int schema = doc.SchemaVersion;
                    XmlNodeList items;
                    // Only schema version 1 is readable; any other version is reported and yields
                    // an empty list.
                    if (schema == 1)
                    {
                        items = doc.SelectNodesFromRoot(ObjectNodeTag);
                        foreach (XmlNode item in items)
                        {
                            // ReadObject returns null for an unresolved type, and that null is
                            // still added, so callers can receive null entries.
                            objects.Add(doc.ReadObject(item));
                        }
                    }
                    else
                    {
                        doc.ReportError(new NotSupportedException("Unsupported schema version encountered"));
                    }
                }
            }
            catch (TypeInitializationException ex)
            {
                doc.ReportError(ex);
            }
            // Set after the try so the caller gets the errors on both the normal and the caught
            // path.
            loadErrors = doc.LoadErrors;
            return objects;
        }

        /// <summary>Serializes the given data into the specified file.</summary>
        /// <param name="path">File to output to.</param>
        /// <param name="settings">Settings to write.</param>
        public static void Serialize(string path, ArrayList settings)
        {
            SettingsXmlDocument doc = new SettingsXmlDocument(settings);
            doc.Save(path);
        }

        /// <summary>Serializes settings object into an XML string.</summary>
        /// <param name="setting">The setting object.</param>
        /// <returns>XML string.</returns>
        public static string SerializeObject(object setting)
        {
            SettingsXmlDocument doc = new SettingsXmlDocument(setting);
            // OuterXml includes the root wrapper, which DeserializeObject needs in order to check
            // the document class.
            return doc.OuterXml;
        }

        /// <summary>
        /// Expects exactly one Object element; zero or several are reported and give null. Unlike
        /// Deserialize, nothing is caught and errors are not returned to the caller.
        /// </summary>
        public static object DeserializeObject(string xml)
        {
            object result = null;
            SettingsXmlDocument doc = new SettingsXmlDocument();
            doc.LoadXml(xml);
            if (doc.DocumentClass != SettingsXmlDocument.SupportedDocumentClass)
            {
                doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
            }
            else
            {
                int schema = doc.SchemaVersion;
                XmlNodeList items;
                if (schema == 1)
                {
                    items = doc.SelectNodesFromRoot(ObjectNodeTag);
                    if (items.Count == 1)
                    {
                        result = doc.ReadObject(items.Item(0));
                    }
                    else
                    {
                        doc.ReportError(new InvalidOperationException("not a setting document"));
                    }
                }
                else
                {
                    doc.ReportError(new NotSupportedException("Unsupported schema version encountered"));
                }
            }
            return result;
        }

        /// <summary>Writes a collection of settings based on the writer passed.</summary>
        /// <param name="writer">The writer to output content to.</param>
        /// <param name="settings">The settings to serialize.</param>
        public static void WriteTo(XmlWriter writer, ArrayList settings)
        {
            SettingsXmlDocument doc = new SettingsXmlDocument(settings);
            doc.WriteContentTo(writer);
        }

        #region Element reading
        /// <summary>Reads an array of items from an XmlNode.</summary>
        /// <param name="objectNode">Element node to read information from.</param>
        /// <returns>Object generated from the object node.</returns>
        private object ReadObject(XmlNode objectNode)
        {
            object result = null;
            if (objectNode == null)
            {
                ReportError(new ArgumentNullException("objectNode", "a valid XML node must be passed"));
            }
            else
            {
                // The type attribute is required; without it type.Value throws a
                // NullReferenceException.
                XmlAttribute type = objectNode.Attributes[SettingsXmlDocument.TypeAttribute];
                Type itemType = TypeResolutionProvider.GlobalInstance.GetType(type.Value, false);
                // An unresolved type is reported and the node yields null.
                if (itemType == null)
                {
                    ReportError(new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                            "instrument type '{0}' not found", type.Value)));
                }
                else
                {

                    bool decrypt = false;
                    // Decryption applies only to SettingInformation whose Encrypt property text is
                    // exactly "True", the invariant string a BooleanConverter writes for true; the
                    // match is case-sensitive.
                    if (itemType == typeof(SettingInformation))
                    {
                        XmlNode encryptNode = objectNode.SelectSingleNode("Property[@name = 'Encrypt']");
                        if (encryptNode != null && encryptNode.InnerText == "True")
                        {
                            decrypt = true;
                        }
                    }
                    

                    // Value types have no settable properties to read, so the node content is
                    // converted in one step.
                    if (itemType.IsPrimitive || itemType.IsValueType)
                    {
                        result = this.ReadValue(objectNode, TypeDescriptor.GetConverter(itemType));
                    }
                    else
                    {
                        if (result == null)
                        {
                            result = Activator.CreateInstance(itemType);
                        }
                        // BeginInit and EndInit bracket all assignments so the object can defer
                        // checks until every property is set; an exception in between leaves
                        // EndInit uncalled.
                        ISupportInitialize init = result as ISupportInitialize;
                        if (init != null)
                        {
                            init.BeginInit();
                        }

                        // read all normal properties first
                        XmlNodeList normalValues = objectNode.SelectNodes(SettingsXmlDocument.PropertyNodeTag);
                        foreach (XmlNode propertyNode in normalValues)
                        {
                            try
                            {
                                XmlAttribute control = propertyNode.Attributes[SettingsXmlDocument.ControlsAttribute];
                                if (control == null || control.Value == SettingsXmlDocument.NoValue)
                                {
                                    // Every property except Encrypt was written encrypted. Encrypt
                                    // stays plain so it can be found above before anything is
                                    // decrypted. Decryption replaces the node content in the
                                    // loaded document.
                                    if(decrypt && propertyNode.Attributes[NameAttribute].Value != "Encrypt")
                                    {
                                        propertyNode.InnerXml = Crypto.EncryptionProvider.Decrypt(propertyNode.InnerXml);
                                    }
                                    this.ReadProperty(propertyNode, result);
                                }
                            }
                            catch (CryptographicException)
                            {
                                // ignore this node
                            }
                        }

                        // read dynamic or collection properties next
                        XmlNodeList dynamicValues = objectNode.SelectNodes(
                            SettingsXmlDocument.PropertyNodeTag +
                            "[@" + SettingsXmlDocument.ControlsAttribute + "=" +
                            "\"" + SettingsXmlDocument.YesValue + "\"]");
                        // These nodes are read without decryption and without the
                        // CryptographicException catch.
                        foreach (XmlNode propertyNode in dynamicValues)
                        {
                            this.ReadProperty(propertyNode, result);
                        }

                        if (init != null)
                        {
                            init.EndInit();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>Reads information from an XmlNode into an object.</summary>
        /// <param name="propertyNode">Node to read property value from.</param>
        /// <param name="loadedObject">Object to load from the node.</param>
        private void ReadProperty(XmlNode propertyNode, object loadedObject)
        {
            // try to load the property name
            PropertyDescriptor property =
                TypeDescriptor.GetProperties(loadedObject)[
                    propertyNode.Attributes[SettingsXmlDocument.NameAttribute].Value];
            // Properties are matched by the name attribute; an unknown name is reported and
            // skipped, and the remaining properties continue.
            if (property == null)
            {
                this.ReportError(new InvalidOperationException("property not found"));
            }
            else
            {
                // check the visibility of the property - significant for collections
                if (property.Attributes.Contains(DesignerSerializationVisibilityAttribute.Content))
                {
                    // Content properties are never assigned; they are filled through the instance
                    // the getter returns.
                    object instance = property.GetValue(loadedObject);
                    IList items = instance as IList;

                    if (items != null)
                    {
                        // handle collection types
                        foreach (XmlNode itemNode in propertyNode.ChildNodes)
                        {
                            object item = this.ReadObject(itemNode);
                            if (item == null)
                            {
                                // A failed item is reported and left out; the remaining items
                                // still load.
                                this.ReportError(new InvalidOperationException(
                                    "failed to load collection item"));
                            }
                            else
                            {
                                items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        // handle dynamically loaded types based on the object state
                        foreach (XmlNode childNode in
                            propertyNode.SelectNodes(SettingsXmlDocument.PropertyNodeTag))
                        {
                            // Content that is not a list is a nested object whose Property
                            // children apply to the existing instance.
                            this.ReadProperty(childNode, instance);
                        }
                    }
                }
                else
                {
                    property.SetValue(loadedObject,
                        this.ReadValue(propertyNode, property.Converter));
                }
            }
        }

        /// <summary>Reads a scalar or object value from the specified node.</summary>
        /// <param name="valueNode">Node that houses an object description.</param>
        /// <param name="converter">The associated type converter.</param>
        /// <returns>Value read from the node.</returns>
        private object ReadValue(XmlNode valueNode, TypeConverter converter)
        {
            object result = null;
            // Only a single child is read: text goes through the converter, e.g. <Property
            // name="Count">5</Property> passes "5", and an element is a nested Object. No child or
            // several children give null.
            if (valueNode.ChildNodes.Count == 1)
            {
                if (valueNode.ChildNodes[0].NodeType == XmlNodeType.Text)
                {
                    // The invariant culture matches the writer, so a value like "1.5" round-trips
                    // regardless of the user's locale.
                    result = converter.ConvertFromInvariantString(valueNode.InnerText);
                }
                else
                {
                    result = this.ReadObject(valueNode.ChildNodes[0]);
                }
            }
            return result;
        }
        #endregion

        #region Element writing
        /// <summary>Writes a section of an object to an XmlNode for the object.</summary>
        /// <param name="value">Object to store.</param>
        /// <returns>Element node containing the object information.</returns>
        private XmlNode WriteObject(object value)
        {
            XmlNode node  = null;
            if (value == null)
            {
                this.ReportError(new ArgumentNullException("value", "a valid object must be passed"));
            }
            else
            {
                IComponent component = value as IComponent;
                // Components without a site are not written and yield null; objects that are not
                // components are always written.
                if (component == null || component.Site != null)
                {
                    node = this.CreateElement(SettingsXmlDocument.ObjectNodeTag);

                    XmlAttribute type = this.CreateAttribute(SettingsXmlDocument.TypeAttribute);
                    // Full type name plus the simple assembly name, e.g. "A.B.Widget, Lib",
                    // without version or key, so reading resolves against whatever assembly
                    // version is loaded.
                    type.Value =
                        value.GetType().FullName + ", " +
                        value.GetType().Assembly.GetName().Name;
                    node.Attributes.Append(type);

                    // The site name is written for reference only; ReadObject never reads it back.
                    if (component != null && component.Site != null && component.Site.Name != null)
                    { 
                        XmlAttribute name = this.CreateAttribute(SettingsXmlDocument.NameAttribute);
                        name.Value = component.Site.Name;
                        node.Attributes.Append(name);
                    }
                    this.WriteProperties(value, node);
                }
            }
            return node;
        }

        /// <summary>Writes the public properties of the specified object to an
        /// element node.</summary>
        /// <param name="value">Object to write properties for.</param>
        /// <param name="parentNode">Node to append child element nodes to.</param>
        private void WriteProperties(object value, XmlNode parentNode)
        {

            // check for encrypt setting.
            bool encrypt = false;
            SettingInformation info = value as SettingInformation;
            // Only a SettingInformation's own property nodes are encrypted; nested content is
            // covered because its parent property node's inner XML is encrypted whole.
            if(info != null) encrypt = info.Encrypt;

            // Value types are written as converter text directly into the parent node, with no
            // Property children.
            if (value.GetType().IsPrimitive || value.GetType().IsValueType)
            {
                this.WriteValue(value, parentNode, false);
            }
            else
            {
                PropertyDescriptorCollection properties =
                    TypeDescriptor.GetProperties(value, SettingsXmlDocument.PropertyAttributeFilter);
                foreach (PropertyDescriptor property in properties)
                {
                    // Values at their default are skipped, so on read they keep whatever the
                    // constructor sets.
                    if (property.ShouldSerializeValue(value))
                    {
                        bool appendNode = false;
                        XmlNode propertyNode = this.CreateElement(SettingsXmlDocument.PropertyNodeTag);
                        XmlAttribute name = this.CreateAttribute(SettingsXmlDocument.NameAttribute);
                        name.Value = property.Name;
                        propertyNode.Attributes.Append(name);

                        // The attribute indexer falls back to the attribute's Default, Visible, so
                        // unmarked properties take the Visible path and the cast never sees null.
                        DesignerSerializationVisibilityAttribute visibility =
                            (DesignerSerializationVisibilityAttribute)
                            property.Attributes[typeof(DesignerSerializationVisibilityAttribute)];
                        switch (visibility.Visibility)
                        {
                            case DesignerSerializationVisibility.Visible:
                                // Read-only properties are skipped because the reader could not
                                // set them.
                                if (!property.IsReadOnly)
                                {
                                    this.WriteValue(property.GetValue(value), propertyNode,
                                        property.PropertyType == typeof(object));
                                    appendNode = true;
                                }
                                break;
                            case DesignerSerializationVisibility.Content:
                                if (typeof(IList).IsAssignableFrom(property.PropertyType))
                                {
                                    // render collection elements
                                    bool hasControls = false;
                                    foreach (object item in (IList)property.GetValue(value))
                                    {
                                        XmlNode itemNode = this.WriteObject(item);
                                        if (itemNode != null)
                                        {
                                            if (item is IComponent)
                                            {
                                                // A collection holding components is marked
                                                // controls="true" so the reader fills it in its
                                                // second pass.
                                                hasControls = true;
                                            }
                                            propertyNode.AppendChild(itemNode);
                                        }
                                    }

                                    // check to see if the collection controls the object
                                    if (hasControls)
                                    {
                                        XmlAttribute control = this.CreateAttribute(
                                            SettingsXmlDocument.ControlsAttribute);
                                        control.Value = SettingsXmlDocument.YesValue;
                                        propertyNode.Attributes.Append(control);
                                    }
                                }
                                else
                                {
                                    // render embedded element
                                    this.WriteProperties(property.GetValue(value), propertyNode);
                                }

                                // Empty collections or objects are omitted, leaving the reader's
                                // instance untouched.
                                appendNode = propertyNode.ChildNodes.Count > 0;
                                break;
                            default:
                                // Hidden properties are never written.
                                appendNode = false;
                                break;
                        }

                        if (appendNode)
                        {
                            // Encrypt stays readable because the reader finds it by XPath before
                            // decrypting anything; every other appended node's inner XML is
                            // replaced by its encrypted form.
                            if (property.Name != "Encrypt") // This is required even though the defaulted value would satisfy
                            {
                                if (encrypt)
                                {
                                    propertyNode.InnerXml = Crypto.EncryptionProvider.Encrypt(propertyNode.InnerXml);
                                }
                            }
                            parentNode.AppendChild(propertyNode);
                        }
                    }
                }
            }
        }

        /// <summary>Writes the single value to the specified node.</summary>
        /// <param name="value">Value to write.</param>
        /// <param name="parentNode">Node to append to.</param>
        /// <param name="forceFull">Set to force full serialization of the object.</param>
        private void WriteValue(object value, XmlNode parentNode, bool forceFull)
        {
            if (value != null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(value);
                // Text is used only when the converter goes both to and from string, so the reader
                // can convert it back; otherwise the value becomes a nested Object element.
                if (!forceFull &&
                    SettingsXmlDocument.GetConversionSupported(converter, typeof(string)))
                {
                    // A null value writes nothing, so the reader's ReadValue sees no child and
                    // yields null.
                    parentNode.InnerText =
                        (string)converter.ConvertTo(
                            null, CultureInfo.InvariantCulture, value, typeof(string));
                }
                else
                {
                    XmlNode valueNode = this.WriteObject(value);
                    parentNode.AppendChild(valueNode);
                }
            }
        }

        /// <summary>Gets a value indicating whether the given conversion is supported in both
        /// directions.</summary>
        /// <param name="converter">Converter to inspect.</param>
        /// <param name="conversionType">Type to check.</param>
        /// <returns>Value indicating the converter's status.</returns>
        private static bool GetConversionSupported(TypeConverter converter, Type conversionType)
        {
            return converter.CanConvertFrom(conversionType) && converter.CanConvertTo(conversionType);
        }

        /// <summary>Filter to return all objects whose DesignOnly property is false.</summary>
        private static readonly Attribute[] PropertyAttributeFilter = new Attribute[]
        {
            DesignOnlyAttribute.No, 
        };
        #endregion
    }
}

using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Globalization;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using System.Resources;
using EvroRia.Reflection;

namespace EvroRia.Common
{
    /// <summary>
    /// abstract class that will provide a base for documents that
    /// </summary>
    abstract class BaseObjectXmlDocument : DrumrollXmlDocument
    {
        /// <summary>
        /// tag name for a single instrument within the document.
        /// </summary>
        protected const string ObjectNodeTag = "Object";

        /// <summary>
        /// attribute for the type in an object node
        /// </summary>
        const string TypeAttribute = "type";

        /// <summary>
        /// attribute for the component name in a object node
        /// </summary>
        const string NameAttribute = "name";

        /// <summary>
        /// tag for a property node.
        /// </summary>
        const string PropertyNodeTag = "Property";

        /// <summary>
        /// attribute used to identify properties on a control
        /// </summary>
        const string ControlsAttribute = "controls";

        const string YesValue = "true";
        const string NoValue = "false";
        
        /// <summary>
        /// the designer loader host provded to the loader
        /// </summary>
        IDesignerLoaderHost host;

        /// <summary>
        /// component change service provided fromthe host.  used to notify when
        /// annotated property are modified.
        /// </summary>
        IComponentChangeService componentChangeService = null;

        string schemaNamespace = string.Empty;

        /// <summary>
        /// CTOR
        /// </summary>
        protected BaseObjectXmlDocument(IDesignerLoaderHost host, string schemaNamespace)
        {
            this.host = host;

            if (this.host != null)
            {
                // The change service is optional; without it, properties are set with no change
                // notifications.
                componentChangeService = 
                    this.host.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            }

            this.schemaNamespace = schemaNamespace;
        }

        /// <summary>
        /// Create and instance of the requested type.  If the host is
        /// non-null and the requested object is a component it will
        /// be sited.  
        /// </summary>
        /// <param name="type">type of object requested</param>
        /// <param name="name">name - only used for components</param>
        /// <returns>objecy</returns>
        object CreateInstance(Type type, string name)
        {
            object res = null;

            // Only components are created through the host, which sites them. Otherwise null is
            // returned and the caller falls back to Activator.
            if (host != null && typeof(IComponent).IsAssignableFrom(type) )
            {
                // A missing or empty name lets the host choose the component name.
                if ((name == null) || (name.Length == 0) )
                {
                    res = host.CreateComponent(type);
                }
                else
                {
                    res = host.CreateComponent(type, name);
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the schema for the dashboard document.
        /// </summary>
        /// <param name="name">name of the document type requested</param>
        /// <returns>schema object</returns>
        /// <exception cref="System.IO.FileNotFoundException">thrown if file containing schema not found</exception>
        /// <exception cref="System.Xml.Schema.XmlSchemaException">schema is invalid</exception>
        protected override XmlSchema GetSchema(string name)
        {
            XmlSchema schema = null;

            try
            {
                // The resource name is "{schemaNamespace}.{name}"; for example, namespace "A.B"
                // and name "doc.xsd" give "A.B.doc.xsd". If the resource is absent, the stream is
                // null and the method returns null.
                Stream reader = this.GetType().Assembly.GetManifestResourceStream(
                    string.Format(CultureInfo.InvariantCulture, "{0}.{1}", schemaNamespace, name));

                if (reader != null)
                {
                    // Schema compile errors go through ShowCompileError to ReportError rather than
                    // being thrown.
                    schema = XmlSchema.Read(reader, ShowCompileError);
                }
            }
            catch (XmlSchemaException xmlSchemaException)
            {
                this.ReportError(xmlSchemaException);
            }

            return schema;
        }

        /// <summary>
        /// Event handler when XML errors are found by the parser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ShowCompileError(object sender, ValidationEventArgs e)
        {
            this.ReportError(e.Exception);
        }

        /// <summary>
        /// Reads an object from the provided object node.
        /// </summary>
        /// <param name="objectNode">node containing the object</param>
        /// <returns>instance of the instrument.</returns>
        protected object ReadObject(XmlNode objectNode)
        {
            object res = null;

            // look for the object type

            if (objectNode == null)
            {
                // A null node is reported and the result stays null.
                this.ReportError(new ArgumentNullException("objectNode", "a valid XML node must be passed"));
            }
            else
            {
                XmlAttribute typeAttribute = objectNode.Attributes[TypeAttribute];

                // False makes an unresolved type name return null instead of throwing, so it can
                // be reported below.
                Type type = TypeResolutionProvider.GlobalInstance.GetType(typeAttribute.Value, false);

                if (type == null)
                {
                    this.ReportError(new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture, "instrument type '{0}' not found", typeAttribute.Value)));
                }

                // this shouldn't happen - but for value types we'll use the type
                // converter,
                // this would be stuff like colors and font objects.  This is an
                // optomization - basically the string code path could handle
                // everything since type converters can be defined for everything
                // we'll use the code path that will work for all cases and optomize
                // the most frequently encountered case.

                else if ( type.IsPrimitive || type.IsValueType || type == typeof(string) )
                {
                    // Primitives, structs and strings are parsed from the node text with the
                    // type's converter and are never instantiated or initialized.
                    res = ReadValue(objectNode, TypeDescriptor.GetConverter(type));
                }

                // instanitate the object

                else
                {
                    XmlAttribute nameAttribute = objectNode.Attributes[NameAttribute];

                    res = CreateInstance( type, (nameAttribute == null) ? null : nameAttribute.Value );

                    if (res == null)
                    {
                        // Non-component types need a public parameterless constructor.
                        res = Activator.CreateInstance(type);
                    }

                    // enclose construction with calls to BeginInit and EndInit since that's 
                    // what the designer does.
                    ISupportInitialize initializableObject = res as ISupportInitialize;
                    if (initializableObject != null)
                    {
                        // BeginInit runs before any property is set and EndInit after all of them.
                        // This lets the object defer validation until every property has been set.
                        initializableObject.BeginInit();
                    }

                    // initialize all the children that do not reference a control
                    XmlNodeList childList = objectNode.SelectNodes(PropertyNodeTag);
                    // SelectNodes matches only direct child Property elements.
                    foreach (XmlNode property in childList)
                    {
                        XmlAttribute controlsAttribute = property.Attributes[ControlsAttribute];

                        // First pass: properties with no controls attribute or the exact value
                        // "false". Any other value, such as "True", matches neither pass and is
                        // skipped.
                        if (controlsAttribute == null || controlsAttribute.Value == NoValue)
                        {
                            ReadProperty(property, res);
                        }
                    }

                    // load all controlval properties last, some control map properties to sub objects,
                    // which may be a member of the whole control, or member of a sub object.
                    XmlNodeList controlMappings = objectNode.SelectNodes("Property[@" + ControlsAttribute + "=\"" + YesValue + "\"]");
                    foreach (XmlNode property in controlMappings)
                    {
                        ReadProperty(property, res);
                    }

                    if (initializableObject != null)
                    {
                        initializableObject.EndInit();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// read a property from the instrument instance and initialize it's values.
        /// </summary>
        /// <param name="propertyNode">XML definition of the property</param>
        /// <param name="loadedObject">object to read</param>
        void ReadProperty(XmlNode propertyNode, object loadedObject)
        {
            PropertyDescriptor prop = TypeDescriptor.GetProperties(loadedObject)[propertyNode.Attributes[NameAttribute].Value];

            if (prop == null)
            {
                //check to see if property is deprecated in this version

                bool found = false;
                // An unknown name is accepted when the object's type carries a
                // DeprecatedPropertyAttribute naming it. A warning is logged and the value is
                // discarded.
                AttributeCollection attributeCollection = TypeDescriptor.GetAttributes(loadedObject);
                foreach (Attribute attribute in attributeCollection)
                {
                    DeprecatedPropertyAttribute deprecatedPropertyAttribute = attribute as DeprecatedPropertyAttribute;
                    if (deprecatedPropertyAttribute != null)
                    {
                        if (deprecatedPropertyAttribute.PropertyName == propertyNode.Attributes[NameAttribute].Value)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                {
                    //Deprecated properties are okay, warn file does not use current format
                    Common.Status.StatusLog.Add(new Common.Status.StatusMessage(string.Format(CultureInfo.InvariantCulture, "Deprecated property '{0}' found, consider updating file format.", propertyNode.Attributes[NameAttribute].Value), Common.Status.StatusMessageType.Warning, this));
                }
                else
                {
                    // log error only if property not found and not marked deprecated
                    this.ReportError(new InvalidOperationException("property not found"));
                }
            }
            else
            {
                object oldValue = prop.GetValue(loadedObject);

                if (prop.Attributes.Contains(DesignerSerializationVisibilityAttribute.Content))
                {
                    // content properties are either collections

                    IList propertyList = oldValue as IList;
                    if (propertyList != null)
                    {
                        // Items are appended to the existing list, so entries already present are
                        // kept alongside the loaded ones.
                        foreach (XmlNode node in propertyNode.ChildNodes)
                        {
                            object item = ReadObject(node);

                            // A failed item is reported and skipped, and loading continues with
                            // the next one.
                            if (item == null)
                            {
                                this.ReportError(new InvalidOperationException("failed to load collection item"));
                            }
                            else
                            {
                                propertyList.Add(item);
                            }
                        }
                    }
                    else
                    {
                        // and object or a collection of properties

                        XmlNode objectNode = propertyNode.SelectSingleNode(ObjectNodeTag);
                        if (objectNode != null)
                        {
                            DesignerSerializationVisibilityAttribute serializationVisibility =
                                (DesignerSerializationVisibilityAttribute)prop.Attributes[typeof(DesignerSerializationVisibilityAttribute)];

                            switch (serializationVisibility.Visibility)
                            {
                                case DesignerSerializationVisibility.Visible:
                                    if (componentChangeService != null)
                                    {
                                        componentChangeService.OnComponentChanging(loadedObject, prop);
                                    }
                                    object newValue = ReadObject(objectNode);
                                    prop.SetValue(loadedObject, newValue);
                                    if (componentChangeService != null)
                                    {
                                        componentChangeService.OnComponentChanged(loadedObject, prop, oldValue, newValue);
                                    }
                                    break;
                                case DesignerSerializationVisibility.Content:

                                    // read the property list instead of treating as content
                                    XmlNodeList childList = objectNode.SelectNodes(PropertyNodeTag);
                                    foreach (XmlNode property in childList)
                                    {
                                        // The nested members are applied to the existing instance
                                        // held by the property; no new object is created.
                                        ReadProperty(property, oldValue);
                                    }
                                    break;
                                case DesignerSerializationVisibility.Hidden:
                                    throw new InvalidOperationException("Hidden property should not be persisted.");
                            }
                        }
                        else
                        {
                            // must be a property list,  no object node

                            foreach (XmlNode node in propertyNode.SelectNodes(PropertyNodeTag))
                            {
                                // Without an Object element, child Property nodes are applied
                                // directly to the current value of the property.
                                ReadProperty(node, oldValue);
                            }
                        }
                    }
                }
                else
                {
                    {
                        // Changing is raised before the new value is read. Changed is raised after
                        // SetValue with the old and new values, so designer undo and dirty
                        // tracking see the pair.
                        if (componentChangeService != null)
                        {
                            componentChangeService.OnComponentChanging(loadedObject, prop);
                        }

                        // this may be an object or value, objects are complex 
                        // remeber that an abject could also be specified that's
                        // not a property but a content value - in that case here
                        // the object must be parsed and the members of the object
                        // parsed

                        object newValue = null;

                        XmlNode objectNode = propertyNode.SelectSingleNode(ObjectNodeTag);

                        // A nested Object element takes precedence over text content.
                        if (objectNode != null)
                        {
                            newValue = ReadObject(objectNode);
                        }
                        else
                        {
                            // read the value from the node 

                            newValue = ReadValue(propertyNode, prop.Converter);
                        }

                        prop.SetValue(loadedObject, newValue);

                        if (componentChangeService != null)
                        {
                            componentChangeService.OnComponentChanged(loadedObject, prop, oldValue, newValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// read a value property from an XML node
        /// </summary>
        /// <returns>casted value</returns>
        object ReadValue(XmlNode valueNode, TypeConverter converter)
        {
            object res = null;

            // A single text child is converted with the invariant culture, so "1.5" parses as one
            // and a half whatever the user's locale.
            if (valueNode.ChildNodes.Count == 1 && valueNode.ChildNodes[0].NodeType == XmlNodeType.Text)
            {
                // parse the inner xml test to the correct type.

                res = converter.ConvertFromInvariantString(valueNode.InnerText);
            }
            else if (valueNode.ChildNodes.Count == 0)
            {
                // An empty element is handed to the converter as an empty string.
                res = converter.ConvertFromInvariantString(string.Empty);
            }
            else
            {
                // Element or mixed content is reported, and the value stays null.
                this.ReportError(new InvalidOperationException("this node type is not supported as a persisted value"));
            }
            return res;
        }
    }
}

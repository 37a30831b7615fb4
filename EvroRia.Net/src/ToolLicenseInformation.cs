/*
 * Parses a tool license XML node into an id, header terms, authorized brands, a list of errors and
 * a class → target → property-name tree of string values. GetToolLicenseValue walks that tree
 * without regard to case and converts the value found to the requested type, falling back to a
 * caller default. IsValid combines the absence of errors with matching computer id and branding
 * against ApplicationInformation. HasEquivalentProperties compares two licenses by their flattened
 * property tuples. Write emits the id, header and properties, but not the errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using EvroRia.Common;
using EvroRia.Common.Status;

namespace EvroRia.Net {
	public class ToolLicenseInformation {
		private readonly String licenseId;
		/// <summary>
		/// Null when the XML has no header/errors element. IsValid treats null the same as empty.
		/// </summary>
		private readonly Collection<ToolLicenseErrorInformation> toolLicenseErrors;
		private readonly ToolLicenseTermsInformation toolLicenseTerms;
		private readonly ToolLicenseAuthorizedBrands toolLicenseBrands;
		/// <summary>
		/// Null when the XML has no properties element. GetToolLicenseValue, FlattenedProperties
		/// and Write all enumerate it.
		/// </summary>
		private readonly Collection<ToolLicenseClassInformation> toolLicenseProperties;

		public String LicenseId {
			get { 
				return this.licenseId;
			}
		} // End property LicenseId

		public IEnumerable<ToolLicenseErrorInformation> ToolLicenseErrors {
			get {
				return this.toolLicenseErrors;
			}
		} // End property ToolLicenseErrors
		
		public ToolLicenseTermsInformation ToolLicenseTerms {
			get {
			    return this.toolLicenseTerms;
			}
		} //End property ToolLicenseTerms

		public ToolLicenseAuthorizedBrands ToolLicenseBrands {
			get {
				return this.toolLicenseBrands;
			}
		} // End property ToolLicenseBrands

		public IEnumerable<ToolLicenseClassInformation> ToolLicenseProperties {
			get { 
				return this.toolLicenseProperties;
			} 
		} // End property ToolLicenseProperties

		/// <summary>
		/// Each level takes the first entry whose name matches ignoring case, so
		/// ("limits","TOOL","maxcount") finds Limits.Tool.MaxCount. Conversion uses the invariant
		/// culture, so "1.5" converts to double 1.5 under any current culture.
		/// </summary>
		public T GetToolLicenseValue<T>(String className, String targetName, String propertyName, T defaultIfNotSet) {
			Func<String, String, Boolean> namesAreEqual = (String a, String b) => String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
			ToolLicenseClassInformation classInformation = this.toolLicenseProperties.FirstOrDefault(ci => namesAreEqual(ci.PropertyClass, className));
			if (classInformation != null) {
				ToolLicenseTargetInformation targetInformation = classInformation.PropertyTargets.FirstOrDefault(ti => namesAreEqual(ti.PropertyTarget, targetName));
				if (targetInformation != null) {
					ToolLicensePropertyNameValueInformation propertyNameValueInformation = targetInformation.PropertyNameValues.FirstOrDefault(pnv => namesAreEqual(pnv.PropertyName, propertyName));
					if (propertyNameValueInformation != null) {
						try {
							return (T) Convert.ChangeType(propertyNameValueInformation.PropertyValue, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
						}
						catch (InvalidCastException) {
							StatusLog.Add(new StatusMessage(String.Format(System.Globalization.CultureInfo.CurrentCulture, "InvalidCastException - Property '{0}.{1}.{2}' value '{3}'", className, targetName, propertyName, propertyNameValueInformation.PropertyValue), StatusMessageType.Warning, this));
						}
						catch (FormatException) {
							StatusLog.Add(new StatusMessage(String.Format(System.Globalization.CultureInfo.CurrentCulture, "FormatException - Property '{0}.{1}.{2}' value '{3}'", className, targetName, propertyName, propertyNameValueInformation.PropertyValue), StatusMessageType.Warning, this));
						}
						catch (OverflowException) {
							StatusLog.Add(new StatusMessage(String.Format(System.Globalization.CultureInfo.CurrentCulture, "OverflowException - Property '{0}.{1}.{2} value' '{3}'", className, targetName, propertyName, propertyNameValueInformation.PropertyValue), StatusMessageType.Warning, this));
						}
					}
				}
			}

			// Also reached when the class, target or property name is not found.
			return defaultIfNotSet;
		} // End method GetToolLicenseValue

		internal Boolean HasEquivalentProperties(ToolLicenseInformation existing) {
			// A null license is never equivalent.
			Boolean ret = existing != null;

			if (ret) {
				IEnumerable<Tuple<String, String, String, String>> flattenedProperties = this.FlattenedProperties;
				IEnumerable<Tuple<String, String, String, String>> existingFlattenedProperties = existing.FlattenedProperties;

				// Order-sensitive and case-sensitive: the same properties listed in a different
				// order compare as not equivalent.
				ret = flattenedProperties.SequenceEqual(existingFlattenedProperties);
			}

			return ret;
		} // End method HasEquivalentProperties

		public Boolean RequiresRestart {
			get;
			set;
		} // End property RequiresRestart

		public Boolean IsValid {
			get {
				// Errors must be absent or empty, terms must be present and the license's computer
				// id must equal this machine's.
				Boolean implicitlyValid = (this.toolLicenseErrors == null || this.toolLicenseErrors.Count == 0) && this.toolLicenseTerms != null && this.ToolLicenseTerms.ComputerId == ApplicationInformation.ComputerId;
				// The license's branding flag must also match the application's branding setting.
				Boolean explicitlyValid = implicitlyValid && this.ToolLicenseTerms.BrandingLicense == ApplicationInformation.UseToolLicenseBranding;
                
				return explicitlyValid;
			}
		} // End property IsValid

		/// <summary>
		/// Yields one (class, target, name, value) tuple per property value, in document order. A
		/// class with one target holding two values gives two tuples, and classes or targets with
		/// no children give none.
		/// </summary>
		private IEnumerable<Tuple<String, String, String, String>> FlattenedProperties {
			get {
				return this.ToolLicenseProperties.Select(classInfo => new { classInfo }).
					SelectMany(a => a.classInfo.PropertyTargets, (a, targetInfo) => new { a, targetInfo }).
					Select(a => new { a, targetName = a.targetInfo.PropertyTarget }).
					SelectMany(a => a.a.targetInfo.PropertyNameValues, (a, propertyNameValueInfo) => new Tuple<String, String, String, String>(a.a.a.classInfo.PropertyClass, a.targetName, propertyNameValueInfo.PropertyName, propertyNameValueInfo.PropertyValue));
			}
		} // End property FlattenedProperties

		internal ToolLicenseInformation(XmlNode node) {
			this.licenseId = Utility.GetAttribute(node, "id");

			// The paths are relative to the license node, so terms, brands and errors all live
			// under its header child.
			XmlNode headerNode = node.SelectSingleNode(@"header/terms");
			if (headerNode != null) {
				this.toolLicenseTerms = new ToolLicenseTermsInformation(headerNode);
			} // End if

			XmlNode brandsNode = node.SelectSingleNode(@"header/brands");
			if (brandsNode != null) {
				this.toolLicenseBrands = new ToolLicenseAuthorizedBrands(brandsNode);
			}
            
			XmlNode errorsNode = node.SelectSingleNode(@"header/errors");
			if (errorsNode != null) {
				this.toolLicenseErrors = new Collection<ToolLicenseErrorInformation>();
				
				// Every child node becomes one error entry, whatever its node type.
				foreach (XmlNode toolLicenseErrorNode in errorsNode.ChildNodes) {
					this.toolLicenseErrors.Add(new ToolLicenseErrorInformation(toolLicenseErrorNode));
				} // End foreach
			} // End if

			XmlNode propertiesNode = node.SelectSingleNode(@"properties");
			if (propertiesNode != null) {
				this.toolLicenseProperties = new Collection<ToolLicenseClassInformation>();

				foreach (XmlNode classNode in propertiesNode.ChildNodes) {
					this.toolLicenseProperties.Add(new ToolLicenseClassInformation(classNode));
				} // End foreach
			} // End if
		} // End constructor ToolLicenseInformation

		/// <summary>
		/// Terms, brands and properties must be non-null here. Errors read from the source are not
		/// written.
		/// </summary>
		internal void Write(XmlNode node) {
			Utility.CreateAttribute(node, "id", this.licenseId);
			XmlNode headerNode = Utility.CreateNode(node, "header");
			// Terms get a new terms child, whereas brands write straight into the header node.
			this.toolLicenseTerms.Write(Utility.CreateNode(headerNode, "terms"));
			this.toolLicenseBrands.Write(headerNode);

			XmlNode propertiesNode = Utility.CreateNode(node, "properties");
			foreach (ToolLicenseClassInformation information in this.toolLicenseProperties) {
				information.Write(propertiesNode);
			} // End foreach
		} // End method Write
	}
}

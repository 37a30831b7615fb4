/*
 * Loads AdrData.xml from the application data directory once, through a static initializer, and
 * answers lookups of two named settings. Loading requires document class "settings" and schema
 * version 1 or 2. Validation schemas are read from resources embedded in this assembly, and schema
 * errors go to ReportError. Because the load runs in a static field initializer, any exception
 * from it surfaces as a TypeInitializationException on the first use of the class.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Globalization;

using EvroRia.Common;

namespace EvroRia.Adr
{
	internal sealed class SettingsDocument : DrumrollXmlDocument
	{
		private SettingsDocument(string path) : base()
		{
			Load(path);

			if (this.DocumentClass != SupportedDocumentClass)
				throw new NotSupportedException("XML data is of an incorrect class");

			if (this.SchemaVersion != Drumroll1_0 && this.SchemaVersion != Drumroll7_02)
				throw new NotSupportedException("Unsupported schema version encountered");
		}

		protected override System.Xml.Schema.XmlSchema GetSchema(string name)
		{
			System.Xml.Schema.XmlSchema schema = null;

			try
			{
				System.IO.Stream input;
				// Schemas come from resources embedded in this assembly under the "EvroRia.Adr."
				// prefix; a missing resource gives a null schema.
				input = this.GetType().Assembly.GetManifestResourceStream(string.Format(CultureInfo.InvariantCulture, "EvroRia.Adr.{0}", name));
				
				if (input != null)
					schema = System.Xml.Schema.XmlSchema.Read(input, new ValidationEventHandler(ShowCompileError));
			}
			catch (XmlSchemaException e)
			{
				ReportError(e);
			}

			return schema;
		}

		private void ShowCompileError(object sender, ValidationEventArgs e)
		{
			ReportError(e.Exception);
		}

		/// <summary>
		/// Only "ExtranetContentUrl" and "ExtranetUrl" are answered, each with the node's text. Any
		/// other name still runs the lookup, then throws ArgumentOutOfRangeException.
		/// </summary>
		public static object GetValue(string name)
		{
			XmlNode node = settingDocument.SelectSingleNodeFromRoot(name);

			switch(name)
			{
				case "ExtranetContentUrl":
				case "ExtranetUrl":
					return node.InnerText;				
			}

			throw new ArgumentOutOfRangeException(name);
		}

		private const int Drumroll1_0   = 1;
		private const int Drumroll7_02 = 2;
		private const int CurrentVersion = Drumroll7_02;

		private const string SupportedDocumentClass = "settings";
		/// <summary>
		/// Static fields are initialized in textual order. This path must stay above
		/// settingDocument, or the document would be constructed with a null path.
		/// </summary>
		private static string adrDataFile = Directories.ApplicationData + @"//AdrData.xml";
		private static SettingsDocument settingDocument = new SettingsDocument(adrDataFile);
	}
}

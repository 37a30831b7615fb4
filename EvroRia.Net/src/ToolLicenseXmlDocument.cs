/*
 * Reads and writes a tool license as an encrypted XML document of class license and schema version
 * 1, whose root holds one license element. Deserialize decrypts the file at the name
 * EncryptFileName derives from path, loads it, checks the document class and schema version, and
 * builds a ToolLicenseInformation from the license element. Every problem goes into the caller's
 * error list. GetSchema supplies validation schemas from embedded resources. Serialize builds the
 * document from a license and writes it with the same backward-compatible encryption type.
 */
namespace EvroRia.Net
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Xml;
  using System.Xml.Schema;

  using EvroRia.Common;
  using EvroRia.Security;
  using EvroRia.Security.Cryptography;

  public class ToolLicenseXmlDocument : DrumrollXmlDocument
  {
    // Drumroll XML (version 8.x)
    private const int Drumroll8 = 1;
    /// <summary>
    /// New documents are stamped with this version, and Deserialize accepts only this value.
    /// </summary>
    private const int CurrentVersion = Drumroll8;

    private const string SupportedDocumentClass = "license";

    /// <summary>
    /// Initalizes a new instance of <see cref="ToolLicenseXmlDocument" />.
    /// </summary>
    private ToolLicenseXmlDocument(ToolLicenseInformation toolLicense)
        : base(SupportedDocumentClass, CurrentVersion, false)
    {
      // The license element, filled by ToolLicenseInformation.Write, goes under the root, where
      // Deserialize looks it up by the same name.
      XmlNode licenseNode = CreateElement(SupportedDocumentClass);
      toolLicense.Write(licenseNode);
      AppendChildUnderRoot(licenseNode);
    }

    private ToolLicenseXmlDocument() { }

    protected override void InternalLoad()
    {
      base.InternalLoad();
      // A document of another class is reported as a load error rather than thrown.
      if (DocumentClass != SupportedDocumentClass)
      {
        ReportError(new NotSupportedException("XML data is of an incorrect class"));
      }
    }

    /// <summary>
    /// Schemas come from embedded resources named "EvroRia.Net." plus name. A missing resource
    /// yields null. Schema compile problems go to the load errors through ShowCompileError instead
    /// of being thrown.
    /// </summary>
    protected override XmlSchema GetSchema(string name)
    {
      XmlSchema schema = null;
      try
      {
        Stream s = GetType().Assembly.GetManifestResourceStream(
            string.Format(CultureInfo.InvariantCulture, "EvroRia.Net.{0}", name));

        if (s != null)
        {
          schema = XmlSchema.Read(s, ShowCompileError);
        }
      }
      catch (XmlSchemaException exc)
      {
        ReportError(exc);
      }
      return schema;
    }

    /// <summary>
    /// Routes every schema compile message passed to this handler into the load errors.
    /// </summary>
    private void ShowCompileError(object sender, ValidationEventArgs e)
    {
      ReportError(e.Exception);
    }

    /// <summary>
    /// Returns null when the file cannot be decrypted, has another class or schema version, or
    /// lacks a license element. loadErrors receives the collected errors and must not be null.
    /// </summary>
    public static ToolLicenseInformation Deserialize(string path, ArrayList loadErrors)
    {
      var doc = new ToolLicenseXmlDocument();
      byte[] data = null;
      try
      {
        // The path is mapped through EncryptFileName before reading, the same mapping Serialize
        // applies before writing.
        data = FileEncryptionProvider.ReadEncryptedFile(
            FileEncryptionProvider.EncryptFileName(path),
            EncryptionType.EXCHANGE_BACKWARDCOMPATIBLE);
      }
      catch (InvalidChecksumException exc)
      {
        doc.ReportError(exc);
      }
      catch (WrongEncryptionTypeException exc)
      {
        doc.ReportError(exc);
      }

      ToolLicenseInformation toolLicense = null;
      if (data != null)
      {
        var stream = new MemoryStream(data);
        doc.Load(stream);
        if (doc.DocumentClass != SupportedDocumentClass)
        {
          doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
        }
        else
        {
          // Only schema version 1 is read; any other version is reported and no license is built.
          switch (doc.SchemaVersion)
          {
            case Drumroll8:
              var licenseNode = doc.SelectSingleNodeFromRoot(SupportedDocumentClass);
              if (licenseNode != null)
              {
                toolLicense = new ToolLicenseInformation(licenseNode);
              }
              break;
            default:
              doc.ReportError(new NotSupportedException("Unsupported schema version encountered"));
              break;
          }
        }
      }

      loadErrors.AddRange(doc.LoadErrors);

      return toolLicense;
    }

    /// <summary>
    /// A null license writes nothing. A null path still builds the document and saves it to memory,
    /// but nothing is written to disk.
    /// </summary>
    public static void Serialize(string path, ToolLicenseInformation toolLicense)
    {
      var stream = new MemoryStream();
      if (toolLicense != null)
      {
        var doc = new ToolLicenseXmlDocument(toolLicense);
        doc.Save(stream);
        if (path != null)
        {
          var updatedPath = FileEncryptionProvider.EncryptFileName(path);
          FileManagement.EnsureWritePossible(updatedPath);
          FileEncryptionProvider.WriteEncryptedFile(
              stream.ToArray(), updatedPath,
              EncryptionType.EXCHANGE_BACKWARDCOMPATIBLE);
        }
      }
    }

  }
}

/*
 * Reads and writes an ECU configuration as an encrypted XML document of class edexsettings, whose
 * root holds one ecu element. Deserialize decrypts the file, loads the XML, checks the document
 * class and builds an EdexConfigurationInformation from the ecu element, gathering every problem
 * into the caller's error list. Serialize goes the other way, through
 * EdexConfigurationInformation.Write and an encrypted write.
 */
namespace EvroRia.Net {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;

  using Common;
  using Security;
  using Security.Cryptography;

  /// <summary>
  /// This class knows how to deserialize/serialize edex xml files for config/calibration information
  /// </summary>
  internal class EdexConfigurationXmlDocument : EdexXmlDocument {
    private const string SupportedDocumentClass = "edexsettings";

    /// <summary>
    /// Used only by Serialize: the configuration is written into a new ecu element, which is placed
    /// under the root.
    /// </summary>
    private EdexConfigurationXmlDocument(EdexConfigurationInformation configuration)
        : base(SupportedDocumentClass) {
      var configNode = CreateElement("ecu");
      configuration.Write(configNode);
      AppendChildUnderRoot(configNode);
    }

    private EdexConfigurationXmlDocument() {
    }

    protected override void InternalLoad() {
      base.InternalLoad();
    }

    /// <summary>
    /// Returns null when the file cannot be decrypted, has the wrong document class or lacks an ecu
    /// element. The reasons are appended to loadErrors, which must not be null.
    /// </summary>
    public static EdexConfigurationInformation Deserialize(string path, ArrayList loadErrors) {

      var doc = new EdexConfigurationXmlDocument();
      byte[] data = null;
      // Checksum and encryption-type failures are recorded and leave data null; any other
      // exception propagates to the caller.
      try {
        data = FileEncryptionProvider.ReadEncryptedFile(path, EncryptionType.EXCHANGE);
      } catch (InvalidChecksumException exc) {
        doc.ReportError(exc);
      } catch (WrongEncryptionTypeException exc) {
        doc.ReportError(exc);
      }

      EdexConfigurationInformation edexConfig = null;
      if (data != null) {
        var stream = new MemoryStream(data);
        doc.Load(stream);

        if (doc.DocumentClass != SupportedDocumentClass) {
          doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
        } else {
          var configNode = doc.SelectSingleNodeFromRoot("ecu");
          if (configNode != null) {
            edexConfig = new EdexConfigurationInformation(configNode);
          }
        }
      }
      else {
        // When nothing was decrypted, a general file error is inserted at the front of the list,
        // ahead of the specific exception reports.
        doc.LoadErrors.Insert(0, Properties.Resources.EdexFileInformationError);
      }

      loadErrors.AddRange(doc.LoadErrors);

      return edexConfig;
    }

    internal static void Serialize(string path, EdexConfigurationInformation configuration) {
      var stream = new MemoryStream();
      var doc = new EdexConfigurationXmlDocument(configuration);
      doc.Save(stream);
      // The file is written to the name EncryptFileName derives from path, after
      // FileManagement.EnsureWritePossible is called for that name.
      var updatedPath = FileEncryptionProvider.EncryptFileName(path);

      Common.FileManagement.EnsureWritePossible(updatedPath);
      FileEncryptionProvider.WriteEncryptedFile(stream.ToArray(), updatedPath, EncryptionType.EXCHANGE);
    }

  }
}

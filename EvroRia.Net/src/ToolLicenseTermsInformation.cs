/*
 * Holds license terms read from the child elements of an XML node and written back the same way.
 * The terms are a product name, branding and temporary flags, read and write levels, a reconnect
 * period in days, an expiration date, a computer id and a locked flag. Every element is optional
 * when reading: a missing one leaves its field at the type default, except the read and write
 * levels, which fall back to 1. Write always emits all nine elements, so defaults taken on reading
 * appear explicitly in the written node.
 */
namespace EvroRia.Net {
  using System;
  using System.Globalization;
  using System.Security.Cryptography.X509Certificates;
  using System.Xml;

  using EvroRia.Common;
  using EvroRia.Security;
  using EvroRia.Security.Cryptography;

  using Crypto = EvroRia.Security.Cryptography;

  /// <summary>
  /// Represents the ToolLicenseTerms information
  /// </summary>
  public class ToolLicenseTermsInformation {
    /// <summary>
    /// Product name
    /// </summary>
    private readonly string productName;

    /// <summary>
    /// Branding license flag
    /// </summary>
    private readonly bool brandingLicense;

    /// <summary>
    /// ReadLevel
    /// </summary>
    private readonly int readLevel;

    /// <summary>
    /// WriteLevel
    /// </summary>
    private readonly int writeLevel;

    /// <summary>
    /// ExpiryDays
    /// </summary>
    private readonly int expiryDays;

    /// <summary>
    /// Text of the computerId element; null when the element is absent.
    /// </summary>
    private readonly string computerId;

    /// <summary>
    /// Temporary license flag
    /// </summary>
    private readonly bool temporaryLicense;

    /// <summary>
    /// expiration date
    /// </summary>
    private readonly DateTime expirationDate;
    /// <summary>
    /// From the locked element; false when it is absent.
    /// </summary>
    private readonly bool locked;

    /// <summary>
    /// Gets ProductName
    /// </summary>
    /// <value>The product name.</value>
    public string ProductName {
      get { return productName; }
    }

    public bool BrandingLicense {
      get { return brandingLicense; }
    }

    /// <summary>
    /// Gets ReadLevel
    /// </summary>
    /// <value>The read level.</value>
    public int ReadLevel {
      get { return readLevel; }
    }

    /// <summary>
    /// Gets WriteLevel
    /// </summary>
    /// <value>The write level.</value>
    public int WriteLevel {
      get { return writeLevel; }
    }

    /// <summary>
    /// Gets ExpiryDays
    /// </summary>
    /// <value>The expiry days.</value>
    public int ExpiryDays {
      get { return expiryDays; }
    }

    public string ComputerId {
      get { return computerId; }
    }

    /// <summary>
    /// Gets whether this is a temporary license
    /// </summary>
    public bool TemporaryLicense {
      get { return temporaryLicense; }
    }

    /// <summary>
    /// Gets expiration date
    /// </summary>
    public DateTime ExpirationDate {
      get { return expirationDate; }
    }
    
    public bool Locked {
      get { return locked; }
    }

    /// <summary>
    /// Elements that are present must hold valid text. bool.Parse, int.Parse and DateTime.Parse
    /// throw FormatException on anything else, so one bad value stops construction. Numbers and the
    /// date are parsed with the invariant culture.
    /// </summary>
    internal ToolLicenseTermsInformation(XmlNode node) {
      System.Xml.XmlNode productNameNode = node.SelectSingleNode("diagnostic_appl_name");
      if (productNameNode != null) {
        productName = productNameNode.InnerText;
      }

      XmlNode brandingLicenseNode = node.SelectSingleNode("branding_license");
      if (brandingLicenseNode != null) {
        brandingLicense = bool.Parse(brandingLicenseNode.InnerText);
      }

      XmlNode temporaryLicenseNode = node.SelectSingleNode("temporary_license");
      if (temporaryLicenseNode != null) {
        temporaryLicense = bool.Parse(temporaryLicenseNode.InnerText);
      }

      XmlNode readLevelNode = node.SelectSingleNode("read_level");
      if (readLevelNode != null) {
        readLevel = int.Parse(readLevelNode.InnerText, CultureInfo.InvariantCulture);
      } else {
        // Make sure the tool can at least read.
        readLevel = 1;
      }

      XmlNode writeLevelNode = node.SelectSingleNode("write_level");
      if (writeLevelNode != null) {
        writeLevel = int.Parse(writeLevelNode.InnerText, CultureInfo.InvariantCulture);
      } else {
        // Make sure the tool can at least write.
        writeLevel = 1;
      }

      // The reconnect_period_days element feeds ExpiryDays; when absent, it stays 0.
      XmlNode expiryDaysNode = node.SelectSingleNode("reconnect_period_days");
      if (expiryDaysNode != null) {
        expiryDays = int.Parse(expiryDaysNode.InnerText, CultureInfo.InvariantCulture);
      }

      XmlNode expirationDateNode = node.SelectSingleNode("expiration_date");
      if (expirationDateNode != null) {
        // When the element is absent, expirationDate stays DateTime.MinValue.
        expirationDate = DateTime.Parse(expirationDateNode.InnerText, CultureInfo.InvariantCulture);
      }
        
      XmlNode lockedNode = node.SelectSingleNode("locked");
      if (lockedNode != null) {
        locked = bool.Parse(lockedNode.InnerText);
      }

      XmlNode computerIdNode = node.SelectSingleNode("computerId");
      if (computerIdNode != null) {
        computerId = computerIdNode.InnerText;
      }
    }

    /// <summary>
    /// Elements are written in a fixed order, but the constructor finds each one by name. A null
    /// product name or computer id is written as empty text, which reads back as an empty string
    /// rather than null. The expiration date uses the invariant culture's ToString, the same
    /// culture DateTime.Parse uses when reading.
    /// </summary>
    internal void Write(XmlNode node) {      
      // diagnostic_appl_name
      Utility.CreateNode(node, "diagnostic_appl_name").InnerText =
        string.IsNullOrEmpty(productName) ? string.Empty : productName;

      // branding_license
      Utility.CreateNode(node, "branding_license").InnerText = BrandingLicense.ToString(CultureInfo.InvariantCulture);

      // read_level
      Utility.CreateNode(node, "read_level").InnerText = ReadLevel.ToString(CultureInfo.InvariantCulture);

      // write_level
      Utility.CreateNode(node, "write_level").InnerText = WriteLevel.ToString(CultureInfo.InvariantCulture);

      // reconnect_period_days
      Utility.CreateNode(node, "reconnect_period_days").InnerText = ExpiryDays.ToString(CultureInfo.InvariantCulture);

      // temporary_license
      Utility.CreateNode(node, "temporary_license").InnerText = TemporaryLicense.ToString(CultureInfo.InvariantCulture);
        
      // expiration_date
      Utility.CreateNode(node, "expiration_date").InnerText = expirationDate.ToString(CultureInfo.InvariantCulture);

      // computerId
      Utility.CreateNode(node, "computerId").InnerText =
                                                    string.IsNullOrEmpty(ComputerId) ?
                                                      string.Empty :
                                                      ComputerId.ToString(CultureInfo.InvariantCulture);
      // locked
      Utility.CreateNode(node, "locked").InnerText = locked.ToString(CultureInfo.InvariantCulture);
    }
  }
}

/*
 * Holds one coding setting, a part number and a master type, and converts it to and from an XML
 * element with item, version and mstr attributes. The two private helpers map the mstr codes to
 * ConfigurationItemMasterType and back.
 */
namespace EvroRia.Net {
  using System;
  using System.Globalization;
  using System.Xml;

  using EvroRia.Common;

  using SapiLayer1;

  using Crypto = EvroRia.Security.Cryptography;

  public class EdexSettingItem {
    private readonly Part partNumber;
    private readonly ConfigurationItemMasterType masterType;

    public Part PartNumber {
      get { return partNumber; }
    }

    public ConfigurationItemMasterType MasterType {
      get { return masterType; }
    }

    public EdexSettingItem(Part partNumber, ConfigurationItemMasterType masterType) {
      this.partNumber = partNumber;
      this.masterType = masterType;
    }

    internal EdexSettingItem(XmlNode node) {
      // All three attributes are required; a missing one makes .Value throw
      // NullReferenceException.
      partNumber = new Part(node.Attributes["item"].Value, node.Attributes["version"].Value);
      masterType = GetConfigurationMasterType(node.Attributes["mstr"].Value);
    }

    /// <summary>
    /// Writes the number as stored and the version zero-padded with D3, so 12 becomes 012.
    /// </summary>
    public void Write(XmlNode node) {
      // item
      Utility.CreateAttribute(node, "item", partNumber.Number);

      // version
      Utility.CreateAttribute(node, "version", string.Format(CultureInfo.InvariantCulture, "{0:D3}", partNumber.Version));

      // mstr
      Utility.CreateAttribute(node, "mstr", GetMasterTypeValue(masterType));
    }

    /// <summary>
    /// PA maps to Aggregate and PV to Fragment. Any other code, including an empty one, becomes
    /// None, so an unknown code is written back as an empty string.
    /// </summary>
    private static ConfigurationItemMasterType GetConfigurationMasterType(String mstr) {
      switch (mstr) {
        case "PA":
          return ConfigurationItemMasterType.Aggregate;
        case "PV":
          return ConfigurationItemMasterType.Fragment;
        default:
          return ConfigurationItemMasterType.None;
      }
    }

    /// <summary>
    /// The inverse of GetConfigurationMasterType. None, or any value outside the listed cases,
    /// gives an empty string, which reads back as None.
    /// </summary>
    private static string GetMasterTypeValue(ConfigurationItemMasterType mstr) {
      switch (mstr) {
        case ConfigurationItemMasterType.Aggregate:
          return "PA";
        case ConfigurationItemMasterType.Fragment:
          return "PV";
        case ConfigurationItemMasterType.None:
          return string.Empty;
      }
      return string.Empty;
    }
  }
}

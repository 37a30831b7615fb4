/*
 * Holds one ECU compatibility entry: a name, a hardware part number and the flashware part numbers
 * allowed with it. It converts the entry to and from an XML element, where name, item and version
 * attributes carry the ECU and the flashware children are handed to
 * EdexCompatibilityFlashwareItemCollection. ToString builds a one-line summary.
 */
namespace EvroRia.Net
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Text;
  using System.Xml;
  using Common;
  using SapiLayer1;

  public class EdexCompatibilityEcuItem
  {
    public string Name { get; private set; }

    public Part HardwarePartNumber { get; private set; }

    public EdexCompatibilityFlashwareItemCollection FlashwareOptions { get; private set; }

    public EdexCompatibilityEcuItem(string name, Part hardwarePartNumber, EdexCompatibilityFlashwareItemCollection flashwareItems)
    {
      Name = name;
      HardwarePartNumber = hardwarePartNumber;
      FlashwareOptions = flashwareItems;
    }

    /// <summary>
    /// Wraps a single flashware part number in a one-item collection with an empty name, so an
    /// entry built from one option has the same shape as the list form.
    /// </summary>
    public EdexCompatibilityEcuItem(string name, Part hardwarePartNumber, Part flashwarePartNumber) :
        this(
            name, hardwarePartNumber,
            new EdexCompatibilityFlashwareItemCollection(
                new List<EdexCompatibilityFlashwareItem>(){
                    new EdexCompatibilityFlashwareItem(string.Empty, flashwarePartNumber)
                }))
    {
    }

    internal static EdexCompatibilityEcuItem Deserialize(XmlNode ecuNode)
    {
      // The attribute indexer returns null for a missing attribute, so a node without name, item
      // or version ends here with a NullReferenceException instead of giving a partial item.
      string name = ecuNode.Attributes["name"].Value;
      Part partNumber = new Part(ecuNode.Attributes["item"].Value, ecuNode.Attributes["version"].Value);

      var flashwareItemNodes = ecuNode.SelectNodes("flashware");
      var flashware = EdexCompatibilityFlashwareItemCollection.Deserialize(flashwareItemNodes);

      return new EdexCompatibilityEcuItem(name, partNumber, flashware);
    }

    internal void Write(XmlNode node)
    {
      Utility.CreateAttribute(node, "name", Name);
      Utility.CreateAttribute(node, "item", HardwarePartNumber.ToSolvefenStyleString());
      // The version is zero-padded to three digits, so a numeric version 7 is written as 007.
      Utility.CreateAttribute(node, "version", string.Format(CultureInfo.InvariantCulture, "{0:000}", HardwarePartNumber.Version));
      FlashwareOptions.Write(node);
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      if (!string.IsNullOrEmpty(Name))
      {
        sb.AppendFormat("{0} ", Name);
      }
      if (HardwarePartNumber != null)
      {
        sb.AppendFormat("({0})", HardwarePartNumber.ToSolvefenStyleString());
      }

      // x counts the options written so far. The " -" separator goes before the first option and a
      // comma after each one except the last: name ECU1 with options A and B gives "ECU1 (hw) - A,
      // B". With no options, no separator is added.
      int x = 0;
      foreach (var fw in FlashwareOptions)
      {
        if (x == 0)
        {
          sb.Append(" -");
        }
        sb.AppendFormat(" {0}", fw.PartNumber);
        x++;
        if (x < FlashwareOptions.Count)
        {
          sb.Append(",");
        }
      }

      return sb.ToString();
    }
  }
}

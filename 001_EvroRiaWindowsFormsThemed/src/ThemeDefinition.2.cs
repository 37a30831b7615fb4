namespace EvroRia.Windows.Forms.Themed
{
  using System;
  using System.Collections;
  using System.Diagnostics.CodeAnalysis;
  using System.Windows.Forms;
  using System.Xml;
  using EvroRia.Common;

  internal sealed class ThemeXmlDocument : BaseObjectXmlDocument
  {
    // XML document definitions for the theme asset
    // ClassName    : theme
    // Version      : 1.0

    private const int Version1_0 = 1;
    /// <summary>
    /// Only schema version 1 is read.
    /// </summary>
    private const int CurrentVersion = Version1_0;
    private const string SupportedDocumentClass = "theme";

    /// <summary>
    /// Private, so instances come only from Deserialize.
    /// </summary>
    private ThemeXmlDocument()
      : base(null, "EvroRia.Windows.Forms.Themed")
    {
    }

    protected override void InternalLoad()
    {
      base.InternalLoad();

      // This check only records an error and does not stop the load.
      if (DocumentClass != SupportedDocumentClass)
      {
        ReportError(new NotSupportedException("XML data is of an incorrect class"));
      }
    }

    // Return null and set variable to load errors on failure
    public static ThemeDefinition Deserialize(string path, out ArrayList loadErrors)
    {
      ThemeDefinition def = null;

      ThemeXmlDocument doc = new ThemeXmlDocument();

      doc.Load(path);

      // A wrong document class skips reading entirely, leaving the result null.
      if (doc.DocumentClass != SupportedDocumentClass)
      {
        doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
      }
      else
      {
        switch (doc.SchemaVersion)
        {
          case CurrentVersion:
            {
              XmlNodeList nodes = doc.SelectNodesFromRoot(ObjectNodeTag);

              // Zero or several object nodes are both rejected, so a theme file must hold exactly
              // one root object.
              if (nodes.Count == 1)
              {
                def = (ThemeDefinition)doc.ReadObject(nodes.Item(0));
              }
              else
              {
                doc.ReportError(new InvalidOperationException("not a valid theme definition"));
              }
            }
            break;

          default:
            doc.ReportError(new NotSupportedException("Unsupported schema version encountered"));
            break;
        }
      }

      // Errors are returned even when a definition was read.
      loadErrors = doc.LoadErrors;
      return def;
    }
  }

  internal interface ICustomListViewItemParent
  {
    void Remove(CustomListViewItem item);
  }
}

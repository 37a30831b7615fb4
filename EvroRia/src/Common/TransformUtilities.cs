/*
 * Loads XSLT stylesheets from resources embedded in an assembly and applies them, giving the
 * result as a string or as a parsed XmlDocument. The Type overloads pass on the type's assembly,
 * and all loading goes through the overload that takes an assembly and settings.
 * TransformToDocument calls TransformToString and then parses the text it returns. Each call that
 * takes a resource name loads and compiles the stylesheet again.
 */
using System;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Reflection;
using System.Xml;
using System.Security.Permissions;
using System.Globalization;
using System.IO;
using System.Text;
namespace EvroRia.Common
{
  public static class TransformUtilities
  {
    public static XslCompiledTransform LoadTransformFromResource(Type associatedType, String transformResource)
    {
      return LoadTransformFromResource(associatedType.Assembly, transformResource);
    }
    public static XslCompiledTransform LoadTransformFromResource(Type associatedType, String transformResource, XsltSettings settings)
    {
      return LoadTransformFromResource(associatedType.Assembly, transformResource, settings);
    }


    public static XslCompiledTransform LoadTransformFromResource(Assembly resourceAssembly, String transformResource)
    {
      // XsltSettings.Default turns off the document() function and embedded script.
      return LoadTransformFromResource(resourceAssembly, transformResource, XsltSettings.Default);
    }
    public static XslCompiledTransform LoadTransformFromResource(Assembly resourceAssembly, String transformResource, XsltSettings settings)
    {
      XslCompiledTransform transform = null;
      // For an unknown resource name the stream is null, and XmlReader.Create then throws. The
      // stream is disposed only after Load has read all of it.
      using (System.IO.Stream xslStream = resourceAssembly.GetManifestResourceStream(transformResource))
      {
        XmlReader xslReader = XmlReader.Create(xslStream);
        transform = new XslCompiledTransform();
        // With a null resolver, xsl:import and xsl:include can't reach any other document.
        transform.Load(xslReader, settings, null);
      }
      return transform;
    }

    public static String TransformToString(Type associatedType, IXPathNavigable input, String transformResource, XsltArgumentList args)
    {
      XslCompiledTransform transform = LoadTransformFromResource(associatedType.Assembly, transformResource);
      return TransformToString(input, transform, args);
    }

    public static String TransformToString(IXPathNavigable input, XslCompiledTransform transform, XsltArgumentList args)
    {
      StringBuilder resultBuilder = new StringBuilder();
      // The writer fills resultBuilder with invariant-culture output, and resultBuilder is read
      // only after disposal has flushed the writer.
      using (StringWriter stringWriter = new StringWriter(resultBuilder, CultureInfo.InvariantCulture))
      {
        transform.Transform(input, args, stringWriter);
      }
      return resultBuilder.ToString();
    }

    public static XmlDocument TransformToDocument(Type associatedType, IXPathNavigable input, String transformResource, XsltArgumentList args)
    {
      XslCompiledTransform transform = LoadTransformFromResource(associatedType.Assembly, transformResource);
      return TransformToDocument(input, transform, args);
    }

    public static XmlDocument TransformToDocument(IXPathNavigable input, XslCompiledTransform transform, XsltArgumentList args)
    {
      String resultString = TransformToString(input, transform, args);
      XmlDocument resultDocument = new XmlDocument();
      // With no resolver, external DTDs or entities named in the output are not fetched while
      // parsing.
      resultDocument.XmlResolver = null;
      // The output must be a well-formed document with a single root, or LoadXml throws.
      resultDocument.LoadXml(resultString);
      return resultDocument;
    }
  }
}

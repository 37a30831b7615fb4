/*
 * An XmlUrlResolver that also handles the embedded scheme, reading a manifest resource from an
 * assembly file. MakeEmbeddedResourceAddress builds such an address from the scheme, the assembly
 * location, a comma and the resource name, and GetResourceStreamFromUri splits it apart again.
 * Other schemes go to the standard resolver.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;

namespace EvroRia.Utilities.Xml
{
    public class XmlResourceResolver : XmlUrlResolver
    {
        private const string UriScheme = "embedded";

        public static readonly string NullResourceUri = @"embedded://./null";

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            if (absoluteUri == null) throw new ArgumentNullException("absoluteUri");

            object entity = null;
            switch (absoluteUri.Scheme)
            {
                case XmlResourceResolver.UriScheme:
                    entity = GetResourceStreamFromUri(absoluteUri);
                    break;

                default:
                    entity = base.GetEntity(absoluteUri, role, ofObjectToReturn);
                    break;
            }

            return entity;
        }


        #region Static Utilities

        static public object GetResourceStreamFromUri(Uri absoluteUri)
        {
            // The null address yields an empty stream, so references mapped to it resolve to no
            // content.
            if (absoluteUri.AbsoluteUri == XmlResourceResolver.NullResourceUri)
            {
                return new MemoryStream();
            }

            // The last comma splits the path: the text after it is the resource name and the text
            // before it the assembly path, so a path may contain commas but a resource name may
            // not; with no comma the start is 0 and the assembly-path Substring throws.
            int startOfResourceName = absoluteUri.LocalPath.LastIndexOfAny(new char[] { ',' }) + 1;
            string resourceName = absoluteUri.LocalPath.Substring(startOfResourceName);
            string assemblyPath = absoluteUri.LocalPath.Substring(0, startOfResourceName - 1);

            Assembly assembly = Assembly.LoadFile(assemblyPath);
            return assembly.GetManifestResourceStream(resourceName);
        }


        static public string MakeEmbeddedResourceAddress(System.Type associatedType, string resourceName)
        {
            return MakeEmbeddedResourceAddress(associatedType.Assembly, resourceName);
        }

        static public string MakeEmbeddedResourceAddress(Assembly assembly, string resourceName)
        {
            return
                XmlResourceResolver.UriScheme + "://" +
                assembly.Location + "," +
                resourceName;
        }

        #endregion
    }
}

/*
 * Resolves XML external resources after first rewriting each requested URI through a mapping
 * function, then resolving the result as the base does: embedded resources or ordinary URLs.
 */
using System;
using System.Xml;

namespace EvroRia.Utilities.Xml
{
    public class XmlResourceMappedResolver : XmlResourceResolver
    {
        #region Data Members

        private readonly Func<Uri, Uri> mappingFunction = null;

        #endregion Data Members


        #region Identity

        public XmlResourceMappedResolver() : base()
        {
            // With no function given, every reference maps to the null resource and so reads as an
            // empty stream.
            this.mappingFunction = NullMapping;
        }

        public XmlResourceMappedResolver(Func<Uri, Uri> mappingFunction)
            : base()
        {
            if (mappingFunction == null)
            {
                throw new ArgumentNullException("mappingFunction", "A valid mapping function must be provided.");
            }
            this.mappingFunction = mappingFunction;
        }

        #endregion Identity


        #region Resource Resolution

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            return base.GetEntity(this.mappingFunction.Invoke(absoluteUri), role, ofObjectToReturn);
        }

        /// <summary>
        /// Ignores its argument and always returns the null resource address.
        /// </summary>
        static public readonly Func<Uri, Uri> NullMapping = (uri) => { return new Uri(XmlResourceResolver.NullResourceUri); };

        #endregion Resource Resolution

    }
}

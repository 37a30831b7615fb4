/*
 * Wraps one Entry element of a cached table-of-contents XML document as a table-of-contents node,
 * optionally linked through its topicid attribute to a Topic element in the same document. The
 * constructor resolves that Topic once. Title, Identifier and Page then prefer the Topic's
 * attributes and fall back to the Entry's own. Path runs from the root's bookid through the
 * enclosing Entry elements down to this entry, and Page turns it into a slash-joined string.
 * ChildEntries wraps child elements on demand with the same language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EvroRia.Help;
using EvroRia.Common.Status;

namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita
{
    internal sealed class DitaLibraryEntry : ITableOfContentsEntry
    {
        private readonly XElement cacheEntry;
        private readonly XElement cacheTopic;
        private readonly CultureInfo language;

        public DitaLibraryEntry(XElement cacheEntry, CultureInfo language)
        {
            this.language = language;
            this.cacheEntry = cacheEntry;

            XAttribute topicAttr = cacheEntry.Attribute("topicid");
            if (topicAttr != null)
            {
                // Single throws InvalidOperationException when no Topic, or more than one Topic,
                // carries the referenced id, so a dangling or duplicated topicid fails here at
                // construction rather than later.
                this.cacheTopic = cacheEntry.Document.Descendants("Topic")
                    .Where((topic => topic.Attribute("id").Value == topicAttr.Value))
                    .Single();
            }
        }

        /// <summary>
        /// Joins segments with slashes, e.g. ["book1", "sec2", "t3"] gives "book1/sec2/t3"; an
        /// empty sequence gives an empty string.
        /// </summary>
        public static string FormatPathAsString(IEnumerable<string> path)
        {
            return string.Join("/", path.ToArray());
        }

        public IEnumerable<string> Path
        {
            // This is an iterator, so it is re-evaluated on every enumeration. Ancestors returns
            // the nearest Entry first, and Reverse makes the segments run from the outermost Entry
            // inward.
            get
            {
                // The book is the root that holds all other entries
                yield return cacheEntry.Document.Root.Attribute("bookid").Value;

                // Now the Table of Contents
                foreach (XElement ancestor in cacheEntry.Ancestors("Entry").Reverse())
                {
                    XAttribute idAttr = ancestor.Attribute("id");
                    // An enclosing Entry without its own id is identified by the topic it points
                    // to.
                    if (idAttr == null)
                    {
                        yield return ancestor.Attribute("topicid").Value;
                    }
                    else
                    {
                        yield return idAttr.Value;
                    }
                }

                // Now the Topic or Entry
                yield return Identifier;
            }
        }

        public string Title
        {
            get
            {
                if (cacheTopic != null)
                {
                    return cacheTopic.Attribute("title").Value;
                }

                return cacheEntry.Attribute("title").Value;
            }
        }

        public IHtmlPage Page
        {
            get
            {
                if (cacheTopic != null)
                {
                    // The same slash-joined path is passed to both page kinds, so a section and a
                    // topic page are addressed in the same way.
                    return DitaCache.ToHtmlPage(cacheTopic, FormatPathAsString(this.Path), language);
                }

                // No topic element, so this is a section with a name and no topic
                return new DitaHtmlPage(FormatPathAsString(this.Path), Title, new XDocument());
            }
        }

        public string Identifier
        {
            get
            {
                if (cacheTopic != null)
                {
                    return cacheTopic.Attribute("id").Value;
                }

                return cacheEntry.Attribute("id").Value;
            }
        }

        public bool HasChildren
        {
            get
            {
                // Any child element counts here, not only Entry elements, matching what
                // ChildEntries wraps.
                return cacheEntry.Elements().Any();
            }
        }

        public IEnumerable<ITableOfContentsEntry> ChildEntries
        {
            get
            {
                // New wrappers are built on each enumeration, and each constructor looks up its
                // own Topic again.
                return cacheEntry.Elements().Select(entry => new DitaLibraryEntry(entry, this.language)).Cast<ITableOfContentsEntry>();
            }
        }
    }
}

namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using EvroRia.Help;
    using EvroRia.Interfaces;

    /// <summary>
    /// This class encapsulates help library from the Help resources folder.
    /// </summary>
    internal sealed class DitaLibrary : IHelpLibrary, ITableOfContentsEntry
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DitaLibrary"/> class.
        /// </summary>
        /// <param name="ditaCache">
        /// The dita Cache.
        /// </param>
        /// <param name="language">The Language</param>
        public DitaLibrary(XDocument ditaCache, CultureInfo language)
        {
            this.ditaCache = ditaCache;
            Language = language;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Stores the reference to the dita library representation
        /// </summary>
        private readonly XDocument ditaCache;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the language.
        /// </summary>
        internal CultureInfo Language { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Determines the full path from the top index to the specified identifier.
        /// </summary>
        /// <param name="identifierOfTargetItem">
        /// The identifier of target item.
        /// </param>
        /// <returns>
        /// All table of contents entries that comprise the path to the target item.
        /// </returns>
        public IEnumerable<ITableOfContentsEntry> HierarchyOf(string identifierOfTargetItem)
        {
            // The library itself always comes first, even when the identifier is never found. It
            // is followed by the path from a top-level entry down to the match.
            yield return this;
            foreach (ITableOfContentsEntry treeItem in HierarchyOf(ChildEntries, identifierOfTargetItem))
            {
                yield return treeItem;
            }
        }

        /// <summary>
        /// Hierarchies of.
        /// </summary>
        /// <param name="searchItems">The search items.</param>
        /// <param name="identifierOfTargetItem">The identifier of target item.</param>
        /// <returns>
        /// The hierarchy of a given target item.
        /// </returns>
        private static IEnumerable<ITableOfContentsEntry> HierarchyOf(
            IEnumerable<ITableOfContentsEntry> searchItems, string identifierOfTargetItem)
        {
            // The search is depth-first in document order. Each match at this level is yielded,
            // and an entry that matches is not searched further down.
            foreach (ITableOfContentsEntry entry in searchItems)
            {
                if (entry.Identifier == identifierOfTargetItem)
                {
                    yield return entry;
                }
                else
                {
                    // The whole subtree is searched before its parent is yielded, so a parent
                    // appears only when a descendant matches. For example, a target under A then B
                    // yields A, B, target.
                    List<ITableOfContentsEntry> hierarchy =
                        HierarchyOf(entry.ChildEntries, identifierOfTargetItem).ToList();

                    if (hierarchy.Any())
                    {
                        yield return entry;

                        foreach (ITableOfContentsEntry foundEntry in hierarchy)
                        {
                            yield return foundEntry;
                        }
                    }
                }
            }
        }
        
        #endregion

        #region IHelpLibrary Members

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                // The bookid attribute is required on the root; a missing one throws
                // NullReferenceException. Identifier reads the same value.
                return ditaCache.Root.Attribute("bookid").Value;
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get
            {
                return ditaCache.Root.Attribute("title").Value;
            }
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <returns>Returns a form that contains the help library user interface.</returns>
        public Form GetView()
        {
            return DitaLibraryForm.GetView(this);
        }

        #endregion
        #region ITableOfContentsEntry Properties

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public IEnumerable<string> Path
        {
            get
            {
                // The library is the root of the table of contents, so its path holds only its own
                // identifier.
                yield return this.Identifier;
            }
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Identifier
        {
            get
            {
                return ditaCache.Root.Attribute("bookid").Value;
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                // For example, bookid "X1" and title "Engine" give "X1 - Engine".
                return String.Format(
                    CultureInfo.CurrentCulture,
                    "{0} - {1}",
                    Name,
                    Description);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has children.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has children; otherwise, <c>false</c>.
        /// </value>
        public bool HasChildren
        {
            get
            {
                // Only direct Entry children count. The root must have a TableOfContents element,
                // or this throws NullReferenceException.
                return ditaCache.Root.Element("TableOfContents").Elements("Entry").Any();
            }
        }

        /// <summary>
        /// Gets the child entries.
        /// </summary>
        /// <value>
        /// The child entries.
        /// </value>
        public IEnumerable<ITableOfContentsEntry> ChildEntries
        {
            get
            {
                // New entry objects are created on each enumeration; nothing here is cached.
                return
                    (from entry in ditaCache.Root.Element("TableOfContents").Elements("Entry") select new DitaLibraryEntry(entry, this.Language)).Cast<ITableOfContentsEntry>();
            }
        }

        /// <summary>
        /// Gets the page.
        /// </summary>
        /// <value>
        /// The page.
        /// </value>
        public IHtmlPage Page
        {
            get
            {
                // The page wraps an empty document, so Html is empty, and ToHtml and StyleSheet
                // find no body or style.
                return new DitaHtmlPage(this.Identifier, this.Title, new XDocument());
            }
        }

        #endregion
    }
}

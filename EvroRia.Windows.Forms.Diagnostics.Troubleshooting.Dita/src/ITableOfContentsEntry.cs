namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita
{
    using System.Collections.Generic;
    using EvroRia.Help;

    /// <summary>
    /// Defines the interface for all help library entries.  Help library entries of any depth must implement this interface.
    /// </summary>
    internal interface ITableOfContentsEntry
    {
        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        IEnumerable<string> Path { get; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        string Identifier { get; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        string Title { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has children.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has children; otherwise, <c>false</c>.
        /// </value>
        bool HasChildren { get; }

        /// <summary>
        /// Gets the child entries.
        /// </summary>
        /// <value>
        /// The child entries.
        /// </value>
        IEnumerable<ITableOfContentsEntry> ChildEntries { get; }

        /// <summary>
        /// Gets the page.
        /// </summary>
        /// <value>
        /// The page.
        /// </value>
        IHtmlPage Page { get; }
    }
}

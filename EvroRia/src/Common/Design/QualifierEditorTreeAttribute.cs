using System;
using EvroRia.Collections;

namespace EvroRia.Common.Design
{
    /// <summary>
    /// Identifies the base qualifier tree used by a type in design-mode user interfaces.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class QualifierEditorTreeAttribute : Attribute
    {
        /// <summary>
        /// The methods that provide a copy of the base qualifier tree
        /// filtered by the specified qualifier types.
        /// </summary>
        /// <param name="allowedTypes">A <see cref="EvroRia.Common.QualifierTypes"/>
        /// value that indicates which qualifier types may appear in the tree.</param>
        /// <returns>
        /// Returns the root <see cref="EvroRia.Collections.QualifierTreeItem"/> of the base qualifier tree.
        /// </returns>
        /// <remarks>
        /// Providing the filtering mechanism as the optional field in the <see cref="QualifierEditorTreeAttribute"/>
        /// instead of providing the filtered tree allows the costly tree filtering process to be deferred
        /// until the causal event occurs, such as a cell opens for editing in a qualifier column.
        /// </remarks>
        public delegate QualifierTreeItem BaseTreeGetter(QualifierTypes allowedTypes);
        
        /// <summary>
        /// Invoked each time a filtered tree is needed, so the filtering cost is paid per request,
        /// not when the attribute is created.
        /// </summary>
        private BaseTreeGetter getBaseTree;

        /// <summary>
        /// Initializes a new instance of the <see cref="QualifierEditorTreeAttribute"/> class
        /// using the specified method to get a qualifier tree.
        /// </summary>
        /// <param name="getBaseTree">The method that will provide a qualifer tree filtered
        /// to display only the objects that are allowed in the qualifier collection.</param>
        /// <exception cref="ArgumentNullException"><paramref name="getBaseTree"/> is null.</exception>
        public QualifierEditorTreeAttribute(BaseTreeGetter getBaseTree)
        {
            // A delegate cannot be an attribute argument in C#, so instances are built in code,
            // not with attribute syntax. Null is rejected here, so GetBaseTree never returns null.
            if (getBaseTree == null)
            {
                throw new ArgumentNullException("getBaseTree");
            }

            this.getBaseTree = getBaseTree;
        }

        /// <summary>
        /// Gets a method that provides a qualifier tree filtered to allow
        /// only qualifier types that are permitted in the qualifier collection.
        /// </summary>
        public BaseTreeGetter GetBaseTree
        {
            // The same delegate passed to the constructor; it is never replaced.
            get { return getBaseTree; }
        }
    }
}

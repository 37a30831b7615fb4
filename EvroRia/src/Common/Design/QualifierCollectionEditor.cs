using System;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Linq;

using EvroRia.Collections;
using EvroRia.Common.Properties;
using EvroRia.Windows.Forms;

namespace EvroRia.Common.Design
{
    /// <summary>Defines a type editor for the qualifiers collection.</summary>
    public class QualifierCollectionEditor : QualifierEditorBase
    {
        /// <summary>Initializes a new instance of the <see cref="QualifierCollectionEditor"/> class.</summary>
        public QualifierCollectionEditor()
            : base()
        {
            // nothing
        }

        #region QualifierEditorBase implementation
        /// <summary>Copies an external representation of a type to the editor.</summary>
        /// <param name="context">Description of this context.</param>
        /// <param name="provider">Provider of services.</param>
        /// <param name="editorService">The dialog service to use.</param>
        /// <param name="value">Value to put into the editor.</param>
        /// <returns>Value of the editor setting.</returns>
        protected override object EditValueInternal(
            ITypeDescriptorContext context, IServiceProvider provider,
            IWindowsFormsEditorService editorService, object value)
        {
            // A null value fails on AllowedTypes, and a value that is not a QualifierCollection
            // fails the cast, so this editor only fits properties of that type.
            QualifierCollection qualifiers = (QualifierCollection)value;
            QualifierTreeItem tree = QualifierEditorBase.GetBaseTree(context, qualifiers.AllowedTypes);
            QualifierCollectionEditorForm form = new QualifierCollectionEditorForm(tree, qualifiers);

            object resultValue = null;
            // Only OK writes back; Cancel and any other dialog result return null, without
            // changing the target collection.
            switch (editorService.ShowDialog(form))
            {
                case DialogResult.OK:
                    // remove items from the target collection
                    qualifiers.Clear();

                    // now add all items to the target collection
                    qualifiers.AddRange(form.QualifierCollection.ToArray<Qualifier>());
                    resultValue = form.QualifierCollection;
                    break;
                case DialogResult.Cancel:
                    // nothing
                    break;
            }
            return resultValue;
        }
        #endregion
    }
}

/*
 * Lets a designer user pick a qualifier in a modal dialog, limited to the qualifier types that the
 * edited object, or each object in a selection, accepts. EditValueInternal first works out the
 * allowed type set, then builds a tree with GetBaseTree, shows QualifierEditorForm through the
 * editor service, and returns the form's qualifier on OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using EvroRia.Collections;
using SapiLayer1;

namespace EvroRia.Common.Design
{
    public class QualifierEditor : QualifierEditorBase
    {
        public QualifierEditor() : base() { }

        /// <summary>
        /// For a multi-selection, starts from all types and intersects with each object's allowed
        /// types. Objects reporting None do not narrow the set. If nothing remains, no dialog is
        /// shown and null is returned; Cancel also returns null.
        /// </summary>
        protected override object EditValueInternal(ITypeDescriptorContext context, IServiceProvider provider, IWindowsFormsEditorService editorService, object value)
        {
            QualifierTypes allowedTypes;

            // An array instance is treated as several objects being edited at once.
            if (context.Instance.GetType().IsArray)
            {
                // The set starts as the union of these five types, so the AND below can only
                // remove types. For example, objects allowing Instrument|Parameter and Parameter
                // leave only Parameter.
                allowedTypes = QualifierTypes.Instrument | QualifierTypes.ServiceRoutine | QualifierTypes.Parameter | QualifierTypes.EcuInformation | QualifierTypes.FakeInstrument;

                foreach (Object obj in (Array)context.Instance)
                {
                    QualifierTypes intersect = QualifierEditor.AllowedTypesOfObject(obj);

                    if (intersect != QualifierTypes.None)
                    {
                        allowedTypes = allowedTypes & intersect;
                    }
                }
            }
            else
            {
                // For a single object, a result of None means the dialog is skipped.
                allowedTypes = QualifierEditor.AllowedTypesOfObject(context.Instance);
            }

            object qualifier = null;

            if (allowedTypes != QualifierTypes.None)
            {
                QualifierTreeItem tree = GetBaseTree(context, allowedTypes);

                QualifierEditorForm editor = new QualifierEditorForm(tree);

                // There is no default case, so any result other than OK also leaves qualifier
                // null.
                switch (editorService.ShowDialog(editor))
                {
                    case DialogResult.OK:
                        qualifier = editor.Qualifier;
                        break;
                    case DialogResult.Cancel:
                        break;
                }

            }
            return qualifier;
        }
    }
}

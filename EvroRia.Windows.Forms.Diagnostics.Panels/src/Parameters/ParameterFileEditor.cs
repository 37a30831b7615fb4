using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Parameters
{
    /// <summary>
    /// Custom UITypeEditor used to edit the contents of parameter files.
    /// </summary>
    public sealed class ParameterFileEditor : UITypeEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterFileEditor"/> class.
        /// </summary>
        public ParameterFileEditor()
            : base()
        {
        }

        /// <summary>
        /// edits, using a modal dialog box.
        /// </summary>
        /// <param name="context"> An <see cref="System.ComponentModel.ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <param name="provider"> An <see cref="System.IServiceProvider"/> that this editor can use to obtain services.
        /// Generally, an editor uses the passed-in <see cref="System.IServiceProvider"/> to
        /// obtain an <see cref="System.Windows.Forms.Design.IWindowsFormsEditorService"/> object. This object
        /// can then be used to show a custom user interface.
        /// </param>
        /// <param name="value">An instance of the value being edited.</param>
        /// <returns>The new value of the object. If the value of the object hasn't changed, this method should return the same object it was passed.</returns>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted = true)]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a provider, an editor service, or an OK result, the value passed in is
            // returned unchanged, which the property grid treats as no edit. A value that is not a
            // string reaches the form as null.
            if (provider != null)
            {
                IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                // The service is only checked for presence; the form is shown with its own
                // ShowDialog.
                if (edSvc != null)
                {
                    ParameterFileEditorForm form = new ParameterFileEditorForm(value as string);

                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        value = form.FileContents;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Gets the editor style used by the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.ComponentModel.ITypeDescriptorContext,System.IServiceProvider,System.Object)"/> method.
        /// </summary>
        /// <param name="context"> An <see cref="System.ComponentModel.ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <returns>A <see cref="System.Drawing.Design.UITypeEditorEditStyle"/> value that indicates the style of editor used by the
        /// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.ComponentModel.ITypeDescriptorContext,System.IServiceProvider,System.Object)"/> method. If the <see cref="T:System.Drawing.Design.UITypeEditor"/> does not support this method, then
        /// <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle(System.ComponentModel.ITypeDescriptorContext)"/> will return <see cref="F:System.Drawing.Design.UITypeEditorEditStyle.None"/>.
        /// </returns>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted = true)]
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid offer an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }
    }
}

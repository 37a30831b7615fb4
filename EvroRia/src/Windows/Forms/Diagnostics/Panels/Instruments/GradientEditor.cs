using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>Edits a Gradient property in a GradientEditorForm; Cancel keeps the old gradient.</summary>
    public class GradientEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            // A null or non-Gradient value opens the form on a new Gradient.
            using (GradientEditorForm form = new GradientEditorForm((value as Gradient) ?? new Gradient(), true))
            {
                // Outside a property grid there is no editor service, so the form is shown as an
                // ordinary modal dialog.
                DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
                // On Cancel the incoming value is returned unchanged, null included.
                return result == DialogResult.OK ? form.Gradient : value;
            }
        }
    }
}

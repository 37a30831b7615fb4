/*
 * Edits a ServiceCall at design time. It builds the service-routine qualifier tree from the
 * editing context and shows it in a modal dialog seeded with the current value. It returns the
 * member the user picked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using EvroRia.Collections;

namespace EvroRia.Common.Design
{
	public class ServiceCallEditor : QualifierEditorBase
	{
		protected override object EditValueInternal(ITypeDescriptorContext context, IServiceProvider provider, IWindowsFormsEditorService editorService, object value)
		{
			object val = null;

			QualifierTreeItem root = GetBaseTree(context, QualifierTypes.ServiceRoutine);
			ServiceCallEditorForm editorForm = new ServiceCallEditorForm(root, (ServiceCall)value);

			// Only OK sets the result, so Cancel or any other dialog result returns null rather
			// than the incoming value.
			switch (editorService.ShowDialog(editorForm))
			{
				case DialogResult.Cancel:
				{
				}
					break;
				case DialogResult.OK:
				{
					val = editorForm.ServiceMember;
				}
					break;
			}

			return val;
		}
	}
}

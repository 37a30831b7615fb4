using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace EvroRia.Design
{
    /// <summary>Provides an editor for values within a <see cref="DropDownEditorControlBase"/>.</summary>
    /// <typeparam name="T">Type of object that provides editor.</typeparam>
    public sealed class DropDownEditor<T> : UITypeEditor, IDisposable
        where T: DropDownEditorControlBase, new()
    {
        /// <summary>
        /// Created lazily by EditControl and reused for every EditValue call; it is released only
        /// through Dispose().
        /// </summary>
        private T editorControl;

        /// <summary>Initializes a new instance of the <see cref="DropDownEditor{T}"/>
        /// class.</summary>
        public DropDownEditor()
            : base()
        {
            // no initializtation needed
        }

        /// <summary>Releases resources used by the object.</summary>
        ~DropDownEditor()
        {
            // The finalizer passes false so the control, a managed object that may already be
            // finalized, is not touched from the finalizer thread.
            this.Dispose(false);
        }

        /// <summary>Releases resources owned by the class.</summary>
        /// <param name="disposing">True if explicit, false if via the finalizer.</param>
        private void Dispose(bool disposing)
        {
            if (disposing && this.editorControl != null)
            {
                this.editorControl.Dispose();
            }
        }

        #region UITypeEditor implementation
        /// <summary>Gets a value indicating whether the drop-down dialog is resizable.</summary>
        public override bool IsDropDownResizable
        {
            get
            {
                return true;
            }
        }

        /// <summary>Gets the editor style.</summary>
        /// <param name="context">Describes this context.</param>
        /// <returns>An enumerated value indicating the edit style.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // DropDown makes the property grid host the control under the property row instead of
            // opening a modal form.
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>Copies an external representation of a type to the editor.</summary>
        /// <param name="context">Description of this context.</param>
        /// <param name="provider">Provider of services.</param>
        /// <param name="value">Value to put into the editor.</param>
        /// <returns>Value of the editor setting.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a provider or editor service, the incoming value is returned unchanged.
            if (provider != null)
            {
                IWindowsFormsEditorService svc =
                    (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (svc != null)
                {
                    T control = this.EditControl;
                    // Start must run before the drop-down opens so the shared control shows the
                    // current value.
                    control.Start(svc, value);

                    // show the dialog modally
                    svc.DropDownControl(this.EditControl);
                    value = this.EditControl.Value;
                    // End runs after Value is read, readying the shared control for the next edit.
                    this.EditControl.End();
                }
            }
            return value;
        }
        #endregion

        /// <summary>Gets the control used for edit operations.</summary>
        private T EditControl
        {
            get
            {
                if (this.editorControl == null)
                {
                    this.editorControl = new T();
                }
                return this.editorControl;
            }
        }

        #region IDisposable Members
        /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Managed cleanup is already done, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

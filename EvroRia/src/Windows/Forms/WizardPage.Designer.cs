namespace EvroRia.Windows.Forms
{
    partial class WizardPage
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WizardPage
            // 
            this.Name = "WizardPage";
            this.ResumeLayout(false);
        }

        #endregion
    }
}

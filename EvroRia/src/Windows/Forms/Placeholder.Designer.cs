namespace EvroRia.Windows.Forms
{
    public partial class Placeholder
    {
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "Placeholder";
            this.ResumeLayout(false);
        }
    }
}

namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard
{
    public sealed partial class StandardProvider
    {

        #region Methods

        protected override void
        Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        private void
        InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager( typeof( StandardProvider ) );
            topicViewer = new TopicViewer();
            SuspendLayout();
            // 
            // topicViewer
            // 
            topicViewer.AllowNavigationInSameWindow = InWindowNavigation.None;
            resources.ApplyResources( topicViewer, "topicViewer" );
            topicViewer.Name = "topicViewer";
            topicViewer.TopicNavigating += OnTopicNavigating;
            // 
            // StandardProvider
            // 
            resources.ApplyResources( this, "$this" );
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add( topicViewer );
            Name = "StandardProvider";
            ResumeLayout( false );
        }

        #endregion

        #region Fields

        private System.ComponentModel.IContainer components;
        private TopicViewer topicViewer;

        #endregion

    }
}

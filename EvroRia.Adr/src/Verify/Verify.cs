using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

namespace EvroRia.Adr.Verify
{
    /// <summary>
    /// Reuses the Goto properties, and Target is read from them.
    /// </summary>
    internal class Base : StatementUI<Goto.PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        { }
    }

    internal class UIClass : Base // @IGNORE
    {
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            // Required for Windows Form Designer support.
            InitializeComponent();
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();
            // The target is written to the report once, when the step is first shown.
            ReporterNode.AddElement("target", Properties.Target);
        }

        public override DisplayResult DisplayRequired
        {
            get { return DisplayResult.Immediate; }
        }

        public override string Target
        {
            // This is the same value that FirstDisplay writes to the report.
            get { return Properties.Target; }
        }

        public override bool IsTrivial { get { return true; } }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.SuspendLayout();
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "UIClass";
            this.ResumeLayout(false);

        }
        #endregion

        private IContainer components;
    }
}

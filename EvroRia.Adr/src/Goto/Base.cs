using System.Xml;

using EvroRia.Common;

using SapiLayer1;

namespace EvroRia.Adr.Goto
{
    /// <summary>
    /// Handles the Goto Statement
    /// </summary>
    class Base : StatementUI<PropertiesClass, LogicClass>
    {
        /// <summary>
        /// A constructor to initliaze tye StatementContainer and the Xml Nodes
        /// </summary>
        /// <param name="container">Represents the base class for all statement containers, which are now UI and Logic</param>
        /// <param name="node">node to be read</param>
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }
    }

    /// <summary>
    /// Represents a class to manage the Goto statement
    /// </summary>
    class UIClass : Base
    {
        /// <summary>
        /// variable declaration
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Overriding function to Dispose all the components used in the class.
        /// </summary>
        /// <param name="disposing">State that determines if it is disposing or not</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on explicit disposal, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the components in the class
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

        /// <summary>
        /// Constructor to initialize the StatementContainer, XmlNode and the components of the class
        /// </summary>
        /// <param name="container">statementcontainer contained in this class</param>
        /// <param name="node">necessary node.</param>
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Procedure to be executed when a goto statement is displayed
        /// </summary>
        public override void FirstDisplay()
        {
            base.FirstDisplay();
            // The jump target goes into the report, so the log shows where execution continued.
            this.ReporterNode.AddElement("target", Properties.Target);
        }

        /// <summary>
        /// Determines if the event has to be displayed or not
        /// </summary>
        public override DisplayResult DisplayRequired
        {
            get
            {
                // Always Immediate, whatever the properties hold.
                return DisplayResult.Immediate;
            }
        }

        /// <summary>
        /// Returns the target node
        /// </summary>
        public override string Target
        {
            get
            {
                return Properties.Target;
            }
        }

        /// <summary>
        /// returns if the goto event is trivial or not.
        /// </summary>
        public override bool IsTrivial
        {
            get
            {
                // Always trivial, whatever the target.
                return true;
            }
        }
    }
}

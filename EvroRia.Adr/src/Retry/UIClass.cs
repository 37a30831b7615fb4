/*
 * Statement UI that shows a single resource-defined label and passes its properties' Target to
 * StatementContainer, which reads it on Goto, GotoVerify or Retry results.
 */
using EvroRia.Common;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Adr.Retry;

namespace EvroRia.Adr.Retry
{
    #region User Interface
    internal class UIClass : Base
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label RetryLabel;

        public UIClass(StatementContainer container, XmlNode node) : base(container, node) 
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.RetryLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // RetryLabel
            // 
            resources.ApplyResources(this.RetryLabel, "RetryLabel");
            this.RetryLabel.Name = "RetryLabel";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.RetryLabel);
            this.Name = "UIClass";
            this.ResumeLayout(false);
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();
        }

        /// <summary>
        /// Not computed here; the value comes straight from the parsed properties.
        /// </summary>
        public override string Target
        {
            get 
            {
                return Properties.Target;
            }
        }

        /// <summary>
        /// Always trivial, so it leaves the stage's IsTrivial flag unchanged, and ProcessBack
        /// removes it when it is the last statement.
        /// </summary>
        public override bool IsTrivial
        {
            get
            {
                return true;
            }
        }
    }
    #endregion
}

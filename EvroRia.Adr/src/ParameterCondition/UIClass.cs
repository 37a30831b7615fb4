/*
 * Shows a parameter condition as a link label. The label holds a default message until the logic
 * delivers its first data, then shows the formatted result. FirstDisplay subscribes to DataUpdated
 * and DisplayAfterCreate starts the read. The first update renders the result, unsubscribes and
 * writes the condition text and result to the reporter, so later updates are ignored. A hidden
 * condition stops waiting once its logic reports AllDone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using EvroRia.Adr.ExpressionConditionLive;

namespace EvroRia.Adr.ParameterCondition
{
    class UIClass : Base
    {
        #region Constructors
        
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();

            this.expression.Text = EvroRia.Adr.Properties.Resources.MessageParameterConditionDefaultExpression;
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();

            // The handler is attached only after the base display logic has run.
            Logic.DataUpdated += Logic_DataUpdated;
        }


        private void Logic_DataUpdated(object sender, UpdateEventArgs e)
        {
            this.expression.Text = DisplayComparison.GetResultString(Properties.Comparisons, Properties.Type, Result);

            // The handler is one-shot; detaching it keeps the reporter entries from being written
            // more than once.
            Logic.DataUpdated -= Logic_DataUpdated;

            this.AddToReporter();
        }

        public override void DisplayAfterCreate()
        {
            base.DisplayAfterCreate();

            this.Logic.StartReading();
        }

        private void AddToReporter()
        {
            // The displayed text is recorded first, then the result.
            this.ReporterNode.AddElement("ConditionText", this.expression.Text);
            this.ReporterNode.AddResultElement(this.Result);
        }

        #endregion

        #region Properties

        public override DisplayResult DisplayRequired
        {
            get
            {
                // Immediate requires all three: hidden, logic present and all reads done. Any
                // other case waits.
                if (Properties.IsHidden && this.Logic != null && this.Logic.AllDone)
                    return DisplayResult.Immediate;
                else
                    return DisplayResult.Wait;
            }
        }
        #endregion

        #region Members

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.LinkLabel expression;

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
        	this.expression = new System.Windows.Forms.LinkLabel();
        	this.SuspendLayout();
        	// 
        	// expression
        	// 
        	this.expression.BackColor = System.Drawing.SystemColors.Control;
        	resources.ApplyResources(this.expression, "expression");
        	this.expression.Name = "expression";
        	// 
        	// UIClass
        	// 
        	resources.ApplyResources(this, "$this");
        	this.Controls.Add(this.expression);
        	this.Name = "UIClass";
        	this.ResumeLayout(false);
        
        }

        #endregion

    }
}

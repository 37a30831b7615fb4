using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;

namespace EvroRia.Adr
{
    /// <summary>
    /// A statement form that <see cref="StatementContainer"/> controls.
    /// </summary>
    /// <requirements>
    /// 1) Can show next and previous buttons.
    /// </requirements>
    public class StatementUIControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatementUIControl"/> class.
        /// </summary>
        /// <param name="container">The container of the statement.</param>
        protected StatementUIControl(StatementContainer container)
        {
            // The container is stored after InitializeComponent, so designer-generated code cannot
            // see it; every executive-related property below reads through it.
            this.InitializeComponent();
            this.container = container;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
       protected override void Dispose(bool disposing)
        {
            // components is created only when the designer adds non-visual components, so it may
            // be null here.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StatementUIControl));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "StatementUIControl";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Gets the parent statement container.
        /// </summary>
        protected StatementContainer ParentContainer
        {
            get { return this.container; }
        }

        /// <summary>
        /// Gets the parents executive provider.
        /// </summary>
        protected IExecutiveProvider ExecutiveProvider
        {
            get
            {
                return this.container.ExecutiveProvider;
            }
        }

        /// <summary>
        /// Gets the parent executive.
        /// </summary>
        protected IExecutive Executive
        {
            get
            {
                return this.container.Executive;
            }
        }

        /// <summary>
        /// Shortcut to the executive's connection manager; it fails if the container has no
        /// executive.
        /// </summary>
        protected IConnectionManager Connections
        {
            get
            {
                return this.container.Executive.Connections;
            }
        }

        /// <summary>
        /// The container's data provider, shared by all statements in the same container.
        /// </summary>
        protected DataProvider DataProvider
        {
            get
            {
                return this.container.DataProvider;
            }
        }

        /// <summary>
        /// Gets the troubleshooting controls.
        /// </summary>
        protected TroubleshootingControls TControls
        {
            get
            {
                return this.container.TControls;
            }
        }

        /// <summary>
        /// Indicates if the statement gets replaced after <see cref="Display"/> has been called.
        /// </summary>
        public virtual DisplayResult DisplayRequired
        {
            // Default for statements that are not replaced after Display; subclasses override this
            // to change how the container proceeds.
            get { return DisplayResult.Wait; }
        }



        /// <summary>
        /// Called before the statement is displayed.
        /// </summary>
        public virtual void FirstDisplay()
        {
        }


        /// <summary>
        /// Called after the statement is displayed.
        /// </summary>
        public virtual void Display()
        {
        }

        /// <summary>
        /// Called after the statement is created.
        /// </summary>
        public virtual void DisplayAfterCreate()
        {
        }

        /// <summary>
        /// Called after the statement is removed / replaced by a new one.
        /// </summary>
        public virtual void HideStatement()
        {
        }

        /// <summary>
        /// Populates the UI. This is only needed in the designer.
        /// </summary>
        public virtual void PopulateUI()
        {
        }

        /// <summary>
        /// Called after the next button is pressed.
        /// </summary>
        public virtual void OnEnd()
        {
        }

        /// <summary>
        /// Returns the ecus.
        /// </summary>
        /// <returns>An enumerator of ecus that are required with out duplicates.</returns>
        public virtual IEnumerable<string> EcusRequired
        {
            // Null means the statement needs no ECUs; callers must accept null as well as an empty
            // sequence.
            get { return null; }
        }
        

        /// <summary>
        /// Gets or sets the statement result.
        /// </summary>
        public StatementResult Result
        {
            get { return this.result; }
            protected set
            {
                // None is reserved for "no result yet" (a text condition step tests for it to know
                // no option was chosen), so it can never be assigned once a statement has
                // finished.
                if (value == StatementResult.None)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                else
                {
                    this.result = value;
                }
            }
        }

        /// <summary>
        /// Gets the answer from the <see cref="StatementUIControl"/>.
        /// </summary>
        public virtual string Answer
        {
            // Only statements that collect an answer override this; calling it on any other
            // statement throws.
            get { throw new NotImplementedException("Answer is only implemented for some statements"); }
        }

        /// <summary>
        /// Gets the target name of the auto flow or flow.
        /// </summary>
        public virtual string Target
        {
            // Only control-flow statements that name a jump target override this.
            get { throw new NotImplementedException("Target is only implemented for some control flow statements"); }
        }

        /// <summary>
        /// Gets a value the statement is trivial. I.e. If the statement is uninteresting.
        /// </summary>
        public virtual bool IsTrivial
        {
            get { return false; }
        }
        
        /// <summary>
        /// Gets the node used to create the statement.
        /// </summary>
        internal virtual XmlNode Node
        {
            // Null until a subclass exposes the XML node it was built from.
            get { return null; }
        }

        public virtual ReporterNode ReporterNode
        {
            // Null when the statement is not being reported, such as in designer mode or for a
            // description.
            get { return null; }
        }

        private IContainer components;
        private StatementContainer container;
        private StatementResult result;
    }
}

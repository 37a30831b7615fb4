/*
 * Displays a stage statement: a FormattedText control filled with the rationale text and
 * multimedia once its page loads, plus any cautions. In designer mode, cautions are listed in a
 * warnings panel docked at the top. Otherwise they are shown as a modal dialog from the
 * constructor, before the stage appears. DisplayRequired makes the runner wait only when there is
 * something to show, and FirstDisplay records the statement's ID in the report.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using EvroRia.Common;
using EvroRia.Adr.Stage;

namespace EvroRia.Adr.Stage
{
    /// <summary>
    /// Closes the generic StatementUI over this namespace's properties and logic types so that the
    /// partial UIClass can derive from it.
    /// </summary>
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node) : base(container, node) { }
    }
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "The warning is not valid. The method parameters do have a null check. I have double checked this.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "This is an UI class. There is not reason to intervene when the base method is called. I have reviewed the 'demands ' of all the used methods. They are all marked in the base class (if any).")]
    internal partial class UIClass : Base
    {
        /// <summary>
        /// Created only in designer mode when cautions exist, and null otherwise. It is added to
        /// Controls, so base.Dispose disposes it with the other child controls.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed")]
        private EvroRia.Common.WarningsPanel cautionPanel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed")]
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
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", MessageId = "EvroRia.Adr.Stage.FormattedText.#ctor()", Justification = "FormattedText is not disposable.")]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.text = new FormattedText();
            this.SuspendLayout();
            // 
            // text
            // 
            resources.ApplyResources(this.text, "text");
            this.text.Name = "text";
            this.text.Shrunk = false;
            this.text.TextRequired += new EventHandler(text_TextRequired);
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.text);
            this.Name = "UIClass";
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Its content is supplied by text_TextRequired, after the browser page inside it has
        /// loaded.
        /// </summary>
        FormattedText text;


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            // Must run first so that the FormattedText exists, with its TextRequired handler
            // attached, before cautions are processed.
            InitializeComponent();

            if (this.Properties.Cautions.Count > 0)
            {
                if (this.Executive.DesignerMode)
                {
                    cautionPanel = new WarningsPanel();
                    cautionPanel.AutoSize = true;
                    List<Caution> cautions = DisplayCautions.GetCautionList(this.Properties.Cautions, this.ExecutiveProvider.Language);
                    // Gives each caution a unique key in list order: caution0, caution1, and so
                    // on.
                    int index = 0;
                    foreach (Caution caution in cautions)
                    {
                        cautionPanel.Add(String.Format(CultureInfo.InvariantCulture, "caution{0}", index++),
                                 MessageBoxIcon.Warning,
                                 caution.Title,
                                 caution.Value,
                                 null);
                    }
                    cautionPanel.Dock = DockStyle.Top;
                    Controls.Add(cautionPanel);
                }
                else
                {
                    // ShowDialog blocks the constructor until the user closes the caution dialog,
                    // so the stage is finished only after that.
                    DisplayCautions displayCautions = new DisplayCautions(this.Properties.Cautions, this.ExecutiveProvider.Language);
                    displayCautions.ShowDialog();
                }
            }
        }

        public override void FirstDisplay()
        {
            base.FirstDisplay();
            // The ID attribute is read without a null check; a node lacking it throws
            // NullReferenceException.
            string statementId = this.Properties.Node.Attributes["ID"].Value;
            this.ReporterNode.AddAttribute("ID", statementId);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "The exception is really unexpected. ")]
        public override DisplayResult DisplayRequired
        {
            get
            {
                // The stage waits if any of rationale text, multimedia or cautions is present. For
                // example, no text and no multimedia but one caution gives Wait; all three empty
                // gives Immediate.
                bool noTextAndPictureSpecified = this.Properties.RationaleText == null;
                bool noMultimedia = (this.Properties.Multimedia.Count == 0);
                bool noCautions = this.Properties.Cautions.Count == 0;
                if (!noTextAndPictureSpecified
                    || !noMultimedia
                    || !noCautions)
                {
                    return DisplayResult.Wait;
                }

                // A stage is not needed
                return DisplayResult.Immediate;
            }
        }

        public override bool IsTrivial
        {
            // Returns true for every stage, whatever content it shows.
            get
            {
                // A stage with only a continue-button is really not of interest in the report.
                return true;
            }
        }


        /// <summary>
        /// Runs once FormattedText's page has loaded. A null RationaleText is ignored by AddText,
        /// and an empty multimedia list only resets the choice dictionary.
        /// </summary>
        private void text_TextRequired(object sender, EventArgs e)
        {
            text.AddText(this.Properties.RationaleText);
            text.AddMultimedia(this.Properties.Multimedia);
        }
    }
}

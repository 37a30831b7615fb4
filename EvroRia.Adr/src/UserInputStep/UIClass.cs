/*
 * Shows a prompt label and a text box for a step's free-text answer. The box stays disabled until
 * the step is first shown, typed text lets the step advance, and an empty box turns Next off. When
 * the step ends, the prompt and the typed lines are written into the step's report node.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Common;

namespace EvroRia.Adr.UserInputStep
{
    class UIClass : Base
    {
        private ReporterNode commentNode;
        private IContainer components;
        private TextBox comments;
        private Label labelComment;

        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
            // Enabled again in FirstDisplay, so nothing can be typed before the step is shown.
            comments.Enabled = false;
            labelComment.Text = this.Properties.PromptLabel;
        }

        private void userInput_TextChanged(object sender, EventArgs e)
        {
            // Empty text turns Next off through the controls; any text leaves the decision to the
            // logic's SetNext.
            if (string.IsNullOrEmpty(comments.Text))
            {
                TControls.SetNext(false);
            }
            else
            {
                Logic.SetNext();
            }
        }

        public override void OnEnd()
        {
            // The label and input elements are added once; later ends reuse the same input node.
            if (commentNode == null)
            {
                this.ReporterNode.AddElement("InputLabel", this.Properties.PromptLabel);
                commentNode = this.ReporterNode.AddElement("UserInput");
            }

            // Old lines are removed, so ending again replaces the answer instead of appending to
            // it.
            commentNode.RemoveChildren();
            // Each line, empty ones included, gets a br element before it: two lines give br, line
            // one, br, line two.
            string[] lines = comments.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (string l in lines)
            {
                commentNode.AddElement("br", string.Empty);
                commentNode.AddTextChild(l);
            }
            base.OnEnd();
        }

        public override void FirstDisplay()
        {
            comments.Enabled = true;
            base.FirstDisplay();
        }

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Initialize Components

        /// <summary>
        /// Designer assembled UI layout including Control Properties.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UIClass));
            labelComment = new Label();
            comments = new TextBox();
            SuspendLayout();
            // 
            // labelComment
            // 
            resources.ApplyResources(labelComment, "labelComment");
            labelComment.Name = "labelComment";
            // 
            // comments
            // 
            resources.ApplyResources(comments, "comments");
            comments.Name = "comments";
            comments.TextChanged += new System.EventHandler(userInput_TextChanged);
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            Controls.Add(labelComment);
            Controls.Add(comments);
            Name = "UIClass";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Initialize Components
    }
}

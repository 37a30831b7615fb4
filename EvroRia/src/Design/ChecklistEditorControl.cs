/*
 * Drop-down editor that shows candidate strings as a sorted checked list and edits a list of
 * selected subjects. Setting Value copies the incoming strings into that list. InternalStart
 * clears the box and calls PopulateList, whose overrides add candidates through
 * AddToCheckBoxListWithoutDuplicates, checked when already selected. Each check or uncheck then
 * adds or removes the string, and reading Value wraps the list in a SubjectCollection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using EvroRia.Common;

namespace EvroRia.Design
{
    public class ChecklistEditorControl : DropDownEditorControlBase
    {
        #region Member Variables
        private System.ComponentModel.IContainer components;
        private CheckedListBox checkedListBox;
        /// <summary>
        /// Null until Value is set, yet both OnItemCheck and AddToCheckBoxListWithoutDuplicates
        /// read it, so Value must be assigned before InternalStart populates the list.
        /// </summary>
        private List<string> subjects;
        #endregion

        #region non-user code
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChecklistEditorControl));
            this.checkedListBox = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // checkedListBox
            // 
            this.checkedListBox.CheckOnClick = true;
            resources.ApplyResources(this.checkedListBox, "checkedListBox");
            this.checkedListBox.FormattingEnabled = true;
            this.checkedListBox.Name = "checkedListBox";
            this.checkedListBox.Sorted = true;
            this.checkedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnItemCheck);
            // 
            // ChecklistEditorControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.checkedListBox);
            this.Name = "ChecklistEditorControl";
            this.ResumeLayout(false);

        }
        #endregion

        #region Constructors
        public ChecklistEditorControl()
            : base()
        {
            InitializeComponent();
        }
        #endregion

        #region private event handlers
        private void OnItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Only true transitions between unchecked and checked change the list, and the
            // Contains tests keep it free of duplicates; other state pairs, such as those
            // involving indeterminate, are ignored.
            if (e.CurrentValue == CheckState.Unchecked && e.NewValue == CheckState.Checked)
            {
                string subject = (string)this.checkedListBox.Items[e.Index];
                if (subjects.Contains(subject) == false)
                {
                    this.subjects.Add(subject);
                }
            }
            else if (e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Unchecked)
            {
                string subject = (string)this.checkedListBox.Items[e.Index];
                if (subjects.Contains(subject))
                {
                    this.subjects.Remove(subject);
                }
            }
        }
        #endregion

        #region protected properties
        public override object Value
        {
            get
            {
                return new EvroRia.Utilities.SubjectCollection(subjects);
            }
            protected set
            {
                if (value == null)
                {
                    subjects = new List<string>();
                }
                else
                {
                    // A non-null value must be an IEnumerable<string>, otherwise the cast throws
                    // InvalidCastException.
                    subjects = new List<string>((IEnumerable<string>)value);
                }
            }
        }
        #endregion

        #region Control Methods
        protected override void InternalStart()
        {
            this.checkedListBox.Items.Clear();
            PopulateList();
            base.InternalStart();
        }
        #endregion

        #region protected methods
        protected void AddToCheckBoxListWithoutDuplicates(string item)
        {
            // Null or empty strings and strings already in the box are skipped; because the box is
            // sorted, a new item lands in sorted position rather than at the end.
            if (string.IsNullOrEmpty(item) == false && checkedListBox.Items.Contains(item) == false)
            {
                this.checkedListBox.Items.Add(item, subjects.Contains(item));
            }
        }

        protected virtual void PopulateList()
        {
        }
        #endregion
    }
}

using System;
using System.ComponentModel;
using System.Windows.Forms;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Design {
   partial class FaultConditionEditorControl {
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private IContainer components = null;

      private class FaultCodeListItem {
         private string text;

         public FaultCodeListItem(Qualifier qualifier, string text) {
            this.text = text;
            this.Qualifier = qualifier;
         }
         public override string ToString() {
            return Qualifier.ToString() + " - " + text;
         }

         public Qualifier Qualifier { get; private set; }
      }

      protected override void Dispose(bool disposing) {
         if (disposing && (components != null)) {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Component Designer generated code

      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent() {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FaultConditionEditorControl));
         this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
         this.radioAny = new System.Windows.Forms.RadioButton();
         this.checkedListBoxAll = new System.Windows.Forms.CheckedListBox();
         this.radioNone = new System.Windows.Forms.RadioButton();
         this.radioAllSelected = new System.Windows.Forms.RadioButton();
         this.radioAnySelected = new System.Windows.Forms.RadioButton();
         this.checkedListBoxAny = new System.Windows.Forms.CheckedListBox();
         this.checkBoxActiveOnly = new System.Windows.Forms.CheckBox();
         this.radioNo = new System.Windows.Forms.RadioButton();
         this.tableLayoutPanel.SuspendLayout();
         this.SuspendLayout();
         //
         // tableLayoutPanel
         //
         resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
         this.tableLayoutPanel.Controls.Add(this.radioAny, 0, 5);
         this.tableLayoutPanel.Controls.Add(this.checkedListBoxAll, 1, 4);
         this.tableLayoutPanel.Controls.Add(this.radioNone, 0, 0);
         this.tableLayoutPanel.Controls.Add(this.radioAllSelected, 0, 3);
         this.tableLayoutPanel.Controls.Add(this.radioAnySelected, 0, 1);
         this.tableLayoutPanel.Controls.Add(this.checkedListBoxAny, 1, 2);
         this.tableLayoutPanel.Controls.Add(this.checkBoxActiveOnly, 0, 7);
         this.tableLayoutPanel.Controls.Add(this.radioNo, 0, 6);
         this.tableLayoutPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
         this.tableLayoutPanel.Name = "tableLayoutPanel";
         //
         // radioAny
         //
         resources.ApplyResources(this.radioAny, "radioAny");
         this.tableLayoutPanel.SetColumnSpan(this.radioAny, 3);
         this.radioAny.Name = "radioAny";
         this.radioAny.TabStop = true;
         this.radioAny.UseVisualStyleBackColor = true;
         this.radioAny.CheckedChanged += new System.EventHandler(this.OnAnyCheckedChanged);
         //
         // checkedListBoxAll
         //
         this.checkedListBoxAll.CheckOnClick = true;
         this.tableLayoutPanel.SetColumnSpan(this.checkedListBoxAll, 2);
         resources.ApplyResources(this.checkedListBoxAll, "checkedListBoxAll");
         this.checkedListBoxAll.FormattingEnabled = true;
         this.checkedListBoxAll.Name = "checkedListBoxAll";
         this.checkedListBoxAll.Sorted = true;
         this.checkedListBoxAll.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnItemCheckAll);
         //
         // radioNone
         //
         resources.ApplyResources(this.radioNone, "radioNone");
         this.tableLayoutPanel.SetColumnSpan(this.radioNone, 3);
         this.radioNone.Name = "radioNone";
         this.radioNone.TabStop = true;
         this.radioNone.UseVisualStyleBackColor = true;
         this.radioNone.CheckedChanged += new System.EventHandler(this.OnNoneCheckedChanged);
         //
         // radioAllSelected
         //
         resources.ApplyResources(this.radioAllSelected, "radioAllSelected");
         this.tableLayoutPanel.SetColumnSpan(this.radioAllSelected, 3);
         this.radioAllSelected.Name = "radioAllSelected";
         this.radioAllSelected.TabStop = true;
         this.radioAllSelected.UseVisualStyleBackColor = true;
         this.radioAllSelected.CheckedChanged += new System.EventHandler(this.OnAllSelectedCheckedChanged);
         //
         // radioAnySelected
         //
         resources.ApplyResources(this.radioAnySelected, "radioAnySelected");
         this.tableLayoutPanel.SetColumnSpan(this.radioAnySelected, 3);
         this.radioAnySelected.Name = "radioAnySelected";
         this.radioAnySelected.TabStop = true;
         this.radioAnySelected.UseVisualStyleBackColor = true;
         this.radioAnySelected.CheckedChanged += new System.EventHandler(this.OnAnySelectedCheckedChanged);
         //
         // checkedListBoxAny
         //
         this.checkedListBoxAny.CheckOnClick = true;
         this.tableLayoutPanel.SetColumnSpan(this.checkedListBoxAny, 2);
         resources.ApplyResources(this.checkedListBoxAny, "checkedListBoxAny");
         this.checkedListBoxAny.FormattingEnabled = true;
         this.checkedListBoxAny.Name = "checkedListBoxAny";
         this.checkedListBoxAny.Sorted = true;
         this.checkedListBoxAny.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnItemCheckAny);
         //
         // checkBoxActiveOnly
         //
         resources.ApplyResources(this.checkBoxActiveOnly, "checkBoxActiveOnly");
         this.tableLayoutPanel.SetColumnSpan(this.checkBoxActiveOnly, 3);
         this.checkBoxActiveOnly.Name = "checkBoxActiveOnly";
         this.checkBoxActiveOnly.UseVisualStyleBackColor = true;
         this.checkBoxActiveOnly.CheckedChanged += new System.EventHandler(this.OnActiveOnlyCheckedChanged);
         //
         // radioNo
         //
         resources.ApplyResources(this.radioNo, "radioNo");
         this.tableLayoutPanel.SetColumnSpan(this.radioNo, 2);
         this.radioNo.Name = "radioNo";
         this.radioNo.TabStop = true;
         this.radioNo.UseVisualStyleBackColor = true;
         this.radioNo.CheckedChanged += new System.EventHandler(this.OnNoCheckedChanged);
         //
         // FaultConditionEditorControl
         //
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.tableLayoutPanel);
         this.MinimumSize = new System.Drawing.Size(182, 150);
         this.Name = "FaultConditionEditorControl";
         this.tableLayoutPanel.ResumeLayout(false);
         this.tableLayoutPanel.PerformLayout();
         this.ResumeLayout(false);
      }

      #endregion

      private TableLayoutPanel tableLayoutPanel;
      private CheckedListBox checkedListBoxAll;
      private RadioButton radioNone;
      private RadioButton radioAllSelected;
      private RadioButton radioAnySelected;
      private CheckedListBox checkedListBoxAny;
      private RadioButton radioAny;
      private CheckBox checkBoxActiveOnly;
      private RadioButton radioNo;
   }
}

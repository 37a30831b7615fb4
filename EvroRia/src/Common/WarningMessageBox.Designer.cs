namespace EvroRia.Common
{
   partial class WarningMessageBox
   {
      /// <summary>Required designer variable.</summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary>Clean up any resources being used.</summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WarningMessageBox));
         this.checkBoxDontShow = new System.Windows.Forms.CheckBox();
         this.SuspendLayout();
         // 
         // checkBoxDontShow
         // 
         resources.ApplyResources(this.checkBoxDontShow, "checkBoxDontShow");
         this.checkBoxDontShow.Name = "checkBoxDontShow";
         this.checkBoxDontShow.UseVisualStyleBackColor = true;
         // 
         // WarningMessageBox
         // 
         resources.ApplyResources(this, "$this");
         this.Controls.Add(this.checkBoxDontShow);
         this.Name = "WarningMessageBox";
         this.Controls.SetChildIndex(this.checkBoxDontShow, 0);
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      #endregion

      private System.Windows.Forms.CheckBox checkBoxDontShow;
   }
}

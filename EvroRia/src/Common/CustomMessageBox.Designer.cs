namespace EvroRia.Common
{
   partial class CustomMessageBox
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
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomMessageBox));
         this.pictureBoxImage = new System.Windows.Forms.PictureBox();
         this.textBoxMessage = new System.Windows.Forms.TextBox();
         this.buttonPrint = new System.Windows.Forms.Button();
         this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
         this.buttonCancel = new System.Windows.Forms.Button();
         this.buttonOK = new System.Windows.Forms.Button();
         this.buttonYes = new System.Windows.Forms.Button();
         this.buttonNo = new System.Windows.Forms.Button();
         this.buttonAbort = new System.Windows.Forms.Button();
         this.buttonRetry = new System.Windows.Forms.Button();
         this.buttonIgnore = new System.Windows.Forms.Button();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBoxImage)).BeginInit();
         this.tableLayoutPanel.SuspendLayout();
         this.SuspendLayout();
         // 
         // pictureBoxImage
         // 
         resources.ApplyResources(this.pictureBoxImage, "pictureBoxImage");
         this.pictureBoxImage.Image = global::EvroRia.Common.Properties.Resources.ErrorImage;
         this.pictureBoxImage.Name = "pictureBoxImage";
         this.pictureBoxImage.TabStop = false;
         // 
         // textBoxMessage
         // 
         this.tableLayoutPanel.SetColumnSpan(this.textBoxMessage, 9);
         resources.ApplyResources(this.textBoxMessage, "textBoxMessage");
         this.textBoxMessage.Name = "textBoxMessage";
         this.textBoxMessage.ReadOnly = true;
         // 
         // buttonPrint
         // 
         resources.ApplyResources(this.buttonPrint, "buttonPrint");
         this.buttonPrint.Name = "buttonPrint";
         this.buttonPrint.UseVisualStyleBackColor = true;
         this.buttonPrint.Click += new System.EventHandler(this.buttonPrint_Click);
         // 
         // tableLayoutPanel
         // 
         resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
         this.tableLayoutPanel.Controls.Add(this.pictureBoxImage, 0, 0);
         this.tableLayoutPanel.Controls.Add(this.buttonCancel, 9, 1);
         this.tableLayoutPanel.Controls.Add(this.textBoxMessage, 1, 0);
         this.tableLayoutPanel.Controls.Add(this.buttonPrint, 2, 1);
         this.tableLayoutPanel.Controls.Add(this.buttonOK, 8, 1);
         this.tableLayoutPanel.Controls.Add(this.buttonYes, 3, 1);
         this.tableLayoutPanel.Controls.Add(this.buttonNo, 4, 1);
         this.tableLayoutPanel.Controls.Add(this.buttonAbort, 5, 1);
         this.tableLayoutPanel.Controls.Add(this.buttonRetry, 6, 1);
         this.tableLayoutPanel.Controls.Add(this.buttonIgnore, 7, 1);
         this.tableLayoutPanel.Name = "tableLayoutPanel";
         // 
         // buttonCancel
         // 
         resources.ApplyResources(this.buttonCancel, "buttonCancel");
         this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.buttonCancel.Name = "buttonCancel";
         this.buttonCancel.UseVisualStyleBackColor = true;
         // 
         // buttonOK
         // 
         resources.ApplyResources(this.buttonOK, "buttonOK");
         this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.buttonOK.Name = "buttonOK";
         this.buttonOK.UseVisualStyleBackColor = true;
         // 
         // buttonYes
         // 
         resources.ApplyResources(this.buttonYes, "buttonYes");
         this.buttonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
         this.buttonYes.Name = "buttonYes";
         this.buttonYes.UseVisualStyleBackColor = true;
         // 
         // buttonNo
         // 
         resources.ApplyResources(this.buttonNo, "buttonNo");
         this.buttonNo.DialogResult = System.Windows.Forms.DialogResult.No;
         this.buttonNo.Name = "buttonNo";
         this.buttonNo.UseVisualStyleBackColor = true;
         // 
         // buttonAbort
         // 
         resources.ApplyResources(this.buttonAbort, "buttonAbort");
         this.buttonAbort.DialogResult = System.Windows.Forms.DialogResult.Abort;
         this.buttonAbort.Name = "buttonAbort";
         this.buttonAbort.UseVisualStyleBackColor = true;
         // 
         // buttonRetry
         // 
         resources.ApplyResources(this.buttonRetry, "buttonRetry");
         this.buttonRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
         this.buttonRetry.Name = "buttonRetry";
         this.buttonRetry.UseVisualStyleBackColor = true;
         // 
         // buttonIgnore
         // 
         resources.ApplyResources(this.buttonIgnore, "buttonIgnore");
         this.buttonIgnore.DialogResult = System.Windows.Forms.DialogResult.Ignore;
         this.buttonIgnore.Name = "buttonIgnore";
         this.buttonIgnore.UseVisualStyleBackColor = true;
         // 
         // CustomMessageBox
         // 
         this.AcceptButton = this.buttonOK;
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.buttonOK;
         this.Controls.Add(this.tableLayoutPanel);
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "CustomMessageBox";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         ((System.ComponentModel.ISupportInitialize)(this.pictureBoxImage)).EndInit();
         this.tableLayoutPanel.ResumeLayout(false);
         this.tableLayoutPanel.PerformLayout();
         this.ResumeLayout(false);
      }

      #endregion

      private System.Windows.Forms.PictureBox pictureBoxImage;
      private System.Windows.Forms.TextBox textBoxMessage;
      private System.Windows.Forms.Button buttonPrint;
      private System.Windows.Forms.Button buttonCancel;
      private System.Windows.Forms.Button buttonOK;
      private System.Windows.Forms.Button buttonRetry;
      private System.Windows.Forms.Button buttonYes;
      private System.Windows.Forms.Button buttonNo;
      private System.Windows.Forms.Button buttonAbort;
      private System.Windows.Forms.Button buttonIgnore;
      internal System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
   }
}

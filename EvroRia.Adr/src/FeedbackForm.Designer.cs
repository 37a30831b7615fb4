using System.Windows.Forms;

namespace EvroRia.Adr
{
    partial class FeedbackForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedbackForm));
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label label2;
            System.Windows.Forms.Label label3;
            System.Windows.Forms.Label label4;
            System.Windows.Forms.Label label5;
            System.Windows.Forms.Label label7;
            System.Windows.Forms.Label label8;
            System.Windows.Forms.Label label6;
            System.Windows.Forms.Label label9;
            this.comments = new System.Windows.Forms.TextBox();
            this.memberId = new System.Windows.Forms.TextBox();
            this.orderNumber = new System.Windows.Forms.TextBox();
            this.additionalTimeReasonTextbox = new System.Windows.Forms.TextBox();
            this.additionalTimeMinutesTextbox = new EvroRia.Windows.Forms.DecimalTextBox();
            this.additionalTimeHoursTextbox = new EvroRia.Windows.Forms.DecimalTextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.radioButtonCorrectRepairNo = new System.Windows.Forms.RadioButton();
            this.radioButtonCorrectRepairYes = new System.Windows.Forms.RadioButton();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // label9
            // 
            resources.ApplyResources(label9, "label9");
            label9.Name = "label9";
            // 
            // comments
            // 
            resources.ApplyResources(this.comments, "comments");
            this.comments.Name = "comments";
            // 
            // memberId
            // 
            resources.ApplyResources(this.memberId, "memberId");
            this.memberId.Name = "memberId";
            // 
            // orderNumber
            // 
            resources.ApplyResources(this.orderNumber, "orderNumber");
            this.orderNumber.Name = "orderNumber";
            // 
            // additionalTimeReasonTextbox
            // 
            resources.ApplyResources(this.additionalTimeReasonTextbox, "additionalTimeReasonTextbox");
            this.additionalTimeReasonTextbox.Name = "additionalTimeReasonTextbox";
            // 
            // additionalTimeMinutesTextbox
            // 
            resources.ApplyResources(this.additionalTimeMinutesTextbox, "additionalTimeMinutesTextbox");
            this.additionalTimeMinutesTextbox.MaximumValue = 59;
            this.additionalTimeMinutesTextbox.MinimumValue = 0;
            this.additionalTimeMinutesTextbox.Name = "additionalTimeMinutesTextbox";
            this.additionalTimeMinutesTextbox.Precision = 0;
            // 
            // additionalTimeHoursTextbox
            // 
            resources.ApplyResources(this.additionalTimeHoursTextbox, "additionalTimeHoursTextbox");
            this.additionalTimeHoursTextbox.MaximumValue = 99;
            this.additionalTimeHoursTextbox.MinimumValue = 0;
            this.additionalTimeHoursTextbox.Name = "additionalTimeHoursTextbox";
            this.additionalTimeHoursTextbox.Precision = 0;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel3, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.panel4, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(label1);
            this.panel1.Controls.Add(this.orderNumber);
            this.panel1.Controls.Add(this.memberId);
            this.panel1.Controls.Add(label4);
            this.panel1.Controls.Add(label2);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(label6);
            this.panel2.Controls.Add(this.additionalTimeReasonTextbox);
            this.panel2.Controls.Add(label5);
            this.panel2.Controls.Add(label7);
            this.panel2.Controls.Add(label8);
            this.panel2.Controls.Add(this.additionalTimeHoursTextbox);
            this.panel2.Controls.Add(this.additionalTimeMinutesTextbox);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(label3, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.comments, 0, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.radioButtonCorrectRepairNo);
            this.panel4.Controls.Add(this.radioButtonCorrectRepairYes);
            this.panel4.Controls.Add(label9);
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // radioButtonCorrectRepairNo
            // 
            resources.ApplyResources(this.radioButtonCorrectRepairNo, "radioButtonCorrectRepairNo");
            this.radioButtonCorrectRepairNo.Name = "radioButtonCorrectRepairNo";
            this.radioButtonCorrectRepairNo.TabStop = true;
            this.radioButtonCorrectRepairNo.UseVisualStyleBackColor = true;
            // 
            // radioButtonCorrectRepairYes
            // 
            resources.ApplyResources(this.radioButtonCorrectRepairYes, "radioButtonCorrectRepairYes");
            this.radioButtonCorrectRepairYes.Name = "radioButtonCorrectRepairYes";
            this.radioButtonCorrectRepairYes.TabStop = true;
            this.radioButtonCorrectRepairYes.UseVisualStyleBackColor = true;
            // 
            // this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "FeedbackForm";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private TextBox comments;
        private TextBox memberId;
        private TextBox orderNumber;
        private TextBox additionalTimeReasonTextbox;
        private Windows.Forms.DecimalTextBox additionalTimeMinutesTextbox;
        private Windows.Forms.DecimalTextBox additionalTimeHoursTextbox;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private TableLayoutPanel tableLayoutPanel2;
        private Panel panel4;
        private RadioButton radioButtonCorrectRepairNo;
        private RadioButton radioButtonCorrectRepairYes;
    }
}

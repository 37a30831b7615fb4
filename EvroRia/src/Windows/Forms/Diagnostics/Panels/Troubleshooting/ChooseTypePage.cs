/*
 * Lets the user choose between troubleshooting a symptom and troubleshooting a fault. When the
 * page becomes active it hooks the Next button, checks the radio button that matches Wizard.Issue
 * and refreshes the page, and device state updates refresh it again. UpdatePageContent shows
 * exactly one of four views (no providers, busy, offline, or the choice panel) and offers Next
 * only with the choice panel. Next stores the chosen issue on the wizard before moving on, so
 * coming back to this page restores the same choice.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using EvroRia.Collections;
using EvroRia.Common;
using EvroRia.Interfaces;
using SapiLayer1;
using EvroRia;
using EvroRia.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary>
    /// Wizard page for choosing fault or symptom
    /// </summary>
    internal sealed class ChooseTypePage : TroubleshootingWizardPageBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        // default constructor needed for Designer to work
        private ChooseTypePage()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Private use only
        /// </summary>
        public ChooseTypePage(ITroubleshootingWizard wizard)
            : base(wizard)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        protected override void OnSetActive()
        {
            Wizard.Controls.Next += new EventHandler(OnNext);
            // None is treated like Symptom, which matches the designer's default check; any other
            // value throws.
            switch (Wizard.Issue)
            {
                case TroubleshootingIssue.Fault:
                    radioFault.Checked = true;
                    break;
                case TroubleshootingIssue.None:
                case TroubleshootingIssue.Symptom:
                    radioSymptom.Checked = true;
                    break;
                default:
                    throw new InvalidOperationException("invalid enumeration value");
            }
            UpdatePageContent();
        }

        protected override void OnSetInactive()
        {
            Wizard.Controls.Next -= new EventHandler(OnNext);
        }

        /// <summary>
        /// Runs on device state changes so the shown view follows busy and online devices while the
        /// page is open.
        /// </summary>
        protected override void OnDeviceStateUpdate()
        {
            UpdatePageContent();
        }

        private void UpdatePageContent()
        {
            // Prevents touching the page's controls after the page has been disposed.
            if (!IsDisposed)
            {
                // The checks run in priority order: no providers beats busy, busy beats online,
                // and offline is the fallback. For example, with providers loaded and one device
                // busy, the busy label shows even when other devices are online.
                if (Wizard.Providers.Count == 0)
                {
                    panelSelect.Visible = false;
                    labelBusy.Visible = false;
                    labelOffline.Visible = false;
                    labelNoProviders.Visible = true;
                    Wizard.Controls.SetControls(TroubleshootingControlMode.Wizard, TroubleshootingButtons.None);
                }
                else if (HasBusyDevices)
                {
                    panelSelect.Visible = false;
                    labelNoProviders.Visible = false;
                    labelOffline.Visible = false;
                    labelBusy.Visible = true;
                    Wizard.Controls.SetControls(TroubleshootingControlMode.Wizard, TroubleshootingButtons.None);
                }
                else if (HasOnlineDevices)
                {
                    labelBusy.Visible = false;
                    labelNoProviders.Visible = false;
                    labelOffline.Visible = false;
                    panelSelect.Visible = true;
                    // This is the only state that offers Next.
                    Wizard.Controls.SetControls(TroubleshootingControlMode.Wizard, TroubleshootingButtons.Next);
                }
                else
                {
                    labelBusy.Visible = false;
                    panelSelect.Visible = false;
                    labelNoProviders.Visible = false;
                    labelOffline.Visible = true;
                    Wizard.Controls.SetControls(TroubleshootingControlMode.Wizard, TroubleshootingButtons.None);
                }
            }
        }

        private void OnNext(object sender, EventArgs e)
        {
            if (radioSymptom.Checked)
            {
                Wizard.Issue = TroubleshootingIssue.Symptom;
                // The next page is chosen by TroubleshootingView.SetFirstChoiceActive rather than
                // by a fixed step.
                TroubleshootingView.SetFirstChoiceActive(Wizard);
            }
            else if (radioFault.Checked)
            {
                Wizard.Issue = TroubleshootingIssue.Fault;
                Wizard.SetActivePage(TroubleshootingStep.ChooseFault);
            }
            else
            {
                // OnSetActive always checks one of the two radio buttons before this page can be
                // used.
                throw new InvalidOperationException("one of the radio buttons must be checked");
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on managed disposal; base.Dispose then
            // releases the page's controls.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseTypePage));
            this.labelSelect = new System.Windows.Forms.Label();
            this.labelBusy = new System.Windows.Forms.Label();
            this.labelNoProviders = new System.Windows.Forms.Label();
            this.labelOffline = new System.Windows.Forms.Label();
            this.panelSelect = new System.Windows.Forms.Panel();
            this.radioSymptom = new System.Windows.Forms.RadioButton();
            this.radioFault = new System.Windows.Forms.RadioButton();
            this.panelSelect.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSelect
            // 
            resources.ApplyResources(this.labelSelect, "labelSelect");
            this.labelSelect.Name = "labelSelect";
            // 
            // labelBusy
            // 
            resources.ApplyResources(this.labelBusy, "labelBusy");
            this.labelBusy.Name = "labelBusy";
            // 
            // labelNoProviders
            // 
            resources.ApplyResources(this.labelNoProviders, "labelNoProviders");
            this.labelNoProviders.Name = "labelNoProviders";
            // 
            // labelOffline
            // 
            resources.ApplyResources(this.labelOffline, "labelOffline");
            this.labelOffline.Name = "labelOffline";
            // 
            // panelSelect
            // 
            this.panelSelect.Controls.Add(this.radioSymptom);
            this.panelSelect.Controls.Add(this.radioFault);
            this.panelSelect.Controls.Add(this.labelSelect);
            resources.ApplyResources(this.panelSelect, "panelSelect");
            this.panelSelect.Name = "panelSelect";
            // 
            // radioSymptom
            // 
            resources.ApplyResources(this.radioSymptom, "radioSymptom");
            this.radioSymptom.Checked = true;
            this.radioSymptom.Name = "radioSymptom";
            this.radioSymptom.TabStop = true;
            this.radioSymptom.UseVisualStyleBackColor = true;
            // 
            // radioFault
            // 
            resources.ApplyResources(this.radioFault, "radioFault");
            this.radioFault.Name = "radioFault";
            this.radioFault.UseVisualStyleBackColor = true;
            // 
            // ChooseTypePage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panelSelect);
            this.Controls.Add(this.labelBusy);
            this.Controls.Add(this.labelNoProviders);
            this.Controls.Add(this.labelOffline);
            this.Name = "ChooseTypePage";
            this.panelSelect.ResumeLayout(false);
            this.panelSelect.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// labelBusy, labelNoProviders, labelOffline and panelSelect are alternatives;
        /// UpdatePageContent makes exactly one of them visible.
        /// </summary>
        private System.Windows.Forms.Label labelBusy;
        private System.Windows.Forms.Label labelNoProviders;
        private System.Windows.Forms.Label labelOffline;
        private System.Windows.Forms.Panel panelSelect;
        private System.Windows.Forms.RadioButton radioSymptom;
        private System.Windows.Forms.RadioButton radioFault;
        private System.Windows.Forms.Label labelSelect;
    }
}

#region Using Statements

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Interfaces;

#endregion

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary />
    public class TroubleshootingControls : UserControl, ITroubleshootingControls
    {
        /// <summary />
        public TroubleshootingControls()
        {
            InitializeComponent();

            // Starts in a known mode with every wizard button disabled; Cancel still follows
            // EnableCancel, which starts as true.
            SetControls(TroubleshootingControlMode.PassFail, TroubleshootingButtons.None);
        }

        #region Cancel button properties

        /// <summary>
        /// Gets or sets a value indicating whether to enable the Cancel button.
        /// </summary>
        /// <value><c>true</c> if Cancel button is enabled; otherwise, <c>false</c>.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable (false)]
        internal bool EnableCancel
        {
            get
            {
                return enableCancel;
            }
            set
            {
                // UpdateCancelButton runs only on a real change. It also keeps the rule that
                // Cancel stays disabled while Finish is enabled in Finish mode.
                if (enableCancel != value)
                {
                    enableCancel = value;
                    UpdateCancelButton();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether user must confirm a cancel command.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if user must confirm a cancel command; otherwise, <c>false</c>.
        /// </value>
        [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden), Browsable (false)]
        internal bool UserConfirmsCancel
        {
            get
            {
                return userConfirmCancel;
            }
            set
            {
                // OnCancel clears this flag after every cancel that goes through, and whenever
                // TaskName is empty. Set it again before each cancel that should ask the user.
                userConfirmCancel = value;
            }
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets the mode.
        /// </summary>
        /// <value>The mode.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable (false)]
        public TroubleshootingControlMode Mode
        {
            get
            {
                return this.mode;
            }
        }

        /// <summary>
        /// Gets or sets the task/procedure name.
        /// </summary>
        /// <value>The name of the task.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable (false)]
        internal string TaskName
        {
            get
            {
                return this.taskName;
            }
            set
            {
                this.taskName = value;
            }
        }

        #endregion

        #region SetControls

        /// <summary>
        /// Sets the selected mode and buttons.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="controls">The controls.</param>
        public void SetControls(TroubleshootingControlMode mode, TroubleshootingButtons controls)
        {
            // The mode must be set first, because the private SetControls checks the flags against
            // the current mode.
            SetMode(mode);
            // A null selected option enables every option button.
            SetControls(controls, null);
        }

        /// <summary>
        /// Sets the selected mode and buttons.
        /// </summary>
        /// <param name="controls">The controls.</param>
        /// <param name="optionList">The option list.</param>
        /// <param name="selectedOption">The selected option.</param>
        public void SetControls(TroubleshootingButtons controls, IEnumerable<ITroubleshootingOption> optionList, string selectedOption)
        {
            // load the options
            this.optionList.Clear();
            // A null optionList throws here. Names are dictionary keys, so a duplicate name throws
            // ArgumentException after Clear, leaving the list only partly loaded. The click
            // handler later finds the option again by button text, which is this name.
            foreach (ITroubleshootingOption option in optionList)
            {
                this.optionList.Add(option.Name, option);
            }

            // change the mode (due to different display of buttons)
            SetMode(TroubleshootingControlMode.Option);

            // set the control buttons
            SetControls(controls, selectedOption);
        }

        #endregion

        #region Handle Back/Next/Finish/Yes/No/Cancel

        /// <summary>
        /// Occurs when the option (1 or more) buttons are clicked.
        /// </summary>
        public event EventHandler<OptionClickEventArgs> Option;

        /// <summary>
        /// Occurs when the Back button is clicked.
        /// </summary>
        public event EventHandler Back
        {
            // Back, Next, Finish, Yes and No forward to the button's Click event. Handlers
            // therefore receive the button as sender, and remove must be given the same delegate
            // that was added.
            add
            {
                this.buttonBack.Click += value;
            }
            remove
            {
                this.buttonBack.Click -= value;
            }
        }

        /// <summary>
        /// Occurs when the Next button is clicked.
        /// </summary>
        public event EventHandler Next
        {
            add
            {
                this.buttonNext.Click += value;
            }
            remove
            {
                this.buttonNext.Click -= value;
            }
        }

        /// <summary>
        /// Occurs when the Finish button is clicked.
        /// </summary>
        public event EventHandler Finish
        {
            add
            {
                this.buttonFinish.Click += value;
            }
            remove
            {
                this.buttonFinish.Click -= value;
            }
        }

        /// <summary>
        /// Occurs when the Yes button is clicked.
        /// </summary>
        public event EventHandler Yes
        {
            add
            {
                this.buttonYes.Click += value;
            }
            remove
            {
                this.buttonYes.Click -= value;
            }
        }

        /// <summary>
        /// Occurs when the No button is clicked.
        /// </summary>
        public event EventHandler No
        {
            add
            {
                this.buttonNo.Click += value;
            }
            remove
            {
                this.buttonNo.Click -= value;
            }
        }

        /// <summary>
        /// Occurs when the Cancel button is clicked.
        /// </summary>
        public event EventHandler Cancel;

        #endregion

        #region Private Members

        /// <summary>
        /// Updates the state of the Cancel button based on mode.
        /// </summary>
        private void UpdateCancelButton()
        {
            // Finish mode with Finish enabled always disables Cancel, whatever EnableCancel says.
            if (mode == TroubleshootingControlMode.Finish && buttonFinish.Enabled)
            {
                buttonCancel.Enabled = false;
                return;
            }
            buttonCancel.Enabled = EnableCancel;
        }

        /// <summary>
        /// Sets the selected mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void SetMode(TroubleshootingControlMode mode)
        {
            // enable the controls for the selected state (do not reset the buttons –– set them later)
            if (mode != this.mode || mode == TroubleshootingControlMode.Option)
            {
                // The layout is rebuilt when the mode changes, and always in option mode so the
                // option buttons match the current option list. Calling with any other current
                // mode keeps the existing buttons.
                switch (mode)
                {
                    case TroubleshootingControlMode.PassFail:
                        // **CONTINUE MODE** PASS/FAIL buttons;
                        this.buttonNo.Visible = false;
                        this.buttonYes.Visible = false;
                        this.buttonFinish.Visible = false;
                        DestroyOptionButtons();
                        this.buttonNext.Visible = true;
                        // Back takes the place of the hidden Yes button.
                        this.buttonBack.Location = this.buttonYes.Location;
                        this.buttonBack.Visible = true;
                        break;
                    case TroubleshootingControlMode.Finish:
                        // **FINISH MODE** FINISH button(s);
                        this.buttonNo.Visible = false;
                        this.buttonYes.Visible = false;
                        this.buttonNext.Visible = false;
                        DestroyOptionButtons();
                        this.buttonFinish.Visible = true;
                        this.buttonBack.Location = this.buttonYes.Location;
                        this.buttonBack.Visible = true;
                        break;
                    case TroubleshootingControlMode.YesNo:
                        // **QUESTION MODE** YES/NO buttons;
                        this.buttonNext.Visible = false;
                        this.buttonFinish.Visible = false;
                        DestroyOptionButtons();
                        // Back sits to the left of Yes, separated by the same gap as Yes and No.
                        // With Yes.X = 200, Back.Width = 75 and a gap of 6, Back.X = 200 - 75 - 6
                        // = 119.
                        this.buttonBack.Location = new System.Drawing.Point(this.buttonYes.Location.X - this.buttonBack.Width - (this.buttonNo.Left - this.buttonYes.Right), this.buttonYes.Location.Y);
                        this.buttonBack.Visible = true;
                        this.buttonYes.Visible = true;
                        this.buttonNo.Visible = true;
                        break;
                    case TroubleshootingControlMode.Option:
                        // **OPTION MODE** NEXT button;
                        this.buttonNext.Visible = false;
                        this.buttonFinish.Visible = false;
                        this.buttonYes.Visible = false;
                        this.buttonNo.Visible = false;
                        DestroyOptionButtons();
                        // optionList must already be loaded, since both the slot count and
                        // CreateOptionButtons read it. The +1 reserves the slot for Back.
                        int count = optionList.Count + 1;
                        int space = this.buttonCancel.Left - this.buttonNext.Right;
                        // Each slot is one Next width plus the Next-to-Cancel gap, counted
                        // leftward from Cancel. With 2 options, Cancel.X = 400, Next.Width = 75
                        // and gap 6, Back is at 400 - 3*81 = 157 and the options are at 238 and
                        // 319. Auto-sized option buttons wider than Next are not accounted for.
                        this.buttonBack.Location = new System.Drawing.Point(this.buttonCancel.Location.X - (count * (this.buttonNext.Width + space)), this.buttonNext.Location.Y);
                        CreateOptionButtons();
                        foreach (Button button in this.optionButtons)
                        {
                            count--;
                            button.Location = new System.Drawing.Point(this.buttonCancel.Location.X - (count * (this.buttonNext.Width + space)), this.buttonNext.Location.Y);
                        }
                        this.buttonBack.Visible = true;
                        break;
                    // Only the exceptions skip the assignment below, so this.mode is left
                    // unchanged.
                    case TroubleshootingControlMode.NoButtons:
                        // invalid mode to set
                        throw new ArgumentException("cannot set to this mode", "mode");
                    default:
                        // invalid mode
                        throw new ArgumentException("invalid enumeration value", "mode");
                }
                // Recorded only after the layout for the new mode has been applied.
                this.mode = mode;
            }
        }

        /// <summary>
        /// Sets the selected mode and buttons.
        /// </summary>
        /// <param name="controls">The controls.</param>
        /// <param name="selectedOption">The selected option.</param>
        private void SetControls(TroubleshootingButtons controls, string selectedOption)
        {
            // check modes and controls for validity
            switch (mode)
            {
                case TroubleshootingControlMode.YesNo:
                    // Back is allowed in every mode, and Cancel is not part of these flags.
                    if (CheckControlFlags(controls, TroubleshootingButtons.Next) ||
                         CheckControlFlags(controls, TroubleshootingButtons.Finish) ||
                         CheckControlFlags(controls, TroubleshootingButtons.AnyOption))
                    {
                        throw new ArgumentException("cannot change Next, Finish or option buttons in this mode", "controls");
                    }
                    break;
                case TroubleshootingControlMode.PassFail:
                    if (CheckControlFlags(controls, TroubleshootingButtons.Finish) ||
                        CheckControlFlags(controls, TroubleshootingButtons.No) ||
                        CheckControlFlags(controls, TroubleshootingButtons.Yes) ||
                        CheckControlFlags(controls, TroubleshootingButtons.AnyOption))
                    {
                        throw new ArgumentException("cannot change Finish, Yes, No or option buttons in this mode", "controls");
                    }
                    break;
                case TroubleshootingControlMode.Option:
                    if (CheckControlFlags(controls, TroubleshootingButtons.Next) ||
                        CheckControlFlags(controls, TroubleshootingButtons.No) ||
                        CheckControlFlags(controls, TroubleshootingButtons.Yes) ||
                        CheckControlFlags(controls, TroubleshootingButtons.Finish))
                    {
                        throw new ArgumentException("cannot change Next, Yes, No or Finish buttons in this mode", "controls");
                    }
                    break;
                case TroubleshootingControlMode.Finish:
                    if (CheckControlFlags(controls, TroubleshootingButtons.Next) ||
                        CheckControlFlags(controls, TroubleshootingButtons.No) ||
                        CheckControlFlags(controls, TroubleshootingButtons.Yes) ||
                        CheckControlFlags(controls, TroubleshootingButtons.AnyOption))
                    {
                        throw new ArgumentException("cannot change Next, Yes, No or option buttons in this mode", "controls");
                    }
                    break;
                default:
                    // Reached for NoButtons or any other value that SetMode never stores.
                    throw new InvalidOperationException("invalid enumeration value for mode");
            }

            // set the button states
            buttonBack.Enabled = CheckControlFlags(controls, TroubleshootingButtons.Back);
            // Any button whose flag is absent is disabled, not left as it was.
            buttonNext.Enabled = CheckControlFlags(controls, TroubleshootingButtons.Next);
            buttonFinish.Enabled = CheckControlFlags(controls, TroubleshootingButtons.Finish);
            buttonYes.Enabled = CheckControlFlags(controls, TroubleshootingButtons.Yes);
            buttonNo.Enabled = CheckControlFlags(controls, TroubleshootingButtons.No);
            foreach (Button button in optionButtons)
            {
                // A null or empty selectedOption enables all option buttons. Otherwise only the
                // button whose text matches exactly is enabled; if nothing matches, all are
                // disabled.
                if (string.IsNullOrEmpty(selectedOption) || button.Text == selectedOption)
                {
                    button.Enabled = true;
                }
                else
                {
                    button.Enabled = false;
                }
            }

            // update the cancel button based on new mode
            UpdateCancelButton();
        }

        /// <summary>
        /// Creates the option buttons.
        /// </summary>
        private void CreateOptionButtons()
        {
            // Tab order for option buttons starts at 1.
            int tabIndex = 1;
            foreach (ITroubleshootingOption option in optionList.Values)
            {
                // create a button
                System.Windows.Forms.Button button = new System.Windows.Forms.Button();
                button.Height = buttonCancel.Height;
                button.AutoSize = true;
                // GrowOnly lets a button widen to fit a long option name but never shrink below
                // its initial size.
                button.AutoSizeMode = AutoSizeMode.GrowOnly;
                button.TabIndex = tabIndex;
                button.Text = option.Name;
                // add click event handler
                button.Click += optionButton_Click;
                this.optionButtons.Add(button);
                tabIndex++;
            }
            // Options are inserted in reverse at Back's child index, so the first option ends up
            // directly before Back and Back stays after all of them. With Back at 5 and options A,
            // B, the result is B at 5, A at 6 and Back at 7.
            int index = flowLayoutPanel.Controls.GetChildIndex(buttonBack);
            for (int i = this.optionButtons.Count - 1; i >= 0; i--)
            {
                System.Windows.Forms.Button button = this.optionButtons[i];
                flowLayoutPanel.Controls.Add(button);
                flowLayoutPanel.Controls.SetChildIndex(button, index);
                index++;
            }
            flowLayoutPanel.Controls.SetChildIndex(buttonBack, index);
        }

        /// <summary>
        /// Handles the Click event of any option button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void optionButton_Click(object sender, EventArgs e)
        {
            // redirect the event
            if (Option != null)
            {
                System.Windows.Forms.Button button = sender as System.Windows.Forms.Button;
                // Throws KeyNotFoundException if a button's text no longer equals its option name.
                ITroubleshootingOption option = this.optionList[button.Text];
                // The sender passed on is the option button, not this control.
                Option(sender, new OptionClickEventArgs(option));
            }
        }

        /// <summary>
        /// Destroys the option buttons.
        /// </summary>
        private void DestroyOptionButtons()
        {
            // Unhooks, removes and disposes each button. A new delegate for the same method and
            // target still matches the one that was added, so the unhook works.
            foreach (System.Windows.Forms.Button button in optionButtons)
            {
                // remove the event handler
                button.Click -= new EventHandler(optionButton_Click);
                // remove the control from the panel
                flowLayoutPanel.Controls.Remove(button);
                // dispose the button
                button.Dispose();
            }

            // clear the list
            optionButtons.Clear();
        }

        /// <summary>
        /// Handles the Click event of the Cancel button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ClickCancel(object sender, EventArgs e)
        {
            // raise event
            OnCancel(new EventArgs());
        }

        /// <summary>
        /// Checks the control flags.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <param name="control">The control.</param>
        /// <returns></returns>
        private static bool CheckControlFlags(TroubleshootingButtons flags, TroubleshootingButtons control)
        {
            return ((int)(flags & control)) > 0;
        }

        /// <summary>
        /// Raises the Cancel event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnCancel(EventArgs e)
        {
            // With no task name there is nothing to name in the prompt, so the confirmation is
            // skipped.
            if (string.IsNullOrEmpty(this.taskName))
            {
                userConfirmCancel = false;
            }
            // The prompt defaults to No. Any answer other than Yes aborts the cancel and leaves
            // the flag set, so the next click asks again.
            if (UserConfirmsCancel && DialogResult.Yes != ControlHelpers.ShowMessageBox(
                string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.TroubleshootingControls_ConfirmCancelFormat, TaskName),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
            {
                return;
            }
            // Once a cancel goes through, later cancels do not ask unless UserConfirmsCancel is
            // set again.
            userConfirmCancel = false;
            if (null != Cancel)
            {
                // Unlike the other button events, Cancel is raised with this control as sender.
                Cancel(this, e);
            }
        }

        #endregion

        #region Private Fields

        // buttons
        private Button buttonCancel;
        private Button buttonNext;
        private Button buttonFinish;
        private Button buttonBack;
        private Button buttonYes;
        private Button buttonNo;

        private bool userConfirmCancel = true;
        private bool enableCancel = true;
        private EtchedLine etchedLine;
        private TroubleshootingControlMode mode;
        private List<Button> optionButtons = new List<Button>();
        /// <summary>
        /// Keyed by option name, which is also each option button's text.
        /// </summary>
        private Dictionary<string, ITroubleshootingOption> optionList = new Dictionary<string, ITroubleshootingOption>();
        private FlowLayoutPanel flowLayoutPanel;
        private System.ComponentModel.Container components;
        private string taskName;

        #endregion

        #region Dispose methods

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

        #endregion
        
        #region Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TroubleshootingControls));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonFinish = new System.Windows.Forms.Button();
			this.buttonBack = new System.Windows.Forms.Button();
			this.buttonYes = new System.Windows.Forms.Button();
			this.buttonNo = new System.Windows.Forms.Button();
			this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.etchedLine = new EvroRia.Windows.Forms.EtchedLine();
			this.flowLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += new System.EventHandler(this.ClickCancel);
			// 
			// buttonNext
			// 
			resources.ApplyResources(this.buttonNext, "buttonNext");
			this.buttonNext.Name = "buttonNext";
			// 
			// buttonFinish
			// 
			resources.ApplyResources(this.buttonFinish, "buttonFinish");
			this.buttonFinish.Name = "buttonFinish";
			// 
			// buttonBack
			// 
			resources.ApplyResources(this.buttonBack, "buttonBack");
			this.buttonBack.Name = "buttonBack";
			// 
			// buttonYes
			// 
			resources.ApplyResources(this.buttonYes, "buttonYes");
			this.buttonYes.Name = "buttonYes";
			// 
			// buttonNo
			// 
			resources.ApplyResources(this.buttonNo, "buttonNo");
			this.buttonNo.Name = "buttonNo";
			// 
			// flowLayoutPanel
			// 
			this.flowLayoutPanel.Controls.Add(this.buttonCancel);
			this.flowLayoutPanel.Controls.Add(this.buttonFinish);
			this.flowLayoutPanel.Controls.Add(this.buttonNext);
			this.flowLayoutPanel.Controls.Add(this.buttonNo);
			this.flowLayoutPanel.Controls.Add(this.buttonYes);
			this.flowLayoutPanel.Controls.Add(this.buttonBack);
			resources.ApplyResources(this.flowLayoutPanel, "flowLayoutPanel");
			this.flowLayoutPanel.Name = "flowLayoutPanel";
			// 
			// etchedLine
			// 
			resources.ApplyResources(this.etchedLine, "etchedLine");
			this.etchedLine.Name = "etchedLine";
			// 
			// TroubleshootingControls
			// 
			this.Controls.Add(this.flowLayoutPanel);
			this.Controls.Add(this.etchedLine);
			this.Name = "TroubleshootingControls";
			resources.ApplyResources(this, "$this");
			this.flowLayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #endregion
    }
}

/*
 * Edits one parameter value, showing a text box for free values or a drop-down list when the data
 * item has choices, plus a status icon and a unit label to the right of the title. The editor
 * follows the communications state of the data item's channel and allows writes only while that
 * channel is online. Typed text is written once input has been idle for a second, while a list
 * selection is written at once. Incoming data fills the controls under the `updatingValue` guard,
 * so it is not written back. After each update, the icon and text background show whether the
 * value is edited or out of range.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Parameters
{
    [InstrumentType(QualifierTypes.Parameter)]
    public class ParameterEditor : SingleInstrumentBase
    {
        #region private variables

        private const int padding = 2; // horizontal space between textbox and the unit
        /// <summary>
        /// Set while `OnDataChanged` fills the controls, so the change handlers neither restart the
        /// input timer nor write the value back.
        /// </summary>
        private bool updatingValue = false;
        /// <summary>
        /// The channel whose state event this editor is subscribed to. It is kept so it can be
        /// unsubscribed when the data item changes or on dispose.
        /// </summary>
        private Channel channel = null;

        private IContainer components;
        private ComboBox comboBox;
        private TextBox textBox;
        private System.Windows.Forms.Timer inputTimer;
        private PictureBox pictureBox;
        private ImageList imageList1;
        private System.Windows.Forms.Label unitTitle;

        /// <summary>
        /// Background shown for text that fails to parse or a value that is out of range.
        /// </summary>
        private static Color ErrorColor = Color.FromArgb(255, 192, 192);

        #endregion // private variables

        #region constructor(s)

        public ParameterEditor() : base()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, false);  // this control is not to receive focus on it's own.
            InitializeComponent();
        }

        #endregion // constructor(s)

        #region public properties

        [Browsable(false)]
        [DefaultValue(false)]
        public bool UseTitleThemeProviderBackgroundColor
        {
            get { return InstrumentTitle.UseThemeProviderBackgroundColor; }
            set { InstrumentTitle.UseThemeProviderBackgroundColor = value; }
        }

        [Browsable(false)]
        [DefaultValue(false)]
        public bool TitleWordWrap
        {
            get { return InstrumentTitle.TitleWordWrap; }
            set { InstrumentTitle.TitleWordWrap = value; }
        }

        [Browsable(false)]
        [DefaultValue(typeof(Instruments.LabelPosition), "Left")]
        public Instruments.LabelPosition TitlePosition
        {
            get { return InstrumentTitle.TitlePosition; }
            set { InstrumentTitle.TitlePosition = value; }
        }

        [Browsable(false)]
        [DefaultValue(typeof(StringAlignment), "Near")]
        public StringAlignment TitleAlignment
        {
            get { return InstrumentTitle.TitleAlignment; }
            set { InstrumentTitle.TitleAlignment = value; }
        }

        [Browsable(false)]
        public StringAlignment UnitAlignment
        {
            get { return InstrumentTitle.UnitAlignment; }
            set { InstrumentTitle.UnitAlignment = value; }
        }

        [Browsable(false)]
        [DefaultValue(typeof(Instruments.Label.TextOrientation), "Horizontal")]
        public Instruments.Label.TextOrientation TitleOrientation
        {
            get { return InstrumentTitle.TitleOrientation; }
            set { InstrumentTitle.TitleOrientation = value; }
        }

        #endregion // public properties

        #region private methods

        /// <summary>
        /// Picks the choice with the most characters (not the widest in pixels), measures it in the
        /// combo box font and adds 20 pixels. With no choices it measures an empty string, so only
        /// the 20 remains.
        /// </summary>
        private int ComboBoxStringSize()
        {
            string largestString = string.Empty;
            if ((DataItem != null) && (DataItem.Choices != null) && (DataItem.Choices.Count > 0))
            {                
                foreach (Choice item in DataItem.Choices)
                    if (largestString.Length < item.ToString().Length)
                        largestString = item.ToString();                
            }
            return TextRenderer.MeasureText(largestString, comboBox.Font).Width + 20;
        }

        /// <summary>
        /// Uses the formatted AxisMaximum as the widest expected text. Without a data item the
        /// width is 0.
        /// </summary>
        private int TextBoxStringSize()
        {
            int width = 0;
            if (DataItem != null)
                width = TextRenderer.MeasureText(DataItem.ValueAsString(DataItem.AxisMaximum), textBox.Font).Width;
            return width;
        }

        /// <summary>
        /// Puts the icon after the title, and the text box and combo box in the same spot after the
        /// icon, since only one of them is visible. The unit label goes after the text box. Each is
        /// centred on (title Y + title height)/2, so a title at Y=0 with height 24 places a
        /// 20-pixel text box at y=2.
        /// </summary>
        private void LayoutParameterEditorObjects()
        {
            if (DataItem != null)
            {
                unitTitle.Text = InstrumentTitle.Callback.Unit;
                unitTitle.Font = Font;
                  
                Size unitTitleSize = TextRenderer.MeasureText(unitTitle.Text, unitTitle.Font);
                unitTitle.Size = new Size(unitTitleSize.Width, unitTitle.Size.Height);
                
                // Layout pictureBox, textBox, comboBox, unitTitle objects on control.
                pictureBox.Location = new Point(
                    InstrumentTitle.Location.X + InstrumentTitle.Width,
                    (InstrumentTitle.Location.Y + InstrumentTitle.Height) / 2 - pictureBox.Height / 2);

                textBox.Location = new Point(
                    InstrumentTitle.Location.X + InstrumentTitle.Width + pictureBox.Width,
                    (InstrumentTitle.Location.Y + InstrumentTitle.Height) / 2 - textBox.Height / 2);

                comboBox.Location = new Point(
                    InstrumentTitle.Location.X + InstrumentTitle.Width + pictureBox.Width,
                    (InstrumentTitle.Location.Y + InstrumentTitle.Height) / 2 - comboBox.Height / 2);

                // The width left for the input after title, icon and unit. For example,
                // 300-60-16-30 gives 194, and the result is clamped at 0.
                int space = this.Size.Width - InstrumentTitle.Width - pictureBox.Width - unitTitle.Width;
                if (space < 0)
                    space = 0;

                // If either preferred width does not fit, both inputs get the available space;
                // otherwise each gets its own measured width.
                if ((ComboBoxStringSize() > space) || (TextBoxStringSize() > space))
                {
                    comboBox.Width = space;
                    textBox.Width = space;
                }
                else
                {
                    comboBox.Width = ComboBoxStringSize();
                    textBox.Width = TextBoxStringSize();
                }

                if (ComboBoxStringSize() > 0)
                    comboBox.DropDownWidth = ComboBoxStringSize();

                // The unit follows the text box even when the combo box is the visible input.
                unitTitle.Location = new Point(
                    textBox.Location.X + textBox.Width + padding,
                    (InstrumentTitle.Location.Y + InstrumentTitle.Height) / 2 - unitTitle.Height / 2);
            }
            else
            {
                // Without a data item the inputs and icon are hidden, and the unit label keeps its
                // previous text.
                comboBox.Visible = false;
                textBox.Visible = false;
                pictureBox.Visible = false;
            }
        }

        /// <summary>
        /// Unsubscribes from the previous channel before switching, so a replaced channel no longer
        /// calls into this editor. The enabled state is then recomputed for the new channel.
        /// </summary>
        private void ConfigureChannel(Common.DataItem dataItem)
        {
            if (channel != null)
                channel.CommunicationsStateUpdateEvent -= OnCommunicationsStateUpdateEvent;

            if (dataItem != null)
                channel = dataItem.Channel;
            else
                channel = null;

            if (channel != null)
                channel.CommunicationsStateUpdateEvent += OnCommunicationsStateUpdateEvent;

            RefreshEnabledState();
        }

        private bool CanWriteValue
        {
            get { return OnLine && DataItem != null; }
        }

        private bool OnLine
        {
            get { return (channel != null) && (channel.CommunicationsState == CommunicationsState.OnLine); }
        }

        /// <summary>
        /// The combo box is shown only when the data item has choices, and the text box otherwise.
        /// Offline or without a data item, both are locked and the whole control is disabled;
        /// online, they follow the item's read-only flag.
        /// </summary>
        private void RefreshEnabledState()
        {
            comboBox.Visible = (DataItem != null) && (DataItem.Choices != null) && (DataItem.Choices.Count > 0);
            textBox.Visible = !comboBox.Visible;
            pictureBox.Visible = DataItem != null;

            if (CanWriteValue)
            {
                comboBox.Enabled = !DataItem.IsReadOnly;
                textBox.ReadOnly = DataItem.IsReadOnly;
                Enabled = true;
            }
            else
            {
                comboBox.Enabled = false;
                textBox.ReadOnly = true;
                Enabled = false;
            }

            LayoutParameterEditorObjects();          
        }

        private void OnCommunicationsStateUpdateEvent(object sender, CommunicationsStateEventArgs e)
        {
            RefreshEnabledState();
        }

        /// <summary>
        /// The timer's 1000 ms interval is the idle delay before typed text is written. The image
        /// list order is blank, edited, out-of-range, which matches the indexes used in
        /// `UpdateValueToDataItem`.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ParameterEditor));
            this.comboBox = new ComboBox();
            this.textBox = new TextBox();
            this.inputTimer = new System.Windows.Forms.Timer(this.components);
            this.pictureBox = new PictureBox();
            this.imageList1 = new ImageList(this.components);
            this.unitTitle = new System.Windows.Forms.Label();
            ((ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox
            // 
            this.comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox, "comboBox");
            this.comboBox.Name = "comboBox";
            this.comboBox.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChanged);
            // 
            // textBox
            // 
            resources.ApplyResources(this.textBox, "textBox");
            this.textBox.Name = "textBox";
            this.textBox.TextChanged += new EventHandler(this.OnTextChanged);
            // 
            // inputTimer
            // 
            this.inputTimer.Interval = 1000;
            this.inputTimer.Tick += new EventHandler(this.OnInputTimerTick);
            // 
            // pictureBox
            // 
            this.pictureBox.Image = Instruments.Properties.Resources.edited;
            resources.ApplyResources(this.pictureBox, "pictureBox");
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.TabStop = false;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Blank.PNG");
            this.imageList1.Images.SetKeyName(1, "edited.png");
            this.imageList1.Images.SetKeyName(2, "outofrange.png");
            // 
            // unitTitle
            // 
            resources.ApplyResources(this.unitTitle, "unitTitle");
            this.unitTitle.Name = "unitTitle";
            // 
            // ParameterEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.unitTitle);
            this.Controls.Add(this.comboBox);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.pictureBox);
            this.Name = "ParameterEditor";
            this.TitleLengthPercentOfControl = 20;
            this.Controls.SetChildIndex(this.pictureBox, 0);
            this.Controls.SetChildIndex(this.textBox, 0);
            this.Controls.SetChildIndex(this.comboBox, 0);
            this.Controls.SetChildIndex(this.unitTitle, 0);
            ((ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion // private methods

        #region protected methods

        /// <summary>
        /// Fixes the title to a left, wrapped, horizontal, near-aligned label without units, and
        /// starts with the blank icon. The size and layout handlers are attached here, so earlier
        /// size changes do not re-lay out the control. The enabled state is refreshed both before
        /// and after the base load runs.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            InstrumentTitle.ShowUnits = false;
            UseTitleThemeProviderBackgroundColor = false;
            InstrumentTitle.TitlePosition = LabelPosition.Left;
            InstrumentTitle.TitleWordWrap = true;
            InstrumentTitle.TitleAlignment = StringAlignment.Near;
            InstrumentTitle.TitleOrientation = Instruments.Label.TextOrientation.Horizontal;
            this.pictureBox.Image = this.imageList1.Images[0];
            this.SizeChanged += new EventHandler(ParameterEditor_SizeChanged);
            this.Layout += new LayoutEventHandler(ParameterEditor_Layout);
            RefreshEnabledState();           
            base.OnLoad(e);
            RefreshEnabledState();
        }

        /// <summary>
        /// `Refresh` repaints the control after every layout pass.
        /// </summary>
        private void ParameterEditor_Layout(object sender, LayoutEventArgs e)
        {
            LayoutParameterEditorObjects();
            Refresh();
        }

        private void ParameterEditor_SizeChanged(object sender, EventArgs e)
        {
            LayoutParameterEditorObjects();
        }

        /// <summary>
        /// The combo box is refilled only for an item with choices. For an item without choices the
        /// old entries stay, but `RefreshEnabledState` hides the combo box.
        /// </summary>
        protected override void OnDataItemChanged()
        {
            if (DataItem != null)
            {
                if ((DataItem.Choices != null) && (DataItem.Choices.Count > 0))
                {
                    comboBox.Items.Clear();
                    foreach (Choice choice in DataItem.Choices)
                        comboBox.Items.Add(choice.Name);
                }
            }

            // Without a data item the editor leaves the channel it followed.
            ConfigureChannel(DataItem);

            base.OnDataItemChanged();
        }

        /// <summary>
        /// The guard is set before the controls are filled and cleared before the base
        /// notification, so only user edits cause writes.
        /// </summary>
        protected override void OnDataChanged()
        {
            updatingValue = true;

            if (DataItem != null)
            {
                comboBox.SelectedItem = DataItem.ValueAsString(DataItem.Value);
                textBox.Text = DataItem.ValueAsString(DataItem.Value);
                // Moves the caret to the end of the new text.
                textBox.SelectionStart = textBox.TextLength;
                // Called under the guard, so it writes nothing and only refreshes the icon,
                // background and layout.
                UpdateValueToDataItem();
            }
            else
            {
                comboBox.SelectedItem = null;
                textBox.Text = string.Empty;
            }

            updatingValue = false;

            base.OnDataChanged();

            LayoutParameterEditorObjects();
        }

        protected override void Dispose(bool disposing)
        {
            // The channel outlives the editor: a disposed editor no longer hears its state.
            if (disposing && channel != null)
                channel.CommunicationsStateUpdateEvent -= OnCommunicationsStateUpdateEvent;
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #endregion // protected methods

        #region control events

        /// <summary>
        /// Each keystroke restarts the one-second timer, so typing "12.5" with short pauses
        /// produces a single write after the last key.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            if (!updatingValue)
            {
                inputTimer.Stop();
                inputTimer.Start();
            }
        }

        private void OnInputTimerTick(object sender, EventArgs e)
        {
            // Stopped before writing, so a tick fires only once per burst of typing.
            inputTimer.Stop();
            UpdateValueToDataItem();
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateValueToDataItem();
        }

        /// <summary>
        /// Writes the text box value when that box is visible and editable, or else the selected
        /// combo item. Afterwards the icon and background are set from the item state, with Edited
        /// taking precedence over OutOfRange.
        /// </summary>
        private void UpdateValueToDataItem()
        {
            if (!updatingValue && CanWriteValue)
            {
                if (textBox.Visible && !textBox.ReadOnly)
                {
                    try
                    {
                        DataItem.WriteValue(textBox.Text);
                    }
                    catch (FormatException)
                    {
                        // The error colour stays until the next write; the status below would
                        // reset it.
                        textBox.BackColor = ErrorColor;
                        // Returning here skips the status refresh and layout, so the error colour
                        // is not overwritten.
                        return;
                    }
                }
                else if (comboBox.Visible && comboBox.Enabled && (comboBox.SelectedItem != null))
                {
                    DataItem.WriteValue(comboBox.SelectedItem);
                }
            }
            if (DataItem == null)
            {
                this.pictureBox.Image = this.imageList1.Images[0];
                this.textBox.BackColor = SystemColors.Window;
            }
            else
            {
                ItemState status = ParameterItem.GetItemState(DataItem as ParameterDataItem, null, false);
                if ((status & ItemState.Edited) == ItemState.Edited)
                {
                    this.pictureBox.Image = this.imageList1.Images[1];
                    this.textBox.BackColor = SystemColors.Window;
                }
                else if ((status & ItemState.OutOfRange) == ItemState.OutOfRange)
                {
                    this.pictureBox.Image = this.imageList1.Images[2];
                    this.textBox.BackColor = ErrorColor;
                }
                else
                {
                    this.pictureBox.Image = this.imageList1.Images[0];
                    this.textBox.BackColor = SystemColors.Window;
                }
            }

            LayoutParameterEditorObjects();
        }

        #endregion // control events
    }
}

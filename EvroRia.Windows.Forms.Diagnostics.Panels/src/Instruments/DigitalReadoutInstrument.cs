using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Windows.Forms;
using EvroRia.Extensions;
using EvroRia.UnitConversion;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
  /// <summary>
  /// An instrument that displays the value of a <see cref="DataItem"/> as text and with an optional gradient background.
  /// </summary>
  public sealed class DigitalReadoutInstrument : SingleInstrumentBase
  {
    //note: do not add any sub-controls that are settable from the propertygrid
    //unless this class is revamped to correctly set the sub-control's voice and the sub-control's value.

    #region private fields
    private Gradient gradient = new Gradient();
    /// <summary>
    /// This is the upper bound, in pixels, for the state picture width.
    /// </summary>
    private const int maxImageSize = 125;
    #endregion

    #region constructors
    /// <summary>
    /// Default constructor
    /// </summary>
    public DigitalReadoutInstrument()
    {
      InitializeComponent();
      // The no-data indication follows the instrument's validity. OnQualifierChanged sets it
      // again.
      scalingLabel.ShowNoDataIndication = !Instrument.IsValid;
    }    
    #endregion

    #region public properties
    /// <summary>
    /// Gets or sets the gradient.
    /// </summary>
    /// <value>The gradient.</value>
    /// <remarks>
    /// If the gradient is empty, the value of the <see cref="Instrument"/> is shown directly
    /// in the <see cref="ScalingLabel"/> which fills the control. The value of each <see cref="GradientStop"/>
    /// defines the end of range for the associated color and text. The value must lie in the range
    /// of the instrument's qualifier.
    /// </remarks>
    [Editor(typeof(GradientEditor), typeof(UITypeEditor))]
    [Description("Set the gradient for the control")]
    [Category("Appearance")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [DefaultValue(typeof(Gradient), "(Default)")]
    public Gradient Gradient
    {
      get { return gradient; }
      set
      {
        // Null is rejected. An empty gradient is how "no bands" is expressed.
        if (value == null) throw new ArgumentNullException("value", "Cannot provide a null gradient.");
        gradient = value;

        //Associate this instance with the gradient, so it can be used for qualifier and choice checking.
        gradient.Qualifier = this.Instrument;
       
        // This forces the state and band text to be recomputed on the next paint. The sizing
        // strings are not rebuilt here.
        InvalidateInstrumentValue();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to show the gradient image
    /// </summary>
    [Category("Appearance"), Description("Show the gradient image."), DefaultValue(false)]
    public bool ShowImage
    {
      get
      {
        return gradientPicture.Visible;
      }
      set
      {
        if(gradientPicture.Visible != value)
        {
          gradientPicture.Visible = value;
          // This causes the next paint to set the image, because UpdateStateImage skips a hidden
          // picture.
          InvalidateInstrumentValue();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the border is visible.
    /// </summary>
    /// <value><c>true</c> if the border is visible; otherwise, <c>false</c>.</value>
    [Category("Appearance"), Description("Show a border?"), DefaultValue(true)]
    public bool ShowBorder
    {
      get
      {
        // This reports true only when both the label border and the base border are shown.
        return scalingLabel.ShowBorder && base.ShowBorder;
      }
      set
      {
        // Both borders are set together so the two stay in step.
        scalingLabel.ShowBorder = value;
        base.ShowBorder = value;
      }
    }

    /// <summary>
    /// Gets or sets the label's text alignment
    /// </summary>
    [Category("Appearance"), Description("Alignment of the value."), DefaultValue(typeof(System.Drawing.StringAlignment),"Far")]
    public StringAlignment Alignment
    {
      get 
      {
        return scalingLabel.Alignment;
      }
      set
      {
        scalingLabel.Alignment = value; 
      }
    }

    /// <summary>
    /// Gets or sets the font group identifier for this control
    /// </summary>
    /// <value>The font group identifier.</value>
    /// <remarks>
    /// If the specified font group is not found for an container in the ancestry, the control's 
    /// composite font is used instead.
    /// </remarks>
    [Category("Appearance")]
    [Description("The group to which this control belongs that co-operates when choosing digital readout font size")]
    [TypeConverter(typeof(FontGroupConverter))]
    public string FontGroup
    {
      get { return scalingLabel.FontGroup; }
      set { scalingLabel.FontGroup = value; }
    }

    /// <summary>
    /// Gets or sets the label's text vertical line alignment. This value only applies when the label is at its maximum font size. 
    /// </summary>
    [Category("Appearance"), Description("Line alignment of the label."), DefaultValue(typeof(System.Drawing.StringAlignment),"Center")]
    public StringAlignment LineAlignment
    {
      get
      {
        return scalingLabel.LineAlignment;
      }
      set
      {
        scalingLabel.LineAlignment = value;
      }
    }

    #endregion

    #region private methods
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if(disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Initializes the component.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(DigitalReadoutInstrument));
      this.scalingLabel = new ScalingLabel();
      this.gradientPicture = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)this.gradientPicture).BeginInit();
      this.SuspendLayout();
      // 
      // scalingLabel
      // 
      this.scalingLabel.Alignment = System.Drawing.StringAlignment.Far;
      resources.ApplyResources(scalingLabel, "scalingLabel");
      this.scalingLabel.FontGroup = null;
      this.scalingLabel.LineAlignment = System.Drawing.StringAlignment.Center;
      this.scalingLabel.Name = "scalingLabel";
      // 
      // gradientPicture
      // 
      resources.ApplyResources(gradientPicture, "gradientPicture");
      this.gradientPicture.Name = "gradientPicture";
      this.gradientPicture.TabStop = false;            
      //
      // DigitalReadoutInstrument
      // 
      this.Controls.Add(this.scalingLabel);
      this.Controls.Add(this.gradientPicture);
      this.Name = "DigitalReadoutInstrument";
      resources.ApplyResources(this, "$this");
      this.Controls.SetChildIndex(this.gradientPicture, 0);
      this.Controls.SetChildIndex(this.scalingLabel, 0);
      ((System.ComponentModel.ISupportInitialize)gradientPicture).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();      
    }

    /// <summary>
    /// Handles the <see cref="E:Control.Load"/> event.
    /// </summary>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected override void OnLoad(EventArgs e)
    {
      // Both caches are marked dirty so the first paint after load sizes and fills the label.
      InvalidateLargestText();
      InvalidateInstrumentValue();
      base.OnLoad(e);
    }

    /// <summary>
    /// Called when the <see cref="InstrumentBase.Instrument"/>'s <see cref="InstrumentBase.ValueQualifier"/> is changed.
    /// </summary>
    protected override void OnQualifierChanged()
    {
      // Ensure qualifier of gradient matches.
      gradient.Qualifier = Instrument;
      // This is kept in step with the check in the constructor.
      scalingLabel.ShowNoDataIndication = !Instrument.IsValid;
      base.OnQualifierChanged();
    }

    /// <summary>
    /// Called when the <see cref="InstrumentBase.DataItem"/> is changed.
    /// </summary>
    protected override void OnDataItemChanged()
    {
      // A new data item can bring other choices or axis limits, so the sizing strings must be
      // rebuilt.
      InvalidateLargestText();
      base.OnDataItemChanged();
    }

    /// <summary>
    /// Called when the <see cref="SystemThemeManager"/> has changed the theme.
    /// </summary>
    protected override void OnThemeChanged()
    {
      // The theme can change the look of states, so the value is redrawn.
      InvalidateInstrumentValue();
      base.OnThemeChanged();
    }

    /// <summary>
    /// Set largestTextText dirty and invalidate instrument
    /// </summary>
    void InvalidateLargestText()
    {
      // The sizing strings are rebuilt lazily at the next paint, together with the value.
      largestTextDirty = true;
      InvalidateInstrumentValue();
    }

    /// <summary>
    /// Checks if the largestTextDirty and recalculates largest display text if necessary.
    /// </summary>
    private void UpdateLargestText()
    {
      if(largestTextDirty)
      {
        // The flag is cleared first, so the strings are rebuilt at most once until the next
        // InvalidateLargestText.
        largestTextDirty = false;
        // Find the largest text in the gradient.
        scalingLabel.ClearScalingStrings();
        // Status texts are added as sizing strings so the chosen font also fits the longest band
        // text.
        if(!this.Gradient.IsEmpty && this.Gradient.HasDisplayText)
        {
          // Only add the distinct display text strings.
          foreach(string s in this.Gradient.DisplayTextStrings) scalingLabel.AddScalingString(s);
        }

        // With ShowValueReadout off, only the band texts decide the font size.
        if(this.ShowValueReadout && this.DataItem != null)
        {
          // When choices exist, their names are shown instead of a number, so they are sized
          // instead.
          if(this.DataItem.Choices != null && this.DataItem.Choices.Count > 0)
          {
            // Add the choice string(s).
            foreach(SapiLayer1.Choice choice in this.DataItem.Choices) scalingLabel.AddScalingString(choice.Name);
          }
          else
          {
            // Add the value string.
            string valueString = string.Empty;

            // The sizing string uses the larger magnitude of the axis range. For example,
            // AxisMinimum -250 and AxisMaximum 100 give 250.
            double max = Math.Abs(this.DataItem.AxisMaximum);
            double min = Math.Abs(this.DataItem.AxisMinimum);
            double largest = Math.Max(max, min);
            valueString = this.DataItem.FormattedString(largest);

            // Replace the digits with the widest numeral, so the text doesn't get repeatedly clipped.
            valueString = valueString.Replace("0", EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.WidestNumeral);
            // Digits are replaced by the widest numeral, so the font is sized for the worst case
            // and does not shrink again as the value changes.
            valueString = valueString.Replace("1", EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.WidestNumeral);
            valueString = valueString.Replace("2", EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.WidestNumeral);
            valueString = valueString.Replace("3", EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.WidestNumeral);
            valueString = valueString.Replace("4", EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.WidestNumeral);
            valueString = valueString.Replace("5", EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.WidestNumeral);
            valueString = valueString.Replace("6", EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.WidestNumeral);
            valueString = valueString.Replace("7", EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.WidestNumeral);
            valueString = valueString.Replace("9", EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.WidestNumeral);

            scalingLabel.AddScalingString(valueString);
          }
        }
      }
    }

    /// <summary>
    /// Called when <see cref="ValueInstrumentBase.Data"/> changes.
    /// </summary>
    protected override void OnDataChanged()
    {
      InvalidateInstrumentValue();
      base.OnDataChanged();
    }

    /// <summary>
    /// Is the InstrumentValue text dirty.
    /// </summary>
    bool instrumentValueDirty = false;

    /// <summary>
    /// Make instrumentValue dirty and invalidates the control.
    /// </summary>
    private void InvalidateInstrumentValue()
    {
      // Invalidate only queues a paint. The actual update happens in WndProc on WM_PAINT.
      instrumentValueDirty = true;
      Invalidate();
    }

    /// <summary>
    /// Overridden to updating displaying values before the window is painted.
    /// </summary>
    /// <param name="m">The message received.</param>
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
    protected override void WndProc(ref Message m)
    {
      // WM_PAINT
      if (m.Msg == 0x000F)
      {
        // Text and state are rebuilt here, just before each paint, so many invalidations between
        // two paints cost one rebuild. This is the only place UpdateInstrumentValue runs.
        UpdateInstrumentValue();
      }
      base.WndProc (ref m);
    }

		/// <summary>
		/// Update the Instrument Value
		/// </summary>
		private void UpdateInstrumentValue()
		{
		  UpdateLargestText();    
                                                
      if(instrumentValueDirty)
      {
        // The flag is cleared even while FreezeValue is set. A change that arrives while frozen is
        // not shown until something invalidates the value again.
        instrumentValueDirty = false;
        if(!FreezeValue)
        {
          string valueString = string.Empty;
          ValueState valueState = ValueState.Default;

          if(this.DataItem != null && this.DataItem.Value != null)
          {
            if(ShowValueReadout)
            {
              valueString = this.DataItem.ValueAsString(this.DataItem.Value);
            }
            if(!gradient.IsEmpty)
            {
              valueState = gradient.GetState(this.DataItem);
              string displayText = gradient.GetDisplayText(this.DataItem);
              // The band text goes on its own line below the value. It is the only text when the
              // readout is hidden.
              if(!string.IsNullOrEmpty(displayText))
              {
                // Add some white space.
                if(valueString.Length > 0)
                {
                  valueString += Environment.NewLine;
                }
                valueString += displayText;
              }
            }
            else
            {
              // With no bands, the state comes straight from the data item.
              valueState = this.DataItem.ValueState;
            }
            // Set the background state image based on the pre-vetted gradient.
            UpdateStateImage(valueState);
          }
          else
          {
            // No value to show.
            valueString = null;
          }
          this.scalingLabel.Text = valueString;
          // RepresentedStateChanged is raised only when the state really differs, and it is raised
          // from within paint handling on the UI thread.
          if(valueState != scalingLabel.RepresentedState)
          {
            scalingLabel.RepresentedState = valueState;
            if(RepresentedStateChanged != null) RepresentedStateChanged(this, new EventArgs());
          }
        }
      }
    }


    /// <summary>
    /// Updates the state image.
    /// </summary>
    /// <param name="state">The state.</param>
    void UpdateStateImage(ValueState state)
    {
      // A hidden picture keeps its old image. ShowImage invalidates when it changes, so the image
      // is brought up to date on the next paint.
      if(gradientPicture.Visible)
      {
        switch(state)
        {
          case ValueState.Ok:
            gradientPicture.Image = Properties.Resources.StateChecked;
            break;
          case ValueState.Disabled:
            gradientPicture.Image = Properties.Resources.StateUnchecked;
            break;
          case ValueState.Warning:
            gradientPicture.Image = Properties.Resources.StateWarning;
            break;
          case ValueState.SevereWarning:
            gradientPicture.Image = Properties.Resources.StateSevereWarning;
            break;
          case ValueState.Cool:
            gradientPicture.Image = Properties.Resources.StateCool;
            break;
          default:
            gradientPicture.Image = Properties.Resources.Indeterminate;
            break;
        }
      }
    }

    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Control.Resize"/> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
    protected override void OnSizeChanged(System.EventArgs e)
    {
      // The picture box is null until InitializeComponent has run.
      if(this.gradientPicture != null && gradientPicture.Visible)
      {
        int titleOffset = 0;
        if((this.InstrumentTitle.Dock == DockStyle.Bottom || this.InstrumentTitle.Dock == DockStyle.Top) 
          && this.InstrumentTitle.TitlePosition != LabelPosition.Overlay)
        {
          titleOffset = this.InstrumentTitle.Height;
        }

        // The picture is as wide as the height left after a docked, non-overlay title, capped at
        // maxImageSize. For example, a height of 200 with a top title of 30 gives min(170, 125) =
        // 125. A height of 100 with a title of 20 gives 80.
        gradientPicture.Width = this.Height - titleOffset > maxImageSize ? maxImageSize : this.Height - titleOffset;
        gradientPicture.Height = this.Height;
      }
      base.OnSizeChanged(e);
    }


    ScalingLabel scalingLabel;
    System.Windows.Forms.PictureBox gradientPicture;
    System.ComponentModel.IContainer components;
    bool largestTextDirty = false;
    #endregion

    #region public events
    /// <summary>
    ///  Occurs when the represented state has changed.
    /// </summary>
    public event EventHandler RepresentedStateChanged;
    #endregion

    #region public properties
    /// <summary>
    /// Gets the represented state, for cases when the control is using a gradient to represent a value.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ValueState RepresentedState { get { return scalingLabel.RepresentedState; } }
    #endregion

  }//class DigitalReadoutInstrument

  /// <summary>
  /// EventArgs class used to contain the read and units value emitted from the DataItemModified event when a DataItem reads a value
  /// </summary>
  public class ReadResultEventArgs : ResultEventArgs 
  {
    /// <summary>
    /// Only the exception of the source arguments is carried over. ReadValue and Units stay null
    /// until a caller sets them.
    /// </summary>
    object readValue;
    string units;

    /// <summary>
    /// An accessor among set and get methods to retrieve the actual value read. 
    /// The value can be a number, a choice string or text & data
    /// </summary>
    /// <value>The read value.</value>
    public object ReadValue
    {
      get { return readValue; } 
      set { readValue = value; }
    
    }
    
    /// <summary>
    /// An accessor among get/set methods to deal with the units string in the ReadResultEventArgs instance.
    /// </summary>
    /// <value>The units.</value>
    public string Units 
    {
      get { return units; }
      set { units = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReadResultEventArgs"/> class.
    /// </summary>
    /// <param name="e">The <see cref="SapiLayer1.ResultEventArgs"/> instance containing the event data.</param>
    public ReadResultEventArgs(ResultEventArgs e)
      : base(e.Exception) { }
  }


}//namespace

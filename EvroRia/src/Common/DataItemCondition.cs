using System;
using System.ComponentModel;
using System.Drawing.Design;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using SapiLayer1;

namespace EvroRia.Common
{
  /// <summary>
  /// Represents a data item being monitored for value states.
  /// </summary>
  [InstrumentType(QualifierTypes.FaultCode | QualifierTypes.Parameter | QualifierTypes.ServiceRoutineOutput | QualifierTypes.Instrument | QualifierTypes.EcuInformation | QualifierTypes.FakeInstrument)]
  public class DataItemCondition : IDisposable
  {
    private Qualifier qualifier;
    private Gradient gradient = new Gradient();
    private DataItem item;
    private ValueState valueState;
    private bool monitoring = false;
    private bool createDataItemOffline = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataItemCondition"/> class.
    /// </summary>
    public DataItemCondition()
    {
      // This subscribes to a global event. Dispose must be called to unsubscribe, otherwise the
      // global instance keeps this object alive and keeps rebuilding its item.
      SapiManager.GlobalInstance.ActiveChannelsListChanged += new EventHandler(GlobalInstance_ActiveChannelsListChanged);
    }

    public DataItemCondition(Qualifier qualifier, Gradient gradient) : this()
    {
        this.Gradient = gradient;
        this.Qualifier = qualifier;
    }

    /// <summary>
    /// Sets the qualifier used for evaluation.
    /// </summary>
    [Category("Behavior")]
    [Description("Set the qualifier used for this condition.")]
    public Qualifier Qualifier
    {
      get { return qualifier; }
      set
      {
        if (qualifier != value)
        {
          qualifier = value;
          // Keeps the gradient evaluating against the same qualifier as this condition.
          this.gradient.Qualifier = qualifier;
        }
      }
    }

    /// <summary>
    /// Gets or sets the displayed gradient.
    /// </summary>
    /// <value>The gradient.</value>
    [Category("Behavior")]
    [Description("Set the gradient to indicate pass/fail states for the condition.")]
    [Editor(typeof(GradientEditor), typeof(UITypeEditor))]
    [DefaultValue(typeof(Gradient), "(Default)")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Gradient Gradient
    {
      get { return this.gradient; }
      set
      { 
        // Null is rejected because Gradient.GetState is called on it without checks.
        if (value == null)
        {
          throw new ArgumentNullException("value", "Cannot provide a null gradient.");
        }
        this.gradient = value;
        this.gradient.Qualifier = this.Qualifier;
      }
    }

    /// <summary>
    /// Gets the associated DataItem object.
    /// </summary>
    /// <value>The data item.</value>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DataItem DataItem
    {
      get { return this.item; }
      private set
      {
        if (value != this.item)
        {
          // Unhook the old item first so a discarded item no longer drives ValueState.
          if (this.item != null)
          {
            this.item.UpdateEvent -= new EventHandler<ResultEventArgs>(item_UpdateEvent);
          }

          this.item = value;

          if (this.item != null)
          {
            this.item.UpdateEvent += new EventHandler<ResultEventArgs>(item_UpdateEvent);
          }

          // No item counts as Fault. The state is evaluated at once rather than waiting for the
          // next update.
          this.ValueState = (this.DataItem == null) ? ValueState.Fault : Gradient.GetState(this.DataItem);
        }
      }
    }

    /// <summary>
    /// Gets the value state for the associated item value against the current gradient.
    /// </summary>
    /// <value>The state of the value.</value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
    public ValueState ValueState
    {
      get { return this.valueState; }
      private set
      {
        // The event fires only on an actual change, so repeated equal states raise nothing.
        if (valueState != value)
        {
          valueState = value;
          if (this.ValueStateChanged != null)
          {
            this.ValueStateChanged(this, new EventArgs());
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="DataItemCondition"/> is monitoring.
    /// </summary>
    /// <value><c>true</c> if monitoring; otherwise, <c>false</c>.</value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
    public bool Monitoring
    {
      get { return this.monitoring; }
      set
      {
        if (this.monitoring != value)
        {
          this.monitoring = value;
          // In offline mode every toggle, including switching off, replaces the item with a fresh
          // offline one. Otherwise switching off clears it, which sets ValueState to Fault.
          if (this.createDataItemOffline)
          {
            this.DataItem = DataItem.CreateOffline(qualifier);
          }
          else
          {
            this.DataItem = (this.monitoring)
              ? DataItem.Create(this.Qualifier, SapiManager.GlobalInstance.ActiveChannels)
              : null;
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether data item should be created offline.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this data item will get created offline; otherwise, <c>false</c>.
    /// </value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
    public bool CreateDataItemOffline
    {
      get { return this.createDataItemOffline; }
      set { this.createDataItemOffline = value; }
    }

    /// <summary>
    /// Fires when the value state changes.
    /// </summary>
    public event EventHandler ValueStateChanged;

    void GlobalInstance_ActiveChannelsListChanged(object sender, EventArgs e)
    {
      // Rebuilds the item against the new channel list, but only while monitoring online.
      if (this.Monitoring && !this.createDataItemOffline)
      {
        this.DataItem = DataItem.Create(this.Qualifier, SapiManager.GlobalInstance.ActiveChannels);
      }
    }

    void item_UpdateEvent(object sender, ResultEventArgs e)
    {
      // A failed update is Fault whatever the value.
      this.ValueState = (e.Succeeded) ? Gradient.GetState(this.DataItem) : ValueState.Fault;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only unsubscribes the global event. There is no finalizer, so the false path does nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            SapiManager.GlobalInstance.ActiveChannelsListChanged -= new EventHandler(GlobalInstance_ActiveChannelsListChanged);
        }
    }
  }
}

using SapiLayer1;
using System;

namespace EvroRia.Common
{
    /// <summary>
    /// Represents a fault code in a way that is useful for User Interfaces.
    /// </summary>
    public sealed class FaultCodeDataItem : DataItem
    {
        /// <summary>
        /// The wrapped fault code. Its incident collection supplies the display value and state,
        /// and its update event drives this item's updates.
        /// </summary>
        private FaultCode faultCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="FaultCodeDataItem"/> class.
        /// </summary>
        /// <param name="faultCode">The fault code.</param>
        /// <param name="qualifier">The qualifier.</param>
        public FaultCodeDataItem(FaultCode faultCode, Qualifier qualifier)
            : base(qualifier)
        {
            this.faultCode = faultCode;
            // Subscribes before Init so no incident update is missed. Dispose removes this
            // handler; until then the fault code's event holds a reference to this item.
            this.faultCode.FaultCodeIncidents.FaultCodeIncidentUpdateEvent += FaultCodeIncidents_FaultCodeIncidentUpdateEvent;
            Init();
        }

        /// <summary>
        /// Release the unmanaged resources used by an instance of the <see cref="Common.FaultCodeDataItem"/> and optionally
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to releases
        /// only unmanaged resource</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only on the disposing path; the finalizer path leaves the managed event alone.
                faultCode.FaultCodeIncidents.FaultCodeIncidentUpdateEvent -= FaultCodeIncidents_FaultCodeIncidentUpdateEvent;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Any incident change is reported as a successful update, since the exception passed is
        /// null.
        /// </summary>
        private void FaultCodeIncidents_FaultCodeIncidentUpdateEvent(object sender, EventArgs e)
        {
            OnUpdateEvent(new ResultEventArgs((Exception)null));
        }

        /// <summary>
        /// Gets the data type of this DataItem.
        /// </summary>
        public override Type DataType
        {
            get { return typeof(string); }
        }

        /// <summary>
        /// Gets the name of this fault code DataItem in a clear, understandable format.
        /// </summary>
        /// <value>The name of this DataItem.</value>
        public override string Name
        {
            get { return faultCode.FormatDisplayString(FaultCodeDisplayIncludeInfo.FaultText); }
        }

        /// <summary>
        /// Gets the shortened name of this fault code parameter DataItem in a clear, understandable format.
        /// </summary>
        /// <value>The shortened name of this DataItem.</value>
        public override string ShortName
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets or sets the value of the DataItem.
        /// </summary>
        /// <value>The value of the DataItem as a raw value.</value>
        public override object RawValue
        {
            get
            {
                // Current is null when there is no incident, and the item then shows the no-fault
                // text instead of a status string.
                FaultCodeIncident incident = faultCode.FaultCodeIncidents.Current;
                if (incident != null)
                {
                    return incident.ToStatusString(false);
                }
                return Properties.Resources.Message_NoFault;
            }
            set
            {
                // Fault codes cannot be written; IsReadOnly returns true, so callers should check
                // it before assigning.
                throw new InvalidOperationException("FaultCode is readonly");
            }
        }

        /// <summary>
        /// Gets the <see cref="Instruments.ValueState"/> of the value.
        /// </summary>
        /// <value>
        /// The <see cref="Instruments.ValueState"/> of the value.
        /// </value>
        public override Windows.Forms.Diagnostics.Panels.Instruments.ValueState ValueState
        {
            get
            {
                // No current incident gives Ok, an actionable incident gives Fault, and any other
                // incident gives Default.
                FaultCodeIncident incident = faultCode.FaultCodeIncidents.Current;
                if (incident != null)
                {
                    if (SapiManager.IsFaultActionable(incident))
                    {
                        return Windows.Forms.Diagnostics.Panels.Instruments.ValueState.Fault;
                    }
                    return Windows.Forms.Diagnostics.Panels.Instruments.ValueState.Default;
                }
                return Windows.Forms.Diagnostics.Panels.Instruments.ValueState.Ok;
            }
        }

        /// <summary>
        /// Gets the channel this DataItem is associated with.
        /// </summary>
        public override Channel Channel
        {
            get { return faultCode.Channel; }
        }

        /// <summary>
        /// Gets the largest value of this DataItem's legal range, or <c>null</c>
        /// if the legal value is not known.
        /// </summary>
        public override object Max
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the smallest value of this DataItem's legal range, or <code>null</code>
        /// if the legal value is not known.
        /// </summary>
        public override object Min
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a value indicating whether the value of the DataItem can be changed.
        /// </summary>
        /// <value>
        /// This property always returns true of fault code values.
        /// </value>
        public override bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the description of DataItem.
        /// </summary>
        /// <value><code>string.Empty</code></value>
        public override string Description
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the underlying units of the DataItem.
        /// </summary>
        /// <value><code>string.Empty</code></value>
        public override string RawUnits
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the list of value choices for this DataItem.
        /// </summary>
        /// <value><code>null</code></value>
        public override ChoiceCollection Choices
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the underlying precision of the value of this DataItem.
        /// </summary>
        /// <value><code>null</code></value>
        protected override object RawPrecision
        {
            get { return null; }
        }
    }
}

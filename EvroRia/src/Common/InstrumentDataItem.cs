/*
 * Wraps a live SapiLayer1 Instrument as a read-only data item and forwards the instrument's
 * updates to the base UpdateEvent. When the qualifier's mapping properties include
 * MovingAverageSize, that number of milliseconds becomes both the averaging window for RawValue
 * and the interval of a WinForms timer. The timer raises one more update once no new sample has
 * arrived for that long. RawValue then returns the sample-weighted average over the window, or for
 * choices the choice of the largest raw value, instead of the current value. Min and Max prefer a
 * mapped axis range, and the axis limits fall back to the observed extremes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using SapiLayer1;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;


namespace EvroRia.Common
{
    public sealed class InstrumentDataItem : DataItem
    {
        private Instrument instrument;
        /// <summary>
        /// Null unless MovingAverageSize is mapped; sampleTimer is created in exactly the same
        /// case, so code tests this before using the timer.
        /// </summary>
        private TimeSpan? movingAverageWindow;
        private Timer sampleTimer;


        public InstrumentDataItem(Instrument instrument, Qualifier qualifier)
            : base(qualifier)
        {
            this.instrument = instrument;
            this.instrument.InstrumentUpdateEvent += new InstrumentUpdateEventHandler(OnInstrumentUpdateEvent);

            Dictionary<string,string> properties = MappingsManager.GlobalInstance.GetQualifierProperties(qualifier);
            if (properties != null && properties.ContainsKey("MovingAverageSize"))
            {
                // Parsed in invariant culture and used as milliseconds, so a value of 500 gives a
                // 500 ms timer interval and a 500 ms window.
                int movingAverageSize = Convert.ToInt32(properties["MovingAverageSize"], CultureInfo.InvariantCulture);
                this.sampleTimer = new Timer();
                this.sampleTimer.Interval = movingAverageSize;
                this.sampleTimer.Tick += sampleTimer_Tick;
                // The timer stays off until the first instrument update starts it.
                this.sampleTimer.Enabled = false;
                this.movingAverageWindow = TimeSpan.FromMilliseconds(movingAverageSize);
            }

            // Called last because Init reads RawUnits, which needs the instrument field already
            // set.
            Init();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A newly built delegate for the same target and method compares equal, so this
                // removes the handler added in the constructor.
                instrument.InstrumentUpdateEvent -= new InstrumentUpdateEventHandler(OnInstrumentUpdateEvent);
                if (sampleTimer != null)
                {
                    sampleTimer.Tick -= sampleTimer_Tick;
                    sampleTimer.Dispose();
                    sampleTimer = null;
                }
            }
            base.Dispose(disposing);
        }

        private void OnInstrumentUpdateEvent(object sender, ResultEventArgs e)
        {
            OnUpdateEvent(e);

            // If we are setup to do moving average stats, raise another update
            // once the averaging window has passed without a new sample
            if (movingAverageWindow.HasValue)
            {
                // Stop followed by Start restarts the countdown, so the tick lands one window
                // after the latest sample, not after the first one.
                sampleTimer.Stop();
                sampleTimer.Start();
            }
        }

        private void sampleTimer_Tick(object sender, EventArgs e)
        {
            // Stopping makes the timer fire only once per quiet period, until the next sample
            // restarts it.
            sampleTimer.Stop();
            OnUpdateEvent(new ResultEventArgs(null));
        }

        public object ObservedMin
        {
            get
            {
                if (instrument != null)
                {
                    return instrument.InstrumentValues.ObservedMin;
                }
                return null;
            }
        }
        public object ObservedMax
        {
            get
            {
                if (instrument != null)
                {
                    return instrument.InstrumentValues.ObservedMax;
                }
                return null;
            }
        }
        public InstrumentValueCollection History
        {
            get
            {
                if (instrument != null)
                {
                    return instrument.InstrumentValues;
                }
                return null;
            }
        }
        public double? AverageCycleTime
        {
            get
            {
                return instrument.InstrumentValues.AverageCycleTime;
            }
        }

        /// <summary>
        /// Reverses the base order: Min, which already includes a mapped axis range, comes first,
        /// then the observed minimum, then 0.
        /// </summary>
        public override double AxisMinimum
        {
            get
            {
                if (Min != null)
                {
                    return ValueAsDouble(Min);
                }
                else if (ObservedMin != null)
                {
                    return ValueAsDouble(ObservedMin);
                }

                return 0;
            }
        }

        /// <summary>
        /// Same order as AxisMinimum: Max, then the observed maximum, then 0.
        /// </summary>
        public override double AxisMaximum
        {
            get
            {
                if (Max != null)
                {
                    return ValueAsDouble(Max);
                }
                else if (ObservedMax != null)
                {
                    return ValueAsDouble(ObservedMax);
                }

                return 0;
            }
        }

        public override Type DataType
        {
            get
            {
                return instrument.Type;
            }
        }


        public override string RawUnits
        {
            get
            {
                return instrument.Units;
            }
        }


        public override object RawValue
        {
            get
            {
                // If we have a request for moving average, compute it now
                if (movingAverageWindow != null && instrument.InstrumentValues.Current != null)
                {
                    // Walks the history backwards from the current entry toward older ones.
                    int index = instrument.InstrumentValues.IndexOf(instrument.InstrumentValues.Current);
                    // Window start, measured back from the current entry's last sample time.
                    DateTime startTime = instrument.InstrumentValues.Current.LastSampleTime - movingAverageWindow.Value;

                    // Collect all the samples in the last time period
                    List<double> samples = new List<double>();
                    while (index >= 0)
                    {
                        InstrumentValue iv = instrument.InstrumentValues[index];
                        if (iv.LastSampleTime < startTime)
                        {
                            break;
                        }
                        // Each entry is repeated ItemSampleCount times, so entries that stand for
                        // more samples weigh more. For example, 4.0 with count 3 and 1.0 with
                        // count 1 average to (12 + 1) / 4 = 3.25. Samples go through
                        // ValueAsDouble, so they are already unit-converted.
                        samples.AddRange(Enumerable.Repeat(ValueAsDouble(iv.Value), iv.ItemSampleCount));
                        
                        --index;
                    }

                    // Make sure all items are valid.
                    if (samples.All(v => !Double.IsNaN(v)))
                    {
                        if (instrument.Type == typeof(Choice) &&
                            instrument.Choices != null &&
                            instrument.Choices.Count > 0)
                        {
                            // For choice instruments an average has no meaning, so the choice
                            // matching the largest raw value in the window is returned.
                            return instrument.Choices.GetItemFromRawValue(samples.Max());
                        }

                        return samples.Average();
                    }
                }

                // Without a moving average, or with no current value, the current InstrumentValue
                // itself is returned.
                return instrument.InstrumentValues.Current;
            }

            set
            {
                // Instrument values can only be read; WriteValue on this item always ends in this
                // exception.
                throw new InvalidOperationException("Instruments are read only");
            }
        }


        public override Channel Channel
        {
            get
            {
                return instrument.Channel;
            }
        }

        public override object Max
        {
            get
            {
                // A mapped AxisRange overrides the instrument's own limit; Min below follows the
                // same rule.
                if (AxisRange.HasValue)
                {
                    return AxisRange.Maximum;
                }

                return instrument.Max;
            }
        }

        public override object Min
        {
            get
            {
                if (AxisRange.HasValue)
                {
                    return AxisRange.Minimum;
                }

                return instrument.Min;
            }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override string Name
        {
            get
            {
                return instrument.Name;
            }
        }

        public override string ShortName
        {
            get
            {
                return instrument.ShortName;
            }
        }

        public override string Description
        {
            get
            {
                return instrument.Description;
            }
        }

        protected override object RawPrecision
        {
            get
            {
                return instrument.Precision;
            }
        }

        public override ChoiceCollection Choices
        {
            get
            {
                return instrument.Choices;
            }
        }
    }
}

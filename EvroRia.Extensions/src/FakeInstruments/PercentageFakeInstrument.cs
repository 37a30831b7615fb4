/*
 * Builds a synthetic instrument that shows one instrument's current value as a percentage of
 * another's. Create looks up both inputs in the channel collection and builds the instrument only
 * if both exist and report the same units. The instance re-raises either input's update event as
 * its own and computes Value from the inputs' current values on every read. Channel comes from the
 * scale input, and the display range is fixed at 0 to 100 with a precision of 2.
 */
namespace EvroRia.Extensions.FakeInstruments
{
    using System;

    using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;

    using SapiLayer1;

    public sealed class PercentageFakeInstrument : FakeInstrument
    {
        public static PercentageFakeInstrument Create(string name, string qualifier, Common.Qualifier scaleQualifier,
                                                            Common.Qualifier valueQualifier, ChannelBaseCollection channels)
        {
            PercentageFakeInstrument result = null;
            // Either lookup can yield null, and then Create returns null without a message; a unit
            // mismatch also returns null but logs a warning as well.
            Instrument scaleInstrument = GetInstrument(scaleQualifier, channels);
            Instrument valueInstrument = GetInstrument(valueQualifier, channels);

            if (scaleInstrument != null && valueInstrument != null)
            {
                if (scaleInstrument.Units == valueInstrument.Units)
                {
                    result = new PercentageFakeInstrument(name, qualifier, scaleInstrument, valueInstrument);
                }
                else
                {
                    Common.Status.StatusLog.Add(new Common.Status.StatusMessage("Fake instrument inputs don't have matching units (" + qualifier + ")", Common.Status.StatusMessageType.Warning, null));
                }
            }

            return result;
        }

        private PercentageFakeInstrument(string name, string qualifier, Instrument scaleInstrument, Instrument valueInstrument)
            : base(qualifier)
        {
            this.name = name;
            this.scaleInstrument = scaleInstrument;
            this.valueInstrument = valueInstrument;

            // Both inputs are subscribed because a change in either one changes the percentage.
            this.scaleInstrument.InstrumentUpdateEvent += OnInstrumentUpdateEvent;
            this.valueInstrument.InstrumentUpdateEvent += OnInstrumentUpdateEvent;
        }

        private void OnInstrumentUpdateEvent(object sender, ResultEventArgs e)
        {
            OnUpdate(e);
        }

        public override SapiLayer1.Channel Channel
        {
            get
            {
                return scaleInstrument.Channel;
            }
        }

        public override object Precision
        {
            get
            {
                return 2;
            }
        }

        public override string Units
        {
            get
            {
                return "%";
            }
        }

        public override string Name
        {
            get
            {
                return name;
            }
        }

        public override object Value
        {
            get
            {
                double scaleValue = InstrumentToDouble(scaleInstrument.InstrumentValues.Current);
                double value = InstrumentToDouble(valueInstrument.InstrumentValues.Current);

                // Null is returned when either input has no numeric reading (NaN) or when the
                // scale is zero or negative, which also keeps the division below from dividing by
                // zero.
                if (!double.IsNaN(scaleValue) && !double.IsNaN(value) && scaleValue > 0)
                {
                    double percentage = 0.0;

                    // A zero or negative value gives 0 instead of a negative percentage. There is
                    // no upper clamp, so a value of 150 against a scale of 100 yields 150.0 even
                    // though Maximum is 100.
                    if(value > 0)
                    {
                        // Example: a value of 30 against a scale of 120 gives 30 * 100 / 120 =
                        // 25.0.
                        percentage = ((value * 100.0) / scaleValue);
                    }

                    return percentage;
                }

                return null;
            }
        }

        public override Type DataType
        {
            get
            {
                return typeof(double);
            }
        }

        public override object Minimum
        {
            get
            {
                return 0.0;
            }
        }

        public override object Maximum
        {
            get
            {
                return 100.0;
            }
        }

        private Instrument scaleInstrument;
        private Instrument valueInstrument;
        private readonly string name;
    }
}

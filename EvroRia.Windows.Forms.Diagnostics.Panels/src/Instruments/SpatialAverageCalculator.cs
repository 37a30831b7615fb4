using System;
using System.Collections.Generic;
using SapiLayer1;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using System.Data;
using System.Globalization;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Spatial files temporal data precisely to create an average of the datapoints
    /// </summary>
    public class SpatialAverageCalculator
    {
        // represents the time and value pair for average calculations
        private class ValueTimePair
        {
            public DateTime time;
            public double value;
        }

        // member data
        private Instrument instrument;

        // creates a new average calculator
        public SpatialAverageCalculator(Instrument instrument)
        {
            this.instrument = instrument;
        }

        // gets a value that is a trapezoidally computed average between two dates
        public double GetAverage(DateTime start, DateTime end)
        {
            double average = 0;

            // With no recorded values the average is zero.
            if (this.instrument.InstrumentValues.Count == 0)
                return average;

            // test to see if the dates are outside of the range of data
            if (this.instrument.InstrumentValues.Count > 0)
            {
                // An interval that ends at or before the first sample, or starts at or after the
                // last, has no data and averages to zero.
                if (end <= this.instrument.InstrumentValues[0].FirstSampleTime ||
                    start >= this.instrument.InstrumentValues[this.instrument.InstrumentValues.Count - 1].LastSampleTime)
                    return average;
            }

            // single data point within range
            if (this.instrument.InstrumentValues.Count == 1)
            {
                // A single value active at either end is returned as is; no trapezoid is needed.
                if (this.instrument.InstrumentValues[0].ActiveAtTime(start) ||
                    this.instrument.InstrumentValues[0].ActiveAtTime(end))
                {
                    return GetValue(this.instrument.InstrumentValues[0]);
                }
            }

            // we know that we have values and that they are active at the start or end
            List<ValueTimePair> points = new List<ValueTimePair>();
            // GetExtremity can move an endpoint onto the first or last sample time, so these times
            // may lie inside start and end.
            ValueTimePair before = this.GetExtremity(start);
            ValueTimePair after = this.GetExtremity(end);

            // Equal endpoint times give a zero-length span, which would divide by zero at the end.
            if (before.time == after.time)
            {
                // we have no interval (immediately return apparent value)
                average = before.value;
            }
            else
            {
                points.Add(before);

                // find the data points before and after us
                InstrumentValue begin = this.instrument.InstrumentValues.GetCurrentAtTime(start);
                // Starts one item before the value current at start so neighbours are scanned;
                // out-of-range indexes are skipped below.
                int startIndex = begin == null ? 0 : begin.ItemIndex - 1;
                InstrumentValue finish = this.instrument.InstrumentValues.GetCurrentAtTime(end);
                int finishIndex = finish == null ? this.instrument.InstrumentValues.Count : finish.ItemIndex + 1;

                // add any data points that are between
                for (int index = startIndex; index <= finishIndex; index++)
                {
                    if (index >= 0 && index < this.instrument.InstrumentValues.Count)
                    {
                        InstrumentValue iv = this.instrument.InstrumentValues[index];
                        // Strict bounds keep the two endpoints from being added twice.
                        if (iv.FirstSampleTime > before.time && iv.FirstSampleTime < after.time)
                        {
                            ValueTimePair pair = new ValueTimePair();
                            pair.time = iv.FirstSampleTime;
                            pair.value = GetValue(iv);
                            points.Add(pair);
                        }
                    }
                }

                points.Add(after);

                // trapezoidal weighted average of points
                double xY = 0;
                // Each segment adds its mean value times its seconds. For example, (0 s, 2) to (10
                // s, 4) adds 3 × 10 = 30.
                ValueTimePair last = points[0];
                for (int index = 1; index < points.Count; index++)
                {
                    double avg = (points[index].value + last.value) / 2;
                    TimeSpan delta = points[index].time - last.time;
                    xY += (avg * delta.TotalSeconds);
                    last = points[index];
                }

                TimeSpan totalDelta = after.time - before.time;
                // Divides by the span between the clamped endpoints, not by end - start. 30 over
                // 10 s gives 3.
                average = xY / totalDelta.TotalSeconds;
            }
            return average;
        }

        // computes the last available point before time
        private ValueTimePair GetExtremity(DateTime time)
        {
            InstrumentValue iv = this.instrument.InstrumentValues.GetCurrentAtTime(time);

            // Null means the time is outside the stored range, so it is clamped to the first or
            // last value.
            if (iv == null)
            {
                // the value is before or after our range
                if (time <= this.instrument.InstrumentValues[0].FirstSampleTime)
                {
                    // assume infinite reach into the past
                    iv = this.instrument.InstrumentValues[0];
                }
                else if (time >= this.instrument.InstrumentValues[this.instrument.InstrumentValues.Count - 1].LastSampleTime)
                {
                    // assume infinite reach into the future
                    iv = this.instrument.InstrumentValues[this.instrument.InstrumentValues.Count - 1];
                }
            }

            if (iv.FirstSampleTime > time)
            {
                // start is before values
                if (iv.ItemIndex > 0)
                {
                    // value of current is before us but the previous is apparent
                    InstrumentValue previous = this.instrument.InstrumentValues[iv.ItemIndex - 1];
                    // The previous value still covering the time means no gap to interpolate
                    // across.
                    if (previous.LastSampleTime > time)
                        throw (new DataException("Could not find data for average calculation"));

                    return new ValueTimePair { time = time, value = Interpolate(previous, iv, time) };
                }
                else
                {
                    // no previous so add cyclically for this data point and then ready when first sample arrives:
                    return new ValueTimePair { time = iv.FirstSampleTime, value = GetValue(iv) };
                }
            }
            else if (iv.ActiveAtTime(time))
                return new ValueTimePair { time = time, value = GetValue(iv) };
            else
            {
                // end is after values
                if (iv.ItemIndex < this.instrument.InstrumentValues.Count - 1)
                {
                    // value of current is before us but the next is apparent
                    InstrumentValue next = this.instrument.InstrumentValues[iv.ItemIndex + 1];
                    // The next value already starting before the time means no gap to interpolate
                    // across.
                    if (next.FirstSampleTime < time)
                        throw (new DataException("Could not find data for average calculation"));

                    return new ValueTimePair { time = time, value = Interpolate(iv, next, time) };
                }
                else
                {
                    // no next so use the last sample of this data point
                    return new ValueTimePair { time = iv.LastSampleTime, value = GetValue(iv) };
                }
            }
        }

        // calculates interpolated value (assumes the the time is between the previous and next with no active sample at that time)
        private static double Interpolate(InstrumentValue previous, InstrumentValue next, DateTime time)
        {
            // 0 at the previous value's last sample, 1 at the next value's first. A gap of 10
            // ticks with the time 4 ticks in gives 0.4; values 10 and 20 give 14.
            double coefficient = ((double)1) * (time.Ticks - previous.LastSampleTime.Ticks) / (next.FirstSampleTime.Ticks - previous.LastSampleTime.Ticks);

            double previousValue = GetValue(previous);
            double nextValue = GetValue(next);

            return previousValue + ((nextValue - previousValue) * coefficient);
        }

        // function to get the numeric value at an instrument value, handles special cases like input state
        private static double GetValue(InstrumentValue instrumentValue)
        {
            // Enumerated states are averaged by their raw numeric value.
            Choice choice = instrumentValue.Value as Choice;
            if (choice != null)
            {
                return Convert.ToDouble(choice.RawValue, CultureInfo.InvariantCulture);
            }

            // convert a value to a scalar (if scalar)
            return Convert.ToDouble(instrumentValue.Value, CultureInfo.InvariantCulture);
        }
    }
}

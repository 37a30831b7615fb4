/*
 * Looks up an instrument's current reading and places it among the ordered datapoints in the
 * properties. Initialize fetches the reading from the executive's current troubleshooting data, so
 * it must run before CompareWithRange. CompareWithRange first converts the datapoints into the
 * instrument's unit when the units differ. It then builds a Gradient from the datapoints and asks
 * which cell holds the value. The bounds found are written into LowValue and HighValue on the
 * shared properties object, and the cell position becomes the returned ComparisonResult.
 */
namespace EvroRia.Adr.CompareWithRangeCondition
{
    using System;
    using EvroRia.UnitConversion;
    using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;

    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        private InstrumentData instrumentData;

        public InstrumentData InstrumentData
        {
            get
            {
                return instrumentData;
            }
        }

        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);

            TroubleshootingData troubleshootingData = Container.Executive.CurrentTroubleshootingData;
            // The troubleshooting data is indexed by the reference read from the statement XML,
            // and the result is kept for every later comparison.
            instrumentData = troubleshootingData[Properties.UniqueRef];
        }

        /// <summary>
        /// Finds the range the current instrument value falls into and stores its boundaries.
        /// </summary>
        public ComparisonResult CompareWithRange()
        {
            // Conversion only runs when the units differ, and it overwrites the datapoints in the
            // properties collection itself.
            if (instrumentData.Unit != Properties.Unit)
            {
                ConvertLimitValues();
            }

            double currentValue = (double)instrumentData.Value;
            Gradient gradient = new Gradient(Properties.Datapoints.Count);
            // Cells are filled starting at index 1 rather than 0, so the cell modified at index i
            // carries the i-th datapoint counted from one.
            int cellIndex = 1;
            foreach (double datapoint in Properties.Datapoints)
            {
                gradient.Modify(cellIndex, new GradientCell(datapoint, default(ValueState)));
                cellIndex++;
            }

            int index = gradient.GetCellIndexContainingValue(currentValue);
            // Cell 0 lies below the first datapoint, so only LowValue is set, to the first
            // datapoint, and HighValue keeps its earlier value.
            if (index == 0)
            {
                Properties.LowValue = gradient.Cells[index + 1].LowerBoundary;
                return ComparisonResult.Below;
            }

            if (index == gradient.Cells.Count - 1)
            {
                // In the last cell a value above its boundary counts as Above; otherwise the value
                // lies between the two last datapoints and the result is numbered from the
                // previous cell.
                if (currentValue > gradient.Cells[index].LowerBoundary)
                {
                    Properties.HighValue = gradient.Cells[index].LowerBoundary;
                    return ComparisonResult.Above;
                }

                Properties.LowValue = gradient.Cells[index - 1].LowerBoundary;
                Properties.HighValue = gradient.Cells[index].LowerBoundary;
                return (ComparisonResult)(2 + index - 1);
            }

            // Example: a value in cell 2 takes the second datapoint as LowValue and the third as
            // HighValue, and returns (ComparisonResult)4.
            Properties.LowValue = gradient.Cells[index].LowerBoundary;
            Properties.HighValue = gradient.Cells[index + 1].LowerBoundary;
            return (ComparisonResult)(2 + index);
        }

        public void SetNextEnable()
        {
            Container.TControls.SetNext(true);
        }

        /// <summary>
        /// Converts the datapoints into the unit of the instrument.
        /// </summary>
        private void ConvertLimitValues()
        {
            // If no conversion is registered for the statement's unit, the datapoints stay in
            // their original unit.
            Conversion conversion = Converter.GlobalInstance.GetConversion(Properties.Unit);
            if (conversion != null)
            {
                for (int i = 0; i < Properties.Datapoints.Count; i++)
                {
                    // A negative precision means no rounding. Otherwise each converted value is
                    // rounded to that many decimals, so with precision 1 a value of 12.345 becomes
                    // 12.3.
                    Properties.Datapoints[i] = (instrumentData.Precision < 0) ? conversion.Convert(Properties.Datapoints[i]) : Math.Round(conversion.Convert(Properties.Datapoints[i]), instrumentData.Precision);
                }
            }
        }
    }
}

/*
 * Maps numeric values to display states and optional display text by splitting the number line
 * into cells, each with a lower boundary, a state and text. Cell zero is the base cell, with a
 * lower boundary of double.MinValue, and is never removed. Modify keeps the other boundaries
 * strictly ascending, which both binary searches depend on. Values from a DataItem are converted
 * from the item's raw units back into the gradient's units through a cached Conversion before
 * lookup. CreateConversion instead produces a copy whose boundaries are expressed in another unit
 * or in an item's displayed scale.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using EvroRia.Common;
using EvroRia.UnitConversion;
using SapiLayer1;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Design;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Describes possible states for a value.
    /// </summary>
    [TypeConverter(typeof(GradientConverter))]
    [DesignerSerializer(typeof(GradientCodeDomSerializer), typeof(CodeDomSerializer))]
    public class Gradient : IEquatable<Gradient>
    {
        /// <summary>
        /// Gap between consecutive boundaries created by Add, also used by Modify when it pushes a
        /// neighbouring cell aside.
        /// </summary>
        private const double DefaultCellStep = 1.0;

        private Qualifier qualifier;
        private List<GradientCell> cells = new List<GradientCell>();
        private string units;
        /// <summary>
        /// Cached conversion from units to the output unit last requested; the Units setter and
        /// Clear reset it to null because it depends on the current units.
        /// </summary>
        private Conversion conversion;
        
        public Gradient()
        {
            this.Clear();
        }

        public Gradient(int cellCount)
        {
            this.Clear();
            this.Add(cellCount);
        }

        /// <summary>
        /// Copies qualifier, cells and units into a new cell list, so Modify on the copy leaves the
        /// source's cells alone; the cached conversion is not copied and is rebuilt on first use.
        /// </summary>
        internal Gradient(Gradient source)
        {
            this.qualifier = source.qualifier;
            this.cells.AddRange(source.Cells);
            this.units = source.units;
        }

        /// <summary>
        /// Parses through the TypeConverter attached to this class, using the invariant culture.
        /// </summary>
        public static Gradient FromString(string source)
        {
            return (Gradient)TypeDescriptor.GetConverter(typeof(Gradient)).ConvertFromInvariantString(source);
        }

        public void Initialize(ValueState defaultState, int cellCount)
        {
            Initialize(defaultState, cellCount, string.Empty);
        }

        public void Initialize(ValueState defaultState, string displayText, int cellCount)
        {
            Initialize(defaultState, displayText, cellCount, string.Empty);
        }

        public void Initialize(ValueState defaultState, int cellCount, string units)
        {
            Initialize(defaultState, null, cellCount, units);
        }

        /// <summary>
        /// Resets to the base cell, then adds cellCount cells; cellCount 2 gives boundaries
        /// double.MinValue, 0 and 1. It sets the base cell's state and text and stores units in the
        /// field without the UnitExists check that the Units setter makes.
        /// </summary>
        public void Initialize(ValueState defaultState, string displayText, int cellCount, string units)
        {
            this.Clear();
            this.Add(cellCount);
            this.ModifyState(0, defaultState, displayText);
            this.units = units;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Qualifier Qualifier
        {
            get { return this.qualifier; }
            set
            {
                if (this.qualifier != value)
                {
                    this.qualifier = value;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<GradientCell> Cells
        {
            get
            {
                return this.cells.AsReadOnly();
            }
        }
        
        [Description("Units of gradient values. Only valid for non-choice types.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Appearance")]
        public string Units
        {
            get { return this.units; }
            set
            {
                // Null or empty clears the units, and any other name must be known to the global
                // converter; accepted changes drop the cached conversion, which was built from the
                // old units.
                if (string.IsNullOrEmpty(value) || Converter.GlobalInstance.UnitExists(value))
                {
                    this.units = value;
                    this.conversion = null;
                }
                else
                {
                    throw new ArgumentException("Unit does not exist");
                }
            }
        }

        /// <summary>
        /// Reuses the cached conversion while its output unit equals toUnits; otherwise it asks the
        /// global converter for a new one, which replaces the cache.
        /// </summary>
        private Conversion GetConversionTo(string toUnits)
        {
            if (toUnits != null && this.units != null)
            {
                if (this.conversion == null || !string.Equals(this.conversion.OutputUnit, toUnits))
                {
                    this.conversion = Converter.GlobalInstance.GetConversion(this.units, toUnits);
                }
            }
            return this.conversion;
        }

        public void Add()
        {
            // No step can be taken from the base cell's double.MinValue boundary, so the first
            // added cell starts at 0 and each later one sits one step above the last, giving 0, 1,
            // 2.
            if (this.cells.Count == 1)
            {
                this.cells.Add(new GradientCell(0, ValueState.Default));
            }
            else
            {
                cells.Add(new GradientCell(cells[cells.Count - 1].LowerBoundary + Gradient.DefaultCellStep, ValueState.Default));
            }
        }

        public void Add(int cellCount)
        {
            for (int c = 0; c < cellCount; ++c)
            {
                this.Add();
            }
        }
        
        /// <summary>
        /// Replaces a cell, then pushes neighbours to keep boundaries strictly ascending. A cell
        /// now below its left neighbour moves that neighbour one step below it, and one at or above
        /// its right neighbour moves that neighbour one step above, cascading along the list. With
        /// Min, 0, 1, 2, setting cell 3 to 0.5 gives Min, -1.5, -0.5, 0.5, and setting cell 1 to
        /// 1.5 gives Min, 1.5, 2.5, 3.5. Left pushes stop at cell 1, and cell zero only accepts
        /// double.MinValue, so the base cell never moves.
        /// </summary>
        public void Modify(int index, GradientCell newSetting)
        {
            if (index < 0 || index >= this.cells.Count) { throw new ArgumentOutOfRangeException("index"); }
            if (index == 0 && newSetting.LowerBoundary != double.MinValue) { throw new ArgumentException("Cannot change boundary of base gradient cell", "index"); }
            this.cells[index] = newSetting;
            if (index > 1 && newSetting.LowerBoundary < this.cells[index - 1].LowerBoundary)
            {
                this.Modify(index - 1, new GradientCell(newSetting.LowerBoundary - Gradient.DefaultCellStep, this.cells[index - 1].State));
            }
            else if (index < this.cells.Count - 1 && newSetting.LowerBoundary >= this.cells[index + 1].LowerBoundary)
            {
                this.Modify(index + 1, new GradientCell(newSetting.LowerBoundary + Gradient.DefaultCellStep, this.cells[index + 1].State));
            }
        }

        public void ModifyState(int index, ValueState state)
        {
            if (index < 0 || index >= this.cells.Count) { throw new ArgumentOutOfRangeException("index"); }
            // Keeps the current boundary, so the base cell passes Modify's boundary check and no
            // neighbour is pushed.
            this.Modify(index, new GradientCell(this.cells[index].LowerBoundary, state));
        }

        public void ModifyState(int index, ValueState state, string displayText)
        {
            if (index < 0 || index >= this.cells.Count) { throw new ArgumentOutOfRangeException("index"); }
            this.Modify(index, new GradientCell(this.cells[index].LowerBoundary, state, displayText));
        }

        public void Remove(int index)
        {
            // Index zero is rejected so the base cell always remains; removing any other cell
            // keeps the remaining boundaries ascending.
            if (index <= 0 || index >= this.cells.Count) { throw new ArgumentOutOfRangeException("index"); }
            this.cells.RemoveAt(index);
        }

        public void Clear()
        {
            this.cells.Clear();
            this.cells.Add(new GradientCell(double.MinValue, ValueState.Default));
            this.units = string.Empty;
            this.conversion = null;
        }

        public bool IsEmpty
        {
            get
            {
                // True only for the state Clear leaves, one base cell in the default state; units
                // and the base cell's text are not considered.
                return this.cells.Count == 1 && this.cells[0].LowerBoundary == double.MinValue && this.cells[0].State == ValueState.Default;
            }
        }

        /// <summary>
        /// Binary search for a cell whose boundary equals value exactly. With boundaries Min, 0, 1,
        /// 2, value 1 gives index 2, while 0.5, NaN and infinities give -1.
        /// </summary>
        public int GetCellIndexByBoundary(double value)
        {
            int cellIndex = -1;
            if (!(double.IsInfinity(value) || double.IsNaN(value)))
            {
                int rangeBegin = 0;
                int searchIndex = 0;
                int rangeEnd = this.cells.Count - 1;
                while (rangeBegin <= rangeEnd)
                {
                    searchIndex = (rangeBegin + rangeEnd) / 2;
                    if (value > this.cells[searchIndex].LowerBoundary)
                    {
                        rangeBegin = searchIndex + 1;
                    }
                    else if (value < this.cells[searchIndex].LowerBoundary)
                    {
                        rangeEnd = searchIndex - 1;
                    }
                    else
                    {
                        cellIndex = searchIndex;
                        break;
                    }
                }
            }
            return cellIndex;
        }

        /// <summary>
        /// Binary search for the last cell whose boundary is at or below value, checking the next
        /// cell to decide whether to move right. With Min, 0, 1, 2, value 1.5 probes cell 1 and
        /// moves right because cell 2 starts at 1. It then stops at cell 2 because cell 3 starts at
        /// 2. Value -5 narrows down to the base cell, and NaN or infinity gives -1.
        /// </summary>
        public int GetCellIndexContainingValue(double value)
        {
            int cellIndex = -1;
            if (!(double.IsInfinity(value) || double.IsNaN(value)))
            {
                int lowerIndex = 0;
                int searchIndex = 0;
                int upperIndex = this.cells.Count - 1;
                while (lowerIndex <= upperIndex && cellIndex == -1)
                {
                    searchIndex = (lowerIndex + upperIndex) / 2;
                    if (value >= cells[searchIndex].LowerBoundary)
                    {
                        if (searchIndex + 1 < cells.Count && value >= cells[searchIndex + 1].LowerBoundary)
                        {
                            lowerIndex = searchIndex + 1;
                        }
                        else
                        {
                            cellIndex = searchIndex;
                        }
                    }
                    else if (value < cells[searchIndex].LowerBoundary)
                    {
                        if (searchIndex - 1 > 0 && value >= cells[searchIndex - 1].LowerBoundary)
                        {
                            cellIndex = searchIndex - 1;
                        }
                        else
                        {
                            upperIndex = searchIndex - 1;
                        }
                    }
                }
            }
            return cellIndex;
        }

        public ValueState GetState(double value, bool exactMatch)
        {
            // A missed exact match falls back to the base cell's state; the containing search
            // misses only for NaN or infinity, which gives Default.
            int index = exactMatch ? GetCellIndexByBoundary(value) : GetCellIndexContainingValue(value);
            if (index == -1)
            {
                if (exactMatch)
                {
                    // edge condition, if we can't find a matching cell for the exact value
                    // the lowest (or "default") cell will have a lower-boundary of "minimum" so return that value
                    return this.cells[0].State;
                }
                else
                {
                    return ValueState.Default;
                }
            }
            return this.cells[index].State;
        }

        public string GetDisplayText(double value, bool exactMatch)
        {
            int index = exactMatch ? GetCellIndexByBoundary(value) : GetCellIndexContainingValue(value);
            if (index == -1)
            {
                if (exactMatch)
                {
                    // edge condition, if we can't find a matching cell for the exact value
                    // the lowest (or "default") cell will have a lower-boundary of "minimum" so return that value
                    return this.cells[0].DisplayText;
                }
                else
                {
                    return null;
                }
            }
            return this.cells[index].DisplayText;
        }

        public ValueState GetState(DataItem dataItem)
        {
            ValueState state = ValueState.Default;
            if (dataItem != null && dataItem.Value != null)
            {
                // Starts from the item's raw value. Items without choices are converted from the
                // item's raw units back into the gradient's units. Items with choices are matched
                // exactly, so a choice with raw value 2 takes the state of the cell whose boundary
                // is exactly 2.
                double valueAsDouble = dataItem.UnscaledValueAsDouble(dataItem.Value);
                if (dataItem.Choices == null || dataItem.Choices.Count == 0)
                {
                    Conversion conversion = this.GetConversionTo(dataItem.RawUnits);
                    if (conversion != null)
                    {
                        valueAsDouble = conversion.ReverseConvert(valueAsDouble);
                    }
                }

                state = this.GetState(valueAsDouble, dataItem.Choices != null && dataItem.Choices.Count > 0);
            }

            return state;
        }

        public string GetDisplayText(DataItem dataItem)
        {
            string displayText = null;
            if (dataItem != null && dataItem.Value != null)
            {
                // Same conversion and matching as GetState(DataItem); a null item or null value
                // yields null text.
                double valueAsDouble = dataItem.UnscaledValueAsDouble(dataItem.Value);
                if (dataItem.Choices == null || dataItem.Choices.Count == 0)
                {
                    Conversion conversion = this.GetConversionTo(dataItem.RawUnits);
                    if (conversion != null)
                    {
                        valueAsDouble = conversion.ReverseConvert(valueAsDouble);
                    }
                }

                displayText = this.GetDisplayText(valueAsDouble, dataItem.Choices != null && dataItem.Choices.Count > 0);
            }

            return displayText;
        }

        public bool HasDisplayText
        {
            get { return this.cells.Any(cell => cell.DisplayText != null); }
        }

        public IEnumerable<string> DisplayTextStrings
        {
            get { return this.cells.Where(cell => cell.DisplayText != null).Select(cell => cell.DisplayText); }
        }

        /// <summary>
        /// Builds a copy and rewrites every boundary except the base cell's through the conversion.
        /// Values are read from source so that Modify's pushes on the copy do not feed later
        /// conversions. Units go through the setter, which checks the unit exists. Without a
        /// conversion the copy keeps the source's boundaries and units, and the call also refreshes
        /// the source's cached conversion.
        /// </summary>
        public static Gradient CreateConversion(Gradient source, string outputUnit)
        {
            Conversion conversion = source.GetConversionTo(outputUnit);
            Gradient gradient = new Gradient(source);

            if (conversion != null)
            {
                for (int index = 1; index < gradient.Cells.Count; ++index)
                {
                    GradientCell cell = source.Cells[index];
                    gradient.Modify(index, new GradientCell(conversion.Convert(cell.LowerBoundary), cell.State, cell.DisplayText));
                }
                gradient.Units = conversion.OutputUnit;
            }
            return gradient;
        }

        public static Gradient CreateConversion(Gradient source, DataItem dataItem)
        {
            // The boundaries are read from the raw gradient: Modify may push the next cell of the one it changes.
            Gradient raw = CreateConversion(source, dataItem.RawUnits);
            Gradient gradient = new Gradient(raw);
            for (int index = 1; index < gradient.Cells.Count; ++index)
            {
                GradientCell cell = raw.Cells[index];
                // ValueAsDouble turns each raw-unit boundary into the item's displayed scale,
                // after which units are set straight to the item's units.
                gradient.Modify(index, new GradientCell(dataItem.ValueAsDouble(cell.LowerBoundary), cell.State, cell.DisplayText));
            }
            gradient.units = dataItem.Units;
            return gradient;
        }

        #region object overrides
        public override string ToString()
        {
            // The base cell is written as only its state, or state and text, since its boundary is
            // fixed; other cells use their own ToString, entries are comma separated, and
            // non-empty units come last.
            StringBuilder builder = new StringBuilder();
            for (int cellIndex = 0; cellIndex < this.Cells.Count; ++cellIndex)
            {
                GradientCell gradientCell = this.Cells[cellIndex];
                if (cellIndex == 0)
                {
                    if (gradientCell.DisplayText != null)
                    {
                        builder.AppendFormat("({0},{1})", gradientCell.State, gradientCell.DisplayText);
                    }
                    else
                    {
                        builder.AppendFormat("({0})", gradientCell.State);
                    }
                }
                else
                {
                    builder.AppendFormat("({0})", gradientCell.ToString());
                }

                if (cellIndex != this.Cells.Count - 1)
                {
                    builder.Append(',');
                }
            }
            if (!string.IsNullOrEmpty(this.Units))
            {
                builder.AppendFormat(",{0}", this.Units);
            }
            return builder.ToString();
        }
        
        public override bool Equals(object obj)
        {
            // Delegates to the other object's IEquatable<Gradient>.Equals, passing this as the
            // argument.
            IEquatable<Gradient> other = obj as IEquatable<Gradient>;
            return other != null && other.Equals(this);
        }

        public override int GetHashCode()
        {
            // XORs the cell count, every cell's hash and non-empty units; the qualifier is left
            // out, matching Equals.
            int hashCode = this.cells.Count.GetHashCode();
            foreach (GradientCell cell in this.cells)
            {
                hashCode ^= cell.GetHashCode();
            }

            if (!string.IsNullOrEmpty(this.units))
            {
                hashCode ^= units.GetHashCode();
            }

            return hashCode;
        }
        #endregion

        #region IEquatable<Gradient> Members
        public bool Equals(Gradient other)
        {
            // Equal when the same instance, or when units match ordinally and cells match pairwise
            // in order by the cell type's != operator; the qualifier and cached conversion are
            // ignored.
            bool result = false;
            if (this == other)
            {
                result = true;
            }
            else if (other != null && string.Equals(other.units, this.units) && other.cells.Count == this.cells.Count)
            {
                result = true;
                for (int index = 0; index < this.cells.Count; ++index)
                {
                    if (this.cells[index] != other.cells[index])
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}

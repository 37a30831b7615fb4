/*
 * Shows the result of comparing an instrument's value with a configured range, and records it in
 * the report. The constructor builds the display and sets a placeholder title and notes.
 * FirstDisplay then asks Logic.CompareWithRange for a ComparisonResult and stores it with a
 * derived answer and result text. It replaces the notes with a message from GetDisplayText, sets
 * Result to Option, enables Next and writes the instrument, range and result elements through
 * AddToReporter. The comparisonResult, testResult and answer fields are set only in FirstDisplay,
 * so the helpers and Answer rely on it having run first.
 */
namespace EvroRia.Adr.CompareWithRangeCondition
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Text;
	using System.Windows.Forms;
	using System.Xml;

	using EvroRia.Adr.Properties;
	using EvroRia.Windows.Forms;
	using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
		
	/// <summary>The UI class is responsible for the display of the Statement.</summary>
	/// <remarks>
	/// The UI class inherits from Statement and is required to:
	/// <para>Provide a constructor with matching parameters.</para>
	/// <para>Implement the FirstDisplay method</para>
	/// <para>Set Statement.Result before exiting from FirstDisplay</para>
	/// </remarks>
	internal class UIClass : Base
	{
		/// <summary>
		/// Stays null here, so Dispose skips it unless something assigns it.
		/// </summary>
		private IContainer components = null;
        private FormattedDisplay text;
		/// <summary>
		/// Set by FirstDisplay; any value other than Above or Below is handled as a within-range
		/// case.
		/// </summary>
		private ComparisonResult comparisonResult;
		/// <summary>
		/// Result text for the report: "Within" for every within-range case, otherwise the enum
		/// name.
		/// </summary>
		private string testResult;
		/// <summary>
		/// Value returned by Answer; it is null until FirstDisplay runs.
		/// </summary>
		private string answer;
		
		/// <summary>Clean up any resources being used.</summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.text = new EvroRia.Adr.FormattedDisplay();
            this.SuspendLayout();
            // 
            // text
            // 
            resources.ApplyResources(this.text, "text");
            this.text.Name = "text";
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.text);
            this.Name = "UIClass";
            this.ResumeLayout(false);
        }

		/// <summary>Initializes a new instance of the UIClass class with neither Logic nor Properties.</summary>
		/// <param name="container">The Statement that contains this instance.</param>
		/// <param name="node">The node from the file that contains the serialization data.</param>
		public UIClass(StatementContainer container, XmlNode node)
			: base(container, node)
		{
            // Must run before SetTitle and SetNotes, because it creates the text control they use.
            InitializeComponent();

            text.SetTitle("Compare instrument value with range");
            text.SetNotes("Result of comparison");
		}

		/// <summary>Perform one-time configuration of the UI, or any necessary startup.</summary>
        public override void FirstDisplay()
        {
            base.FirstDisplay();

            comparisonResult = Logic.CompareWithRange();
            if ((comparisonResult != ComparisonResult.Above) && (comparisonResult != ComparisonResult.Below))
            {
                // Within-range values are offset by 2 to form a suffix, so a result whose numeric
                // value is 3 gives "Within-Range1".
                answer = string.Format(CultureInfo.CurrentCulture, "Within-Range{0}", ((int)comparisonResult - 2).ToString(CultureInfo.CurrentCulture));
                testResult = "Within";
            }
            else
            {
                answer = testResult = comparisonResult.ToString();
            }

            // Result is set before Next is enabled, since the class remarks require it to be set
            // before FirstDisplay exits.
            Result = StatementResult.Option;

            text.SetNotes(GetDisplayText());

            Logic.SetNextEnable();

            AddToReporter();
        }

        private void AddToReporter()
        {
            InstrumentData data = Logic.InstrumentData;

            // The instrument element is created from this statement's ReporterNode and the
            // provider's data for the instrument; its Value child is the display value and the
            // unit joined by a space.
            ReporterNode element = Reporter.CreateElementForInstrument("Instrument", this.ReporterNode, (this.DataProvider.GetData(data.Instrument)));
            ReporterNode valueElement = element.AddElement("Value");
            valueElement.AddValue(data.DisplayValue.ToString() + " " + data.Unit);

            ReporterNode rangeElement = this.ReporterNode.AddElement("Range");
            rangeElement.AddValue(GetRangeString());
            // Records testResult, so every within-range variant appears as "Within" here while
            // answer keeps the numbered form.
            this.ReporterNode.AddResultElement(testResult);
            // The WithinRange element is added only for within-range results, as "(low-high)"
            // followed by the unit, or by nothing when the unit is null.
            if ((comparisonResult != ComparisonResult.Above) && (comparisonResult != ComparisonResult.Below))
            {
                ReporterNode withinRangeElement = this.ReporterNode.AddElement("WithinRange");
                string withinRangeValue = string.Format(CultureInfo.CurrentCulture, "({0}-{1}){2}", Properties.LowValue.ToString(CultureInfo.CurrentCulture), Properties.HighValue.ToString(CultureInfo.CurrentCulture), data.Unit ?? string.Empty);
                withinRangeElement.AddValue(withinRangeValue);
            }
        }

        private string GetRangeString()
        {
            StringBuilder rangeString = new StringBuilder();
            rangeString.Append("(");
            // Joins the datapoints with "-" in invariant culture; datapoints 10, 20.5 and 30 with
            // unit "bar" give "(10-20.5-30)bar".
            foreach (double datapoint in Properties.Datapoints)
            {
                rangeString.Append(datapoint.ToString(CultureInfo.InvariantCulture));
                rangeString.Append("-");
            }
            rangeString.Length -= 1; // Removes the trailing "-".
            rangeString.Append(")");

            // A null or empty unit leaves the string ending at the closing parenthesis.
            if (!string.IsNullOrEmpty(Logic.InstrumentData.Unit))
            {
                rangeString.Append(Logic.InstrumentData.Unit);
            }
            return rangeString.ToString();
        }

        private string GetDisplayText()
        {
            InstrumentData instrumentData = Logic.InstrumentData;
            // Each case picks a resource format: Above passes the high bound, Below passes the low
            // bound, and any other result passes both. The unit is passed after the value and
            // again after the bound, the second time with null replaced by an empty string.
            switch (comparisonResult)
            {
                case ComparisonResult.Above:
                    return string.Format(CultureInfo.CurrentCulture,
                        Resources.FormatCompareWithRangeCondition_ValueOfInstrumentXIsAboveTheRangeY,
                        instrumentData.InstrumentName,
                        instrumentData.DisplayValue.ToString(),
                        instrumentData.Unit,
                        Properties.HighValue.ToString(CultureInfo.CurrentCulture),
                        instrumentData.Unit ?? string.Empty);
                case ComparisonResult.Below:
                    return string.Format(CultureInfo.CurrentCulture,
                        Resources.FormatCompareWithRangeCondition_ValueOfInstrumentXIsBelowTheRangeY,
                        instrumentData.InstrumentName,
                        instrumentData.DisplayValue.ToString(),
                        instrumentData.Unit,
                        Properties.LowValue.ToString(CultureInfo.CurrentCulture),
                        instrumentData.Unit ?? string.Empty);
                default:
                    return string.Format(CultureInfo.CurrentCulture,
                        Resources.FormatCompareWithRangeCondition_ValueOfInstrumentXIsWithinTheRangeY,
                        instrumentData.InstrumentName,
                        instrumentData.DisplayValue.ToString(),
                        instrumentData.Unit,
                        Properties.LowValue.ToString(CultureInfo.CurrentCulture),
                        Properties.HighValue.ToString(CultureInfo.CurrentCulture),
                        instrumentData.Unit ?? string.Empty);
            }
        }

		/// <summary>
		/// Returns the answer built by FirstDisplay, such as "Above", "Below" or a numbered
		/// "Within-Range" string.
		/// </summary>
		public override string Answer
		{
			get { return answer; }
		}
	}
}

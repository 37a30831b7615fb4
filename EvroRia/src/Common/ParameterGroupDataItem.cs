using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using SapiLayer1;

namespace EvroRia.Common
{
    /// <summary>
    /// Used to manage displaying and setting the value of a parameter group.
    /// </summary>
    public sealed class ParameterGroupDataItem : DataItem
    {
        private IEnumerable<Parameter> parameters;
        private Parameter firstParameter;
        private CodingParameterGroup codingParameterGroup;
        /// <summary>
        /// Cache of choice lookups keyed by coding string. Entries are added on first request and
        /// are never removed while this item lives.
        /// </summary>
        private Dictionary<string, IEnumerable<IEnumerable<CodingChoice>>> options = new Dictionary<string, IEnumerable<IEnumerable<CodingChoice>>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterGroupDataItem"/> class.
        /// </summary>
        /// <param name="firstParameter">The first parameter.</param>
        /// <param name="qualifier">The qualifier.</param>
        public ParameterGroupDataItem(Parameter firstParameter, Qualifier qualifier)
            : base(qualifier)
        {
            // Deferred query: the filter runs again each time parameters is enumerated, including
            // in Dispose, so unsubscribing walks whatever the channel holds then. Only parameters
            // whose group qualifier equals the qualifier's name are included.
            parameters = firstParameter.Channel.Parameters.Where(p => p.GroupQualifier == qualifier.Name);
            foreach (var param in parameters)
            {
                param.ParameterUpdateEvent += parameter_ParameterUpdateEvent;
            }
            this.firstParameter = firstParameter;
            // Decided once here; the setter is private and nothing else in this class changes it.
            ConfigureByPartNumber = SapiManager.IsParameterizationByPartNumberUI(this.firstParameter.Channel);

            if (ConfigureByPartNumber)
            {
                // Setup the data that doesn't change ever.
                codingParameterGroup = this.firstParameter.Channel.CodingParameterGroups[qualifier.Name];
            }

            // Init runs last so the base sees firstParameter and codingParameterGroup already set.
            Init();
        }

        /// <summary>
        /// Release the unmanaged resources used by an instance of the <see cref="Common.ParameterGroupDataItem"/> and optionally
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to releases
        /// only unmanaged resource</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var param in parameters)
                {
                    param.ParameterUpdateEvent -= parameter_ParameterUpdateEvent;
                }
            }
            base.Dispose(disposing);
        }

        private void parameter_ParameterUpdateEvent(object sender, ResultEventArgs e)
        {
            // Forwards the parameter's own result, so a failed update of any grouped parameter
            // reaches listeners with its exception.
            OnUpdateEvent(e);
        }

        /// <summary>
        /// Gets the data type of this DataItem.
        /// </summary>
        public override Type DataType
        {
            get { return typeof(string); }
        }

        /// <summary>
        /// Gets the underlying units of the DataItem.
        /// </summary>
        public override string RawUnits
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the current matching coding choices.
        /// </summary>
        /// <value>The current matching coding choices.</value>
        public IEnumerable<CodingChoice> CurrentMatchingCodingChoices
        {
            get
            {
                // Null unless part-number configuration is on, a coding group exists and the
                // current coding string is non-empty.
                if (ConfigureByPartNumber && HasPartNumbers)
                {

                    var coding = firstParameter.GroupCodingString;
                    if (!string.IsNullOrEmpty(coding))
                    {
                        return GetChoicesForCoding(coding);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Requires codingParameterGroup to be set; callers guard with HasPartNumbers. Only the
        /// first matching choice set is returned, or null when the group gives none for this
        /// coding. A repeated coding string reuses the cached result.
        /// </summary>
        private IEnumerable<CodingChoice> GetChoicesForCoding(string value)
        {
            if (!options.ContainsKey(value))
            {
                options[value] = codingParameterGroup.GetChoicesForCoding(value);
            }

            return options[value].FirstOrDefault();
        }

        /// <summary>
        /// Gets the original matching coding choices.
        /// </summary>
        /// <value>The original matching coding choices.</value>
        public IEnumerable<CodingChoice> OriginalMatchingCodingChoices
        {
            get
            {
                if (ConfigureByPartNumber && HasPartNumbers)
                {
                    var coding = firstParameter.OriginalGroupCodingString;
                    if (!string.IsNullOrEmpty(coding))
                    {
                        return GetChoicesForCoding(coding);
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// Gets or sets the value of the DataItem.
        /// </summary>
        /// <value>The value of the DataItem as a raw value.</value>
        public override object RawValue
        {
            get
            {
                return firstParameter.GroupCodingString;
            }
            set
            {
                // A non-string value is written as null, since the as cast yields null.
                firstParameter.GroupCodingString = value as string;
            }
        }

        /// <summary>
        /// Gets the group name.
        /// </summary>
        public string GroupName
        {
            get { return firstParameter.GroupName; }
        }

        /// <summary>
        /// Gets the channel this DataItem is associated with.
        /// </summary>
        public override Channel Channel
        {
            get { return firstParameter.Channel; }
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
        /// <c>true</c> if there are no valid coding choices; otherwise, <c>false</c>.
        /// </value>
        public override bool IsReadOnly
        {
            get
            {
                // Read-only both when there is no coding group and when no choice fits the group
                // length.
                return this.CodingChoices == null || this.CodingChoices.Count == 0;
            }
        }

        /// <summary>
        /// Gets the minimum write value (persist value) permission for
        /// this particular memory... This property also refers to the
        /// access level of parameters in the on-line tool.
        /// <returns><see cref="int"/></returns>
        /// </summary>
        public int WriteAccessLevel
        {
            get
            {
                // Uses the highest access level among all group choices, not only those in
                // CodingChoices. Requires HasPartNumbers, and Max throws InvalidOperationException
                // when the group has no choices.
                return codingParameterGroup.Choices.Max(x => x.AccessLevel);
            }

        }

        /// <summary>
        /// Gets the minimum read value permission for
        /// this particular memory... This property also refers to the
        /// access level of parameters in the on-line tool.
        /// <returns><see cref="int"/></returns>
        /// </summary>
        public int ReadAccessLevel
        {
            get
            {
                // Same computation as WriteAccessLevel.
                return codingParameterGroup.Choices.Max(x => x.AccessLevel);
            }
        }

        /// <summary>
        /// Gets the name of this parameter DataItem in a clear, understandable format.
        /// </summary>
        /// <value>The name of this DataItem.</value>
        public override string Name
        {
            get { return firstParameter.GroupName; }
        }

        /// <summary>
        /// Gets the shortened name of this parameter DataItem in a clear, understandable format.
        /// </summary>
        /// <value>The shortened name of this DataItem.</value>
        public override string ShortName
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets the description of this parameter DataItem.
        /// </summary>
        /// <value>The description of this DataItem.</value>
        public override string Description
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

        /// <summary>
        /// Gets the list of value choices for this DataItem.
        /// </summary>
        /// <value><code>null</code></value>
        public override ChoiceCollection Choices
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the length of the value of this parameter group.
        /// </summary>
        /// <value>The length of the group.</value>
        private byte GroupLength
        {
            // Byte length of the read service's first output value; the byte cast keeps only the
            // low 8 bits of a length above 255.
            get { return (byte)firstParameter.ReadService.OutputValues[0].ByteLength.Value; }
        }

        /// <summary>
        /// Gets a list of all currently valid coding choices.
        /// </summary>
        /// <value>The current coding choices, or null if there are none.</value>
        public IList<CodingChoice> CodingChoices
        {
            get
            {
                if (codingParameterGroup != null)
                {
                    // Keeps choices whose raw value has two characters per group byte: a 4-byte
                    // group keeps only choices with an 8-character RawValue. Null RawValue entries
                    // are dropped.
                    return codingParameterGroup.Choices.Where(c => c.RawValue != null && c.RawValue.Length == GroupLength * 2).ToList();
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has part numbers/global coding values.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has part numbers; otherwise, <c>false</c>.
        /// </value>
        public bool HasPartNumbers
        {
            get { return codingParameterGroup != null; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance allows Part Numbers.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is part number configured; otherwise, <c>false</c>.
        /// </value>
        public bool ConfigureByPartNumber { get; private set; }

        /// <summary>
        /// Gets the value as coding choice.
        /// </summary>
        /// <value>The value as coding choice.</value>
        public CodingChoice ValueAsCodingChoice
        {
            get
            {
                // The empty-string check repeats the one in CurrentMatchingCodingChoices, so an
                // empty coding also gives null here.
                if (ConfigureByPartNumber && !string.IsNullOrEmpty(firstParameter.GroupCodingString) && HasPartNumbers)
                {
                    IEnumerable<CodingChoice> tmp = CurrentMatchingCodingChoices;
                    if (tmp != null)
                    {
                        // Among the matching choices, the one with no Parameter stands for the
                        // whole group; null if there is none.
                        return tmp.Where(c => c.Parameter == null).FirstOrDefault();
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the original value expressed as a coding choice.
        /// </summary>
        /// <value>The value as a coding choice.</value>
        public CodingChoice OriginalValueAsCodingChoice
        {
            get
            {
                if (ConfigureByPartNumber && !string.IsNullOrEmpty(firstParameter.OriginalGroupCodingString) && HasPartNumbers)
                {
                    IEnumerable<CodingChoice> tmp = OriginalMatchingCodingChoices;
                    if (tmp != null)
                    {
                        // Same selection as ValueAsCodingChoice, applied to the original coding
                        // string.
                        return tmp.Where(c => c.Parameter == null).FirstOrDefault();
                    }
                }

                return null;
            }
        }
    }
}

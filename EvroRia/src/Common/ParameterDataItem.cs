using System;
using System.Linq;
using System.Collections.Generic;
using SapiLayer1;

namespace EvroRia.Common
{
    /// <summary>
    /// Represents a parameter data item.
    /// </summary>
    public sealed class ParameterDataItem : DataItem
    {
        /// <summary>
        /// codingParameterGroup and codingParameter stay null unless part-number configuration
        /// applies and the lookups find a match.
        /// </summary>
        private Parameter parameter;
        private CodingParameter codingParameter;
        private CodingParameterGroup codingParameterGroup;
        private ParameterGroupDataItem parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterDataItem"/> class.
        /// </summary>
        /// <param name="parameter">a <see cref="Parameter"/>.</param>
        /// <param name="qualifier">A <see cref="Qualifier"/>.</param>
        public ParameterDataItem(Parameter parameter, Qualifier qualifier)
            : base(qualifier)
        {
            this.parameter = parameter;
            // This subscription keeps the item reachable from the parameter until Dispose(true)
            // removes it.
            this.parameter.ParameterUpdateEvent += OnParameterUpdateEvent;
            // This is decided once, at construction. Later changes on the channel are not picked
            // up.
            ConfigureByPartNumber = SapiManager.IsParameterizationByPartNumberUI(this.parameter.Channel);

            if (ConfigureByPartNumber)
            {
                // The coding parameter is searched by the parameter's name only after a group with
                // the same group qualifier was found.
                this.codingParameterGroup =
                    this.parameter.Channel.CodingParameterGroups[this.parameter.GroupQualifier];
                if (this.codingParameterGroup != null)
                {
                    this.codingParameter = this.codingParameterGroup.Parameters[this.parameter.Name];
                }
            }

            // Init runs last, so the parameter and the coding lookups are already in place.
            Init();
        }

        #region DataItem Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handler is detached only on explicit disposal. The finalizer path leaves the
                // parameter alone.
                this.parameter.ParameterUpdateEvent -= OnParameterUpdateEvent;
            }

            base.Dispose(disposing);
        }

        private void OnParameterUpdateEvent(object sender, ResultEventArgs e)
        {
            OnUpdateEvent(e);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the parameter's original or default value.
        /// </summary>
        public object OriginalValue
        {
            get
            {
                if (this.parameter != null)
                {
                    return this.parameter.OriginalValue;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the parameter's last persisted value.
        /// </summary>
        public object LastPersistedValue
        {
            get
            {
                if (this.parameter != null)
                {
                    return this.parameter.LastPersistedValue;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the data type of the parameter.
        /// </summary>
        public override Type DataType
        {
            get { return this.parameter.Type; }
        }

        /// <summary>
        /// Gets the parameter's units.
        /// </summary>
        public override string RawUnits
        {
            get { return this.parameter.Units; }
        }

        /// <summary>
        /// Gets or sets the parameter's value.
        /// </summary>
        public override object RawValue
        {
            get
            {
                return this.parameter.Value;
            }

            set
            {
                this.parameter.Value = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Parameter"/>'s <see cref="Channel"/>.
        /// </summary>
        public override Channel Channel
        {
            get { return this.parameter.Channel; }
        }

        #region Range Values

        /// <summary>
        /// Gets the parameter's maximum value.
        /// </summary>
        public override object Max
        {
            get { return this.parameter.Max; }
        }

        /// <summary>
        /// Gets the parameter's minimum value.
        /// </summary>
        public override object Min
        {
            get { return this.parameter.Min; }
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether the parameter is read-only.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                // The item is read-only if the parameter is read-only, if the variant is a base
                // variant, or if part-number configuration applies but no coding parameter was
                // found. An empty, non-null CodingChoices does not make it read-only.
                return this.parameter.ReadOnly ||
                    (ConfigureByPartNumber && CodingChoices == null) ||
                    Channel.DiagnosisVariant.IsBase;
            }
        }

        /// <summary>
        /// Gets the parameter's write access level.
        /// </summary>
        public int WriteAccessLevel
        {
            get { return this.parameter.WriteAccess; }
        }

        /// <summary>
        /// Gets the parameter's read access level.
        /// </summary>
        public int ReadAccessLevel
        {
            get { return this.parameter.ReadAccess; }
        }

        #region Parameter Detail Properties

        /// <summary>
        /// Gets the parameter's name.
        /// </summary>
        public override string Name
        {
            get { return this.parameter.Name; }
        }

        /// <summary>
        /// Gets the parameter's short name.
        /// </summary>
        public override string ShortName
        {
            get { return this.parameter.ShortName; }
        }

        /// <summary>
        /// Gets the parameter's description.
        /// </summary>
        public override string Description
        {
            get { return this.parameter.Description; }
        }

        /// <summary>
        /// Gets the parameter's precision.
        /// </summary>
        protected override object RawPrecision
        {
            get { return this.parameter.Precision; }
        }

        /// <summary>
        /// Gets the <see cref="ChoiceCollection"/> associated with the parameter.
        /// </summary>
        public override ChoiceCollection Choices
        {
            get { return this.parameter.Choices; }
        }

        #endregion

        #region Configuration Part Number Methods

        private bool IsValidChoice(CodingChoice choice)
        {
            // A coding choice is usable only if it has a raw value. For Choice-typed parameters,
            // that raw value must also match one of the parameter's own choices.
            return choice.RawValue != null && (this.parameter.Type != typeof(Choice) ||
                    this.parameter.Choices[choice.RawValue] != null);
        }
        /// <summary>
        /// Gets a list of <see cref="CodingChoice"/> objects.
        /// </summary>
        public IList<CodingChoice> CodingChoices
        {
            get
            {
                // A new filtered list is built on every get. Null means no coding parameter, which
                // is distinct from an empty list where every choice was filtered out.
                if (this.codingParameter != null)
                {
                    return
                        this.codingParameter.Choices.Where(c => IsValidChoice(c)).ToList();
                }

                return null;
            }
        }

        public bool HasPartNumbers
        {
            get
            {
                // A group found without a matching parameter still counts as having part numbers.
                return this.codingParameter != null || 
                    this.codingParameterGroup != null;
            }
        }

        /// <summary>
        /// Gets a value to indicate if the parameter value is configured by part number. 
        /// </summary>
        public bool ConfigureByPartNumber { get; private set; }

        /// <summary>
        /// Until this is called, ValueAsCodingChoice always returns null.
        /// </summary>
        public void SetParentItem(ParameterGroupDataItem parent)
        {
            this.parent = parent;
        }


        /// <summary>
        /// Gets the current value of the <see cref="Parameter"/> if 
        /// relates to a <see cref="CodingParameter"/>.
        /// </summary>
        public CodingChoice ValueAsCodingChoice
        {
            get
            {
                if (this.parameter.Value != null && parent != null &&
                    ConfigureByPartNumber && HasPartNumbers)
                {
                    IEnumerable<CodingChoice> currentChoices =
                        parent.CurrentMatchingCodingChoices;

                    if (currentChoices != null)
                    {
                        // A choice tied to this coding parameter takes precedence. Otherwise the
                        // first choice with no parameter is returned, or null.
                        if (this.codingParameter != null)
                        {
                            CodingChoice choice = currentChoices.Where(c =>
                                c.Parameter == this.codingParameter).FirstOrDefault();

                            if (choice != null)
                            {
                                return choice;
                            }
                        }

                        return currentChoices.Where(c =>
                                c.Parameter == null).FirstOrDefault();
                    }
                }

                return null;
            }

        }
        #endregion

        #endregion
    }
}

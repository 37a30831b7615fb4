/*
 * Builds a synthetic instrument that merges four ECU readings, labelled support, ready, enabled
 * and completed, into one readiness text and state. Create finds the four EcuInfo items and
 * returns null unless all four are present; each instance listens to all four and re-raises their
 * updates. On every read, CompoundValue maps each input's displayed value back to its raw choice
 * value and converts it to a boolean. It then packs the four booleans into a number from 0 to 15.
 * That number indexes two parallel 16-entry tables: display strings for Value and ValueState
 * entries for ValueState.
 */
namespace EvroRia.Extensions.FakeInstruments
{
    #region using...

    using System;
    using System.Globalization;

    using EvroRia.Extensions.Properties;
    using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;

    using SapiLayer1;

    #endregion using...

    public sealed class ReadinessFakeInstrument : FakeInstrument
    {
        #region constructors

        public static ReadinessFakeInstrument Create(string name, string qualifier, Common.Qualifier supportQualifier,
                                            Common.Qualifier readyQualifier, Common.Qualifier enabledQualifier,
                                            Common.Qualifier completedQualifier, ChannelBaseCollection channels)
        {
            EcuInfo support = GetEcuInfo(supportQualifier, channels);
            EcuInfo ready = GetEcuInfo(readyQualifier, channels);
            EcuInfo enabled = GetEcuInfo(enabledQualifier, channels);
            EcuInfo completed = GetEcuInfo(completedQualifier, channels);

            if (support != null && ready != null && enabled != null && completed != null)
            {
                return new ReadinessFakeInstrument(name, qualifier, support, ready, enabled, completed);
            }

            return null;
        }

        private ReadinessFakeInstrument(string name, string qualifier, EcuInfo supportInstrument,
                                        EcuInfo readyInstrument, EcuInfo enabledInstrument, EcuInfo completedInstrument)
            : base(qualifier)
        {
            this.name = name;
            this.supportInstrument	= supportInstrument;
            this.readyInstrument	= readyInstrument;
            this.enabledInstrument	= enabledInstrument;
            this.completedInstrument = completedInstrument;

            // Any of the four inputs changing triggers an update, because the combined result
            // depends on all of them.
            this.supportInstrument.EcuInfoUpdateEvent	+= OnEcuInfoUpdateEvent;
            this.readyInstrument.EcuInfoUpdateEvent	+= OnEcuInfoUpdateEvent;
            this.enabledInstrument.EcuInfoUpdateEvent	+= OnEcuInfoUpdateEvent;
            this.completedInstrument.EcuInfoUpdateEvent += OnEcuInfoUpdateEvent;
        }
        #endregion constructors

        #region event handlers

        private void OnEcuInfoUpdateEvent(object sender, ResultEventArgs e)
        {
            OnUpdate(e);
        }

        #endregion

        #region properties

        public override SapiLayer1.Channel Channel
        {
            get
            {
                return supportInstrument.Channel;
            }
        }

        public override string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Turns an ECU item's displayed value back into its raw value, using the choice list of
        /// the first output value of the item's first service. It returns null when there is no
        /// service, no choice list or no choice with that name, and CompoundValue treats that as an
        /// unknown reading.
        /// </summary>
        private static object LookupRawValue(EcuInfo ecuInfo, string value)
        {
            if (ecuInfo.Services.Count > 0 && ecuInfo.Services[0] != null && ecuInfo.Services[0].OutputValues[0].Choices != null)
            {
                Choice choice = ecuInfo.Services[0].OutputValues[0].Choices[value];

                if (choice != null)
                {
                    return choice.RawValue;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Packs the four flags into a 4-bit index: supported adds 8, not ready adds 4, enabled
        /// adds 2 and not completed adds 1. It returns -1 if any raw value is unknown. The raw
        /// values must be ones that Convert.ToBoolean accepts.
        /// </summary>
        private int CompoundValue
        {
            get
            {
                object supported = LookupRawValue(supportInstrument, supportInstrument.Value);
                object ready = LookupRawValue(readyInstrument, readyInstrument.Value);
                object enabled = LookupRawValue(enabledInstrument, enabledInstrument.Value);
                object completed = LookupRawValue(completedInstrument, completedInstrument.Value);

                if (supported != null && enabled != null && completed != null && ready != null)
                {
                    // Example: if supported, ready, enabled and completed are all true, the index
                    // is 8 + 0 + 2 + 0 = 10. If all four are false, it is 0 + 4 + 0 + 1 = 5.
                    return ((Convert.ToBoolean(supported, CultureInfo.InvariantCulture) ? 8 : 0) +
                            (Convert.ToBoolean(ready, CultureInfo.InvariantCulture) ? 0 : 4) +
                            (Convert.ToBoolean(enabled, CultureInfo.InvariantCulture) ? 2 : 0) +
                            (Convert.ToBoolean(completed, CultureInfo.InvariantCulture) ? 0 : 1));
                }

                return -1;
            }
        }

        public override object Value
        {
            get
            {
                int cv = CompoundValue;

                // For -1, Value falls back to null, and the range check also stops an index past
                // the end of the table.
                if (cv >= 0 && cv < DisplayText.Length)
                {
                    return DisplayText[cv];
                }

                return null;
            }
        }

        public override ValueState ValueState
        {
            get
            {
                int cv = CompoundValue;

                if (cv >= 0 && cv < State.Length)
                {
                    return State[cv];
                }

                // An unknown reading gives Default here, not any of the readiness states.
                return ValueState.Default;
            }
        }

        public override Type DataType
        {
            get
            {
                return typeof(string);
            }
        }

        public override object Minimum
        {
            get
            {
                return null;
            }
        }

        public override object Maximum
        {
            get
            {
                return null;
            }
        }

        public override object Precision
        {
            get
            {
                return null;
            }
        }

        public override string Units
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Indexed directly by CompoundValue, so the entry order must follow the bit layout and
        /// stay in step with State. Indices 0 to 7 are the combinations with the support bit clear,
        /// and the Implausible entries fill those and indices 9 and 13.
        /// </summary>
        static string[] DisplayText = new string[]
        {
            Resources.ReadinessValue_NotSupported,
            Resources.ReadinessValue_Implausible1,
            Resources.ReadinessValue_Implausible2,
            Resources.ReadinessValue_Implausible3,
            Resources.ReadinessValue_Implausible4,
            Resources.ReadinessValue_Implausible5,
            Resources.ReadinessValue_Implausible6,
            Resources.ReadinessValue_Implausible7,
            Resources.ReadinessValue_NotReadyDisabledThisCycle,
            Resources.ReadinessValue_Implausible9,
            Resources.ReadinessValue_NotReadyEnabledThisCycle,
            Resources.ReadinessValue_NotReadyCompletedThisCycle,
            Resources.ReadinessValue_ReadyDisabledThisCycle,
            Resources.ReadinessValue_Implausible13,
            Resources.ReadinessValue_ReadyEnabledThisCycle,
            Resources.ReadinessValue_ReadyCompletedThisCycle
        };

        /// <summary>
        /// Parallel to DisplayText: the same index gives the state for the same combination, so
        /// index 10 pairs NotReadyEnabledThisCycle with NotReadyEnabled, and every entry with the 8
        /// bit clear is NotSupported.
        /// </summary>
        static ValueState[] State = new ValueState[]
        {
            ValueState.NotSupported,
            ValueState.NotSupported,
            ValueState.NotSupported,
            ValueState.NotSupported,
            ValueState.NotSupported,
            ValueState.NotSupported,
            ValueState.NotSupported,
            ValueState.NotSupported,
            ValueState.NotReadyNotEnabled,
            ValueState.NotSupported,
            ValueState.NotReadyEnabled,
            ValueState.NotReadyCompleted,
            ValueState.ReadyNotEnabled,
            ValueState.NotSupported,
            ValueState.ReadyEnabled,
            ValueState.ReadyCompleted
        };
        #endregion properties

        #region fields

        EcuInfo supportInstrument;
        EcuInfo readyInstrument;
        EcuInfo enabledInstrument;
        EcuInfo completedInstrument;
        readonly string name;

        #endregion fields
    }
}

using System;

namespace EvroRia.Common
{
    /// <summary>
    /// Selects how the faults on a ResultGroup's channel decide whether a condition holds. The
    /// Specified values test against a given set of faults; the others test for none or any.
    /// Members take implicit values 0 to 8 in declaration order, so inserting or reordering one
    /// shifts every later value wherever it is stored or compared as a number.
    /// </summary>
    public enum FaultConditionType
    {
        /// <summary>
        /// No condition has been set.
        /// </summary>
        None,
        /// <summary>
        /// When there are no faults reported on the ResultGroup's channel.
        /// </summary>
        WhenNoFaultsArePresent,
        /// <summary>
        /// When any faults are reported on the ResultGroup's channel.
        /// </summary>
        WhenAnyFaultsArePresent,
        /// <summary>
        /// When any of a specified set of faults are reported on the ResultGroup's channel.
        /// </summary>
        WhenAnySpecifiedFaultsArePresent,
        /// <summary>
        /// When all of a specified set of faults are reported on the ResultGroup's channel.
        /// </summary>
        WhenAllSpecifiedFaultsAreAPresent,
        /// <summary>
        /// When there are no actionable faults reported on the ResultGroup's channel.
        /// </summary>
        WhenNoFaultsAreActionable,
        /// <summary>
        /// When any actionable faults are reported on the ResultGroup's channel.
        /// </summary>
        WhenAnyFaultsAreActionable,
        /// <summary>
        /// When any of a specified set of actionable faults are reported on the ResultGroup's channel.
        /// </summary>
        WhenAnySpecifiedFaultsAreActionable,
        /// <summary>
        /// When all of a specified set of actionable faults are reported on the ResultGroup's channel.
        /// </summary>
        WhenAllSpecifiedFaultsAreActionable
    }

    /// <summary>
    /// Indicates whether a Sapi layer supports a given function.
    /// </summary>
    public enum FeatureSupport
    {
        /// <summary>
        /// The function is supported.
        /// </summary>
        Supported,
        /// <summary>
        /// The function is not supported.
        /// </summary>
        NotSupported,
        /// <summary>
        /// It cannot be determined whether the function is supported.
        /// </summary>
        Undetermined
    }

    /// <summary>
    /// Defines where the EDC keys are provided from.
    /// </summary>
    public enum KeySource
    {
        /// <summary>
        /// EDC keys are provided from an unknown source.
        /// </summary>
        Unknown,
        /// <summary>
        /// EDC keys are provided natively by EvroRia SAE J1939 key management routine.
        /// </summary>
        EvroRia,
        /// <summary>
        /// EDC keys are provided by Microsoft EDC key management DLL that interfaces with the device driver.
        /// </summary>
        Microsoft
    }

    /// <summary>
    /// Choice of action for a large summary file. None is 0, the value an unassigned field of this
    /// type holds, so no action is the default unless another value is set.
    /// </summary>
    public enum LargeSummaryFileOption
    {
        None,
        /// <summary>
        /// Rename is 1 and Delete is 2; any saved numeric value depends on this order.
        /// </summary>
        Rename,
        Delete
    }

    /// <summary>
    /// Selects listing by Unit or by Message. Unit is 0, so a default-initialised field of this
    /// type selects it.
    /// </summary>
    public enum ListByType
    {
        Unit,
        /// <summary>
        /// Message is 1; adding a member before it would change that number.
        /// </summary>
        Message
    }

    /// <summary>
    /// Specifies the matching rule used by instruments to determine when a faulted value will be returned when evaluating a fault code.
    /// </summary>
    public enum MatchMode
    {
        /// <summary>
        /// (value of queried fault code is equal to the fault code specified in the value definition)
        /// </summary>
        Exact,
        /// <summary>
        /// (value of queried fault code begins with the fault code specified in the value definition)
        /// </summary>
        StartsWith,
        /// <summary>
        /// (value of queried fault code contains the fault code specified in the value definition)
        /// </summary>
        Contains
    }

    /// <summary>
    /// Used to specify which qualifiers to load from an Extension.
    /// </summary>
    [Flags]
    public enum QualifierTypes
    {
        /// <summary>
        /// No qualifier types.
        /// </summary>
        None = 0,
        /// <summary>
        /// Instrument qualifiers.
        /// </summary>
        Instrument = 1,
        /// <summary>
        /// Service Routine qualifiers.
        /// </summary>
        ServiceRoutine = 2,
        /// <summary>
        /// Parameter qualifiers.
        /// </summary>
        Parameter = 4,
        /// <summary>
        /// ECU Information qualifiers.
        /// </summary>
        EcuInformation = 8,
        /// <summary>
        /// Fake Instrument qualifiers.
        /// </summary>
        FakeInstrument = 16,
        /// <summary>
        /// Fault Code qualifiers.
        /// </summary>
        FaultCode = 32,
        /// <summary>
        /// Service Routine Output qualifiers.
        /// </summary>
        ServiceRoutineOutput = 64,
        /// <summary>
        /// Parameter group qualifiers.
        /// </summary>
        ParameterGroup = 128,
    }

    /// <summary>
    /// May be used by an Instrument to declare whether a setting is set or not, and whether a setting was not set previously.
    /// </summary>
    public enum TriState
    {
        /// <summary>
        /// The setting is not set.
        /// </summary>
        NotSet = 0,
        /// <summary>
        /// The setting is set.
        /// </summary>
        Set = 1,
        /// <summary>
        /// The setting was previously set.
        /// </summary>
        PreviouslySet = 2
    }

    /// <summary>
    /// May be used by an Instrument to determine whether it should collect data from the ECU.
    /// </summary>
    /// <remarks>
    /// For an example of where this is necessary, see the information regarding implementing a stopping condition on the Instrument's Sapi interface.
    /// </remarks>
    public enum Validity
    {
        /// <summary>
        /// The validity of the data is unknown.  More information is necessary to determine the validity.
        /// </summary>
        Undefined,
        /// <summary>
        /// The data is valid.
        /// </summary>
        Valid,
        /// <summary>
        /// The data is invalid.
        /// </summary>
        Invalid
    }
}

/*
 * These are the contracts statement controls use to reach the running troubleshooting session,
 * plus shared enums and a table of report tag names. IExecutiveProvider supplies the executive,
 * parser, equipment, language and snapshot and stage controls. IExecutive exposes the current
 * data, connection needs, reporting, data access and the connection manager. IConnectionManager,
 * implemented by ConnectionManager, reports ignition status and the active channels.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics;
using System.ComponentModel;
using System.Globalization;
using EvroRia.Adr.StartEngineStep;
using System.Drawing.Design;
using EvroRia.Windows.Forms;

namespace EvroRia.Adr
{
    /// <summary>
    /// An AutoResetEvent releases one waiting thread per Set and then resets itself, so each Set
    /// lets exactly one wait continue.
    /// </summary>
    interface ISynchronizedWait
    {
        AutoResetEvent Continue
        {
            get;
        }
    }

    /// <summary>
    /// ConnectionManager reports On only while its ignition item is in the Ok value state.
    /// </summary>
    public enum IgnitionStatus
    {
        On,
        Off
    }

    public interface IConnectionManager
    {
        /// <summary>
        /// ConnectionManager raises this after every channel refresh and every ignition state
        /// change, carrying the status at that moment.
        /// </summary>
        event EventHandler<IgnitionStatusEventArgs> ConnectionChanged;
        IgnitionStatus IgnitionStatus { get; }
        /// <summary>
        /// In ConnectionManager these are the live channels when online, and all log-file channels
        /// otherwise.
        /// </summary>
        SapiLayer1.ChannelBaseCollection ActiveChannels { get; }
    }

    public interface IExecutive
    {
        TroubleshootingData CurrentTroubleshootingData { get; }
        void RequireConnection(NeedConnection until);
        void CanDisconnect(NeedConnection because);
        bool DesignerMode { get; }
        Reporter Reporter { get; }
        bool EngineRunningHigh { get; set; }
        /// <summary>
        /// ISynchronizeInvoke is the standard interface for marshaling calls onto the thread that
        /// owns the given object.
        /// </summary>
        void AutoConnect(ISynchronizeInvoke syncObject);
        IConnectionManager Connections { get; }
        DataProvider DataProvider { get; }
    }

    public interface IExecutiveProvider
    {
        IExecutive Executive { get; }
        Parser Parser { get; }
        /// <summary>
        /// Description.UIClass matches this against the Type attribute of Equipment elements.
        /// </summary>
        string Equipment { get; }
        /// <summary>
        /// Description.UIClass uses this as the key of its per-language document cache.
        /// </summary>
        CultureInfo Language { get; }
        /// <summary>
        /// The invoker and the instrument list are passed with the start request.
        /// </summary>
        void StartSnapshot(object invoker, ICollection<InstrumentData> instruments);
        void StopSnapshot();
        void WhenNext();
        void StopTroubleshooting(string message);
        bool IsCurrentStageLast { get; }
        bool IsSnapshotBeingRecorded { get; }

    }

    /// <summary>
    /// This class only scopes the WaitType enum.
    /// </summary>
    static class WaitProperties
    {
        public enum WaitType
        {
            Until,
            While
        }
    }

    /// <summary>
    /// String constants, one per tag, used as element or attribute names and as text values.
    /// </summary>
    static class ReportTags
    {
        public const string DrumrollFile = "DrumrollFile";
        public const string AdfName = "AdfName";
        public const string Description = "Description";
        public const string AdfVersion = "AdfVersion";
        public const string Date = "Date";
        public const string ToolVersion = "ToolVersion";
        public const string Author = "Author";
        public const string Identifier = "Identifier";
        public const string Guid = "Guid";
        public const string StartTime = "StartTime";
        public const string EndTime = "EndTime";
        public const string NextEnabled = "NextEnabled";
        public const string Text = "Text";
        public const string Result = "Result";
        public const string YesNoEnabled = "YesNoEnabled";
        public const string Match = "Match";
        public const string TestCodes = "TestCodes";
        public const string ActiveCodes = "ActiveCodes";
        public const string ClearedCodes = "ClearedCodes";
        public const string Code = "Code";
        /// <summary>
        /// Spelling and case are part of each value. XML names are case-sensitive, so ecu and
        /// EcuName are distinct tags.
        /// </summary>
        public const string fmi = "fmi";
        public const string spn = "spn";
        public const string ConditionText = "ConditionText";
        public const string Input = "Input";
        public const string Instruments = "Instruments";
        public const string Instrument = "Instrument";
        public const string Parameters = "Parameters";
        public const string Parameter = "Parameter";
        public const string ecu = "ecu";
        public const string qualifier = "qualifier";
        public const string name = "name";
        public const string id = "id";
        public const string Value = "Value";
        public const string Time = "Time";
        public const string pulse = "pulse";
        public const string FirstValue = "FirstValue";
        public const string SecondValue = "SecondValue";
        public const string ThirdValue = "ThirdValue";
        public const string target = "target";
        public const string speed = "speed";
        public const string time = "time";
        public const string Status = "Status";
        public const string Complete = "Complete";
        public const string InstrumentRef = "InstrumentRef";
        public const string Tolerance = "Tolerance";
        public const string MaxValue = "MaxValue";
        public const string MinValue = "MinValue";
        /// <summary>
        /// Yes and ResponseYes, like No and ResponseNo, hold the same string under two names.
        /// Editing one constant leaves the other unchanged.
        /// </summary>
        public const string Yes = "Yes";
        public const string No = "No";
        public const string Cancelled = "Cancelled";
        public const string hidden = "hidden";
        public const string EngineSerialNumber = "EngineSerialNumber";
        public const string SoftwareVersionNumber = "SoftwareVersionNumber";
        public const string RoutineName = "RoutineName";
        public const string InputLabel = "InputLabel";
        public const string UserInput = "UserInput";
        public const string PanelName = "PanelName";
        public const string Channels = "Channels";
        public const string Channel = "Channel";
        public const string EcuName = "EcuName";
        public const string EcuVariant = "EcuVariant";
        public const string EcuInfos = "EcuInfos";
        public const string EcuInfo = "EcuInfo";
        public const string Qualifier = "Qualifier";
        public const string FaultCodes = "FaultCodes";
        public const string Output = "Output";
        public const string Range = "Range";
        public const string WithinRange = "WithinRange";
        public const string FaultCode = "FaultCode";
        public const string MIL = "MIL";
        public const string Stored = "Stored";
        public const string Active = "Active";
        public const string EnvironmentDatas = "EnvironmentDatas";
        public const string EnvironmentData = "EnvironmentData";
        public const string Name = "Name";
        public const string Units = "Units";
        public const string CBFVersions = "CBFVersions";
        public const string CBF = "CBF";
        public const string version = "version";
        public const string Comment = "Comment";
        public const string MemberInformation = "MemberInformation";
        public const string Address = "Address";
        public const string Phone = "Phone";
        public const string Street = "Street";
        public const string City = "City";
        public const string State = "State";
        public const string Zip = "Zip";
        public const string OrderNumber = "OrderNumber";
        public const string EngineHours = "EngineHours";
        public const string StandardRepairTime = "StandardRepairTime";
        public const string ManualRepairTime = "ManualRepairTime";
        public const string AutomaticRepairTime = "AutomaticRepairTime";
        public const string AdditionalRepairTimeRequested = "AdditionalRepairTimeRequested";
        public const string AdditionalRepairTimeReason = "AdditionalRepairTimeReason";
        public const string DiagnosticLedToCorrectRepair = "DiagnosticLedToCorrectRepair";
        public const string ResponseYes = "Yes";
        public const string ResponseNo = "No";
        /// <summary>
        /// This value contains a space, so it is not a valid XML name. It can only appear as text
        /// or an attribute value.
        /// </summary>
        public const string ResponseNoResponse = "No response";
        public const string Br = "br";
    }
}

// Stand-in for the result, error and event-handler types of the outside diagnostics library SapiLayer1:
// ResultEventArgs, CaesarException, the library's delegates and its communications-state event arguments.
using System;

namespace SapiLayer1
{
    /// <summary>Outcome of an operation: it succeeded when it carries no exception. Unsealed: the program derives from it.</summary>
    public class ResultEventArgs : EventArgs
    {
        public ResultEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool Succeeded
        {
            get { return Exception == null; }
        }
    }

    /// <summary>An error reported by the diagnostics runtime or by an ECU (then with its negative response code).</summary>
    [Serializable]
    public class CaesarException : Exception
    {
        // Error numbers the stand-in reports. 6058 and 6126 are the ones the program treats as "out of range".
        internal const int NotOnline = 6001;
        internal const int NoResponse = 6002;
        internal const int NegativeResponse = 6003;
        internal const int ValueOutOfRange = 6058;
        internal const int InputOutOfRange = 6126;
        internal const int UnknownItem = 6200;
        internal const int ReadOnly = 6201;

        // Negative response codes of the diagnostic protocol that the simulation answers with.
        internal const byte RequestOutOfRange = 0x31;
        internal const byte ConditionsNotCorrect = 0x22;
        internal const byte InvalidKey = 0x35;

        // The answer the program takes for "too many attempts" (the protocol's requestSequenceError).
        internal const byte TooManyAttempts = 0x24;

        internal CaesarException(int errorNumber, string message)
            : this(errorNumber, 0, message)
        {
        }

        internal CaesarException(int errorNumber, byte negativeResponseCode, string message)
            : base(message)
        {
            ErrorNumber = errorNumber;
            NegativeResponseCode = negativeResponseCode;
        }

        protected CaesarException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public int ErrorNumber { get; private set; }

        public byte NegativeResponseCode { get; private set; }
    }

    public class CommunicationsStateEventArgs : EventArgs
    {
    }

    public class CommunicationsStateValueEventArgs : EventArgs
    {
        internal CommunicationsStateValueEventArgs(CommunicationsStateValue value)
        {
            CommunicationsStateValue = value;
        }

        public CommunicationsStateValue CommunicationsStateValue { get; private set; }
    }

    public delegate void ConnectCompleteEventHandler(object sender, ResultEventArgs e);
    public delegate void DisconnectCompleteEventHandler(object sender, EventArgs e);
    public delegate void InitCompleteEventHandler(object sender, EventArgs e);
    public delegate void ServiceCompleteEventHandler(object sender, ResultEventArgs e);
    public delegate void InstrumentUpdateEventHandler(object sender, ResultEventArgs e);
    public delegate void ParametersReadCompleteEventHandler(object sender, ResultEventArgs e);
    public delegate void ParametersWriteCompleteEventHandler(object sender, ResultEventArgs e);
    public delegate void ParameterUpdateEventHandler(object sender, ResultEventArgs e);
    public delegate void EcuInfoUpdateEventHandler(object sender, ResultEventArgs e);
    public delegate void FaultCodesUpdateEventHandler(object sender, ResultEventArgs e);
    public delegate void SnapshotUpdateEventHandler(object sender, ResultEventArgs e);
    public delegate void FaultCodeIncidentUpdateEventHandler(object sender, EventArgs e);
    public delegate void CommunicationsStateUpdateEventHandler(object sender, CommunicationsStateEventArgs e);
    public delegate void CommunicationsStateValueUpdateEventHandler(object sender, CommunicationsStateValueEventArgs e);
}

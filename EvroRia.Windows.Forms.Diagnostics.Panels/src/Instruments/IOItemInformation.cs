/*
 * Drives input/output test items on one ECU through up to three diagnostic services named by
 * qualifier strings: read, write and stop. AcquireServices finds those services on a channel for
 * the same ECU and hooks their completion events and the read instruments, and ClearServices
 * undoes this. ReadValue, WriteTo and Stop fill the "address", "value" and "period" placeholders
 * in a qualifier, look the filled text up on the active channel for the ECU and execute it.
 * Results come back through the completion events, which find the handlers registered for the
 * address now set on the service and invoke them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{   
    public class IOItemInformation
    {
        #region Private Members

        /// <summary>
        /// Handler tables keyed by Choice.Name; each value may be a multicast delegate holding
        /// every handler added for that address. Entries are removed only by ClearServices.
        /// </summary>
        Dictionary<string, EventHandler<ReadResultEventArgs>> readItemCompleteHandlers = new Dictionary<string, EventHandler<ReadResultEventArgs>>();
        Dictionary<string, EventHandler<ResultEventArgs>> writeItemCompleteHandlers = new Dictionary<string, EventHandler<ResultEventArgs>>();
        Dictionary<string, EventHandler<ResultEventArgs>> stopItemCompleteHandlers = new Dictionary<string, EventHandler<ResultEventArgs>>();

        string ecu;

        /// <summary>
        /// These three placeholder words are searched for in qualifiers: ExecuteService replaces
        /// them with values, and DoesDuration and GetInputValue look for them.
        /// </summary>
        const string AddressString = "address";

        private const string PeriodString = "period";

        private const string ValueString = "value";

        /// <summary>
        /// Used by MaxDuration when the period input of the write service has no Max.
        /// </summary>
        private static int MaxDurationSeconds = 300;   //5 minutes default if duration is configurable but has no max attribute

        string readQualifier;
        Service readService;

        string writeQualifier;
        Service writeService;

        string stopQualifier;
        Service stopService;

        string group; //Sorting Group for Display
        bool hasAllChoice = false;

        private IOItemParameterMappingCollection rawValueToParameterCollection = new IOItemParameterMappingCollection(); 

        #endregion

        #region Event Delegates

        /// <summary>
        /// A second handler for the same address name is joined to the first with Delegate.Combine,
        /// so all listeners for one address run on one completion; the write and stop variants keep
        /// their own tables the same way.
        /// </summary>
        public void AddReadItemCompleteDelegate(Choice address, EventHandler<ReadResultEventArgs> itemCompleteDelegate)
        {
            if (readItemCompleteHandlers.ContainsKey(address.Name) == false)
            {
                readItemCompleteHandlers.Add(address.Name, itemCompleteDelegate);
            }
            else
            {
                readItemCompleteHandlers[address.Name] = (EventHandler<ReadResultEventArgs>)Delegate.Combine(readItemCompleteHandlers[address.Name], itemCompleteDelegate);
            }
        }

        public void AddWriteItemCompleteDelegate(Choice address, EventHandler<ResultEventArgs> itemCompleteDelegate)
        {
            if (writeItemCompleteHandlers.ContainsKey(address.Name) == false)
            {
                writeItemCompleteHandlers.Add(address.Name, itemCompleteDelegate);
            }
            else
            {
                writeItemCompleteHandlers[address.Name] = (EventHandler<ResultEventArgs>)Delegate.Combine(writeItemCompleteHandlers[address.Name], itemCompleteDelegate);
            }
        }

        public void AddStopItemCompleteDelegate(Choice address, EventHandler<ResultEventArgs> itemCompleteDelegate)
        {
            if (stopItemCompleteHandlers.ContainsKey(address.Name) == false)
            {
                stopItemCompleteHandlers.Add(address.Name, itemCompleteDelegate);
            }
            else
            {
                stopItemCompleteHandlers[address.Name] = (EventHandler<ResultEventArgs>)Delegate.Combine(stopItemCompleteHandlers[address.Name], itemCompleteDelegate);
            }
        }

        #endregion

        #region Bindable Properties

        [
        Category("Configuration"),
        Description("The ECU that has the Service Capabilities")
        ]
        public string Ecu
        {
            get { return ecu; }
            set { ecu = value; }
        }

        [
        Category("Configuration"),
        Description("The Qualifier of the Get (input) Service"),
        ]
        public string ReadQualifier
        {
            get { return readQualifier; }
            set { readQualifier = value; }
        }

        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
        ]
        public Service ReadService
        {
            get { return readService; }
        }

        [
        Category("Configuration"),
        Description("The Qualifier of the Set (output) Service"),
        ]
        public string WriteQualifier
        {
            get { return writeQualifier; }
            set { writeQualifier = value; }
        }

        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
        ]
        public Service WriteService
        {
            get { return writeService; }
        }

        [
        Category("Configuration"),
        Description("The Qualifier of the Stop Service"),
        ]
        public string StopQualifier
        {
            get { return stopQualifier; }
            set { stopQualifier = value; }
        }

        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
        ]
        public Service StopService
        {
            get { return stopService; }
        }

        [
        Description("A Name the user sees for Grouping Purposes"),
        Category("Configuration")
        ]
        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
        ]
        public bool IsAnalog
        {
            get
            {
                // Checks the write service's second input value (index 1): when it offers no
                // choices it is not an on/off selection. The write service must have been resolved
                // by AcquireServices first.
                return (writeService.InputValues[1].Choices.Count == 0);   //It doesn't take a true or false...thus its analog
            }
        }

        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public bool DoesDuration
        {
            get
            {
                // True only when the word "period" appears in the write qualifier, which marks a
                // write that takes a control time.
                if (writeQualifier.Contains(IOItemInformation.PeriodString))
                {
                    return true;
                }
                return false;
            }
        }

        [
        Category("Configuration"),
        Description("True if the first input value choice is All")
        ]
        public bool HasAllChoice
        {
            get { return hasAllChoice; }
            set { hasAllChoice = value; }
        }

        [
        Category("Content"),
        Description("One to one mapping of io addresses (eg pwm1) to parameter qualifier for name description purposes"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        ]
        public IOItemParameterMappingCollection RawValueToParameterCollection
        {
            get { return rawValueToParameterCollection; }
        }

        #endregion

        #region Constructor

        public IOItemInformation(string ecu, string readQualifier, string writeQualifier, string stopQualifier, string group, bool hasAllChoice)
        {
            this.ecu = ecu;
            this.readQualifier = readQualifier;
            this.writeQualifier = writeQualifier;
            this.stopQualifier = stopQualifier;
            this.group = group;
            this.hasAllChoice = hasAllChoice;
        }

        public IOItemInformation()
        {
        }

        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
        ]
        public bool HaveAllRequired
        {
            get
            {
                // An empty qualifier means the item does not use that service; a non-empty one
                // whose service was not found makes the item incomplete.
                if (readQualifier.Length > 0 && readService == null)
                {
                    return false;
                }

                if (writeQualifier.Length > 0 && writeService == null)
                {
                    return false;
                }

                if (stopQualifier.Length > 0 && stopService == null)
                {
                    return false;
                }

                return true;
            }
        }

        public void ClearServices(Channel channel)
        {
            // Channels for other ECUs are ignored, both here and in AcquireServices.
            if (Ecu == channel.Ecu.Name)
            {
                if (readService != null)
                {
                    readService.ServiceCompleteEvent -= new ServiceCompleteEventHandler(ReadServiceCompleteEvent);
                    if (readService.InputValues.Count > 0)
                    {
                        // Instruments are unhooked for every choice, including the All choice that
                        // AcquireServices skips.
                        for (int index = 0; index < readService.InputValues[0].Choices.Count; index++)
                        {
                            Instrument instrument = channel.Instruments[InstrumentQualifier(readService.InputValues[0].Choices[index])];
                            if (instrument != null)
                            {
                                instrument.InstrumentUpdateEvent -= new InstrumentUpdateEventHandler(InstrumentUpdateEvent);
                            }
                        }
                    }
                    // The handler tables are emptied as well, so callers must add their delegates
                    // again after the next AcquireServices.
                    readItemCompleteHandlers.Clear();
                    readService = null;
                }

                if (writeService != null)
                {
                    writeService.ServiceCompleteEvent -= new ServiceCompleteEventHandler(WriteServiceCompleteEvent);
                    writeItemCompleteHandlers.Clear();
                    writeService = null;
                }

                if (stopService != null)
                {
                    stopService.ServiceCompleteEvent -= new ServiceCompleteEventHandler(StopServiceCompleteEvent);
                    stopItemCompleteHandlers.Clear();
                    stopService = null;
                }
            }
        }

        public void AcquireServices(Channel channel)
        {
            if (Ecu == channel.Ecu.Name)
            {
                // A qualifier with no service on this channel leaves the field null, which
                // HaveAllRequired then reports as false.
                readService = channel.Services[readQualifier];
                if (readService != null)
                {
                    readService.ServiceCompleteEvent += new ServiceCompleteEventHandler(ReadServiceCompleteEvent);

                    if (readService.InputValues.Count > 0)
                    {
                        int choiceCount = readService.InputValues[0].Choices.Count;
                        int firstIndex = 0;
                        // The first choice, All, is left out when hasAllChoice is set, so no instrument
                        // is hooked for it.
                        if (hasAllChoice)
                        {
                            firstIndex = 1;
                        }
                        for (int index = firstIndex; index < choiceCount; index++)
                        {
                            Instrument instrument = channel.Instruments[InstrumentQualifier(readService.InputValues[0].Choices[index])];
                            if (instrument != null)
                            {
                                // Removing before adding keeps a repeated acquire from subscribing
                                // the same instrument handler twice.
                                instrument.InstrumentUpdateEvent -= new InstrumentUpdateEventHandler(InstrumentUpdateEvent);
                                instrument.InstrumentUpdateEvent += new InstrumentUpdateEventHandler(InstrumentUpdateEvent);
                            }
                        }
                    }
                }

                writeService = channel.Services[writeQualifier];
                if (writeService != null)
                {
                    writeService.ServiceCompleteEvent += new ServiceCompleteEventHandler(WriteServiceCompleteEvent);
                }

                stopService = channel.Services[stopQualifier];
                if (stopService != null)
                {
                    stopService.ServiceCompleteEvent += new ServiceCompleteEventHandler(StopServiceCompleteEvent);
                }
            }
        }

        /// <summary>
        /// Instrument names are the read qualifier followed by the choice index, formatted
        /// invariantly; e.g. read qualifier "R" with index 3 gives "R3".
        /// </summary>
        string InstrumentQualifier(Choice address)
        {
            const string Template = "{0}{1}";

            return String.Format(CultureInfo.InvariantCulture, Template, readQualifier, address.Index);
        }

        public void ReadValue(Choice address)
        {
            if (readQualifier != null)
            {
                ExecuteService(readQualifier,
                               new KeyValuePair<string, string>(key: AddressString, value: address.RawValue.ToString()));
            }
        }

        public void WriteTo(Choice address, bool state, double controlTimeSeconds)
        {
            // The boolean state is sent as 1 or 0 and the control time in milliseconds; e.g. true
            // with 2.5 seconds gives value "1" and period "2500".
            ExecuteService(writeQualifier,
                           new KeyValuePair<string, string>(AddressString, address.RawValue.ToString()),
                           new KeyValuePair<string, string>(ValueString, Convert.ToInt16(state).ToString(CultureInfo.InvariantCulture)),
                           new KeyValuePair<string, string>(PeriodString, (controlTimeSeconds * 1000).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Value and period are formatted with the invariant culture, so the decimal separator
        /// is always a period.
        /// </summary>
        public void WriteTo(Choice address, float state, double controlTimeSeconds)
        {
            // E.g. a state of 0.5 with 10 seconds gives value "0.5" and period "10000".
            ExecuteService(writeQualifier,
                           new KeyValuePair<string, string>(AddressString, address.RawValue.ToString()),
                           new KeyValuePair<string, string>(ValueString, state.ToString(CultureInfo.InvariantCulture)),
                           new KeyValuePair<string, string>(PeriodString, (controlTimeSeconds * 1000).ToString(CultureInfo.InvariantCulture)));
        }

        public void Stop(Choice address)
        {
            // Only the address placeholder is filled in the stop qualifier.
            ExecuteService(stopQualifier, 
                           new KeyValuePair<string, string>(AddressString, address.RawValue.ToString()));
        }

        #region Service Complete Handlers

        /// <summary>
        /// Takes the choice currently set on the read service's first input as the address; if
        /// handlers are registered under its name, it passes them the first output value and its
        /// units. Nothing is raised when that input has no choices or no value set.
        /// </summary>
        void ReadServiceCompleteEvent(Object sender, ResultEventArgs e)
        {
            if (readService.InputValues[0].Choices.Count > 0)
            {
                Choice choice = readService.InputValues[0].Value as Choice;

                if (readService.InputValues[0].Value != null && readItemCompleteHandlers.ContainsKey(choice.Name))
                {
                    ReadResultEventArgs readResultEventArgs = new ReadResultEventArgs(e);
                    readResultEventArgs.ReadValue = readService.OutputValues[0].Value;
                    readResultEventArgs.Units = readService.OutputValues[0].Units;

                    readItemCompleteHandlers[choice.Name].Invoke(sender, readResultEventArgs);
                }
            }
        }

        /// <summary>
        /// Same address lookup as the read handler, but forwards the original result arguments
        /// unchanged.
        /// </summary>
        void WriteServiceCompleteEvent(Object sender, ResultEventArgs e)
        {
            if (writeService.InputValues[0].Choices.Count > 0)
            {
                Choice choice = writeService.InputValues[0].Value as Choice;

                if (writeService.InputValues[0].Value != null && writeItemCompleteHandlers.ContainsKey(choice.Name))
                {
                    writeItemCompleteHandlers[choice.Name].Invoke(sender, e);
                }
            }
        }

        void StopServiceCompleteEvent(Object sender, ResultEventArgs e)
        {
            if (stopService.InputValues[0].Choices.Count > 0)
            {
                Choice choice = stopService.InputValues[0].Value as Choice;

                if (stopService.InputValues[0].Value != null && stopItemCompleteHandlers.ContainsKey(choice.Name))
                {
                    stopItemCompleteHandlers[choice.Name].Invoke(sender, e);
                }
            }
        }

        #endregion

        /// <summary>
        /// Instrument updates are handled exactly like a completed read, so read listeners receive
        /// them through the same handlers.
        /// </summary>
        void InstrumentUpdateEvent(Object sender, ResultEventArgs e)
        {
            ReadServiceCompleteEvent(sender, e);    
        }

        /// <summary>
        /// Each placeholder word is replaced in turn, case-sensitively and at every occurrence;
        /// e.g. "address" becomes the choice's raw value. The filled text is used both to find the
        /// service on the active channel and, through ParseValues, to set its inputs.
        /// </summary>
        void ExecuteService(string qualifier, params KeyValuePair<string, string>[] values)
        {
            foreach (KeyValuePair<string, string> kVP in values)
            {
                qualifier = qualifier.Replace(kVP.Key, kVP.Value);
            }
            Service service = Channel.Services[qualifier];
            service.InputValues.ParseValues(qualifier);
            ExecuteService(service);
        }

        #region Private Methods/Properties

        static void ExecuteService(Service service)
        {
            try
            {
                //no need to store result because message is broadcast on ServicesCompleteEvent
                service.Execute(false);
            }
            //just eat any InvalidOperationExceptions if we can't execute service
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Searches the active channels on each access and returns the first whose ECU name equals
        /// Ecu, or null when that ECU has no active channel.
        /// </summary>
        private Channel Channel
        {
            get
            {
                foreach (Channel channel in SapiManager.GlobalInstance.ActiveChannels)
                {
                    if (channel.Ecu.Name == Ecu)
                    {
                        return channel;
                    }
                }
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Sets the Marked flag of the instrument named for this address; does nothing when there
        /// is no active channel or no such instrument.
        /// </summary>
        public void AcquireData(Choice address, bool acquire)
        {
            Channel channel = Channel;
            if (channel != null)
            {
                Instrument instrument = channel.Instruments[InstrumentQualifier(address)];

                if (instrument != null)
                {
                    instrument.Marked = acquire;
                }
            }
        }

        /// <summary>
        /// Finds the input an argument fills by counting commas before the first case-insensitive
        /// match of its name in the qualifier; e.g. in "X(address,value,period)" two commas precede
        /// "period", giving input index 2. Returns null when the service or the name is not found.
        /// </summary>
        private ServiceInputValue GetInputValue(string qualifier, string argumentName)
        {
            Service service = Channel.Services[qualifier];

            if (service != null)
            {
                int argumentIndex = qualifier.IndexOf(argumentName, StringComparison.OrdinalIgnoreCase);

                if (argumentIndex > -1)
                {
                    int inputValueIndex = 0;

                    foreach (char value in qualifier.Substring(0, argumentIndex))
                    {
                        if (value == ',')
                        {
                            inputValueIndex++;
                        }
                    }

                    return service.InputValues[inputValueIndex];
                }
            }
            return null;
        }

        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
        ]
        internal ServiceInputValue WriteServiceAddressInput
        {
            get
            {
                return GetInputValue(writeQualifier, AddressString);
            }
        }


        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
        ]
        internal int MaxDuration
        {
            get
            {
                const int MilliSecondsPerSecond = 1000;

                // The Max of the period input is read as milliseconds and truncated to whole
                // seconds, e.g. 90500 gives 90. The default is used when Max is null, and 0 is
                // returned when the write qualifier has no period or the period input is not
                // found.
                if (DoesDuration)
                {
                    ServiceInputValue inputValue = GetInputValue(writeQualifier, IOItemInformation.PeriodString);

                    if (inputValue != null)
                    {
                        if (inputValue.Max != null)
                        {
                            return (int)(Convert.ToDouble(inputValue.Max, CultureInfo.CurrentCulture) / MilliSecondsPerSecond);
                        }
                        else
                        {
                            return MaxDurationSeconds;
                        }
                    }
                }
                return 0;
            }
        }

        #endregion
    }
}

// Stand-in for the service types of the outside diagnostics library SapiLayer1: Service, ServiceCollection,
// ServiceInputValue(Collection) and ServiceOutputValue(Collection). A service of a live channel executes on the
// simulated ECU: it checks its inputs and answers with outputs computed from its inputs or the ECU's state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SapiLayer1
{
    public class Service : IDiogenesDataItem
    {
        private readonly XElement definition;

        internal Service(ServiceCollection owner, Channel channel, XElement definition)
        {
            Owner = owner;
            Channel = channel;
            this.definition = definition;
            InputValues = new ServiceInputValueCollection(definition.Elements("Input").Select(i => new ServiceInputValue(i)));
            OutputValues = new ServiceOutputValueCollection(definition.Elements("Output").Select(o => new ServiceOutputValue(this, o)));
        }

        public event ServiceCompleteEventHandler ServiceCompleteEvent;

        public string Name { get { return Definitions.Text(definition, "name"); } }

        public string ShortName { get { return Definitions.Text(definition, "shortName") ?? Name; } }

        public string Qualifier { get { return Definitions.Text(definition, "qualifier"); } }

        public Channel Channel { get; private set; }

        bool IDiogenesDataItem.Visible { get { return Definitions.Bool(definition, "visible", true); } }

        string IDiogenesDataItem.GroupName { get { return Definitions.Text(definition, "groupName") ?? string.Empty; } }

        string IDiogenesDataItem.Units { get { return string.Empty; } }

        ChoiceCollection IDiogenesDataItem.Choices { get { return Definitions.Choices(null); } }

        public ServiceInputValueCollection InputValues { get; private set; }

        public ServiceOutputValueCollection OutputValues { get; private set; }

        /// <summary>The request the service sends, or null.</summary>
        public Dump RequestMessage { get { return Dump.Parse(Definitions.Text(definition, "request")); } }

        internal ServiceCollection Owner { get; private set; }

        /// <summary>
        /// Sends the service with its input values as they are now and sets its output values from the ECU's answer,
        /// then raises ServiceCompleteEvent here and on the channel's services. Synchronous execution throws the error too.
        /// </summary>
        public void Execute(bool synchronous)
        {
            object[] request = InputValues.Select(i => i.Value).ToArray();
            Channel.Run(synchronous, () =>
            {
                Exception error = ExecuteNow(null, request);
                if (synchronous && error != null)
                {
                    throw error;
                }
            });
        }

        /// <summary>
        /// Runs the service with the request's input values, or those of the call "Q(...)" (or the present ones); an
        /// input the call names and the service doesn't have fails the run. Its completion is raised with the
        /// inputs and outputs of this run, though later runs may have changed them meanwhile.
        /// </summary>
        internal Exception ExecuteNow(string call = null, object[] request = null)
        {
            Exception error = null;
            object[] answer = null;
            string label = null;
            try
            {
                Channel.Operate(CommunicationsState.ExecuteService, () =>
                {
                    SetInputs(request);
                    if (call != null && call.Contains("("))
                    {
                        InputValues.ParseValues(call);
                    }

                    request = InputValues.Select(i => i.Value).ToArray();
                    foreach (ServiceInputValue input in InputValues)
                    {
                        input.Check();
                    }

                    if (Definitions.Text(definition, "key") != null)
                    {
                        Channel.Device.CheckKey(definition, InputValues[0].Value);
                    }

                    DateTime now = DateTime.Now;
                    if (Definitions.Text(definition, "control") != null)
                    {
                        Channel.Device.Control(InputValues, Definitions.Text(definition, "control") == "set", now);
                    }

                    foreach (ServiceOutputValue output in OutputValues)
                    {
                        output.SetValue(Compute(output, now));
                    }

                    answer = OutputValues.Select(o => o.Answer).ToArray();
                });

                label = string.Format(CultureInfo.InvariantCulture, "{0}({1})={{{2}}}", Qualifier,
                    string.Join(",", request.Select(Definitions.FormatValue)), string.Join(",", answer.Select(Definitions.FormatValue)));
            }
            catch (CaesarException e)
            {
                error = e;
            }

            ResultEventArgs result = new ResultEventArgs(error);
            Channel.Raise(() =>
            {
                SetInputs(request);

                for (int i = 0; answer != null && i < answer.Length; i++)
                {
                    OutputValues[i].SetValue(answer[i]);
                }

                // The log's label, like the events, comes on the channel's thread.
                if (label != null && Channel.Sapi != null)
                {
                    Channel.Sapi.LogFiles.AddLabel(label, Channel.Ecu);
                }

                ServiceCompleteEventHandler handler = ServiceCompleteEvent;
                if (handler != null)
                {
                    handler(this, result);
                }

                Owner.RaiseServiceComplete(call ?? Qualifier, result);
            });
            return error;
        }

        /// <summary>Sets the inputs to a request's values; nothing for no request.</summary>
        private void SetInputs(object[] request)
        {
            for (int i = 0; request != null && i < request.Length; i++)
            {
                InputValues[i].Value = request[i];
            }
        }

        /// <summary>An output from its definition: from="input:X|instrument:Q|parameter:Q|ecuinfo:Q|control:X" (with scale and offset) or value.</summary>
        private object Compute(ServiceOutputValue output, DateTime now)
        {
            XElement outputDefinition = output.Definition;
            string from = Definitions.Text(outputDefinition, "from");
            if (from == null)
            {
                return output.ParseValue(Definitions.Text(outputDefinition, "value"));
            }

            string[] source = from.Split(new[] { ':' }, 2);
            object value;
            switch (source[0])
            {
                case "input":
                    value = InputValues[source[1]].Value;
                    break;
                case "instrument":
                    value = Channel.Device.ReadInstrument(Channel.Instruments[source[1]], now);
                    break;
                case "parameter":
                    value = Channel.Device.ReadParameter(Channel.Parameters[source[1]]);
                    break;
                case "ecuinfo":
                    value = Channel.Device.ReadEcuInfo(Channel.EcuInfos[source[1]]);
                    break;
                case "control":
                    value = Channel.Device.ReadControl(InputValues[source[1]], now);
                    break;
                default:
                    throw new CaesarException(CaesarException.UnknownItem, "Unknown output source " + from + ".");
            }

            Choice choice = value as Choice;
            if (output.Type == typeof(Choice))
            {
                string text = value as string;
                return text != null && output.Choices[text] != null ? output.Choices[text] : output.Choices.GetItemFromRawValue(choice != null ? choice.RawValue : value);
            }

            if (output.Type == typeof(string))
            {
                return Definitions.FormatValue(value);
            }

            if (output.Type == typeof(Dump))
            {
                return value;
            }

            double number = RawValues.ToDouble(choice != null ? choice.RawValue : value) * (Definitions.Double(outputDefinition, "scale") ?? 1) + (Definitions.Double(outputDefinition, "offset") ?? 0);
            int? precision = Definitions.Int(outputDefinition, "precision");
            return precision.HasValue ? Math.Round(number, precision.Value) : number;
        }
    }

    public class ServiceCollection : ItemCollection<Service>
    {
        internal ServiceCollection(Channel channel, IEnumerable<XElement> definitions)
        {
            Channel = channel;
            items = definitions.Select(d => new Service(this, channel, d)).ToList();
        }

        /// <summary>Raised when any of these services completes (sender: the call as Execute was given it, or the qualifier).</summary>
        public event ServiceCompleteEventHandler ServiceCompleteEvent;

        public Service this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>The service with that qualifier (a call with arguments, "Q(1,2)", names service Q), or null.</summary>
        public Service this[string qualifier]
        {
            get
            {
                if (qualifier == null)
                {
                    return null;
                }

                int arguments = qualifier.IndexOf('(');
                string name = (arguments < 0 ? qualifier : qualifier.Substring(0, arguments)).Trim();
                return items.FirstOrDefault(s => s.Qualifier == name);
            }
        }

        internal Channel Channel { get; private set; }

        /// <summary>
        /// Executes calls such as "Q(1,2)" or "Q(Input=1)"; several calls are separated by ';' and run in order.
        /// A call naming no service of the channel throws CaesarException; one naming an input its service doesn't have fails its completion.
        /// </summary>
        public void Execute(string serviceCallDeclaration, bool synchronous)
        {
            List<KeyValuePair<Service, string>> calls = new List<KeyValuePair<Service, string>>();
            foreach (string call in serviceCallDeclaration.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).Where(c => c.Length > 0))
            {
                Service service = this[call];
                if (service == null)
                {
                    throw new CaesarException(CaesarException.UnknownItem, "The channel " + Channel.Ecu.Name + " has no service " + call + ".");
                }

                calls.Add(new KeyValuePair<Service, string>(service, call));
            }

            Channel.Run(synchronous, () =>
            {
                foreach (KeyValuePair<Service, string> call in calls)
                {
                    Exception error = call.Key.ExecuteNow(call.Value);
                    if (error != null)
                    {
                        if (synchronous)
                        {
                            throw error;
                        }

                        break;
                    }
                }
            });
        }

        internal void RaiseServiceComplete(string call, ResultEventArgs result)
        {
            ServiceCompleteEventHandler handler = ServiceCompleteEvent;
            if (handler != null)
            {
                handler(call, result);
            }
        }
    }

    public class ServiceInputValue
    {
        private readonly XElement definition;
        private ChoiceCollection choices;
        private object value;

        internal ServiceInputValue(XElement definition)
        {
            this.definition = definition;
            string initial = Definitions.Text(definition, "default");
            if (initial != null)
            {
                Value = initial;
            }
        }

        /// <summary>
        /// The input's value: a Choice for enumerated inputs (text sets the choice of that name, or of that raw
        /// value), a double for numeric inputs (text is read with the invariant culture), else text.
        /// </summary>
        public object Value
        {
            get
            {
                return value;
            }

            set
            {
                if (value == null)
                {
                    this.value = null;
                }
                else if (Choices.Count > 0)
                {
                    string text = value as string;
                    this.value = value as Choice ?? (text != null && Choices[text.Trim()] != null ? Choices[text.Trim()] : Choices.GetItemFromRawValue(text != null ? RawValues.Parse(text.Trim()) : value));
                }
                else if (Definitions.ValueType(definition) == typeof(string))
                {
                    this.value = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    this.value = RawValues.ToDouble(value);
                }
            }
        }

        public ChoiceCollection Choices
        {
            get { return choices ?? (choices = Definitions.Choices(definition)); }
        }

        internal object Min { get { return Definitions.Number(definition, "min"); } }

        public object Max { get { return Definitions.Number(definition, "max"); } }

        /// <summary>The input's qualifier (its name in a call such as "Q(Input=1)").</summary>
        public string ParameterQualifier { get { return Definitions.Text(definition, "qualifier"); } }

        /// <summary>The ECU refuses a missing, invalid or out-of-range value (request out of range).</summary>
        internal void Check()
        {
            Choice choice = value as Choice;
            bool refused = value == null || choice == ChoiceCollection.InvalidChoice
                || (value is double && ((Min != null && (double)value < (double)Min) || (Max != null && (double)value > (double)Max)));
            if (refused)
            {
                throw new CaesarException(CaesarException.InputOutOfRange, CaesarException.RequestOutOfRange,
                    string.Format(CultureInfo.InvariantCulture, "The value {0} of input {1} is out of range.", Definitions.FormatValue(value), ParameterQualifier));
            }
        }
    }

    public class ServiceInputValueCollection : ItemList<ServiceInputValue>
    {
        internal ServiceInputValueCollection(IEnumerable<ServiceInputValue> inputs)
        {
            items = inputs.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public ServiceInputValue this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>The input with that qualifier, or null.</summary>
        public ServiceInputValue this[string qualifier]
        {
            get { return items.FirstOrDefault(i => i.ParameterQualifier == qualifier); }
        }

        /// <summary>
        /// Sets the inputs from a declaration: the text between the parentheses of "Q(a,b)" (or the whole text),
        /// split at commas; "Name=value" sets the named input, a bare value the input at its position.
        /// </summary>
        public void ParseValues(string declaration)
        {
            int open = declaration.IndexOf('(');
            int close = declaration.LastIndexOf(')');
            string list = open >= 0 && close > open ? declaration.Substring(open + 1, close - open - 1) : declaration;
            string[] values = list.Split(',');
            for (int i = 0; i < values.Length; i++)
            {
                string text = values[i].Trim();
                int equals = text.IndexOf('=');
                ServiceInputValue input = equals >= 0 ? this[text.Substring(0, equals).Trim()] : i < items.Count ? items[i] : null;
                if (input == null)
                {
                    if (text.Length == 0 && values.Length == 1)
                    {
                        return;
                    }

                    throw new CaesarException(CaesarException.UnknownItem, "The declaration " + declaration + " names no input at " + text + ".");
                }

                input.Value = equals >= 0 ? text.Substring(equals + 1).Trim() : text;
            }
        }
    }

    public class ServiceOutputValue : Presentation
    {
        private object value;

        internal ServiceOutputValue(Service service, XElement definition)
            : base(definition)
        {
            Service = service;
        }

        public string Name { get { return Definitions.Text(Definition, "name"); } }

        public string Description { get { return Definitions.Text(Definition, "description"); } }

        /// <summary>The value of the last answer (or the manipulated value); null before the service executed.</summary>
        public object Value
        {
            get { return ManipulatedValue ?? value; }
        }

        public object Precision { get { return Definitions.Int(Definition, "precision"); } }

        public object Min { get { return Definitions.Number(Definition, "min"); } }

        public object Max { get { return Definitions.Number(Definition, "max"); } }

        public int? ByteLength { get { return Definitions.Int(Definition, "bytes"); } }

        public Service Service { get; private set; }

        /// <summary>The value of the last answer, without a manipulation.</summary>
        internal object Answer
        {
            get { return value; }
        }

        internal void SetValue(object newValue)
        {
            value = newValue;
        }
    }

    public class ServiceOutputValueCollection : ItemList<ServiceOutputValue>
    {
        internal ServiceOutputValueCollection(IEnumerable<ServiceOutputValue> outputs)
        {
            items = outputs.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public ServiceOutputValue this[int index]
        {
            get { return items[index]; }
        }
    }
}

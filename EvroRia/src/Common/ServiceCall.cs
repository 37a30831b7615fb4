/*
 * Identifies a diagnostic service by ECU name, qualifier and an ordered list of input strings, and
 * resolves that identity back to a service object. Values come from a live service, a
 * service-routine qualifier, plain strings or a code-DOM constructor expression. Equality checks
 * ECU, qualifier and inputs in order, and the hash comes from ToString. GetService finds a channel
 * for the ECU, an offline one per diagnosis variant in design mode or an active one otherwise,
 * then applies the inputs by having the service parse the Declaration text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EvroRia.Collections;
using EvroRia.Common.Design;
using SapiLayer1;

namespace EvroRia.Common
{
    [TypeConverter(typeof(ServiceCallTypeConverter))]
    [Editor(typeof(ServiceCallEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public struct ServiceCall : IEquatable<ServiceCall>
    {
        /// <summary>
        /// Represents an <see cref="ServiceCall"/> value with no <see cref="SapiLayer1.Service"/>.
        /// </summary>
        public static readonly ServiceCall Empty;

        private readonly string ecu;
        private readonly string qualifier;
        /// <summary>
        /// Null for default and Empty values; the Inputs property substitutes an empty list, but
        /// Equals reads this field directly.
        /// </summary>
        private readonly ReadOnlyCollection<string> inputs;

        /// <summary>
        /// Gets whether this instance represents any <see cref="SapiLayer1.Service"/>.
        /// </summary>
        public bool IsEmpty
        {
            // Empty is the default struct, so this is true when ecu, qualifier and inputs are all
            // null.
            get { return object.Equals(this, Empty); }
        }

        public ServiceCall(Service service)
        {
            if (service == null)
            {
                // A null service yields the Empty value; a struct constructor may assign this
                // wholesale.
                this = Empty;
                return;
            }

            ecu = service.Channel.Ecu.Name;
            qualifier = service.Qualifier;

            List<string> inputList = new List<string>();
            foreach (ServiceInputValue inputValue in service.InputValues)
            {
                // Inputs without a value are skipped, so the list holds only assigned inputs, each
                // as name=value.
                if (inputValue.Value != null)
                {
                    // When the input has choices its value is cast to Choice and the choice's
                    // RawValue is written; otherwise the value's own string form is used.
                    if (inputValue.Choices != null && inputValue.Choices.Count > 0)
                    {
                        inputList.Add(inputValue.ParameterQualifier + "=" +
                            ((Choice)inputValue.Value).RawValue);
                    }
                    else
                    {
                        inputList.Add(inputValue.ParameterQualifier + "=" +
                            inputValue.Value);
                    }
                }
            }
            inputs = inputList.AsReadOnly();
        }

        public ServiceCall(Qualifier? qualifier)
        {
            // A null or empty qualifier produces the default value, which equals Empty.
            if (qualifier != null && !((Qualifier)qualifier).IsEmpty)
            {
                // Only service-routine qualifiers are accepted; any other type throws
                // ArgumentException.
                if (((Qualifier)qualifier).Type != QualifierTypes.ServiceRoutine)
                {
                    throw new ArgumentException(
                        "Qualifier should reference a service routine.",
                        "qualifier");
                }
                else
                {
                    // Delegates to the ECU and name constructor, so the result carries an empty,
                    // non-null input list.
                    this = new ServiceCall(((Qualifier)qualifier).Ecu,
                        ((Qualifier)qualifier).Name);
                }
            }
            else
            {
                this = default(ServiceCall);
            }
        }

        public ServiceCall(string ecu, string qualifier,
            IEnumerable<string> inputs)
        {
            // Null or empty ECU and qualifier are rejected, which keeps every value built here
            // distinct from Empty.
            if (string.IsNullOrEmpty(ecu))
            {
                throw new ArgumentNullException("ecu");
            }

            if (string.IsNullOrEmpty(qualifier))
            {
                throw new ArgumentNullException("qualifier");
            }

            this.ecu = ecu;
            this.qualifier = qualifier;

            // The sequence is copied into a new list, so later changes to the caller's sequence do
            // not reach this value; a null sequence becomes an empty list.
            if (inputs == null)
            {
                this.inputs = new List<string>().AsReadOnly();
            }
            else
            {
                this.inputs = new List<string>(inputs).AsReadOnly();
            }
        }

        public ServiceCall(string ecu, string qualifier)
            : this(ecu, qualifier, null)
        { }
        #region Object Method Overrides

        /// <summary>
        /// Boxed ServiceCall values are unboxed and compared with the typed Equals; anything else
        /// is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is ServiceCall))
            {
                return false;
            }

            return Equals((ServiceCall)obj);
        }

        public override int GetHashCode()
        {
            // Values equal under Equals render identical text, so they also share a hash code.
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            if (IsEmpty)
            {
                return "(none)";
            }

            StringBuilder stringBuilder = new StringBuilder();

            // Example: ECU E1, qualifier Q and inputs a=1 and b=2 give {Ecu=E1, Qualifier=Q,
            // Inputs={a=1,b=2}}.
            stringBuilder.Append("{Ecu=" + ecu +
                ", Qualifier=" + qualifier + ", Inputs={");
            AddInputs(stringBuilder, false);
            stringBuilder.Append("}}");

            return stringBuilder.ToString();
        }

        #endregion

        public string Ecu
        {
            get { return ecu; }
        }

        public string Qualifier
        {
            get { return qualifier; }
        }

        public IList<string> Inputs
        {
            // Never returns null, so AddInputs and GetService can read Count on Empty or default
            // values.
            get
            {
                if (inputs == null)
                {
                    return new List<string>().AsReadOnly();
                }
                else
                {
                    return inputs;
                }
            }
        }

        public string Declaration
        {
            get
            {
                if (IsEmpty)
                {
                    return "(none)";
                }

                StringBuilder declaration = new StringBuilder();

                // Example: qualifier Q with inputs a=1 and b=2 gives Q(a=1,b=2); with no inputs it
                // gives Q(). This text is what GetService passes to ParseValues.
                declaration.Append(qualifier);
                AddInputs(declaration, true);

                return declaration.ToString();
            }
        }

        /// <summary>
        /// Joins inputs with commas and no spaces; a null entry adds nothing but keeps its comma,
        /// e.g. a=1, null, b=2 yields a=1,,b=2.
        /// </summary>
        private void AddInputs(StringBuilder builder, bool includeParentheses)
        {
            if (includeParentheses)
            {
                builder.Append('(');
            }

            for (int i = 0; i < Inputs.Count; i++)
            {
                if (Inputs[i] != null)
                {
                    builder.Append(Inputs[i]);
                }

                if (i < Inputs.Count - 1)
                {
                    builder.Append(',');
                }
            }

            if (includeParentheses)
            {
                builder.Append(')');
            }
        }

        #region IEquatable<ServiceCall> Members

        public bool Equals(ServiceCall other)
        {
            // ECU and qualifier are compared with ordinal string equality, then inputs position by
            // position; a null list equals only another null list, so a default value differs from
            // one holding an empty list.
            if (ecu == other.ecu && qualifier == other.qualifier)
            {
                if (inputs == null && other.inputs == null)
                {
                    return true;
                }
                else if (inputs != null && other.inputs != null &&
                    inputs.Count == other.inputs.Count)
                {
                    // compare values
                    bool equal = true;
                    for (int i = 0; i < inputs.Count; i++)
                    {
                        if (!object.Equals(inputs[i], other.inputs[i]))
                        {
                            equal = false;
                            break;
                        }
                    }

                    return equal;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Both operators defer to the typed Equals, so == and Equals always agree.
        /// </summary>
        public static bool operator ==(ServiceCall left, ServiceCall right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ServiceCall left, ServiceCall right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Gets the service represented by this call.
        /// </summary>
        /// <returns>A <see cref="Service"/>.</returns>
        public Service GetService()
        {
            return GetService(true);
        }

        /// <summary>
        /// With applyInputs false the service is only looked up, which IsServiceAvailable relies
        /// on.
        /// </summary>
        private Service GetService(bool applyInputs)
        {
            Service service = null;

            // An empty call or a missing global manager returns null.
            if (!IsEmpty && SapiManager.GlobalInstance != null)
            {
                if (SapiManager.GlobalInstance.DesignMode)
                {
                    // search each diagnosis variant in context (may include any alt base)
                    IDictionary<string, DiagnosisVariant> variants =
                        SapiManager.GetCurrentDiagnosisVariants(ecu);
                    List<DiagnosisVariant> foundVariants = new List<DiagnosisVariant>();
                    // In design mode each distinct diagnosis variant for the ECU is opened as an
                    // offline channel and tried in turn until one has the service; the
                    // foundVariants list skips a variant listed under several keys.
                    foreach (DiagnosisVariant variant in variants.Values)
                    {
                        if (!foundVariants.Contains(variant))
                        {
                            foundVariants.Add(variant);

                            // do not connect to ECU (set channel connection to false)
                            Channel channel = SapiManager.GlobalInstance.OpenOfflineConnection(variant);
                            service = GetService(channel, applyInputs);
                            if (service != null)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Only the first active channel whose ECU name matches is searched; the loop
                    // stops there even if that channel lacks the service, returning null.
                    foreach (Channel channel in SapiManager.GlobalInstance.ActiveChannels)
                    {
                        if (channel.Ecu.Name == ecu)
                        {
                            service = GetService(channel, applyInputs);
                            break;
                        }
                    }
                }
            }

            return service;
        }

        /// <summary>
        /// Gets the service represented by this call, using the specified channel instead of the active channels.
        /// </summary>
        /// <param name="channel">A <see cref="Channel"/>.</param>
        /// <returns>A <see cref="Service"/>.</returns>
        public Service GetService(Channel channel)
        {
            return GetService(channel, true);
        }

        private Service GetService(Channel channel, bool applyInputs)
        {
            Service service = null;

            // A null channel or one for a different ECU returns null rather than throwing.
            if (channel != null && channel.Ecu.Name == ecu)
            {
                service = channel.Services[qualifier];
                if (applyInputs && service != null && Inputs.Count > 0)
                {
                    // Throws only when some input lacks an equals sign and the counts differ; if
                    // every input is named, a partial list passes, e.g. two named inputs for a
                    // three-input service.
                    if (!Inputs.All(i => i.Contains("=")) &&
                        service.InputValues.Count != Inputs.Count)
                    {
                        throw new InvalidOperationException(
                            "Number of defined inputs does not match number of inputs to assign.");
                    }

                    // Inputs are applied by parsing the Declaration text, such as Q(a=1,b=2), into
                    // the returned service's input values, changing them in place.
                    service.InputValues.ParseValues(Declaration);
                }
            }

            return service;
        }

        /// <summary>
        /// Gets if the service represented by this call is available.
        /// </summary>
        /// <returns>True if the service is available, false if otherwise.</returns>
        public bool IsServiceAvailable
        {
            // Looks up without applying inputs, so the input-count check never runs here.
            get { return GetService(false) != null; }
        }

        public static ServiceCall FromCreateExpression(CodeObjectCreateExpression objectCreateExpression)
        {
            // Accepts a constructor call with two or three arguments: ECU and qualifier as
            // primitive literals and, optionally, an array of literal inputs; other counts throw
            // ArgumentException.
            if (objectCreateExpression.Parameters.Count == 2 ||
                objectCreateExpression.Parameters.Count == 3)
            {
                CodePrimitiveExpression ecu = objectCreateExpression.Parameters[0] as CodePrimitiveExpression;
                CodePrimitiveExpression qualifier = objectCreateExpression.Parameters[1] as CodePrimitiveExpression;
                if (objectCreateExpression.Parameters.Count > 2)
                {
                    CodeArrayCreateExpression arrayExpression = objectCreateExpression.Parameters[2] as CodeArrayCreateExpression;
                    // OfType drops array initializers that are not primitive literals, so only
                    // literal inputs are kept.
                    return new ServiceCall(ecu.Value.ToString(),
                                           qualifier.Value.ToString(),
                                           arrayExpression.Initializers.OfType<CodePrimitiveExpression>().Select(p => p.Value.ToString()));
                }
                else
                {
                    return new ServiceCall(ecu.Value.ToString(),
                                           qualifier.Value.ToString());
                }
            }
            else
            {
                throw new ArgumentException("Unknown number of arguments to object create expression.",
                    "objectCreateExpression");
            }
        }
    }
}

/*
 * Identifies one item of an ECU's description by ECU name, item name and item type, as an
 * immutable value. It is made directly, from a description item, from text in the form "ecu.name"
 * or "type.ecu.name", or from a CodeDOM creation expression, and it prints as "ecu.name". Two
 * qualifiers are equal when type and ECU match exactly and names match ignoring case, and
 * GetHashCode follows the same rule. Exists looks the name up in a channel's collections, and
 * custom serialization keeps ECU, name and type but not the list of further qualifiers.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;

using EvroRia.Common.Design;
using SapiLayer1;

namespace EvroRia.Common
{
    [Serializable]
    [Editor(typeof(QualifierEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [TypeConverter(typeof(QualifierTypeConverter))]
    public struct Qualifier : IEquatable<Qualifier>, IEquatable<string>, ISerializable
    {
        /// <summary>
        /// The default value: null ECU and name, type None; TryParse gives it on failure and
        /// IsEmpty compares against it.
        /// </summary>
        public static readonly Qualifier Empty = new Qualifier();

        private readonly string ecu;
        private readonly string qualifier;
        private readonly QualifierTypes type;
        [NonSerialized]
        private readonly string[] qualifiers;

        public string Ecu
        {
            get
            {
                return this.ecu;
            }
        }

        public string Name
        {
            get
            {
                return this.qualifier;
            }
        }
        public string FullName
        {
            get
            {
                // Omits the type, so for an ECU and name without dots, parsing this text gives
                // type None, unequal to a typed original.
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", this.ecu, this.qualifier);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public QualifierTypes Type
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Goes through the three-argument constructor, so any further qualifiers are dropped.
        /// </summary>
        public static Qualifier ChangeType(Qualifier qualifier, QualifierTypes type)
        {
            return new Qualifier(type, qualifier.ecu, qualifier.qualifier);
        }

        public override int GetHashCode()
        {
            // Upper-casing makes names that differ only in case hash alike, matching the
            // case-insensitive name comparison in Equals(Qualifier); the further qualifiers take
            // no part.
            string hashQualifier = (this.qualifier != null) ? this.qualifier.ToUpperInvariant() : null;
            return HashCode.HashWith(HashCode.HashWith(HashCode.HashWith(HashCode.InitialHash, ecu), hashQualifier), type);
        }

        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// A string is compared with FullName, ignoring case and type; anything else, null
        /// included, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Qualifier)
            {
                return Equals((Qualifier)obj);
            }
            else if (obj is string)
            {
                return Equals((string)obj);
            }

            return false;
        }

        public Qualifier(string ecu, string qualifier)
            : this(QualifierTypes.None, ecu, qualifier)
        {
        }

        public Qualifier(QualifierTypes type, string ecu, string qualifier)
        {
            this.type = type;
            this.ecu = ecu;
            this.qualifier = qualifier;
            this.qualifiers = null;
        }

        /// <summary>
        /// A qualifier naming further qualifiers of its ECU, as a fault code names the parameters recorded with it.
        /// </summary>
        public Qualifier(QualifierTypes type, string ecu, string qualifier, IEnumerable<string> qualifiers)
            : this(type, ecu, qualifier)
        {
            // ToArray copies the sequence, so later changes to the source do not show through.
            this.qualifiers = qualifiers == null ? null : qualifiers.ToArray();
        }

        /// <summary>
        /// The qualifier of an item of a channel's description: instrument, parameter, ECU info, service or fault code.
        /// </summary>
        public Qualifier(IDiogenesDataItem item)
            : this(TypeOf(item), item.Channel.Ecu.Name, item.Qualifier)
        {
        }

        /// <summary>
        /// The first matching check wins; an item of none of these types gives None.
        /// </summary>
        private static QualifierTypes TypeOf(IDiogenesDataItem item)
        {
            if (item is Instrument) return QualifierTypes.Instrument;
            if (item is Parameter) return QualifierTypes.Parameter;
            if (item is EcuInfo) return QualifierTypes.EcuInformation;
            if (item is Service) return QualifierTypes.ServiceRoutine;
            if (item is FaultCode) return QualifierTypes.FaultCode;
            return QualifierTypes.None;
        }

        /// <summary>
        /// The further qualifiers this one names; none unless it was made with them.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<string> Qualifiers
        {
            get
            {
                return this.qualifiers ?? Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Whether the channel's description holds this qualifier: in the collection its type names (any collection
        /// for an untyped one), and, unless ignoreEcu, with the channel's ECU as its own.
        /// </summary>
        public bool Exists(Channel channel, bool ignoreEcu)
        {
            // A null channel, or an ECU name mismatch when ignoreEcu is false, answers false
            // before any lookup. A name counts as present when a collection's indexer gives
            // non-null for it.
            if (channel == null || (!ignoreEcu && channel.Ecu.Name != this.ecu))
            {
                return false;
            }

            switch (this.type)
            {
                case QualifierTypes.Instrument:
                    return channel.Instruments[this.qualifier] != null;
                case QualifierTypes.Parameter:
                    return channel.Parameters[this.qualifier] != null;
                case QualifierTypes.EcuInformation:
                    return channel.EcuInfos[this.qualifier] != null;
                case QualifierTypes.ServiceRoutine:
                // Outputs of a service routine are looked up among the services by the same name.
                case QualifierTypes.ServiceRoutineOutput:
                    return channel.Services[this.qualifier] != null;
                case QualifierTypes.FaultCode:
                    return channel.FaultCodes[this.qualifier] != null;
                case QualifierTypes.None:
                    return channel.Instruments[this.qualifier] != null || channel.Parameters[this.qualifier] != null
                        || channel.EcuInfos[this.qualifier] != null || channel.Services[this.qualifier] != null
                        || channel.FaultCodes[this.qualifier] != null;
                // Any other type value is reported as present without a lookup.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Reduces a constructor argument to its string: a primitive gives its value's ToString, a
        /// null value stays null, and an addition of two primitives joins their strings, so "ab" +
        /// "cd" gives "abcd". Any other expression or operator throws ArgumentException.
        /// </summary>
        static string GetPrimitiveString(CodeExpression expression)
        {
            CodePrimitiveExpression primExp = expression as CodePrimitiveExpression;
            if (primExp != null)
            {
                if (primExp.Value == null)
                {
                    return null;
                }
                else
                {
                    return primExp.Value.ToString();
                }
            }

            CodeBinaryOperatorExpression binExp = expression as CodeBinaryOperatorExpression;
            if (binExp != null)
            {
                CodePrimitiveExpression primExpLeft = binExp.Left as CodePrimitiveExpression;
                CodePrimitiveExpression primExpRight = binExp.Right as CodePrimitiveExpression;

                if (primExpLeft != null && primExpRight != null && binExp.Operator == CodeBinaryOperatorType.Add)
                {
                    return primExpLeft.Value.ToString() + primExpRight.Value.ToString();
                }
                else
                {
                    throw new ArgumentException("Unknown binary operator expression type.", "expression");
                }
            }

            throw new ArgumentException("Unknown expression type.", "expression");
        }

        /// <summary>
        /// Rebuilds a qualifier from a CodeDOM expression that calls the two- or three-argument
        /// constructor; any other argument count throws ArgumentException.
        /// </summary>
        public static Qualifier FromCreateExpression(CodeObjectCreateExpression objectCreateExpression)
        {
            QualifierTypes type = QualifierTypes.None;
            string ecu = string.Empty;
            string name = string.Empty;

            if (objectCreateExpression.Parameters.Count == 2)
            {
                ecu = GetPrimitiveString(objectCreateExpression.Parameters[0]);
                name = GetPrimitiveString(objectCreateExpression.Parameters[1]);
            }
            else if (objectCreateExpression.Parameters.Count == 3)
            {
                // The type argument is read as a field reference such as QualifierTypes.Parameter,
                // whose field name is parsed as the enum member name.
                type = (QualifierTypes)Enum.Parse(typeof(QualifierTypes), (objectCreateExpression.Parameters[0] as CodeFieldReferenceExpression).FieldName);
                ecu = GetPrimitiveString(objectCreateExpression.Parameters[1]);
                name = GetPrimitiveString(objectCreateExpression.Parameters[2]);
            }
            else
			{
                throw new ArgumentException("Unknown number of arguments to object create expression.", "objectCreateExpression");
            }

            return new Qualifier(type, ecu, name);
        }

        /// <summary>
        /// Throws ArgumentException when the text splits into other than two or three parts, or,
        /// through Enum.Parse, when a three-part text starts with something it cannot read as
        /// QualifierTypes.
        /// </summary>
        public static Qualifier Parse(string qualifier)
        {
            Qualifier? parseResult = ParseImpl(qualifier);
            if (!parseResult.HasValue)
            {
                throw new ArgumentException("qualifier must be of the format \"ecu.qualifier\" or \"category.family.ecu.qualifier\"", "qualifier");
            }

            return parseResult.Value;
        }

        public static bool TryParse(string value, out Qualifier qualifier)
        {
            Qualifier? parseResult = null;
            // Gives false when the first of three parts names no QualifierTypes member or
            // when value is null.
            if (value != null)
            {
                try
                {
                    // Enum.Parse also accepts a number as the first part, so a number outside the
                    // enum's underlying range throws OverflowException, which is likewise turned
                    // into false.
                    parseResult = ParseImpl(value);
                }
                catch (ArgumentException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            qualifier = parseResult ?? Empty;
            return parseResult != null;
        }

        static Qualifier? ParseImpl(string qualifierAsString)
        {
            // Splitting on every dot means an ECU or name containing a dot adds parts: "E.a.b" is
            // read as a type named by "E", ECU "a" and name "b", and four or more parts give null.
            string[] parts = qualifierAsString.Split(new char[] { '.' });
            if (parts.Length == 2)
            {
                // Two parts give type None, so the result never passes IsValid.
                return new Qualifier(parts[0], parts[1]);
            }
            else if (parts.Length == 3)
            {
                return new Qualifier((QualifierTypes)Enum.Parse(typeof(QualifierTypes), parts[0]), parts[1], parts[2]);
            }

            return null;
        }

        [Browsable(false)]
        public bool IsValid
        {
            get
            {
                return type != QualifierTypes.None && !string.IsNullOrEmpty(ecu) && !string.IsNullOrEmpty(qualifier);
            }
        }

        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // Only a value with type None and null ECU and name compares equal to Empty.
                return this == Qualifier.Empty;
            }
        }

        public static bool operator ==(Qualifier left, Qualifier right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Qualifier left, Qualifier right)
        {
            return !left.Equals(right);
        }

        public bool Equals(Qualifier other)
        {
            // ECU compares exactly, case included, while Equals(string) ignores case on the whole
            // text: Qualifier("ECU", "n") equals the string "ecu.n" but not Qualifier("ecu", "n").
            return type == other.type && ecu == other.ecu && string.Equals(qualifier, other.qualifier, StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(string other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(FullName, other, StringComparison.OrdinalIgnoreCase);
        }

        Qualifier(SerializationInfo info, StreamingContext context)
        {
            // Starting from Empty leaves any field absent from the stream at null or None, and
            // leaves the further qualifiers null, so Qualifiers reads as empty after
            // deserialization.
            this = Qualifier.Empty;

            foreach (SerializationEntry entry in info)
            {
                switch (entry.Name)
                {
                    case "ecu":
                        this.ecu = (string)entry.Value;
                        break;

                    case "qualifier":
                        this.qualifier = (string)entry.Value;
                        break;

                    case "type":
                        this.type = (QualifierTypes)entry.Value;
                        break;
                }
            }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ecu", ecu);
            info.AddValue("qualifier", qualifier);
            // The type is written as its int value and read back by the serialization constructor.
            info.AddValue("type", (int)type);
        }
    }
}

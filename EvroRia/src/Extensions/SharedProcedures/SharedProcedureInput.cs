using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>One input a shared procedure takes: its name, type, description and value.</summary>
    public class SharedProcedureInput
    {
        public SharedProcedureInput(string name, Type dataType, string description)
        {
            Name = name;
            DataType = dataType;
            Description = description;
        }

        public string Name { get; private set; }

        public Type DataType { get; private set; }

        public string Description { get; private set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// The inputs of one shared procedure, in the order they appear in its full qualifier,
    /// "Qualifier(value1,value2)".
    /// </summary>
    public class SharedProcedureInputCollection : Collection<SharedProcedureInput>
    {
        private readonly string qualifier;

        public SharedProcedureInputCollection(string qualifier)
        {
            this.qualifier = qualifier;
        }

        public SharedProcedureInput this[string name]
        {
            get { return this.First(input => input.Name == name); }
        }

        /// <summary>The qualifier with the inputs' values in brackets, or the bare qualifier when there are no inputs.</summary>
        public string FullQualifier
        {
            get
            {
                return Count == 0 ? qualifier : qualifier + "(" + string.Join(",", this.Select(input =>
                    TypeDescriptor.GetConverter(input.DataType).ConvertToInvariantString(input.Value))) + ")";
            }
        }

        /// <summary>Sets the inputs, in order, from the values in the brackets of a full qualifier; a qualifier without brackets sets none.</summary>
        public void ParseInputValues(string fullQualifier)
        {
            int open = fullQualifier.IndexOf('(');
            if (open < 0)
            {
                return;
            }

            string[] values = fullQualifier.Substring(open + 1).TrimEnd(')').Split(',');
            for (int i = 0; i < Count && i < values.Length; i++)
            {
                this[i].Value = TypeDescriptor.GetConverter(this[i].DataType).ConvertFromInvariantString(values[i].Trim());
            }
        }
    }
}

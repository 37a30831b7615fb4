/*
 * Presents one shared procedure input as a property that a property grid can show and edit. The
 * property's name comes from the input, its type from the input's DataType, and its description is
 * the input's own description prefixed with that type in brackets. The value is always read from
 * the wrapped input, whatever component is passed in.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace EvroRia.Extensions.SharedProcedures
{
    class SharedProcedureInputPropertyDescriptor : PropertyDescriptor
    {
        private readonly SharedProcedureInput input;

        public SharedProcedureInputPropertyDescriptor(SharedProcedureInput input)
            : base(input.Name, new Attribute[] { })
        {
            this.input = input;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return typeof(SharedProcedureInput); }
        }

        public override object GetValue(object component)
        {
            return input.Value;
        }

        public override string Description
        {
            get
            {
                // For example, a DataType of System.Int32 with the description "Timeout" gives
                // "[System.Int32] Timeout".
                return "[" + input.DataType.ToString() + "] " + input.Description;
            }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return input.DataType; }
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }
    }
}

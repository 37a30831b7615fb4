using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Linq;

namespace EvroRia.Common
{
    /// <summary>
    /// Shows a <see cref="ServiceCall"/> as its text and lets designer code rebuild it: Empty as the
    /// ServiceCall.Empty field, any other call as the (ecu, qualifier, inputs) constructor, the form
    /// that <see cref="ServiceCall.FromCreateExpression"/> reads back.
    /// </summary>
    class ServiceCallTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(InstanceDescriptor) || destinationType == typeof(string) ||
                base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is ServiceCall)
            {
                ServiceCall serviceCall = (ServiceCall)value;
                if (destinationType == typeof(string))
                {
                    return serviceCall.ToString();
                }

                if (destinationType == typeof(InstanceDescriptor))
                {
                    if (serviceCall.IsEmpty)
                    {
                        return new InstanceDescriptor(typeof(ServiceCall).GetField("Empty"), null, true);
                    }

                    System.Reflection.ConstructorInfo ci = typeof(ServiceCall).GetConstructor(
                        new Type[] { typeof(string), typeof(string), typeof(System.Collections.Generic.IEnumerable<string>) });
                    return new InstanceDescriptor(ci, new object[] { serviceCall.Ecu, serviceCall.Qualifier, serviceCall.Inputs.ToArray() }, true);
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

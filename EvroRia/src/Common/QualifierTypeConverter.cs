/*
 * Lets property grids and designer serialization treat a Qualifier as display text, an expandable
 * object and a constructor call. ConvertTo yields the qualifier's FullName as a string, or an
 * InstanceDescriptor naming the three-argument Qualifier constructor. CreateInstance rebuilds a
 * Qualifier from the Ecu, Name and Type values edited in the grid. GetPropertiesSupported and
 * GetProperties decide whether those sub-properties appear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace EvroRia.Common
{
    class QualifierTypeConverter : TypeConverter
    {

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Conversions the base already accepts are kept; string and InstanceDescriptor are
            // only added on top.
            bool result = base.CanConvertTo(context, destinationType);
            if (result == false)
            {
                if (destinationType == typeof(InstanceDescriptor) || destinationType == typeof(string))
                {
                    result = true;
                }
            }
            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            object result = null;
            if (value is Qualifier)
            {
                Qualifier qualifier = (Qualifier)value;
                if (destinationType == typeof(string))
                {
                    result = qualifier.FullName;
                }
                else if (destinationType == typeof(InstanceDescriptor))
                {
                    System.Reflection.ConstructorInfo ci = typeof(Qualifier).GetConstructor(new Type[] { typeof(QualifierTypes), typeof(string), typeof(string) });
                    // Passing true marks the descriptor complete, so the serializer emits just
                    // this constructor call with the type, ECU and name arguments.
                    result = new System.ComponentModel.Design.Serialization.InstanceDescriptor(ci, new object[] { qualifier.Type, qualifier.Ecu, qualifier.Name }, true);
                }
            }
            // Also reached when value is not a Qualifier, the destination is another type, or
            // FullName is null; the base conversion then decides the result.
            if (result == null)
            {
                result = base.ConvertTo(context, culture, value, destinationType);
            }
            return result;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // When the edited instance currently holds no value, the property is shown without
            // expandable sub-properties.
            if (context.PropertyDescriptor.GetValue(context.Instance) == null)
            {
                return false;
            }
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            if (value == null)
            {
                return new PropertyDescriptorCollection(new PropertyDescriptor[] { }, true);
            }
            return TypeDescriptor.GetProperties(typeof(Qualifier), attributes);
        }

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            string ecu = propertyValues["Ecu"] as string;
            string name = propertyValues["Name"] as string;
            QualifierTypes type = (QualifierTypes)propertyValues["Type"];
            // Empty Ecu and Name with type None map back to default(Qualifier) instead of a
            // Qualifier built from empty parts; the cast above needs a boxed QualifierTypes under
            // "Type".
            if (string.IsNullOrEmpty(ecu) && string.IsNullOrEmpty(name) && type == QualifierTypes.None)
            {
                return default(Qualifier);
            }
            return new Qualifier(type, ecu, name);
        }
    }
}

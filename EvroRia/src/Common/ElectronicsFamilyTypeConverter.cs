/*
 * Lets designers and property grids treat an ElectronicsFamily as an expandable value. It shows a
 * family as its Address text, serializes it as a call to the two-string constructor, lists the
 * family's own properties as sub-properties, and rebuilds a family from edited Category and Name
 * values. The grid asks GetPropertiesSupported and GetProperties to build the sub-property rows.
 * Because GetCreateInstanceSupported returns true, it then calls CreateInstance with all
 * sub-property values whenever one changes, replacing the family instead of editing it in place.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace EvroRia.Common
{
    class ElectronicsFamilyTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // The base answers only for the types it handles; string and InstanceDescriptor are
            // added on top so designer code serialization can ask for a constructor call.
            bool result = base.CanConvertTo(context, destinationType);
            if (!result)
            {
                if (destinationType == typeof(InstanceDescriptor) ||
                    destinationType == typeof(string))
                {
                    result = true;
                }
            }
            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context,
                               CultureInfo culture, object value,
                               Type destinationType)
        {
            object result = null;
            if (value is ElectronicsFamily)
            {
                ElectronicsFamily family = (ElectronicsFamily)value;
                if (destinationType == typeof(string))
                {
                    result = family.Address;
                }
                else if (destinationType == typeof(InstanceDescriptor))
                {
                    System.Reflection.ConstructorInfo constructorInfo = typeof(ElectronicsFamily).GetConstructor(new Type[] { typeof(String), typeof(String) });
                    // The final true marks the descriptor complete, so the serializer emits only
                    // the constructor call with no later property assignments; Category is passed
                    // first and Name second, in constructor argument order.
                    result = new InstanceDescriptor(constructorInfo, new object[] { family.Category, family.Name }, true);
                }
            }

            // Values that are not families, and destination types other than these two, fall
            // through to the base converter.
            if (result == null)
            {
                result = base.ConvertTo(context, culture, value, destinationType);
            }
            return result;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // show the sub-props only if there is a valid family
            return (context.PropertyDescriptor.GetValue(context.Instance) != null);
        }
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // A null value yields an empty collection, so the row has nothing to expand.
            if (value == null)
            {
                // return a PropertyDescriptorCollection with zero properties
                return new PropertyDescriptorCollection(new PropertyDescriptor[] { }, true);
            }

            // ok, we've got a valid family, so return the sub-properties for it
            return TypeDescriptor.GetProperties(typeof(ElectronicsFamily), attributes);
        }
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override Object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            // The keys must match the sub-property names; a missing key or a non-string value
            // becomes null through as, and null or empty in both returns the shared Empty instance
            // instead of a new family.
            var category = propertyValues["Category"] as string;
            var name = propertyValues["Name"] as string;
            if (String.IsNullOrEmpty(category) && String.IsNullOrEmpty(name))
            {
                return ElectronicsFamily.Empty;
            }
            return new ElectronicsFamily(category, name);
        }
    }
}

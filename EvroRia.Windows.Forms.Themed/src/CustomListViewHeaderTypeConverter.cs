/*
 * Lets design-time code serialization recreate a header through its parameterless constructor by
 * converting it to an InstanceDescriptor. Other conversions fall back to
 * ExpandableObjectConverter.
 */
namespace EvroRia.Windows.Forms.Themed
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design.Serialization;
    using System.Globalization;
    using System.Reflection;

    public sealed class CustomListViewHeaderTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Advertising InstanceDescriptor is what leads the code serializer to ask ConvertTo
            // for one.
            return destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            if (destinationType == typeof(InstanceDescriptor) && value is CustomListViewHeader)
            {
                // The constructor takes no arguments, so no header state is carried in the
                // descriptor itself.
                ConstructorInfo constructor = typeof(CustomListViewHeader).GetConstructor(new Type[0]);
                if (constructor != null)
                {
                    // Marking the descriptor incomplete makes the serializer follow the
                    // constructor call with assignments for Width and Text.
                    return new InstanceDescriptor(constructor, new object[0], false);
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

/*
 * Type converter for Link used by design-time tooling. It renders a link as display text and
 * describes how to recreate it in generated code through an InstanceDescriptor. It also limits
 * which link properties a property grid shows, depending on whether the link is empty, has a
 * broken mapping, is broken, or is intact. Anything it does not handle falls back to the base
 * TypeConverter.
 */
namespace EvroRia.Help
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design.Serialization;
    using System.Globalization;
    using System.Reflection;

    public sealed class LinkConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            bool result = base.CanConvertTo(context, destinationType);
            if (!result)
            {
                // Adds string and InstanceDescriptor to whatever the base converter already
                // allows.
                if (destinationType == typeof(InstanceDescriptor) ||
                    destinationType == typeof(string))
                {
                    result = true;
                }
            }

            return result;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            object result = null;

            // The culture is filled in only so it can be passed to the base converter; the Link
            // branches do not use it.
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }

            // A value that is not a Link, or a destination type other than the two handled, leaves
            // result null and goes to the base converter below.
            if (value is Link)
            {
                var link = (Link)value;

                if (destinationType == typeof(string))
                {
                    if (link.IsEmpty)
                    {
                        result = "(none)";
                    }
                    else if (link.IsMappingBroken)
                    {
                        result = "(broken)";
                    }
                    else
                    {
                        result = link.Name;
                    }
                }
                else if (destinationType == typeof(InstanceDescriptor))
                {
                    // An empty link is recreated with the parameterless constructor. Any other
                    // link uses the string constructor, given its Identifier, and is marked
                    // complete so no further property assignments are generated.
                    if (link.IsEmpty)
                    {
                        result = new InstanceDescriptor(typeof(Link).GetConstructor(new Type[0]), null);
                    }
                    else
                    {
                        var ci = typeof(Link).GetConstructor(new Type[] { typeof(string) });
                        result = new InstanceDescriptor(ci, new object[] { link.Identifier }, true);
                    }
                }
            }

            if (result == null)
            {
                result = base.ConvertTo(context, culture, value, destinationType);
            }

            return result;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // Reads the current value through the context, so a context with a PropertyDescriptor
            // and an instance is required. An empty link reports no expandable properties.
            var link = (Link)context.PropertyDescriptor.GetValue(context.Instance);
            return !link.IsEmpty;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var props = TypeDescriptor.GetProperties(typeof(Link), attributes);
            var link = (Link)value;

            if (link.IsEmpty)
            {
                return new PropertyDescriptorCollection(new PropertyDescriptor[0], true);
            }

            // The mapping check comes before IsBroken, so a link with both flags lists
            // IsMappingBroken and not IsBroken.
            if (link.IsMappingBroken)
            {
                return new PropertyDescriptorCollection(new[] { props.Find("Identifier", false), props.Find("IsMappingBroken", false) }, true);
            }

            if (link.IsBroken)
            {
                return new PropertyDescriptorCollection(new[] { props.Find("Identifier", false), props.Find("IsBroken", false) }, true);
            }

            return new PropertyDescriptorCollection(
                new[] {
                        props.Find("Name", false),
                        props.Find("Identifier", false),
                        props.Find("Description", false),
                        props.Find("TargetUri", false) 
                    }, true);
        }
    }
}

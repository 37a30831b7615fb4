using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace EvroRia.Utilities
{
    /// <summary>
    /// Provides a type converter to convert SubjectCollection objects to other forms
    /// of representation.
    /// </summary>
    public class SubjectCollectionTypeConverter : TypeConverter
    {
        #region CanConvertTo Method
        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using
        /// the specified context.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format
        /// context.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type
        /// to which you want to convert.</param>
        /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Base conversions are kept, and InstanceDescriptor is added so designers can emit
            // constructor code for a collection.
            bool supported = base.CanConvertTo(context, destinationType);

            if (!supported)
            {
                if (destinationType == typeof(InstanceDescriptor) ||
                    destinationType == typeof(string))
                {
                    supported = true;
                }
            }

            return supported;
        }
        #endregion

        #region ConvertTo Method
        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture
        /// information.
        /// </summary>
        /// <param name="context">A <see cref="ITypeDescriptorContext"/> that provides a format
        /// context.</param>
        /// <param name="culture">A <see cref="CultureInfo"/>. If null is passed, the current culture is
        /// assumed.</param>
        /// <param name="value">The object to convert.</param>
        /// <param name="destinationType">The <see cref="Type"/> to convert the object to.</param>
        /// <returns>An <see cref="Object"/> that represents the converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The culture only reaches the base conversion; the string form comes from ToString,
            // which takes no culture.
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }

            object result = null;
            SubjectCollection sc = value as SubjectCollection;
            if (sc != null)
            {
                if (destinationType == typeof(string))
                {
                    result = sc.ToString();
                }
                else if (destinationType == typeof(InstanceDescriptor))
                {
                    // An empty collection is described by the parameterless constructor with no
                    // arguments, anything else by the IEnumerable<string> constructor.
                    if (sc.Count == 0)
                    {
                        result = new InstanceDescriptor(typeof(SubjectCollection).GetConstructor(new Type[0]), null);
                    }
                    else
                    {
                        ConstructorInfo ci = typeof(SubjectCollection).GetConstructor(new Type[]{ typeof(IEnumerable<string>) });
                        // The items are copied into a string array, so the generated code holds a
                        // snapshot, not the live collection. isComplete is true: the constructor
                        // call alone recreates the object.
                        result = new InstanceDescriptor(ci, new object[]{new List<string>(sc).ToArray()}, true);
                    }                    
                }
            }

            // Reached for null values, for values that are not a SubjectCollection, and for other
            // destination types. The base converter turns null into an empty string for string and
            // throws NotSupportedException for unsupported types.
            if (result == null)
            {
                result = base.ConvertTo(context, culture, value, destinationType);
            }

            return result;
        }
        #endregion
    }

}

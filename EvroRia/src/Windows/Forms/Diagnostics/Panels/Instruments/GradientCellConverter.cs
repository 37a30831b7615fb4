/*
 * Type converter that lets a GradientCell be edited as text and written into designer-generated
 * code. It reads "boundary,state" or "boundary,state,text", where the boundary is parsed in the
 * invariant culture and the state is a ValueState name. It writes back through
 * GradientCell.ToString or through an InstanceDescriptor. Other types fall through to
 * ExpandableObjectConverter, which keeps the property expandable in a property grid.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class GradientCellConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            bool canConvert = base.CanConvertFrom(context, sourceType);
            if (canConvert == false)
            {
                // Adds string as a source type on top of those the base class accepts.
                if (sourceType == typeof(string))
                {
                    canConvert = true;
                }
            }
            return canConvert;
        }

        /// <summary>
        /// Example: "2.5,Name", where Name is a ValueState member, builds GradientCell(2.5, that
        /// state). A third part becomes the display text.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object result = null;
            string valueString = value as string;
            if (valueString != null)
            {
                try
                {
                    // The string is split on every comma, so display text that contains a comma
                    // gives four or more parts and is rejected.
                    string[] values = valueString.Split(',');
                    switch (values.Length)
                    {
                        case 2:
                            result = new GradientCell(Double.Parse(values[0], CultureInfo.InvariantCulture), 
                                (ValueState)Enum.Parse(typeof(ValueState), values[1]));
                            break;
                        case 3:
                            result = new GradientCell(Double.Parse(values[0], CultureInfo.InvariantCulture),
                                (ValueState)Enum.Parse(typeof(ValueState), values[1]), values[2]);
                            break;
                        default:
                            // This is thrown inside the try block, so the FormatException handler
                            // below wraps it like any other parse failure.
                            throw new FormatException("String is not the correct format for a GradientCell.");
                    }
                }
                catch (ArgumentException exc)
                {
                    throw new NotSupportedException("conversion not supported", exc);
                }
                catch (InvalidCastException exc)
                {
                    throw new NotSupportedException("conversion not supported", exc);
                }
                catch (OverflowException exc)
                {
                    throw new NotSupportedException("conversion not supported", exc);
                }
                catch (FormatException exc)
                {
                    throw new NotSupportedException("conversion not supported", exc);
                }
            }
            // Non-string input leaves result null and is handed to the base converter.
            if (result == null)
            {
                result = base.ConvertFrom(context, culture, value);
            }
            return result;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            bool canConvert = base.CanConvertTo(context, destinationType);
            if (canConvert == false)
            {
                // InstanceDescriptor is what designer code serialization asks for. It is listed
                // alongside string.
                if (destinationType == typeof(InstanceDescriptor) ||
                    destinationType == typeof(string))
                {
                    canConvert = true;
                }
            }
            return canConvert;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value, Type destinationType)
        {
            object result = null;
            if (value is GradientCell)
            {
                GradientCell gradientCell = (GradientCell)value;
                if (destinationType == typeof(string))
                {
                    result = gradientCell.ToString();
                }
                else if (destinationType == typeof(InstanceDescriptor))
                {
                    // A null display text selects the two-argument constructor, so the generated
                    // code leaves the text out.
                    if (gradientCell.DisplayText != null)
                    {
                        ConstructorInfo constructor =
                            typeof(GradientCell).GetConstructor(new Type[]
                                {
                                    typeof(double),
                                    typeof(ValueState),
                                    typeof(string)
                                });
                        // The true flag marks the constructor call as a complete description, so
                        // no property assignments follow it.
                        result = new InstanceDescriptor(constructor, new object[]
                            {
                                gradientCell.LowerBoundary,
                                gradientCell.State,
                                gradientCell.DisplayText
                            }, true);
                    }
                    else
                    {
                        ConstructorInfo constructor =
                            typeof(GradientCell).GetConstructor(new Type[]
                                {
                                    typeof(double),
                                    typeof(ValueState)
                                });
                        result = new InstanceDescriptor(constructor, new object[]
                            {
                                gradientCell.LowerBoundary,
                                gradientCell.State
                            }, true);
                    }
                }
            }
            // Anything not handled above, such as a value that is not a GradientCell, falls back
            // to the base converter.
            if (result == null)
            {
                result = base.ConvertTo(context, culture, value, destinationType);
            }
            return result;
        }
    }
}

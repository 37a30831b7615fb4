/*
 * Converts AxisRange values to and from text for property grids, and to InstanceDescriptor for
 * designer code serialization. The text form is the minimum, the maximum and optional units,
 * joined by the culture's list separator. An empty string or "(none)" stands for a range with no
 * value, which is what ConvertTo writes for one. CreateInstance rebuilds a range from the expanded
 * Minimum, Maximum and Units sub-properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EvroRia.UnitConversion;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments {
   public class AxisRangeConverter : ExpandableObjectConverter {
      public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
         var result = base.CanConvertFrom(context, sourceType);
         // Adds string to whatever source types the base already accepts.
         if (!result && sourceType == typeof(String)) {
            result = true;
         }
         return result;
      }

      public override object ConvertFrom(
         ITypeDescriptorContext context,
         CultureInfo culture,
         object value) {

         object result = null;
         string s;

         if ((s = value as string) == null) {
            result = base.ConvertFrom(context, culture, value);
         }
         else {
            // "(none)" is compared case-sensitively under the given culture's rules and matches
            // what ConvertTo writes for a range without a value.
            if (s.Length == 0 || string.Compare(s, "(none)", false, culture) == 0) {
               result = new AxisRange();
            }
            else {
               if (culture == null) {
                  culture = CultureInfo.CurrentCulture;
               }
               // Only the first character of the list separator is used to split. For example,
               // with "," the text "0, 100, rpm" splits into "0", " 100" and " rpm", and the units
               // are trimmed to "rpm".
               char separator = culture.TextInfo.ListSeparator[0];
               var items = s.Split(new[] { separator });

               // Two parts give a range without units and three parts give one with units; any
               // other count is rejected.
               if (items.Length != 2 && items.Length != 3) {
                  throw new ArgumentException("String is not the correct format for an AxisRange.");
               }

               var values = new double[2];
               var converter = TypeDescriptor.GetConverter(typeof(double));

               for (int i = 0; i < 2; i++) {
                  values[i] = (double)converter.ConvertFromString(context, culture, items[i]);
               }
               string units = items.Length == 3 ? items[2].Trim() : String.Empty;
               // Empty units skip the lookup; non-empty units must be known to
               // Converter.GlobalInstance.
               if (!string.IsNullOrEmpty(units) && !Converter.GlobalInstance.UnitExists(units)) {
                  throw new ArgumentException("Unit does not exist");
               }
               result = new AxisRange(values[0], values[1], units);
            }
         }
         return result;
      }

      public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
         var result = base.CanConvertTo(context, destinationType);
         if (!result) {
            // Adds InstanceDescriptor and string to the destination types the base supports.
            if (destinationType == typeof(InstanceDescriptor) ||
               destinationType == typeof(String)) {
               result = true;
            }
         }
         return result;
      }

      public override object ConvertTo(ITypeDescriptorContext context,
         CultureInfo culture,
         object value,
         Type destinationType) {
         object result = null;

         if (culture == null) {
            culture = CultureInfo.CurrentCulture;
         }

         // Non-AxisRange values and other destination types leave result null and fall through to
         // the base converter at the end.
         if (value is AxisRange) {
            var axisRange = (AxisRange)value;

            if (destinationType == typeof(string)) {
               if (axisRange.HasValue) {
                  // Units are always written as the third part, even when empty. For example, 0 to
                  // 100 without units under "," gives "0, 100, ", which parses back as three parts
                  // with empty units.
                  string separator = culture.TextInfo.ListSeparator + " ";
                  TypeConverter converter = TypeDescriptor.GetConverter(typeof(double));
                  string[] values = new string[3];
                  int i = 0;

                  values[i++] = converter.ConvertToString(context, culture, axisRange.Minimum);
                  values[i++] = converter.ConvertToString(context, culture, axisRange.Maximum);
                  values[i++] = axisRange.Units;

                  result = String.Join(separator, values);
               }
               else {
                  result = "(none)";

               }
            }
            else if (destinationType == typeof(InstanceDescriptor)) {
               // A range with a value is described by the (double, double, string) constructor and
               // marked complete; one without is described by the parameterless constructor.
               if (axisRange.HasValue) {
                  ConstructorInfo ci = typeof(AxisRange).GetConstructor(
                     new Type[] { typeof(double), typeof(double), typeof(string) });

                  result = new InstanceDescriptor(ci,
                     new object[] { axisRange.Minimum, axisRange.Maximum, axisRange.Units }, true);
               }
               else {
                  ConstructorInfo ci = typeof(AxisRange).GetConstructor(Type.EmptyTypes);

                  result = new InstanceDescriptor(ci, null);
               }
            }
         }
         if (result == null) {
            result = base.ConvertTo(context, culture, value, destinationType);
         }
         return result;
      }

      public override bool GetCreateInstanceSupported(ITypeDescriptorContext context) {
         // Returning true lets a property grid rebuild the value through CreateInstance when a
         // sub-property is edited.
         return true;
      }

      public override object CreateInstance(ITypeDescriptorContext context,
         IDictionary propertyValues) {

         // The as casts give null for a missing or non-double entry. A single bound is used for
         // both ends, so Minimum 5 with no Maximum gives 5 to 5; with neither bound the result is
         // default(AxisRange).
         var minimum = propertyValues["Minimum"] as double?;
         var maximum = propertyValues["Maximum"] as double?;
         var units = propertyValues["Units"] as string;

         if (minimum.HasValue && maximum.HasValue) {
            return new AxisRange(minimum.Value, maximum.Value, units);
         }
         if (minimum.HasValue) {
            return new AxisRange(minimum.Value, minimum.Value, units);
         }
         if (maximum.HasValue) {
            return new AxisRange(maximum.Value, maximum.Value, units);
         }
         return default(AxisRange);
      }
   }
}

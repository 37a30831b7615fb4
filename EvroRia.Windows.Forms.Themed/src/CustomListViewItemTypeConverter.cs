using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace EvroRia.Windows.Forms.Themed
{
     /// <summary>
     /// Type Converter for list view items
     /// </summary>
     public sealed class CustomListViewItemTypeConverter : ExpandableObjectConverter
     {
          /// <summary>
          /// Converter supports instance descriptors
          /// </summary>
          /// <param name="context"></param>
          /// <param name="destinationType"></param>
          /// <returns></returns>
          public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
          {
               // Reporting InstanceDescriptor support lets designer code generation rebuild the
               // item through a constructor call instead of only assigning properties.
               if (destinationType == typeof(InstanceDescriptor))
               {
                    return true;
               }
               return base.CanConvertTo(context, destinationType);
          }
          /// <summary>
          /// Convert value to an instance descriptor
          /// </summary>
          /// <param name="context"></param>
          /// <param name="culture"></param>
          /// <param name="value"></param>
          /// <param name="destinationType"></param>
          /// <returns></returns>
          public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
          {
               if (destinationType == null)
               {
                    throw new ArgumentNullException("destinationType");
               }

               // Values that are not a CustomListViewItem fall through to the base conversion.
               CustomListViewItem cLVI = value as CustomListViewItem;
               if (destinationType == typeof(InstanceDescriptor) && cLVI != null)
               {
                    ConstructorInfo ci;
                    // Only each sub item's Text goes into the constructor argument; for example,
                    // sub items "A", "B" and "C" become new CustomListViewItem(new string[] { "A",
                    // "B", "C" }).
                    if (cLVI.SubItems.Count > 0)
                    {
                        ci = typeof(CustomListViewItem).GetConstructor(new Type[] { typeof(string[])});
                        // If the constructor is not found, conversion falls back to the base
                        // class.
                        if (ci != null)
                        {
                            string[] strArray = new string[cLVI.SubItems.Count];
                            for (int i = 0; i < strArray.Length; i++)
                            {
                                strArray[i] = (cLVI.SubItems[i]).Text;
                            }
                            // False marks the descriptor as incomplete, so the serializer also
                            // writes the remaining properties after the constructor call.
                            return new InstanceDescriptor(ci, new object[] { strArray}, false);
                        }
                    }
                    else
                    {
                        ci = typeof(CustomListViewItem).GetConstructor(new Type[0]);
                        if (ci != null)
                        {
                            return new InstanceDescriptor(ci, new object[0], false);
                        }
                    }
               }

               return base.ConvertTo(context, culture, value, destinationType);
          }
     }
}

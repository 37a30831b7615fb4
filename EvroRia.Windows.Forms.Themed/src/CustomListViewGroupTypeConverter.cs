/*
 * Lets design-time code serialization rebuild a CustomListViewGroup as a constructor call by
 * turning it into an InstanceDescriptor, and leaves every other conversion to
 * ExpandableObjectConverter. Which constructor is described depends on whether the group holds
 * items and whether it holds sub-items. The group's items always travel as one array argument, in
 * collection order.
 */
namespace EvroRia.Windows.Forms.Themed
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design.Serialization;
    using System.Globalization;
    using System.Reflection;

    public class CustomListViewGroupTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Reporting InstanceDescriptor as supported is what makes the serializer call
            // ConvertTo for one; any other destination type is judged by the base converter.
            if (destinationType == typeof(InstanceDescriptor))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            // The `as` cast gives null for any value that is not a group, so such values skip the
            // descriptor logic and reach the base conversion below.
            CustomListViewGroup clvg = value as CustomListViewGroup;
            if ((destinationType == typeof(InstanceDescriptor)) && (clvg != null))
            {
                ConstructorInfo constructor;
                // Only the item count picks the branch. With no items, the parameterless
                // constructor is described and sub-items are not looked at. With two items and
                // three sub-items, the arguments become {SubItems[0].Text, [item0, item1]}, and
                // the other two sub-items are left out.
                if (clvg.Items.Count > 0)
                {
                    // The group's items, in order, passed to the constructor taking the children.
                    CustomListViewItem[] children = new CustomListViewItem[clvg.Items.Count];
                    // The collection is copied into a plain array because the matching
                    // constructors take CustomListViewItem[].
                    for (int i = 0; i < children.Length; i++)
                    {
                        children[i] = clvg.Items[i];
                    }

                    // A group without sub-items uses the constructor taking only the children.
                    // Otherwise the group's first sub-item text is passed ahead of it.
                    if (clvg.SubItems.Count == 0)
                    {
                        constructor = typeof(CustomListViewGroup).GetConstructor(new Type[] { typeof(CustomListViewItem[]) });
                        // GetConstructor returns null when no public constructor has this
                        // signature; the code then falls through to the base conversion instead of
                        // failing here.
                        if (constructor != null)
                        {
                            // Passing false marks the descriptor as incomplete, so the serializer
                            // also writes the group's remaining properties after the constructor
                            // call.
                            return new InstanceDescriptor(constructor, new object[] { children }, false);
                        }
                    }
                    else
                    {
                        constructor = typeof(CustomListViewGroup).GetConstructor(new Type[] { typeof(string), typeof(CustomListViewItem[]) });
                        if (constructor != null)
                        {
                            return new InstanceDescriptor(constructor, new object[] { clvg.SubItems[0].Text, children }, false);
                        }
                    }
                }
                else
                {
                    constructor = typeof(CustomListViewGroup).GetConstructor(new Type[0]);
                    if (constructor != null)
                    {
                        return new InstanceDescriptor(constructor, new object[0], false);
                    }
                }
            }

            // Handles every other destination type, and any group whose matching constructor was
            // not found.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

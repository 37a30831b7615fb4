namespace EvroRia.Windows.Forms.Themed
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design.Serialization;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Lets the code serializer write a group as a constructor call instead of a bare property
    /// list.
    /// </summary>
    public class CustomListViewGroupTypeConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            CustomListViewGroup clvg = value as CustomListViewGroup;
            if ((destinationType == typeof(InstanceDescriptor)) && (clvg != null))
            {
                ConstructorInfo constructor;
                if (clvg.Items.Count > 0)
                {
                    // One entry per item, holding that item's first sub-item text, or null when
                    // the item has no sub-items. For example, items with sub-items "A" and none
                    // give { "A", null }.
                    string[] itemTexts = new string[clvg.Items.Count];
                    for (int i = 0; i < itemTexts.Length; i++)
                    {
                        if (clvg.Items[i].SubItems.Count == 0)
                        {
                            itemTexts[i] = null;
                        }
                        else
                        {
                            itemTexts[i] = clvg.Items[i].SubItems[0].Text;
                        }
                    }

                    // A group without sub-items uses the constructor taking only the text array.
                    // Otherwise the group's first sub-item text is passed ahead of it.
                    if (clvg.SubItems.Count == 0)
                    {
                        constructor = typeof(CustomListViewItem).GetConstructor(new Type[] { typeof(string[]) });
                        if (constructor != null)
                        {
                            return new InstanceDescriptor(constructor, new object[] { itemTexts }, false);
                        }
                    }
                    else
                    {
                        constructor = typeof(CustomListViewItem).GetConstructor(new Type[] { typeof(string), typeof(string[]) });
                        if (constructor != null)
                        {
                            return new InstanceDescriptor(constructor, new object[] { clvg.SubItems[0].Text, itemTexts }, false);
                        }
                    }
                }
                else
                {
                    // With no items, the parameterless constructor is used.
                    constructor = typeof(CustomListViewItem).GetConstructor(new Type[0]);
                    if (constructor != null)
                    {
                        return new InstanceDescriptor(constructor, new object[0], false);
                    }
                }
            }

            // Reached for other destination types, for values that are not groups, or when no
            // matching constructor exists.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

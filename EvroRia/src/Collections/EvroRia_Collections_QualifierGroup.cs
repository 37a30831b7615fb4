using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using EvroRia.Common;

namespace EvroRia.Collections
{
  /// <summary>
  /// This class defines a user-grouping of qualifiers.  This class
  /// is primarily used for hierarchy-display in a tree format.
  /// </summary>
  [TypeConverter(typeof(QualifierGroupTypeConverter))]
  public class QualifierGroup
  {
    #region Properties
    /// <summary>
    /// Stores/Retrieves the list of qualifiers contained in this group
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Description("The Qualifiers that this group contains")]
    public QualifierCollection Items { get { return items; } }

    /// <summary>
    /// Stores/Retrieves the name of this group.  The name is used in displaying
    /// the group and is the means by which this group is identified.
    /// </summary>
    [Description("The name of this group")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    [DefaultValue("Qualifier group")]
    public string Name
    {
      get { return name; }
      set { name = value; }
    }
    #endregion

    #region .NET Boilerplate
    /// <summary>
    /// Displays the user-defined name of this group
    /// </summary>
    public override string ToString()
    {
      return name;
    }

    /// <summary>
    /// Hashes the group by its name.
    /// </summary>
    public override int GetHashCode()
    {
      // Groups are hashed and compared by name only, so two groups with the same name and
      // different items count as equal. Name must not be null here.
      return Name.GetHashCode();
    }

    /// <summary>
    /// Determines if this object is equal to another group.
    /// </summary>
    /// <param name="obj">Another group or object.</param>
    /// <returns>False if different.</returns>
    public override bool Equals(object obj)
    {
      QualifierGroup group = obj as QualifierGroup;
      if (group != null)
      {
        return Equals(group);
      }
      else
      {
        // For null or any other type, this falls back to reference equality, which gives false.
        return base.Equals(obj);
      }
    }

    /// <summary>
    /// Determines if this group (by name) is equal to 
    /// another group.
    /// </summary>
    /// <returns>True if the two are equal.</returns>
    public bool Equals(QualifierGroup group)
    {
      // Only reached with a non-null group from Equals(object); direct callers must not pass null.
      return group.name == name;
    }
    #endregion

    #region Construction
    // The name of the group
    private string name;

    // The list of qualifiers
    private QualifierCollection items = new QualifierCollection();

    /// <summary>
    /// Creates a default named qualifier group
    /// </summary>
    public QualifierGroup()
    {
      name = "User Group";
    }

    /// <summary>
    /// Create a group with the specified name
    /// </summary>
    /// <param name="name">A name to assign to this group</param>
    public QualifierGroup(string name)
    {
      this.name = name;
    }

    /// <summary>
    /// Create a group with the specified name and a set of qualifiers
    /// </summary>
    /// <param name="name">A name to assign to this group</param>
    /// <param name="items">An array of qualifiers</param>
    public QualifierGroup(string name, Qualifier[] items)
    {
      this.name = name;
      // Items has no setter, so this constructor is how the designer's InstanceDescriptor restores
      // the qualifiers.
      this.items.AddRange(items);
    }
    #endregion
  }
  #region TypeConverter
  /// <summary>
  /// This converter converts a QualifierGroup object to
  /// an InstanceDescriptor which can then be used to generate
  /// constructor parameters when designing.
  /// </summary>
  class QualifierGroupTypeConverter : ExpandableObjectConverter
  {
    /// <summary>
    /// Ensures that we can handle the conversion.  Here we add
    /// logic which ensures that we can create an instance
    /// descriptor or perform a string conversion.
    /// </summary>
    public override bool CanConvertTo(ITypeDescriptorContext context,
      Type destinationType)
    {
      bool ret = base.CanConvertTo(context, destinationType);
      if (!ret)
      {
        if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor)
          || destinationType == typeof(string))
        {
          ret = true;
        }
      }
      return ret;
    }

    /// <summary>
    /// This is where we perform the conversion from a QualifierGroup
    /// to an InstanceDescriptor
    /// </summary>
    public override object ConvertTo(ITypeDescriptorContext context,
      System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      object ret = null;

      QualifierGroup qualifier = value as QualifierGroup;
      if (qualifier != null)
      {
        if (destinationType == typeof(string))
        {
          // The string form is just the group name.
          ret = qualifier.ToString();
        }
        else if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
        {
          // Must stay in step with the (string, Qualifier[]) constructor of QualifierGroup.
          ConstructorInfo ctor = typeof(QualifierGroup).GetConstructor(
            new Type[] { typeof(string), typeof(Qualifier[]) });
          // Marked complete, so generated code is only this constructor call, with the name and a
          // copy of the current items.
          ret = new System.ComponentModel.Design.Serialization.InstanceDescriptor(
            ctor, new object[] { qualifier.Name, qualifier.Items.ToArray() }, true);
        }
      }

      // Values that are not groups, and other target types, go to the base converter.
      if (ret == null)
      {
        ret = base.ConvertTo(context, culture, value, destinationType);
      }

      return ret;
    }
  }
  #endregion
}

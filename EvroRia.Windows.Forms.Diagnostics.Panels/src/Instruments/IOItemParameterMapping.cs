using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
	/// <summary>
	/// An object collection of <see cref=" IOItemParameterMapping"/> instances that inherits from
	/// a generic System.Collections.ObjectModel collection.
	/// <para>Mapping of raw values to EnumParameter values</para>
	/// </summary>
	public class IOItemParameterMappingCollection : Collection<IOItemParameterMapping>
	{
		/// <summary>
		/// Initializes a new instance of the IOItemParameterMappingCollection class.
		/// <para>An object collection of <see cref=" IOItemParameterMapping"/> instances</para>
		/// </summary>
		public IOItemParameterMappingCollection()
		{
		}
	}

	/// <summary>
	/// Class provided by each EnumParameter in the Mapping property that holds two fields.  A RawValue for looking up
	/// the correct ParameterName from the Mapping table and the ParameterName used to look for the correct EnumParameter in
	/// the ValueTable to display.
	/// </summary>
	[TypeConverter (typeof (IOItemParameterMappingConverter))]
	public class IOItemParameterMapping 
	{
	#region Private Variables

		/// <summary>
		/// Both stay 0 and null when the parameterless constructor is used.
		/// </summary>
		private int rawValue;
		private string parameterName;
	
	#endregion Private Variables

	#region Constructors

		/// <summary>
		/// Initializes a new instance of the IOItemParameterMapping class.
		/// </summary>
		public IOItemParameterMapping ()
		{}

		/// <summary>
		/// Initializes a new instance of the IOItemParameterMapping class to the specified values.
		/// </summary>
		/// <param name="rawValue">The raw value used as a lookup value in the Mapping table.</param>
		/// <param name="parameterName">The ParameterName used to look for the EnumParameter in the ValueTable.</param>
		public IOItemParameterMapping (int rawValue, string parameterName)
		{
			// The converter's InstanceDescriptor calls this constructor with RawValue then
			// ParameterName, so this signature and that argument order must match.
			this.rawValue = rawValue;
			this.parameterName = parameterName;
		}
	#endregion Constructors

	#region Required Public Properties

		/// <summary>
		/// Gets and sets the raw value used as a lookup value in the Mapping table.
		/// </summary>
		/// <remarks>
		/// <para>Note that raw value is converted by a type convertor to a format suitable
		/// for code serialization when we return an InstanceDescriptor type.</para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int RawValue
		{
			get { return this.rawValue; }
			set { this.rawValue = value; }
		}

		/// <summary>
		/// Gets and sets the ParameterName used to look for the EnumParameter in the ValueTable.
		/// </summary>
		/// <remarks>
		/// <para>Note that the parameterName is converted by a type convertor to a format suitable
		/// for code serialization when we return an InstanceDescriptor type.</para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string ParameterName
		{
			get { return this.parameterName; }
			set { this.parameterName = value; }
		}
	#endregion Required Public Properties

		/// <summary>
		/// Human-readable string for this object used in the Mapping table
		/// </summary>
		/// <returns>A human-readable string for this object</returns>
		public override string ToString ()
		{
            // Invariant culture keeps the text the same under any UI culture. Example: name
            // "Idle", raw 3 gives "Idle (3)"; a null name gives " (3)".
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", this.parameterName, rawValue);
		}
	}

	/// <summary>
	/// Serialize previous object to code type converter class
	/// </summary>
	class IOItemParameterMappingConverter : TypeConverter
	{
		/// <summary>
		/// Determines whether this converter can convert an object in the given source type to the native type of the converter.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext interface that provides a format context.</param>
		/// <param name="sourceType">A Type that represents the type you want to convert from.</param>
		/// <returns>true if conversion can be performed; otherwise, false</returns>
		public override bool CanConvertFrom (ITypeDescriptorContext context, Type sourceType)
		{
			// No conversion from any type, so the mapping cannot be created or edited as text in
			// the property grid.
			return false;
		}

		/// <summary>
		/// Attempts to convert a specified object to the native type of the converter by using the specified context and culture information.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext interface that provides a format context.</param>
		/// <param name="culture">The CultureInfo to use as the current culture.</param>
		/// <param name="value">The Object to convert.</param>
		/// <returns>An object that represents the converted value</returns>
		public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Returns null for any input instead of deferring to the base converter.
			return null;
		}

		/// <summary>
		/// Determines whether this converter can convert the object to the specified type, using the specified context.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext interface that provides a format context.</param>
		/// <param name="destinationType">A Type that represents the type you want to convert to.</param>
		/// <returns>true if conversion can be performed; otherwise, false.</returns>
		public override bool CanConvertTo (ITypeDescriptorContext context, Type destinationType)
		{
			// InstanceDescriptor lets the designer emit a constructor call in generated code;
			// string serves display.
			if (destinationType == typeof (InstanceDescriptor) || destinationType == typeof (string))
			return true;
		
		return false;
		}

		/// <summary>
		/// Attempts to convert a specified object to the specified type by using the given context and culture
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext interface that provides a format context.</param>
		/// <param name="culture">A CultureInfo instance to use as the current culture.</param>
		/// <param name="value">The Object to convert.</param>
		/// <param name="destinationType">A Type that represents the type you want to convert to.</param>
		/// <returns>An object that represents the converted value</returns>
		public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			object obj = null;
			IOItemParameterMapping mapping = value as IOItemParameterMapping;
			if (mapping != null)
			{
				if (destinationType == typeof (InstanceDescriptor))
				{
					// If this constructor's signature changes, the lookup no longer finds it and
					// code serialization of mappings stops working.
					ConstructorInfo ctor = typeof (IOItemParameterMapping).GetConstructor (new Type[] { typeof (int), typeof (string) });
					// true marks the description complete, so the designer emits no separate
					// property assignments after the constructor call.
					obj = new InstanceDescriptor (ctor, new object[] { mapping.RawValue, mapping.ParameterName }, true);
				}
                else if (destinationType == typeof(string))
                {
                    obj = mapping.ToString();
                }
			}
		// Values that are not mappings, or other destination types, yield null rather than a
		// base-converter result.
		return obj;
		}
	}
}

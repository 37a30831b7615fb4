using System;

namespace EvroRia.Reflection
{
	/// <summary>
	/// Describes a deprecated property on a device.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class DeprecatedPropertyAttribute : Attribute
	{
		/// <summary>
		/// There is one attribute per deprecated property. AllowMultiple lets a class list several.
		/// </summary>
		private string propertyName;

		/// <summary>
		/// Gets the name of the deprecated property.
		/// </summary>
		public string PropertyName
		{
			get { return propertyName; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeprecatedPropertyAttribute"/> class.
		/// </summary>
		/// <param name="propertyName">The name of the deprecated property.</param>
		public DeprecatedPropertyAttribute(string propertyName)
		{
			// A null name and an empty name both throw ArgumentNullException.
			if ((propertyName == null) || (propertyName.Length <= 0))
			{
				throw new ArgumentNullException("propertyName", "property name must be valid");
			}

			this.propertyName = propertyName;
		}
	}
}

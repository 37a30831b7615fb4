using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using EvroRia.Common;
using EvroRia.Common.Design;

namespace EvroRia.Collections
{
	/// <summary>
	/// Provides a <see cref="Qualifier"/> collection that raises <see cref="ICollectionChanged"/> events with qualified <see cref="Attach"/>ment of the managed <see cref="Qualifier"/> objects.
	/// </summary>
	[Serializable, Editor(typeof(QualifierCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public class QualifierCollection : NotifyCollection<Qualifier>
	{
		/// <summary>
		/// This stays at its default with the parameterless constructor. The setter and the typed
		/// constructor reject None.
		/// </summary>
		private QualifierTypes allowedTypes;

		/// <summary>
		/// Gets or sets the allowed qualifier types.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never),
		 DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		 Browsable(false)]
		public QualifierTypes AllowedTypes
		{
			get { return allowedTypes; }
			set
			{
				// Assigning the current value returns early, so it never throws.
				if (allowedTypes != value)
				{
					if (value == QualifierTypes.None)
					{
						throw new ArgumentException("allowedTypes cannot be set to 'None'", "value");
					}

					allowedTypes = value;
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifierCollection"/> class.
		/// </summary>
		public QualifierCollection() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifierCollection"/> class.
		/// </summary>
		/// <param name="qualifierCollection">The source collection to copy.</param>
		public QualifierCollection(QualifierCollection qualifierCollection)
		{
			this.InternalAddRange(qualifierCollection);
			// The copy takes the source's types directly, without the None check.
			this.allowedTypes = qualifierCollection.allowedTypes;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifierCollection"/> class.
		/// </summary>
		/// <param name="allowedTypes">The allowed types of qualifiers for this collection.</param>
		public QualifierCollection(QualifierTypes allowedTypes)
		{
			if (allowedTypes == QualifierTypes.None)
			{
				throw new ArgumentException("allowedTypes must be a valid QualifierTypes value", "allowedTypes");
			}
			this.allowedTypes = allowedTypes;
		}

		/// <summary>
		/// Inserts the items of the current collection into the passed-in collection, starting at the specified index.
		/// </summary>
		/// <param name="collection">The collection to copy to.</param>
		/// <param name="index">The zero-based index in the destination collection at which insertion starts.</param>
		/// <exception cref="ArgumentNullException">collection is <c><b>null</b></c>.</exception>
		/// <exception cref="ArgumentOutOfRangeException">index is less than zero.</exception>
		/// <exception cref="ArgumentException">index is greater than or equal to the number of elements in the destination collection.</exception>
		[SuppressMessage("Microsoft.Usage", "CA2219:DoNotRaiseExceptionsInExceptionClauses")]
		public void CopyTo(QualifierCollection collection, Int32 index)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection", "collection must be valid");
			}
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("index", index, "index must be zero-based");
			}
			// The index must name an existing slot. An empty destination always throws, and
			// appending at Count is rejected.
			if (index >= collection.Count)
			{
				throw new ArgumentException("index must be within the constraints of the collection", "collection");
			}

			foreach (Qualifier item in Items)
			{
				// Items go in one after another from index, keeping their order. For example, [a,
				// b] copied into [x, y, z] at 1 gives [x, a, b, y, z].
				collection.Items.Insert(index, item);
				index++;
			}
		}
	}
}

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Collections
{
	/// <summary>
	/// Represents an item in a qualifier tree.
	/// </summary>
	public class QualifierTreeItem
	{
		/// <summary>
		/// This is set only by the private constructor, so leaf items carry a qualifier and group
		/// items do not.
		/// </summary>
		private readonly Qualifier? qualifier;
		private string name;
		private SortedDictionary<string, QualifierTreeItem> children;

		/// <summary>
		/// Leaf items get no children dictionary. Members that read children are for group items
		/// created by the public constructor.
		/// </summary>
		private QualifierTreeItem(string name, Qualifier qualifier)
		{
			this.name = name;
			this.qualifier = qualifier;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifierTreeItem"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		public QualifierTreeItem(string name)
		{
			this.name = name;
			// Keys are ordered and matched culture-aware and case-insensitive, so "Abc" and "abc"
			// collide.
			this.children = new SortedDictionary<string, QualifierTreeItem>(System.StringComparer.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Gets the qualifier associated with this tree item.
		/// </summary>
		/// <value>The qualifier, if available; otherwise, <see langword="null"/>.</value>
		public Qualifier? Qualifier
		{
			get { return this.qualifier; }
		}

		/// <summary>
		/// Gets or sets the name of the <see cref="QualifierTreeItem"/>.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return this.name; }
		    set
			{
				if (this.name != value)
				{
					this.name = value;

					if (this.NameChanged != null)
					{
						this.NameChanged(this, new System.EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="Name"/> property has been changed.
		/// </summary>
		public event System.EventHandler NameChanged;

		/// <summary>
		/// Gets the leaf <see cref="QualifierTreeItem"/> children.
		/// </summary>
		/// <value>The children leaf items as an <see cref="IEnumerable{T}"/> as a <see cref="QualifierTreeItem"/>.</value>
		public IEnumerable<QualifierTreeItem> LeafChildren
		{
			get
			{
				foreach (QualifierTreeItem item in this.children.Values)
				{
					if (item.Qualifier.HasValue)
					{
						yield return item;
					}
				}
			}
		}

		/// <summary>
		/// Gets the non-leaf <see cref="QualifierTreeItem"/> children.
		/// </summary>
		/// <value>The non-leaf children items as an <see cref="IEnumerable{T}"/> as a <see cref="QualifierTreeItem"/>.</value>
		public IEnumerable<QualifierTreeItem> NonLeafChildren
		{
			get
			{
				foreach (QualifierTreeItem item in this.children.Values)
				{
					if (!item.Qualifier.HasValue)
					{
						yield return item;
					}
				}
			}
		}

		/// <summary>
		/// Gets the number of children under this group.
		/// </summary>
		/// <value>The number of children.</value>
		public int ChildrenCount
		{
			get { return this.children.Count; }
		}

		/// <summary>
		/// Adds the specified child to the tree.
		/// </summary>
		/// <param name="child">The child to add.</param>
		public void Add(QualifierTreeItem child)
		{
			if (this.children.ContainsKey(child.Name))
			{
				// A colliding name is keyed as the name plus a space plus the qualifier's name,
				// e.g. "A" with qualifier "Q" becomes "A Q". A group item has no qualifier, so
				// Value throws InvalidOperationException. A second collision on the combined key
				// throws ArgumentException.
				this.children.Add(child.Name + " " + child.Qualifier.Value.Name, child);
			}
			else
			{
				this.children.Add(child.Name, child);
			}
			// Keys are fixed at insertion, so renaming an added child throws. The setter assigns
			// the new name before raising the event.
			child.NameChanged += new System.EventHandler(this.child_NameChanged);
		}

		/// <summary>
		/// Handles the NameChanged event of the child control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		void child_NameChanged(object sender, System.EventArgs e)
		{
			throw new System.InvalidOperationException("Cannot change the name of a QualifierTreeItem once it has been added to a parent");
		}

		/// <summary>
		/// Gets the specified group name child from the tree.  If the child was not in the tree, it is added.
		/// </summary>
		/// <value>The child.</value>
		public QualifierTreeItem this[string groupName]
		{
			get
			{
				QualifierTreeItem item;
				// The lookup is case-insensitive. A missing group is created and added under
				// groupName. A leaf already keyed under groupName is re-added after the group.
				if (!this.children.TryGetValue(groupName, out item) || item.Qualifier.HasValue)
				{
					QualifierTreeItem leaf = item;
					if (leaf != null)
					{
						this.children.Remove(groupName);
						leaf.NameChanged -= new System.EventHandler(this.child_NameChanged);
					}
					item = new QualifierTreeItem(groupName);
					Add(item);
					if (leaf != null)
					{
						Add(leaf);
					}
				}
				return item;
			}
		}

		internal void AddQualifiers(System.Collections.ICollection collection, QualifierTypes type)
		{
			foreach (IDiogenesDataItem item in collection)
			{
				// Items that are not visible are skipped.
				if (item.Visible)
				{
					QualifierTreeItem parent;
					// An empty group name places the item directly under this node.
					if (item.GroupName.Length == 0)
					{
						parent = this;
					}
					else
					{
						parent = this[item.GroupName];
					}
					var qualifier = new Qualifier(type, item.Channel.Ecu.Name, item.Qualifier);
					parent.AddQualifier(item.Name, qualifier);
				}
			}
		}
		public void AddQualifier(string name, Qualifier qualifier)
		{
			var item = new QualifierTreeItem(name, qualifier);
			Add(item);
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
  /// <summary>
  /// <see cref="RecursiveTreeView"/> and <see cref="EvroRia.Interfaces.INotifyListCollection{T}"/>
  /// see the <see cref="EvroRia.Windows.Forms.RecursiveTreeView"/> for more details.
  /// </summary>
  public class SelectionTreeView<T> : RecursiveTreeView
  {
    #region Properties
    /// <summary>
    /// Get the INotifyListCollection of selected items
    /// </summary>
    public Interfaces.INotifyListCollection<T> SelectedItems
    {
      get { return selectedItems; }
    }
    #endregion

    #region Construction
    /// <summary>
    /// Adding to the container gives the control a Site, which DesignMode depends on; container
    /// must not be null.
    /// </summary>
    protected SelectionTreeView(IContainer container)
    {
      // Required for component.DesignMode to work correctly
      container.Add(this);
      
      // Required for Windows Form Designer support
      InitializeComponent();
      
      // Notify events need to be enabled for us to get callbacks when the 
      // build tree is initiated.
      SetStyle(ControlStyles.EnableNotifyMessage, true);
    }

    protected SelectionTreeView()
    {
      // Required for Windows Form Designer support
      InitializeComponent();

      // Notify events need to be enabled for us to get callbacks when the 
      // build tree is initiated.
      SetStyle(ControlStyles.EnableNotifyMessage, true);
    }
    #endregion

    #region Destruction
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Windows Forms Designer generated code
    
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // SelectionTreeView
      // 
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Attach this treeview to the INotifyListCollection for it's selected
    /// items. Once attached, it will load items in a derived-class specific way,
    /// prohibit looping-behavior (selecting and unselecting) and check the items
    /// present in the attached list.
    /// </summary>
    /// <param name="value">A INotifyListCollection containing links to SelectedItems</param>
    public void Attach(Interfaces.INotifyListCollection<T> value)
    {
      // Unattach if the values are different.
      if (value != selectedItems)
      {
        // Unregister from all attached node events.
        if (selectedItems != null)
        {
          // Unhooked before the swap so the old list no longer drives checks on this tree.
          selectedItems.CollectionCleared -= OnCollectionCleared;
          selectedItems.ItemAdded -= OnItemAdded;
          selectedItems.ItemChanged -= OnItemChanged;
          selectedItems.ItemRemoved -= OnItemRemoved;
        }

        // Unlink
        selectedItems = value;

        // Register for new events
        if (selectedItems != null)
        {
          selectedItems.CollectionCleared += OnCollectionCleared;
          selectedItems.ItemAdded += OnItemAdded;
          selectedItems.ItemChanged += OnItemChanged;
          selectedItems.ItemRemoved += OnItemRemoved;
        }

        // Only enable checking if there is a list.
        if (selectedItems == null)
        {
          // Without an attached list there is nothing to select, so the check boxes are hidden.
          CheckBoxes = false;
        }
        else
        {
          CheckBoxes = true;
        }

        // Refresh the trees because a collection is now linked.
        RefreshTree();
      }
    }

    /// <summary>
    /// Attach this treeview to the INotifyListCollection for it's selected
    /// items. Once attached, it will load items in a derived-class specific way,
    /// prohibit looping-behavior (selecting and unselecting) and check the items
    /// present in the attached list.
    /// </summary>
    /// <param name="value">A INotifyListCollection containing links to SelectedItems</param>
    public void Attach(Interfaces.INotifyListCollection value)
    {
      // Non-generic entry point. Null, or a list whose element type is not T, fails this cast and
      // throws ArgumentException.
      Interfaces.INotifyListCollection<T> selectedItems = value as Interfaces.INotifyListCollection<T>;

      if (selectedItems == null)
      {
        throw new ArgumentException(string.Format(
          CultureInfo.InvariantCulture,
          "Collection must be of type INotifyListCollection<{0}>",
          typeof(T)),
          "value");
      }
      Attach(selectedItems);
    }

    #region Build Tree
    /// <summary>
    /// Causes a clear of the tree and rebuilding of the tree. Nodes are recreated,
    /// the SelectedItems property is used to check. This method ignores DesignMode
    /// behavior and sets the treeBuilding flag.
    /// </summary>
    private void BuildTree()
    {
      if (!IsDisposed)
      {
        if (DesignMode)
        {
          // A rebuild must not be queued while DesignMode is true, because the paint path would
          // reach this throw.
          throw new InvalidOperationException("BuildTree cannot be called when DesignMode is true");
        }

        // Guards against re-entry if OnBuildTree causes another paint notification.
        if (!treeBuilding)
        {
          // This will turn off display updates, which would cause a massive
          // screen flicker as the lengthy list is loaded.
          BeginUpdate();

          // Notify that we are rebuilding.
          treeBuilding = true;
          // Cleared before the rebuild, so a RefreshTree call made during OnBuildTree queues a new
          // rebuild instead of being lost.
          treeDirty = false;

          // Reload everything, and select the first item.
          Nodes.Clear();
          // All nodes are recreated, so the item-to-node map is emptied too; AddListItem refills
          // it.
          itemsToTreeNodes.Clear();

          // Call into the derived class for it to perform it's own logic for
          // loading.
          OnBuildTree();

          // Select the first item in the list, scroll to it if necessary.
          if (Nodes.Count > 0)
          {
            // Every rebuild selects the first root node; any earlier selection is not kept.
            SelectedNode = Nodes[0];
            Nodes[0].EnsureVisible();
          }

          // We're done.
          treeBuilding = false;

          // Begin listening for mouse events and display updates.
          EndUpdate();
        }
      }
    }

    /// <summary>
    /// Notify message handling. Here we detect if we have been dirtied in the event
    /// handler thread context, and rebuild the tree when the next paint message
    /// arrives, so that it takes place outside of the event handler.
    /// </summary>
    protected override void OnNotifyMessage(Message m)
    {
      // If the tree has been dirtied, rebuild it on the paint message.
      const int WM_PAINT = 0x000F;
      // The rebuild is deferred to the paint message so that it never runs inside a collection
      // event handler.
      if (m.Msg == WM_PAINT && treeDirty)
      {
        BuildTree();
      }

      base.OnNotifyMessage(m);
    }

    /// <summary>
    /// Call this method to queue an event to rebuild the tree. This will cause
    /// BuildTree to be called outside of the event handler.
    /// </summary>
    public void RefreshTree()
    {
      // Several RefreshTree calls before the next paint collapse into a single rebuild.
      if (!treeDirty)
      {
        treeDirty = true;

        // This causes the notify message to be sent.
        Invalidate();
      }
    }

    /// <summary>
    /// Derived-class implementation of tree reloading.
    /// the SelectedItems property is used to check. Use BuildTree
    /// of SelectionTreeView.
    /// </summary>
    protected virtual void OnBuildTree()
    {
    }

    /// <summary>
    /// Adds a list item directly to the tree root's node collection
    /// </summary>
    protected void AddListItem(String name, object tag)
    {
      AddListItem(name, tag, Nodes);
    }

    /// <summary>
    /// Add a TreeNode to the root's collection, and checks it if it contains an
    /// item of the selection type.
    /// </summary>
    protected void AddListItem(TreeNode node)
    {
      AddListItem(node, Nodes);
    }

    /// <summary>
    /// Create a TreeNode and add it to the specified node collection, checking it
    /// if it is contained in the SelectedItems
    /// </summary>
    protected void AddListItem(String name, object tag, TreeNodeCollection parentCollection)
    {
      TreeNode node = new TreeNode(name);
      node.Tag = tag;
      AddListItem(node, parentCollection);
    }


    /// <summary>
    /// Add a TreeNode to the specified node collection, and checks it if it contains an
    /// item of the selection type.
    /// </summary>
    protected void AddListItem(TreeNode node, TreeNodeCollection parentCollection)
    {
      if (node == null)
      {
        throw new ArgumentNullException("node", "Must be a valid tree node");
      }

      if (parentCollection == null)
      {
        throw new ArgumentNullException("parentCollection", "Must be a valid tree node collection");
      }

      // Add to the parent
      parentCollection.Add(node);
      
      // Check it if it is in the list
      if (node.Tag is T)
      {
        // Only nodes whose Tag is a T take part in syncing selections; a null Tag never matches,
        // so no null keys enter the map.
        T listItem = (T)node.Tag;
        
        if (selectedItems != null && selectedItems.Contains(listItem))
        {
			// This is a change made in code, so OnBeforeCheck finds the item already in the list
			// and lets the check through without modifying the list.
			RecursiveTreeView.GuardedCheck(node, true);
        }
        else
        {
			RecursiveTreeView.GuardedCheck(node, false);
        }

        // Add it to the list of tree nodes linked to the item.
        List<TreeNode> linkedNodes = null;
        // The same item may appear under several nodes; all of them are kept so their checks
        // change together.
        if (!itemsToTreeNodes.ContainsKey(listItem))
        {
          linkedNodes = new List<TreeNode>();
          itemsToTreeNodes.Add(listItem, linkedNodes);
        }
        else
        {
          linkedNodes = itemsToTreeNodes[listItem];
        }

        linkedNodes.Add(node);
      }
    }
    #endregion

    #region INotifyList Handling
    /// <summary>
    /// Handle BeforeCheck events, this will add/remove items from the selected items
    /// collection, checking the tree node appropriately.
    /// The check is archived by determining if a node is a leaf node (no children) and then
    /// checking to see if it is containted in the collection. Non-leaf nodes are recursively
    /// handled by RecursiveTreeView.
    /// </summary>
    protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
    {
      // Runs first: for a parent node clicked by the user, the base sets the leaves and cancels.
      // The code below acts only on leaves.
      base.OnBeforeCheck(e);

      if (selectedItems != null)
      {
        // The SelectedItems list may have large overhead for making
        // modifications, display a wait-cursor during this process.
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

        // If we are a leaf node, add/remove the current item to/from the list.
        if (e.Node.Nodes.Count == 0)
        {
          // Set to true only when this handler changed the list. The list's own event has then
          // already checked or unchecked the node through OnItemAdded or OnItemRemoved, so the
          // original toggle is dropped.
          bool cancel = false;
          
          // To manipulate the node, we must check the tag type.
          if (e.Node.Tag is T)
          {
            T item = (T)e.Node.Tag;

            // If not checked, the SelectedItem's list needs this item, otherwise it can
            // be removed from the collection.
            if (!e.Node.Checked)
            {
              if (!selectedItems.Contains(item))
              {
                selectedItems.Add(item);
                cancel = true;
              }
            }
            else
            {
              if (selectedItems.Contains(item))
              {
                selectedItems.Remove(item);
                cancel = true;
              }
            }
          }

          // If an event was fired on our linked collection, don't allow
          // the default behavior.
          e.Cancel = cancel;
        }
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
      }
    }

    // When the selected items collection clears, all checks must be removed.
    private void OnCollectionCleared(object sender, EventArgs e)
    {
      // A cleared list unchecks every leaf, and parents follow from their leaves.
      CheckAll(false);
    }

    // If an item is added to the selected items collection, the linked nodes
    // must be checked.
    private void OnItemAdded(object sender, Interfaces.CollectionChangedEventArgs<T> e)
    {
      // Items with no node in the current tree are ignored.
      if (itemsToTreeNodes.ContainsKey(e.Item))
      {
        foreach (TreeNode node in itemsToTreeNodes[e.Item])
        {
			RecursiveTreeView.GuardedCheck(node, true);
        }
      }
    }

    // If an item is removed from the selected items collection, the corresponding nodes
    // must be unchecked.
    private void OnItemRemoved(object sender, Interfaces.CollectionChangedEventArgs<T> e)
    {
      if (itemsToTreeNodes.ContainsKey(e.Item))
      {
        foreach (TreeNode node in itemsToTreeNodes[e.Item])
        {
			RecursiveTreeView.GuardedCheck(node, false);
        }
      }
    }

    // If an item is changed, we must correct check the corresponding tree nodes.
    private void OnItemChanged(object sender, Interfaces.ItemChangedEventArgs<T> e)
    {
      // Handle removal of an old value
      if (itemsToTreeNodes.ContainsKey(e.OldValue))
      {
        // Old nodes are unchecked before new nodes are checked, so when OldValue equals NewValue
        // the nodes end up checked.
        foreach (TreeNode node in itemsToTreeNodes[e.OldValue])
        {
			RecursiveTreeView.GuardedCheck(node, false);
        }
      }

      // Handle insertion of a new value.
      if (itemsToTreeNodes.ContainsKey(e.NewValue))
      {
        foreach (TreeNode node in itemsToTreeNodes[e.NewValue])
        {
			RecursiveTreeView.GuardedCheck(node, true);
        }
      }
    }
    #endregion

    #region Private Fields
    private System.ComponentModel.Container components = null;

    // The INotifyCollection we are linked to
    private Interfaces.INotifyListCollection<T> selectedItems;
    /// <summary>
    /// Keys are compared with T's Equals and GetHashCode. The map is rebuilt together with the
    /// nodes in BuildTree.
    /// </summary>
    private Dictionary<T, List<TreeNode>> itemsToTreeNodes = new Dictionary<T, List<TreeNode>>();

    // In BuildTree, the TreeView must be cleared and repopulated.  Any calls that cause
    // notified events on linked collections will cause model-view desynchronizations and
    // cause runtime exceptions.
    // These flags are used to prevent that sort of looping error.
    private bool treeBuilding;
    /// <summary>
    /// Set by RefreshTree and cleared in BuildTree; while it is true, the next WM_PAINT triggers a
    /// rebuild.
    /// </summary>
    private bool treeDirty;
    #endregion
  }
}

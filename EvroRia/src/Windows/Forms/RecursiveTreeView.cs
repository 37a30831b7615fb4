using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
  /// <summary>
  /// Selection TreeView performs work on children when a TreeNode
  /// containing children is selected. All children will be checked
  /// if the parent is checked, all will similarly be unchecked when
  /// the parent is unchecked.
  /// </summary>
  public class RecursiveTreeView : TreeView
	{
    // Disable double-click behavior
    private const int WM_LBUTTONDBLCLK = 515;

    /// <summary>
    /// Default constructor.
    /// </summary>
		public RecursiveTreeView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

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

    private System.ComponentModel.Container components = null;

    #region Windows Forms Designer generated code
    
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // RecursiveTreeView
      // 
      this.ResumeLayout(false);

    }
    #endregion

    // Disable double-click behavior
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    protected override void WndProc(ref System.Windows.Forms.Message m)
    {
      // Ignore all double-click actions to prevent the default
      // behavior.
      if (m.Msg == WM_LBUTTONDBLCLK )
      {
        // Dropping the message means a left double-click has no effect at all on this tree.
        return;
      }

      base.WndProc(ref m);
    }

    /// <summary>
    /// Handles the BeforeCheck event, this will check/uncheck TreeNode's children.
    /// </summary>
    protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
    {
      // Nodes with children are never toggled directly by the user. Their leaves are set instead,
      // and the parent follows through OnAfterCheck. Action Unknown marks a change made in code,
      // such as UpdateNodeCheck setting a parent, and that change must pass or parents could never
      // be updated.
      if (e.Node.Nodes.Count != 0 && e.Action != TreeViewAction.Unknown) 
      {
        RecursiveCheck(e.Node.Nodes, !e.Node.Checked);
        // Cancelled so that a parent's state comes only from its children.
        e.Cancel = true;                
      }
    
      base.OnBeforeCheck (e);
    }

    /// <summary>
    /// Handles the AfterCheck event, updates the parents check status.
    /// </summary>
    protected override void OnAfterCheck(TreeViewEventArgs e)
    {
      // Only leaf changes start the upward pass. Parents set by UpdateNodeCheck carry on the
      // recursion themselves.
      if (e.Node.Nodes.Count == 0)
      {
        UpdateNodeCheck(e.Node.Parent);
      }
      
      base.OnAfterCheck (e);
    }

    /// <summary>
    /// This function updates the check state of a node based on it's children.
    /// if all children are checked, it will check the node, otherwise it will
    /// uncheck the node. It is recursive, and will work with the parent node
    /// and so on.
    /// </summary>
    /// <param name="node">The node who's check state must be updated</param>
    private static void UpdateNodeCheck(TreeNode node)
    {
      // Check for null node and nodes without children.
      if (node != null && node.Nodes.Count > 0)
      {
        // Check if all children are checked
        bool chk = true;
        // A parent is checked only if every child is checked. For example, with 2 of 3 children
        // checked the parent ends unchecked.
        foreach (TreeNode childNode in node.Nodes)
        {
          if (!childNode.Checked)
          {
            chk = false;
            break;
          }
        }

        // Only check if the check would create a change.
        if (node.Checked != chk)
        {
          // Don't create an event loop
          node.Checked = chk;

          // Recurse
          UpdateNodeCheck(node.Parent);
        }
      }
    }

    /// <summary>
    /// This function checks or unchecks all the leaf nodes below the given
    /// node collection.
    /// </summary>
    private static void RecursiveCheck(TreeNodeCollection nodes, bool check)
    {
      // Check/uncheck children
      foreach (TreeNode node in nodes)
      {
        // Only leaves are set; intermediate nodes are updated from their leaves through
        // OnAfterCheck.
        if (node.Nodes.Count == 0)
        {
          GuardedCheck(node, check);
        }
        else if (node.Nodes.Count > 0)
        {
          RecursiveCheck(node.Nodes, check);
        }
      }
    }

    /// <summary>
    /// Checks a node only if its check state would change.
    /// </summary>
    /// <param name="node">The node to check</param>
    /// <param name="check">Check true/false</param>
    public static void GuardedCheck(TreeNode node, bool check)
    {
      // When the state is unchanged, nothing is assigned, so no BeforeCheck or AfterCheck events
      // fire.
      if (node.Checked != check)
      {
        node.Checked = check;
      }
    }

    /// <summary>
    /// Check all the nodes in the tree.
    /// </summary>
    public void CheckAll(bool check)
    {
      // Works through the leaves, so parent nodes end up matching through the AfterCheck handling.
      RecursiveCheck(Nodes, check);
    }
  }
}

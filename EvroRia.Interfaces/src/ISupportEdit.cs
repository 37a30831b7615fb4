namespace EvroRia.Interfaces
{
    /// <summary>
    /// Each Can property pairs with the method of the same name. The container reads the Can
    /// property to decide whether to offer that command on its context menu, so the two should
    /// agree. Copy and Cut both send material to the clipboard; only Cut also removes it from the
    /// widget. Delete removes material without using the clipboard, and Paste brings clipboard
    /// content into the widget.
    /// </summary>
    public interface ISupportEdit
    {
        /// <summary>
        /// Used to determine whether to offer copy on a context menu.
        /// </summary>
        bool CanCopy { get; }

        /// <summary>
        /// Used to determine whether to offer cut on a context menu.
        /// </summary>
        bool CanCut { get; }

        /// <summary>
        /// Used to determine whether to offer paste on a context menu.
        /// </summary>
        bool CanPaste { get; }

        /// <summary>
        /// Used to determine whether to offer delete on a context menu.
        /// </summary>
        bool CanDelete { get; }

        /// <summary>
        /// Used to determine whether to offer select all on a context menu.
        /// </summary>
        bool CanSelectAll { get; }

        /// <summary>
        /// Used to determine whether to offer undo on a context menu.
        /// </summary>
        bool CanUndo { get; }

        /// <summary>
        /// Used when the container wants to send the selected material to the clipboard.
        /// </summary>
        void Copy();

        /// <summary>
        /// Used when the container wants to send the selected material to the clipboard.
        /// This method should remove the material from this.Widget()
        /// </summary>
        void Cut();

        /// <summary>
        /// Used when the container wants to paste material from the clipboard into the widget.
        /// </summary>
        void Paste();

        /// <summary>
        /// Used when the container wants to remove material from the widget.
        /// </summary>
        void Delete();

        /// <summary>
        /// Used when the container wants to select all material in the widget.
        /// </summary>
        void SelectAll();

        /// <summary>
        /// Used when the container wants to undo the last edit operation.
        /// </summary>
        void Undo();
    }
}

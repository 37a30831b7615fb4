using System;
using System.Collections.Generic;

namespace EvroRia.FileConversion {

    /// <summary>Event arguments used when the selected file changes in the left panel</summary>
    public class SelectedFileChangeEventArgs : EventArgs {
        /// <summary>Files that the user has selected in the left panel</summary>
        private IList<ExportFile> selectedFiles;

        /// <summary>Gets the files that the user has selected in the left panel</summary>
        public IList<ExportFile> SelectedFiles { get { return selectedFiles; } }

        /// <summary>Initializes a new instance of the SelectedFileChangeEventArgs class</summary>
        /// <param name="selectedFiles">The files that the user has selected</param>
        public SelectedFileChangeEventArgs(IList<ExportFile> selectedFiles) {
            // The list is stored as given, not copied, so later changes by the caller show through
            // SelectedFiles.
            this.selectedFiles = selectedFiles;
        }
    }
}

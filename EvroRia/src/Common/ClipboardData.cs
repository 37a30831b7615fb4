namespace EvroRia.Common
{
    #region Using Directives
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;
    #endregion

    /// <summary>
    /// Class that conveniently encapsulates the translation of a List (CSV) to a DataFormats.CSV,
    /// DataFormats.Text, DataFormats.SymbolicLink, and any other version used across Drum Roll forms.
    /// 
    /// </summary>
    public class ClipboardData
    {
        #region Fields
        /// <summary>
        /// Callers fill these builders through the properties. Nothing reaches the clipboard until
        /// SetDataToClipboard runs.
        /// </summary>
        private StringBuilder csvBuilder = new StringBuilder();
        private StringBuilder textBuilder = new StringBuilder();
        private ClipboardSymbolicLink symbolicLink = new ClipboardSymbolicLink();
        #endregion
        #region Constructors
        public ClipboardData()
        { }
        #endregion
        #region Properties
        /// <summary>
        /// CSV data that has had SetDataToClipboard() called.
        /// </summary>
        public StringBuilder Csv
        {
            get { return this.csvBuilder; }
        }
        /// <summary>
        /// Text data that has had SetDataToClipboard() called.
        /// </summary>
        public StringBuilder Text
        {
            get { return this.textBuilder; }
        }
        /// <summary>
        /// The old Drum Roll implementation of data clean-up than allows the copied data to be used as a the starting
        /// point for column substitution, channel scaling, or data filtering.
        /// </summary>
        public ClipboardSymbolicLink SymbolicLink
        {
            get { return this.symbolicLink; }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Copies the builders' contents at call time, so later appends need another call. Windows
        /// Forms clipboard calls require an STA thread.
        /// </summary>
        public void SetDataToClipboard()
        {
            DataObject data = new DataObject();
            // The CSV format is supplied as a read-only UTF-8 byte stream rather than a string.
            System.IO.MemoryStream stream1 = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(this.csvBuilder.ToString()), false);
            data.SetData(DataFormats.CommaSeparatedValue, stream1);
            data.SetData(DataFormats.Text, this.textBuilder.ToString());
            data.SetData(DataFormats.SymbolicLink, this.symbolicLink.ToString());
            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(data, true);
        }
        #endregion
    }
}

namespace EvroRia.FileConversion
{
    using System;
    using System.IO;
    using System.Text;
    
    /// <summary>
    /// Writes files as CSV file.
    /// </summary>
    internal class WriteCsv : WriterBase
    {
        #region Constructor/Destructor

        /// <summary>
        /// Finalizer
        /// </summary>
        ~WriteCsv()
        {
            this.Dispose(false);
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Opens a StreamWriter to the specified file
        /// </summary>
        /// <param name="file">File that needs to be opened to write to</param>
        public override void Open(string file)
        {
            // Any extension other than .csv, in any letter case, is rejected before a file is
            // created.
            if (!string.Equals(Path.GetExtension(file), ".csv", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("File must be of type .CSV");
            }

            this.file = new FileInfo(file);
            // false overwrites an existing file. ASCII encoding cannot represent °, which is why
            // Format replaces it.
            this.stream = new StreamWriter(this.file.FullName, false, Encoding.ASCII);
        }

        /// <summary>
        /// Returns a new instance of this object type
        /// </summary>
        /// <returns>An IFileWriter of type WriteCsv</returns>
        public override IFileWriter CreateNewInstance()
        {
            return new WriteCsv();
        }

        /// <summary>
        /// Formats text for csvFiles
        /// </summary>
        /// <param name="text">Text to format</param>
        /// <returns>Formatted Text</returns>
        protected override string Format(string text)
        {
            // Every field is quoted and followed by a comma, so each row ends with a trailing
            // comma: 12° becomes "12deg",
            return "\"" + text.Replace( "°", "deg" ) + "\",";
        }

        #endregion Methods
    }
}

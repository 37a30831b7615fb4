/*
 * Writes cells to a text file with a semicolon after each cell, puts quotes around any cell that
 * contains a semicolon, and writes the degree sign as deg.
 */
namespace EvroRia.FileConversion
{
    using System.Globalization;
    using System.IO;

    internal class WriteVectorFormat : WriterBase
    {
        ~WriteVectorFormat()
        {
            this.Dispose(false);
        }

        public override void Open(string file)
        {
            this.file = new FileInfo(file);
            this.stream = new StreamWriter(this.file.FullName);
        }

        public override IFileWriter CreateNewInstance()
        {
            return new WriteVectorFormat();
        }

        protected override string Format(string text)
        {
            var quote = text.Contains(";") ? "\"" : string.Empty;
            // Example: a; b becomes "a; b"; and °C becomes degC;
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}{0};", quote, text.Replace("°", "deg"));
        } 
    }
}

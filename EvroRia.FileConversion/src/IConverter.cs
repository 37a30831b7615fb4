using System;
using System.IO;
using EvroRia.UnitConversion;

namespace EvroRia.FileConversion
{
    /// <summary>
    /// Converters are disposable, so whoever creates one should dispose it once conversion ends.
    /// The writer passed to SetWriter is a separate disposable object, and this contract does not
    /// tie its lifetime to the converter's.
    /// </summary>
    internal interface IConverter : IDisposable
    {
        /// <summary>
        /// Raised while a conversion is in progress
        /// </summary>
        event EventHandler<ProgressEventArgs> Progress;
        /// <summary>
        /// The sampling interval of the output
        /// </summary>
        TimeSpan Resolution { get; set; }
        /// <summary>
        /// The first point in time to convert
        /// </summary>
        DateTime StartTime { get; set; }
        /// <summary>
        /// The last point in time to convert
        /// </summary>
        DateTime EndTime { get; set; }
        /// <summary>
        /// The file to convert
        /// </summary>
        FileInfo SourceFile { get; set; }
        bool ValueDeltaOnly { get; set; }
        /// <summary>
        /// Selects the unit system that converted values are written in.
        /// </summary>
        UnitsSystemSelection UnitSystem { get; set; }
        bool ExportInstruments { get; set; }
        bool DoFileConversion { get; set; }
        bool ExportEcuInfo { get; set; }
        bool ExportFaults { get; set; }
        bool ExportLabels { get; set; }
        bool SplitEcusIntoMultipleFiles { get; set; }
        /// <summary>
        /// Sets the writer that receives the converted output
        /// </summary>
        /// <param name="writer"></param>
        void SetWriter(IFileWriter writer);
        /// <summary>
        /// Converts the source file to the specified destination
        /// </summary>
        /// <param name="destinationPath"></param>
        void Convert(string destinationPath);
    }
}

using System;
using System.Collections.Generic;

namespace EvroRia.FileConversion
{
    /// <summary>
    /// Call Open before any write method, since Open sets the file the text goes to. Close ends
    /// that file. The writer is also disposable and should be disposed when done. CreateNewInstance
    /// gives a separate writer, for example when output is split across several files.
    /// </summary>
    public interface IFileWriter : IDisposable
    {
        /// <summary>
        /// Writes the contents of the sequence of strings with a new line.
        /// </summary>
        /// <param name="text"></param>
        void WriteLine(IEnumerable<string> text);
        /// <summary>
        /// Writes a string with a new line.
        /// </summary>
        /// <param name="text"></param>
        void WriteLine(string text);
        /// <summary>
        /// Inserts <it>count</it> number of new lines to the output stream
        /// </summary>
        /// <param name="count"></param>
        void NewLine(int count);
        /// <summary>
        /// Inserts the default number of new lines to the output stream
        /// </summary>
        void NewLine();
        /// <summary>
        /// Writes a string to the output stream
        /// </summary>
        /// <param name="text"></param>
        void Write(string text);
        /// <summary>
        /// Writes the contents of the sequence of strings to the output stream
        /// </summary>
        /// <param name="text"></param>
        void Write(IEnumerable<string> text);
        /// <summary>
        /// Opens the specified file for writing
        /// </summary>
        /// <param name="file"></param>
        void Open(string file);
        /// <summary>
        /// Closes the output file stream.
        /// </summary>
        void Close();
        /// <summary>
        /// Instantiates a new FileWriter
        /// </summary>
        /// <returns></returns>
        IFileWriter CreateNewInstance();
    }
}

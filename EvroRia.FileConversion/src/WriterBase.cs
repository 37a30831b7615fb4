/*
 * Base for text writers. Derived classes open the stream in Open, decide in Format how one cell is
 * rendered, and build fresh writers of their own type in CreateNewInstance for per-channel files.
 * Write and WriteLine pass each string through Format and add no separator of their own, so cell
 * delimiters come only from Format. Write leaves the row open until NewLine or WriteLine ends it.
 */
namespace EvroRia.FileConversion
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    #endregion

    internal abstract class WriterBase : IFileWriter
    {
        #region Fields (3)

        /// <summary>
        /// Set by the derived Open; every write method expects Open to have run first.
        /// </summary>
        protected StreamWriter stream;
        protected FileInfo file;
        protected bool disposed = false;

        #endregion

        #region Constructors (2)

        protected WriterBase()
        {
        }

        ~WriterBase()
        {
            this.Dispose(false);
        }

        #endregion

        #region Methods (9)

        // Public Methods (8) 

        public void WriteLine(IEnumerable<string> text)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var str in text)
            {
                stringBuilder.Append(Format(str));
            }
            stream.WriteLine(stringBuilder.ToString());
        }

        public void WriteLine(string text)
        {
            stream.WriteLine(Format(text));
        }

        public void NewLine(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                // After WriteLine, NewLine(2) adds two blank lines; after Write, the first call
                // only ends the open row.
                stream.WriteLine();
            }
        }

        public void NewLine()
        {
            stream.WriteLine();
        }

        public void Write(IEnumerable<string> text)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var str in text)
            {
                stringBuilder.Append(Format(str));
            }
            stream.Write(stringBuilder.ToString());
        }

        public void Write(string text)
        {
            stream.Write(Format(text));
        }

        public void Close()
        {
            this.stream.Close();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public abstract void Open(string file);

        public abstract IFileWriter CreateNewInstance();

        // Protected Methods (2)

        protected virtual void Dispose(bool disposing)
        {
            // The flag stops repeated Dispose calls from closing the stream again. The stream is
            // closed only on explicit disposal and not from the finalizer, where the StreamWriter
            // may already be finalized.
            if (!disposed)
            {
                if (disposing && this.stream != null)
                {
                    this.stream.Close();
                }
            }

            disposed = true;
        }

        /// <summary>
        /// Returns the rendered cell, including any delimiter the format needs.
        /// </summary>
        protected abstract string Format(string text);

        #endregion
    }
}

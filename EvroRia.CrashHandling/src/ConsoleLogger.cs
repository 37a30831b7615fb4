/*
 * Keeps text written to it in memory so it can be read back as one string. It keeps at most two
 * buffers. Once the current buffer is past the size limit, the next write moves it to the back
 * slot and starts a fresh one, so text older than the previous buffer is dropped.
 */
using System.IO;
using System.Text;
using System.Globalization;

namespace EvroRia.CrashHandling
{
    public class ConsoleLogger : TextWriter
    {
        #region Constants

        /// <summary>
        /// Swap threshold in characters, also used as each buffer's starting capacity. A buffer is
        /// only swapped after it already exceeds this, so one long write can push it past the
        /// limit.
        /// </summary>
        private const int bufferSize = 512 * 1024;

        #endregion Constants

        #region Variables

        private StringBuilder output = new StringBuilder();
        private StringBuilder oldOutput;

        #endregion Variables

        #region Properties

        public string ConsoleOutput
        {
            get
            {
                string result;
                if (oldOutput != null)
                {
                    result = oldOutput.ToString() + output.ToString();
                }
                else
                {
                    result = output.ToString();
                }
                return result;
            }
        }

        #endregion Properties

        #region Structors

        public ConsoleLogger()
            : base(CultureInfo.InvariantCulture)
        {
            output.EnsureCapacity(bufferSize);
        }

        #endregion Structors
	
        #region Methods

        public override Encoding Encoding
        {
            get { return Encoding.Unicode; }
        }

        public override void WriteLine(string value)
        {
            if (output.Length > bufferSize)
                SwapBuffers();

            output.Append(value);
            output.Append("\r\n");
        }

        public override void Write(string value)
        {
            if (output.Length > bufferSize)
                SwapBuffers();

            output.Append(value);
        }

        private void SwapBuffers()
        {
            // Whatever the back slot held before is discarded here.
            oldOutput = output;
            output = new StringBuilder();
            output.EnsureCapacity(bufferSize);
        }

        public override string ToString()
        {
            if (oldOutput == null)
            {
                return output.ToString();
            }
            return oldOutput.ToString() + output.ToString();
        }

        #endregion Methods
    }
}

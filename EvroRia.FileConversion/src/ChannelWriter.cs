namespace EvroRia.FileConversion
{
    using System.Collections.Generic;
    using SapiLayer1;

    /// <summary>
    /// Container class for IFileWriter and for the list of Channels that will eventually be written to that IFileWriter.
    /// </summary>
    public class ChannelWriter
    {
        #region Constructor/Destructor

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="fileWriter">IFileWriter that will eventually have data written to it.</param>
        public ChannelWriter(IFileWriter fileWriter)
        {
            // The writer is kept as given; closing it is left to the converter.
            this.FileWriter = fileWriter;
        }

        #endregion

        #region Types

        /// <summary>
        /// IFileWriter that will eventually have data written to it.
        /// </summary>
        public IFileWriter FileWriter { get; private set; }

        #endregion
        
        #region Channel

        /// <summary>
        /// Created once and never replaced. Channels returns this same list, so callers add
        /// channels to it directly.
        /// </summary>
        private List<Channel> channels = new List<Channel>();

        /// <summary>
        /// List of Channels that will write to the associated IFileWriter object.
        /// </summary>
        public IList<Channel> Channels
        {
            get { return this.channels; }
        }

        #endregion
    }
}

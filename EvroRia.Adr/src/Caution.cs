namespace EvroRia.Adr
{
    /// <summary>
    /// Encapsulates a caution read from an ADF file.
    /// </summary>
    public class Caution
    {
        /// <summary>
        /// Set once in the constructor and never changed. No values are checked, so either may be
        /// null.
        /// </summary>
        private string title;
        private string value;

        /// <summary>
        /// Construct a caution with the specified title and value.
        /// </summary>
        /// <param name="title"> The title of the message box </param>
        /// <param name="value"> The message to display iin the message box </param>
        public Caution(string title, string value)
        {
            this.title = title;
            this.value = value;
        }

        /// <summary>
        /// Gets the title of the message box.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return title; }
        }

        /// <summary>
        /// Gets the value of the message box.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            get { return value; }
        }

    }
}

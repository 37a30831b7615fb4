namespace EvroRia.Settings
{
    public class StringSetting
    {
        /// <summary>
        /// The default value is the empty string, not null. The other constructor stores whatever
        /// it is given, including null.
        /// </summary>
        public StringSetting()
        {
            value = string.Empty;
        }

        public StringSetting(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// Gets or sets the value of the string.
        /// </summary>
        /// <value>The value of the string.</value>
        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        private string value;
    }
}

using System.Xml;

namespace EvroRia.Adr
{
    /// <summary>
    /// the Range class is used to hold a min and max value in which a Quantity can Pass 
    /// or which the Number of Occurances or a fault can fall between.
    /// </summary>
    class Range
    {
        /// <summary>
        /// string containing the range minimum
        /// </summary>
        string low;
        /// <summary>
        /// string containing the range maximum
        /// </summary>
        string high;

        /// <summary>
        /// Constructor to contstruct the range object.
        /// </summary>
        /// <param name="lowElement">Low to initialize as part of the range</param>
        /// <param name="highElement">High to initialize as part of the range</param>
        public Range(XmlNode lowElement, XmlNode highElement)
        {
            // A missing element leaves that bound null, so callers must allow an open end. Values
            // stay strings and are never parsed here.
            if (lowElement != null)
            {
                // Trim removes spaces and line breaks around the XML text: " 5 " becomes "5".
                low = lowElement.InnerText.Trim();
            }
            if (highElement != null)
            {
                high = highElement.InnerText.Trim();
            }
        }

        /// <summary>
        /// Property to retrieve the Low value of the Range.
        /// </summary>
        public string Low
        {
            get
            {
                return low;
            }
        }

        /// <summary>
        /// Property to retrieve the High value of the Range.
        /// </summary>
        public string High
        {
            get
            {
                return high;
            }
        }
    }


}

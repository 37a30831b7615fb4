using System.Collections.Generic;

using SapiLayer1;
using EvroRia.Common;
using EvroRia.UnitConversion;

namespace EvroRia.Adr
{
    /// <summary>
    /// This class has 2 variables which contain the Data items and codes.
    /// The instrument dictionary is, like a dictionary is, a string associated with an Instrument Data class.
    /// This instrument dictionary will have the reference attribute and a Instrument data object to give access to a full description
    /// of the instrument defined by the reference attribute. 
    /// The codes dictionary is a Code object with an associated sapiLayer fault code.
    /// </summary>
    public class TroubleshootingData
    {
        /// <summary>
        /// instruments is the data item object.
        /// The dictionary is a string associated with an item meta data class
        /// This is being used to get a full description of the instrument being troubleshooted.
        /// This has the reference attribute and instrument data object to access all the information
        /// about the instrument defined by the reference attribute.
        /// </summary>
        Dictionary<string, InstrumentData> instruments = new Dictionary<string, InstrumentData>();

        /// <summary>
        /// A collection of typed object. Each object has an associated typed value.
        /// This codes is a Code associated with the SapiLayer1 faultcode.
        /// </summary>
        Dictionary<Code, FaultCode> codes = new Dictionary<Code, FaultCode>();

        /// <summary>
        /// The currently selected DTC or supported diagnostic function.
        /// </summary>
        Code selectedCode;

        /// <summary>
        /// This function gives access to the dictionary containing the  instruments
        /// </summary>
        public Dictionary<string, InstrumentData> Instruments
        {
            get
            {
                // This returns the live dictionary, not a copy, so callers change the stored data
                // directly. Entries may be null placeholders for refs.
                return instruments;
            }
        }

        /// <summary>
        /// This function gives access to the codes
        /// </summary>
        public Dictionary<Code, FaultCode> Codes
        {
            get
            {
                // Also the live dictionary, shared with every caller.
                return codes;
            }
        }

        /// <summary>
        /// This function gets and sets the selectedCode
        /// </summary>
        public Code SelectedCode
        {
            get
            {
                return selectedCode;
            }
            set
            {
                selectedCode = value;
            }
        }

        /// <summary>
        /// This function adds the uniqueRef and an instrument to the instrument dictionary
        /// </summary>
        /// <param name="uniqueRef">This is the reference attribute</param>
        /// <param name="item">An instrument item to add to the dictionary</param>
        /// <example>
        /// This example demonstrates using the Add method
        /// <code>
        /// TroubleshootingData theData = new TroubleshootingData();
        /// theData.Add(uniqueRef, item);
        /// </code>
        /// </example>
        public void Add(string uniqueRef, InstrumentData item)
        {
            // Add throws ArgumentException on a duplicate key, while the indexer setter
            // overwrites. Null items are accepted and serve as placeholders.
            instruments.Add(uniqueRef, item);
        }

        /// <summary>
        /// Returns a bool value denoting if the key is present in the instrument
        /// </summary>
        /// <param name="key"> A string variable to check for the key in the dictionary</param>
        /// <returns>
        /// True if the key is present in the dictionary
        /// False if not found in the dictionary
        /// </returns>
        public bool ContainsKey(string key)
        {
            // Use this before the indexer when a key may be absent.
            return instruments.ContainsKey(key);
        }

        /// <summary>
        /// This procedure gets the instrument associated with the uniqueRef in the instrument dictionary.
        /// Or it sets a new value in the dictionary
        /// </summary>
        /// <param name="uniqueRef">This is the reference attribute</param>
        public InstrumentData this[string uniqueRef]
        {
            get
            {
                // An unknown key throws KeyNotFoundException. A reserved ref returns null.
                return instruments[uniqueRef];
            }
            set
            {
                // The setter adds or replaces without error, which is how a null placeholder is
                // filled.
                instruments[uniqueRef] = value;
            }
        }

    }
}

using System;
using System.Linq;
using System.Xml;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Net
{
    /// <summary>
    /// Encapsulates an automatic operation requested by a station.
    /// </summary>
    public class AutomaticOperation
    {
        #region Properties
        /// <summary>
        /// Gets the unit associated with the automatic operation request.
        /// </summary>
        public UnitInformation Unit { get; private set; }

        /// <summary>
        /// Gets the reason provided for the the automatic operation.
        /// </summary>
        public string Reason { get; private set; }

        /// <summary>
        /// Gets the time the automatic operation was requested.
        /// </summary>
        public string Time { get; private set; }

        /// <summary>
        /// Gets the author who requested the automatic operation.
        /// </summary>
        public string Author { get; private set; }

        /// <summary>
        /// Gets the device on which the operation is to be performed.
        /// </summary>
        public string Device { get; private set; }

        /// <summary>
        /// Gets the type of operation.
        /// </summary>
        /// <remarks>This value must be compatible with the OperationType enum.</remarks>
        public AutomaticOperationType OperationType { get; private set; }

        /// <summary>
        /// Gets the detail associated with the automatic operation.
        /// </summary>
        public string Detail { get; private set; }

        /// <summary>
        /// Determines if an automatic operation has been completed or not.
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        /// Gets the index of the automatic operation in the list of operations.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Gets the associated Sapi channel for the selected operation.
        /// </summary>
        public Channel Channel
        {
            get
            {
                // Evaluated on every access, not cached. The match on the ECU name is exact and
                // case-sensitive. The result is null when no open channel has that name.
                return SapiManager.GlobalInstance.Sapi.Channels.FirstOrDefault(ch => ch.Ecu.Name.Equals(Device));
            }
        }
        #endregion Properties

        #region Construction
        /// <summary>
        /// Creates a new AutomaticOperation from the given xml node.
        /// </summary>
        /// <param name="node">The xml node containing the automatic operation.</param>
        /// <param name="unit">A reference to the unit that the automatic operation will be occuring on.</param>
        internal AutomaticOperation(XmlNode node, UnitInformation unit)
        {
            Unit = unit;
            // These attributes are required. A missing one makes the indexer return null and the
            // constructor throws NullReferenceException.
            Reason = node.Attributes["reason"].Value;
            Time = node.Attributes["time"].Value;
            Author = node.Attributes["author"].Value;
            Device = node.Attributes["device"].Value;
            // Parsing ignores case because Write stores the type in lower case. An unknown name
            // throws ArgumentException.
            OperationType = (AutomaticOperationType)Enum.Parse(typeof(AutomaticOperationType), node.Attributes["type"].Value, true);
            Detail = node.Attributes["detail"].Value;

            // "completed" is optional. If it is absent or not a valid boolean, Completed stays
            // false.
            XmlAttribute attr = node.Attributes["completed"];
            if (attr != null)
            {
                bool parsed;
                if (bool.TryParse(attr.Value, out parsed))
                {
                    Completed = parsed;
                }
            }

            // Index is the unit's operation count at construction time. For example, the third
            // operation read gets 2. This holds only if each operation is added to that list right
            // after it is constructed.
            Index = unit.AutomaticOperations.Count;
        }
        #endregion Construction

        #region Methods
        /// <summary>
        /// Serializes the AutomaticOperation to the provided XmlNode.
        /// </summary>
        /// <param name="node">The xml node in which to save the state.</param>
        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "reason", Reason);
            Utility.CreateAttribute(node, "time", Time);
            Utility.CreateAttribute(node, "author", Author);
            Utility.CreateAttribute(node, "device", Device);
            // Stored in lower case. The constructor parses with case ignored, so the value
            // round-trips.
            Utility.CreateAttribute(node, "type", OperationType.ToString().ToLowerInvariant());
            Utility.CreateAttribute(node, "detail", Detail);
            // bool.ToString writes "True" or "False", which bool.TryParse reads back.
            Utility.CreateAttribute(node, "completed", Completed.ToString());
        } 
        #endregion Methods
    }
}

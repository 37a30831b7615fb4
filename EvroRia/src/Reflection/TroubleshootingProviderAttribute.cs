using System;
using System.Linq;

namespace EvroRia.Reflection
{
    /// <summary>
    /// Allows an assembly to identify exported ITroubleshootingProvider types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class TroubleshootingProviderAttribute : Attribute
    {
        private Type type;

        /// <summary>
        /// Initializes a new instance of the TroubleshootingProviderAttribute class.
        /// </summary>
        /// <param name="dataType">The type implementing ITroubleshootingProvider.</param>
        public TroubleshootingProviderAttribute(Type dataType)
        {
            // GetInterface looks the interface up by simple name; comparing the result with the
            // EvroRia type rejects a same-named interface from elsewhere, and a missing one (null)
            // as well.
            if (dataType.GetInterface("ITroubleshootingProvider") != typeof(EvroRia.Interfaces.ITroubleshootingProvider))
            {
                throw new ArgumentException("type must implement ITroubleshootingProvider", "dataType");
            }

            // IsSubclassOf is false for Control itself, so the type must be a strict subclass of
            // Control.
            if (!dataType.IsSubclassOf(typeof(System.Windows.Forms.Control)))
            {
                throw new ArgumentException("type must derive from System.Windows.Forms.Control", "dataType");
            }

            this.type = dataType;
        }

        /// <summary>
        /// Gets the implementation type.
        /// </summary>
        public Type DataType
        {
            get { return this.type; }
        }
    }
}

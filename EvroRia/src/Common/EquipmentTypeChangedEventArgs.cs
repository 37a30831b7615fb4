using System;

namespace EvroRia.Common
{
    /// <summary>
    /// Provides EventArgs for <see cref="EquipmentTypeSelector.EquipmentTypeChanged"/> event
    /// </summary>
    [Serializable]
    public class EquipmentTypeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The online/offline category
        /// </summary>
        [NonSerialized]
        private string category;

        /// <summary>
        /// Gets the online/offline category.
        /// </summary>
        /// <value>The category.</value>
        public string Category
        {
            // The backing field is NonSerialized, so the category is not carried through
            // serialization and a deserialized instance returns null here.
            get { return category; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EquipmentTypeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="category"></param>
        public EquipmentTypeChangedEventArgs(string category)
        {
            this.category = category;
        }
    }
}

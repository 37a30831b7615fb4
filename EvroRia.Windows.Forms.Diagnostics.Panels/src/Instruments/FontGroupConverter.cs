/*
 * Supplies the sorted ScalingLabel.FontGroups names as a drop-down list for a string property,
 * while still letting the user type a value that is not in the list.
 */
using System.ComponentModel;
using System.Linq;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class FontGroupConverter : StringConverter
    {
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(ScalingLabel.FontGroups.OrderBy(x => x).ToList());
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning false makes the list a set of suggestions, not a limit on what may be entered.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

    }
}

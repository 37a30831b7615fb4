/*
 * Picks a background colour that contrasts with the system control text colour: black when that
 * text's brightness is above 0.75, otherwise white.
 */
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace EvroRia.Adr
{
    internal static class Colors
    {
        public static Color ControlBackground
        {
            [return: SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "SystemColors.ControlText is not a reference type.")]
            get { return SystemColors.ControlText.GetBrightness() > .75 ? Color.Black : Color.White; }
        }
    }
}

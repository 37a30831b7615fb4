using System;
using System.Diagnostics;
using System.Globalization;

namespace EvroRia.Common
{
    /// <summary>
    /// Follows where in the program the user is: the views' tabs and dialogs mark the places they show, and each
    /// mark goes to the trace log.
    /// </summary>
    public static class UsageTracking
    {
        /// <summary>
        /// The place marked last, null before any.
        /// </summary>
        public static string NavigationLocation { get; private set; }

        public static void MarkNavigationLocation(string location)
        {
            NavigationLocation = location;
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Navigation: {0}", location), "Usage");
        }
    }
}

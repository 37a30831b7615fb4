using System;
using System.Collections.Generic;
using EvroRia.Interfaces;

namespace EvroRia.Common
{
    /// <summary>
    /// Provides extension methods to the <see cref="FilterTypes"/> enum.
    /// </summary>
    public static class FilterTypeExtensions
    {
        #region Getting Enum Display String

        /// <summary>
        /// Converts a <see cref="FilterTypes"/> structure to a string.
        /// </summary>
        /// <param name="value">A <see cref="FilterTypes"/>.</param>
        /// <returns>A string representing the <see cref="FilterTypes"/> structure.</returns>
        public static string ToDisplayString(this FilterTypes value)
        {
            // Each value maps to one localized resource string. A FilterTypes member without a
            // case here makes this method throw, and FromDisplayString throws with it, because
            // that method calls this for every member.
            switch (value)
            {
                case FilterTypes.Engine:
                    return Properties.Resources.FilterType_Engine;
                case FilterTypes.Transmission:
                    return Properties.Resources.FilterType_Transmission;
                case FilterTypes.Vehicle:
                    return Properties.Resources.FilterType_Vehicle;
                case FilterTypes.OBD:
                    return Properties.Resources.FilterType_OBD;
                case FilterTypes.Aftertreatment:
                    return Properties.Resources.FilterType_Aftertreatment;
                case FilterTypes.FIS:
                    return Properties.Resources.FilterType_FIS;
                case FilterTypes.General:
                    return Properties.Resources.FilterType_General;
                case FilterTypes.AlwaysVisible:
                    return Properties.Resources.FilterType_AlwaysVisible;
                case FilterTypes.Hvac:
                    return Properties.Resources.FilterType_Hvac;
                case FilterTypes.ExteriorLighting:
                    return Properties.Resources.FilterType_ExteriorLighting;
                case FilterTypes.InteriorLighting:
                    return Properties.Resources.FilterType_InteriorLighting;
                default:
                    throw new ArgumentException("Unknown filter type value.",
                        "value");
            }
        }

        #endregion

        /// <summary>
        /// Converts a string to the corresponding <see cref="FilterTypes"/> structure.
        /// </summary>
        /// <param name="displayValue"></param>
        /// <returns>A <see cref="FilterTypes"/>.</returns>
        public static FilterTypes FromDisplayString(string displayValue)
        {
            // This is a reverse lookup that compares against every member's display string. The
            // comparison is case-sensitive, so the text must match the current resource string
            // exactly. A null displayValue never matches and ends in the ArgumentException below.
            foreach (FilterTypes filterType in Enum.GetValues(typeof(FilterTypes)))
            {
                if (filterType.ToDisplayString().Equals(displayValue))
                {
                    return filterType;
                }
            }

            throw new ArgumentException("Unknown filter type value.", "displayValue");
        }

        /// <summary>
        /// Separates each flag into its own FilterType.
        /// </summary>
        /// <param name="input">An input flags enum</param>
        /// <returns>Returns a collection of each flag</returns>
        public static IEnumerable<FilterTypes> GetFilterTypeCollection(this FilterTypes input)
        {
            // An input equal to AlwaysVisible yields only AlwaysVisible and skips the flag test
            // below.
            if (input.Equals(FilterTypes.AlwaysVisible))
            {
                yield return FilterTypes.AlwaysVisible;
            }
            else
            {
                // HasFlag is true for every member whose bits are all set in input. A zero-valued
                // or combined member of FilterTypes would therefore be yielded as well.
                foreach (FilterTypes filterType in Enum.GetValues(typeof(FilterTypes)))
                {
                    if (input.HasFlag(filterType))
                    {
                        yield return filterType;
                    }
                }
            }
        }
    }
}

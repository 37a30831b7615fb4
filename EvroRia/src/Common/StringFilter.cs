/*
 * Tests a string against a filter in one of three modes: Exact compares case-sensitively, while
 * StartsWith and Contains ignore case using ordinal rules.
 */
using System;

namespace EvroRia.Common
{
    public sealed class StringFilter
    {
        /// <summary>
        /// The private constructor leaves the static Match as the only way to use the class.
        /// </summary>
        private StringFilter()
        {
        }

        public static bool Match(string source, string filter, MatchMode mode)
        {
            bool result = false;
            switch (mode)
            {
                case MatchMode.Exact:
                    result = source == filter;
                    break;
                case MatchMode.StartsWith:
                    // An empty filter matches any source, so Match("abc", "", StartsWith) is true.
                    if (filter.Length == 0)
                    {
                        result = true;
                    }
                    else if (source.Length >= filter.Length)
                    {
                        result = source.StartsWith(filter, StringComparison.OrdinalIgnoreCase);
                    }
                    break;
                case MatchMode.Contains:
                    // A filter longer than the source leaves the result false; an empty filter
                    // gives IndexOf 0 and matches.
                    if (source.Length >= filter.Length)
                    {
                        result = source.IndexOf(filter, StringComparison.OrdinalIgnoreCase) != -1;
                    }
                    break;
                default:
                    throw new ArgumentException("unknown enumeration value", "mode");
            }
            return result;
        }
    }
}

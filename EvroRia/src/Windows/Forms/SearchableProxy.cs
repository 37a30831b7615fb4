using System;
using System.Windows.Forms;
using EvroRia.Interfaces;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Finds text in the page a WebBrowser shows, from the current selection on, and selects what it
    /// finds, through the browser's own text ranges (late bound).
    /// </summary>
    public class SearchableProxy : ISearchable
    {
        /// <summary>findText flag: match case.</summary>
        private const int MatchCase = 4;
        /// <summary>findText count: search to the end (positive) or the start (negative) of the page.</summary>
        private const int WholePage = 1000000;

        private WebBrowser browser;

        public void SetTarget(WebBrowser target)
        {
            browser = target;
        }

        public bool CanSearch
        {
            get { return browser != null && browser.Document != null && browser.Document.DomDocument != null; }
        }

        public bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            if (!CanSearch || string.IsNullOrEmpty(searchText))
            {
                return false;
            }

            dynamic range = ((dynamic)browser.Document.DomDocument).selection.createRange();
            // Start after the current selection going forwards, before it going backwards.
            range.collapse(direction == FindMode.Previous);
            bool found = range.findText(searchText, direction == FindMode.Previous ? -WholePage : WholePage, caseSensitive ? MatchCase : 0);
            if (found)
            {
                range.select();
            }
            return found;
        }
    }
}

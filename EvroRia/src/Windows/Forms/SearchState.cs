/*
 * Search progress, declared in order; WaitingToStart is 0, the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvroRia.Windows.Forms
{
    public enum SearchState
    {
        WaitingToStart,
        SearchStarted,
        SearchEnded
    }
}

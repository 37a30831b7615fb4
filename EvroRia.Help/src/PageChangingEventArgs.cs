/*
 * Cancellable arguments for a change to an IHtmlPage that record whether it comes from history
 * navigation. A handler can replace Target, while that flag is fixed at construction.
 */
namespace EvroRia.Help
{
    public class PageChangingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public PageChangingEventArgs(IHtmlPage targetPage, bool isHistoryNavigation)
            : this(targetPage, isHistoryNavigation, false)
        {
        }

        public PageChangingEventArgs(IHtmlPage targetPage, bool isHistoryNavigation, bool cancel)
            :base(cancel)
        {
            this.Target = targetPage;
            this.IsHistoryNavigation = isHistoryNavigation;
        }

        public bool IsHistoryNavigation { get; private set; }
        public IHtmlPage Target { get; set; }
    }
}

/*
 * Cancellable arguments carrying a navigation target as a string. The two-argument constructor
 * lets the caller start with Cancel already set.
 */
namespace EvroRia.Help
{
    public class PageNavigatingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public PageNavigatingEventArgs(string target)
            : this(target, false)
        {
        }

        public PageNavigatingEventArgs(string target, bool cancel)
            : base(cancel)
        {
            this.Target = target;
        }

        public string Target { get; set; }
    }

}

/*
 * Supplies help links by asking a wrapped parent first and falling back to its own fixed links.
 * Each link property reads the parent's current link through LinkSupport and returns the matching
 * backup only when that link reports IsBroken. Change notifications are passed straight through to
 * the parent.
 */
namespace EvroRia.Help
{
    using System;

    public class ContextHelpChain : IContextHelp
    {
        private readonly IContextHelp wrappedParent;
        private readonly Link backup;
        private readonly Link alternateBackup;

        public ContextHelpChain(object wrappedParent, Link backup)
        {
            // An object that does not implement IContextHelp is stored as null rather than
            // rejected.
            this.wrappedParent = wrappedParent as IContextHelp;
            this.backup = backup;
        }

        public ContextHelpChain(object wrappedParent, Link backup, Link alternateBackup)
            : this(wrappedParent, backup)
        {
            this.alternateBackup = alternateBackup;
        }

        public Link ContextLink
        {
            get
            {
                var parent = LinkSupport.GetContextHelpLink(this.wrappedParent);
                return (!parent.IsBroken) ? parent : this.backup;
            }
        }

        public Link AlternateContextLink
        {
            get
            {
                var parent = LinkSupport.GetAlternateContextHelpLink(this.wrappedParent);
                return (!parent.IsBroken) ? parent : this.alternateBackup;
            }
        }

        /// <summary>
        /// Handlers are attached only to the parent's event. With no parent, add and remove do
        /// nothing, so no change is ever raised through this chain.
        /// </summary>
        public event EventHandler ContextLinkChanged
        {
            add
            {
                if (this.wrappedParent != null)
                {
                    this.wrappedParent.ContextLinkChanged += value;
                }
            }

            remove
            {
                if (this.wrappedParent != null)
                {
                    this.wrappedParent.ContextLinkChanged -= value;
                }
            }
        }
    }
}

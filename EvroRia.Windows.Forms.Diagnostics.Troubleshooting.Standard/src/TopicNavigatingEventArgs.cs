namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard
{
    using System;
    using System.ComponentModel;

    using EvroRia.Windows.Forms.Diagnostics;

    /// <summary>
    /// Event arguments for a cancellable navigation to a troubleshooting topic.
    /// </summary>
    internal class TopicNavigatingEventArgs : CancelEventArgs
    {
        /// <summary>
        /// The topic that is being navigated to.
        /// </summary>
        private ITopic targetTopic;

        /// <summary>
        /// Initializes a new instance of the TopicNavigatingEventArgs class.
        /// </summary>
        /// <param name="targetTopic">the topic that is being navigated to.</param>
        public TopicNavigatingEventArgs(ITopic targetTopic)
        {
            // A null target is rejected here so every event starts with a topic; the Target setter
            // below does not repeat this check.
            if (targetTopic == null)
            {
                throw new ArgumentNullException("targetTopic", "Target cannot be null.");
            }

            this.targetTopic = targetTopic;
        }

        /// <summary>
        /// Initializes a new instance of the TopicNavigatingEventArgs class with an initial cancel value.
        /// </summary>
        /// <param name="targetTopic">the topic that is being navigated to.</param>
        /// <param name="cancel">whether the navigation is initially cancelled.</param>
        public TopicNavigatingEventArgs(ITopic targetTopic, bool cancel)
            : base(cancel)
        {
            // base(cancel) sets the initial Cancel value before the same null check as the
            // one-argument constructor runs.
            if (targetTopic == null)
            {
                throw new ArgumentNullException("targetTopic", "Target cannot be null.");
            }

            this.targetTopic = targetTopic;
        }

        /// <summary>
        /// Gets or sets the topic that is being navigated to.
        /// </summary>
        public ITopic Target
        {
            get { return targetTopic; }
            // Unlike the constructors, this setter accepts null.
            set { targetTopic = value; }
        }
    }
}

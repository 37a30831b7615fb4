using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting.Properties;
using SapiLayer1;
using EvroRia.Common;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary>
    /// Provides the base class for the user controls that display in the content pane of the Troubleshoot wizard.
    /// </summary>
    internal class TroubleshootingWizardPageBase : System.Windows.Forms.UserControl, ISearchable
    {
        #region Private Members

        private System.ComponentModel.IContainer components;
        private readonly ITroubleshootingWizard wizard;
        private ChannelBaseCollection activeChannels;
        private bool busyDevices;
        private bool onlineDevices;
        private bool activated;

        #endregion

        #region Disposal

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Initialization 
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TroubleshootingWizardPageBase));
            this.SuspendLayout();
            // 
            // TroubleshootingWizardPageBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TroubleshootingWizardPageBase";
            this.ResumeLayout(false);
        } 
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating the active channels.
        /// </summary>
        /// <value>
        /// The collection of the active channels; or <see langword="null"/> if no active channels exist.
        /// </value>
        protected ChannelBaseCollection ActiveChannels
        {
            get
            {
                return activeChannels;
            }
            set
            {
                // This only acts when the reference changes. Assigning the same collection again
                // neither hooks its events twice nor re-adds its channels.
                if (activeChannels != value)
                {
                    if (activeChannels != null)
                    {
                        // unhook
                        activeChannels.ConnectCompleteEvent -= new ConnectCompleteEventHandler(OnConnectComplete);
                        // Removing a freshly created delegate works because delegates compare
                        // equal when target and method match.
                        activeChannels.DisconnectCompleteEvent -= new DisconnectCompleteEventHandler(OnDisconnectComplete);

                        // remove current set of channels
                        foreach (Channel channel in activeChannels)
                        {
                            // Each old channel is unhooked and reported to the derived page before
                            // the reference is dropped, so old channels stop calling into this
                            // page.
                            RemoveChannel(channel);
                        }
                    }

                    // The old collection is fully unhooked before the new one is stored, so no
                    // channel is subscribed under both collections.
                    activeChannels = value;

                    if (activeChannels != null)
                    {
                        // hook
                        activeChannels.ConnectCompleteEvent += new ConnectCompleteEventHandler(OnConnectComplete);
                        activeChannels.DisconnectCompleteEvent += new DisconnectCompleteEventHandler(OnDisconnectComplete);

                        // add current set of channels
                        foreach (Channel channel in activeChannels)
                        {
                            // A null entry makes AddChannel throw ArgumentNullException partway
                            // through hooking.
                            AddChannel(channel);
                        }
                    }

                    // The flags are recomputed for the new set. When the collection is null, both
                    // flags end up false.
                    RefreshCommunicationState();

                    // During SetActive this setter runs before activated is set, so activation
                    // never raises OnActiveChannelsChanged. Derived pages get OnSetActive instead.
                    if (IsActive)
                    {
                        OnActiveChannelsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are busy devices.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if there are busy devices; otherwise, <see langword="false"/>.
        /// </value>
        protected bool HasBusyDevices
        {
            get { return busyDevices; }
        }

        /// <summary>
        /// Gets a value indicating whether there are connected devices.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if there are connected devices; otherwise, <see langword="false"/>.
        /// </value>
        protected bool HasOnlineDevices
        {
            get { return onlineDevices; }
        }

        /// <summary>
        /// Gets a value indicating whether the page is the active page.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the page is the active page; otherwise, <see langword="false"/>.
        /// </value>
        protected bool IsActive
        {
            get { return activated; }
        }

        /// <summary>
        /// Gets the hosting troubleshooting wizard.
        /// </summary>
        /// <value>
        /// The <see cref="ITroubleshootingWizard"/> that hosts the page.
        /// </value>
        protected ITroubleshootingWizard Wizard
        {
            get { return wizard; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TroubleshootingWizardPageBase"/> class.
        /// </summary>
        /// <remarks>
        /// For design-time window purposes only.
        /// </remarks>
        protected TroubleshootingWizardPageBase()
        {
            // The wizard field stays null here, so SetActive and any member that reads Wizard need
            // the other constructor.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TroubleshootingWizardPageBase"/> class with the specified wizard.
        /// </summary>
        /// <param name="wizard">The <see cref="ITroubleshootingWizard"/> that hosts the page.</param>
        /// <exception cref="ArgumentNullException"><paramref name="wizard"/> is <see langword="null"/>; <paramref name="wizard"/> cannot be <see langword="null"/>.</exception>
        protected TroubleshootingWizardPageBase(ITroubleshootingWizard wizard)
        {
            if (wizard == null)
            {
                throw new ArgumentNullException("wizard", "wizard must be valid");
            }

            this.wizard = wizard;
            InitializeComponent();
            // Pages start hidden. SetActive makes the page visible and SetInactive hides it again.
            base.Visible = false;
        }
        #endregion

        #region Initializing Pages

        /// <summary>
        /// Sets the page as the Active Page.
        /// </summary>
        public void SetActive()
        {
            // Channel tracking is only hooked when the wizard has providers. SetInactive tests the
            // same condition to unhook, so Providers.Count must not change while the page is
            // active.
            if (wizard.Providers.Count > 0)
            {
                // hook into active channel change event
                this.ActiveChannels = SapiManager.GlobalInstance.ActiveChannels;
                SapiManager.GlobalInstance.ActiveChannelsChanged += new EventHandler(OnActiveChannelsChanged);
                SapiManager.GlobalInstance.ActiveChannelsListChanged += new EventHandler(OnActiveChannelsListChanged);
            }

            // hook into cancel event, always needed
            Wizard.Controls.Cancel += new EventHandler(OnCancel);

            this.Dock = DockStyle.Fill;

            // OnSetActive runs while IsActive is still false, so the OnDeviceStateUpdate and
            // OnActiveChannelsChanged callbacks are held back during it. Overrides read
            // HasBusyDevices directly instead.
            OnSetActive();

            activated = true;
            this.Visible = true;
        }

        /// <summary>
        /// Sets the page as the Inactive Page.
        /// </summary>
        public void SetInactive()
        {
            // This is cleared first, so dropping the channels below does not call
            // OnDeviceStateUpdate on a page that is leaving.
            activated = false;
            this.Visible = false;

            Wizard.Controls.Cancel -= new EventHandler(OnCancel);

            if (wizard.Providers.Count > 0)
            {
                // unhook from active channel change event
                SapiManager.GlobalInstance.ActiveChannelsChanged -= new EventHandler(OnActiveChannelsChanged);
                SapiManager.GlobalInstance.ActiveChannelsListChanged -= new EventHandler(OnActiveChannelsListChanged);

                // Clearing the collection unhooks every channel, calls OnChannelRemoved for each
                // one, and resets both device flags to false.
                this.ActiveChannels = null;
            }

            // This runs last, after the page is hidden and unhooked, even if the override throws.
            OnSetInactive();
        }
        #endregion

        #region Private Helper Methods

        // Refreshes the connectivity state of the page.
        private void RefreshCommunicationState()
        {
            // These locals shadow the fields. The state is rebuilt from scratch and only then
            // compared with the cached fields.
            bool onlineDevices = false;
            bool busyDevices = false;

            if (ActiveChannels != null)
            {
                foreach (Channel channel in ActiveChannels)
                {
                    // Any channel in one of the three complete states makes the page online.
                    // Halted and Idle count as neither online nor busy. Pending and every unlisted
                    // state count as busy unless the channel is a roll-call channel. Example: one
                    // channel in Normal_Messaging_Complete plus one non-roll-call channel in
                    // Pending gives online and busy both true.
                    switch (channel.CommunicationsState)
                    {
                        case CommunicationsState.Communications_Init_Complete:
                        case CommunicationsState.Communications_Normal_Messaging_Complete:
                        case CommunicationsState.Communications_Information_Message_Complete:
                            onlineDevices = true;
                            break;
                        case CommunicationsState.Communications_Halted:
                            // no device is connected
                            break;
                        case CommunicationsState.Communications_Idle:
                            // just initialized, no device is connected
                            break;
                        case CommunicationsState.Communications_Pending:
                        default:
                            if (!channel.IsRollCall)
                            {
                                // upon connect roll-call completed event
                                busyDevices = true;
                            }
                            break;
                    }
                }
            }

            // Derived pages hear about a change only when a flag actually flips, and only while
            // the page is active.
            if (onlineDevices != this.onlineDevices || busyDevices != this.busyDevices)
            {
                // update state variable
                this.onlineDevices = onlineDevices;
                this.busyDevices = busyDevices;

                // update controls if needed
                if (IsActive)
                {
                    OnDeviceStateUpdate();
                }
            }
        }

        // Adds the channel.
        private void AddChannel(Channel channel)
        {
            // check for valid channel
            if (channel == null)
            {
                throw new ArgumentNullException("channel", "channel must be valid");
            }

            // lets the derived class add things for the channel during Activation/Active channel change
            OnChannelAdded(channel);
            // OnChannelAdded runs before the state event is hooked, so the derived page is set up
            // before any update arrives.
            channel.CommunicationsStateUpdateEvent += new CommunicationsStateUpdateEventHandler(OnCommunicationStateUpdate);
        }

        // Removes the channel.
        private void RemoveChannel(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel", "channel must be valid");
            }
            // The reverse order of AddChannel: the state event is unhooked first, then the derived
            // page releases its own hooks.
            channel.CommunicationsStateUpdateEvent -= new CommunicationsStateUpdateEventHandler(OnCommunicationStateUpdate);

            // lets the derived class handle channels for the pages being deactivated/inactive channel change
            OnChannelRemoved(channel);
        }
        #endregion

        #region Internal Event Handlers

        // Handles the cancel button click event.
        private void OnCancel(object sender, EventArgs e)
        {
            // Cancel resets the wizard only when there is no task or the task is not running. A
            // cancel during a running task is ignored by this page.
            if (Wizard.Task == null || !Wizard.Task.InProgress)
            {
                Wizard.ResetWizard();
            }
        }

        // Handles the active channel change notification event.
        private void OnActiveChannelsChanged(object sender, System.EventArgs e)
        {
            // The global collection is re-read here. If it is the same reference, the setter does
            // nothing.
            this.ActiveChannels = SapiManager.GlobalInstance.ActiveChannels;
        }

        // Handles the active channels list change notification event.
        private void OnActiveChannelsListChanged(object sender, System.EventArgs e)
        {
            OnActiveChannelsListChanged();
        }

        // Handles the connection complete event for the channel is connected.
        private void OnConnectComplete(object sender, ResultEventArgs e)
        {
            Channel channel = sender as Channel;
            // Senders that are not a Channel are ignored.
            if (channel != null)
            {
                AddChannel(channel);
                RefreshCommunicationState();
            }
        }

        // Handles the disconnection complete event for the channel is disconnected.
        private void OnDisconnectComplete(object sender, System.EventArgs e)
        {
            // The sender must be a Channel; otherwise RemoveChannel throws ArgumentNullException.
            RemoveChannel(sender as Channel);
            RefreshCommunicationState();
        }

        // Handles the communication state update event for the channel.
        private void OnCommunicationStateUpdate(object sender, CommunicationsStateEventArgs e)
        {
            RefreshCommunicationState();
        }
        #endregion

        #region Virtual Members

        // Template for notification callout when a channel has been added.
        // Derived classes need to add and remove events and other related to the channel.
        protected virtual void OnChannelAdded(Channel channel)
        {
        }

        // Template for notification callout when a channel has been removed.
        // Derived classes need to add and remove events and other related to the channel.
        protected virtual void OnChannelRemoved(Channel channel)
        {
        }

        // Template for notification callout when the active channels need to be updated.
        protected virtual void OnActiveChannelsChanged()
        {
        }

        // Template for notification callout when the active channels list has been updated.
        protected virtual void OnActiveChannelsListChanged()
        {
        }

        // Template for notification callout when busy and connected enumerators need to updated.
        protected virtual void OnDeviceStateUpdate()
        {
        }

        // Template for notification callout when the associated page has been activated.
        protected virtual void OnSetActive()
        {
            // default: standard page controls without buttons
            this.Wizard.Controls.SetControls(TroubleshootingControlMode.StandardPageControls, TroubleshootingButtons.None);
        }

        // Template for notification callout when the associated page has been deactivated.
        protected virtual void OnSetInactive()
        {
        }
        #endregion

        #region ISearch Members

        /// <summary>
        /// Gets a value indicating whether this provider can search.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can search; otherwise, <see langword="false"/>.
        /// </value>
        public virtual bool CanSearch
        {
            // Base pages offer no search. Pages that have searchable content override this and
            // Search.
            get { return false; }
        }

        /// <summary>
        /// Searches in the direction specified for the text specified
        /// </summary>
        /// <param name="searchText">The text to search for.</param>
        /// <param name="caseSensitive">Case sensitive when <see langword="true"/>; otherwise, <see langword="false"/>.</param>
        /// <param name="direction">The direction to search.</param>
        /// <returns>
        /// <see langword="true"/> if text was found; otherwise, <see langword="false"/>
        /// </returns>
        public virtual bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            return false;
        }

        #endregion
    }
}

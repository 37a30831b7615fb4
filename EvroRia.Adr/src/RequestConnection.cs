/*
 * Shows which required ECUs are connected and keeps the step's Next button disabled until every
 * one of them is communicating. Factory returns no control when the list is null or every ECU
 * already has a channel. Otherwise the control lists each ECU and listens to connection changes
 * and to each required channel's communication state. On every such event it rebuilds the list
 * from scratch and re-evaluates Next, and OnEnd removes those handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvroRia.Windows.Forms;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using System.Xml.Schema;
using System.Resources;
using SapiLayer1;


namespace EvroRia.Adr
{
    internal class RequestConnection : StatementUIControl
    {
        private Dictionary<string, bool> channelConnection;
        private IEnumerable<string> ecusRequired;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// An empty list also yields null, since the loop finds nothing missing.
        /// </summary>
        internal static RequestConnection Factory(StatementContainer container, IEnumerable<string> ecusRequired)
        {
            if (ecusRequired == null)
            {
                return null;
            }

            bool allConnected = true;
            
            // Make sure that all required Ecus are connected.

            foreach (string ecu in ecusRequired)
            {
                if (container.DataProvider.GetChannelOfEcu(ecu) == null)
                {
                    // At least one required ecu is not connected.

                    allConnected = false;
                    break;
                }
            }

            if (allConnected)
            {
                // No need to prodded the user for connection since the required connections are already established.
                
                return null;
            }
            else
            {
                return new RequestConnection(ecusRequired, container);
            }
        }

        public override bool IsTrivial
        {
            get 
            { 
                return true;
            }
        }
        
        internal RequestConnection(IEnumerable<string> ecusRequired, StatementContainer container) 
            :base(container)
        {
            this.ecusRequired = ecusRequired;
            InitializeComponent();
            BackColor = Colors.ControlBackground;

            channelConnection = new Dictionary<string, bool>();
            // Image index 0 is the connected icon and index 1 the stop icon; the handler switches
            // between them.
            ecuList.SmallImageList = new ImageList();
            ecuList.SmallImageList.Images.Add(new Icon(GetType(), "small icon connected.ico"));
            ecuList.SmallImageList.Images.Add(new Icon(GetType(), "small icon stop.ico"));

            foreach (string ecu in this.ecusRequired)
            {
                ListViewItem item = new ListViewItem(ecu);
                // The ECU name is the item key, which ecuList.Items[name] looks up in the handler.
                item.Name = ecu;
                ecuList.Items.Add(item);
                // A required ECU listed twice makes Dictionary.Add throw.
                channelConnection.Add(ecu, false);
            }

            Executive.Connections.ConnectionChanged += new EventHandler<IgnitionStatusEventArgs>(Connections_ConnectionChanged);
            // Called once directly to set the initial icons and Next state before any event
            // arrives; AutoConnect follows.
            Connections_ConnectionChanged(null, null);
            Executive.AutoConnect(this);
        }

        void Connections_ConnectionChanged(object sender, IgnitionStatusEventArgs e)
        {
            // Every item starts as not connected, and a null Tag is the not-connected marker
            // checked below.
            foreach (ListViewItem item in ecuList.Items)
            {
                item.Tag = null;
                item.ImageIndex = 1;
                item.Text = "  " + item.Name + " is not connected";
            }

            foreach (SapiLayer1.Channel channel in Executive.Connections.ActiveChannels)
            {
                // The flag is true while the channel is subscribed but not yet communicating.
                // Removing before adding keeps a single subscription even when the flag lets this
                // run again.
                if (channelConnection.ContainsKey(channel.Ecu.Name) && !(channelConnection[channel.Ecu.Name]))
                {
                    channel.CommunicationsStateUpdateEvent -= ch_CommunicationsStateUpdateEvent;
                    channel.CommunicationsStateUpdateEvent += ch_CommunicationsStateUpdateEvent;
                    channelConnection[channel.Ecu.Name] = true;
                }

                // Returns null for a channel to an ECU that is not required, so such channels
                // change nothing.
                ListViewItem item = ecuList.Items[channel.Ecu.Name];
                if (item != null
                    && channel.CommunicationsState == CommunicationsState.Communications)
                {
                    // For the moment what we've connected to is enough to satisify any request for that
                    // ECU.  Later on there may need to be checking for the SID, protocol, or other connection
                    // information.

                    item.Tag = item;
                    item.Text = "  " + item.Name + " is now connected";
                    item.ImageIndex = 0;
                    // Clearing the flag once the channel is communicating means a later event
                    // subscribes again, and the remove-then-add pair still leaves at most one
                    // subscription.
                    channelConnection[channel.Ecu.Name] = false;
                }
            }

            bool allConnected = true;

            foreach (ListViewItem item in ecuList.Items)
            {
                if (item.Tag == null)
                {
                    allConnected = false;
                    break;
                }
            }

            // Next is enabled only when every required ECU has a communicating channel; an empty
            // list enables it.
            TControls.SetNext(allConnected);
            return;
        }

        private void ch_CommunicationsStateUpdateEvent(object sender, CommunicationsStateEventArgs e)
        {
            // A state change on any subscribed channel reruns the full rebuild.
            Connections_ConnectionChanged(sender, null);
        }

        public override void OnEnd()
        {
            // A new delegate with the same target and method removes the one added in the
            // constructor.
            Executive.Connections.ConnectionChanged -= new EventHandler<IgnitionStatusEventArgs>(Connections_ConnectionChanged);

            // Handlers are removed only from channels that are still active at this point.
            foreach (SapiLayer1.Channel channel in Executive.Connections.ActiveChannels)
            {
                channel.CommunicationsStateUpdateEvent -= ch_CommunicationsStateUpdateEvent;
            }

            base.OnEnd();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RequestConnection));
            this.panel1 = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel();
            this.ecuList = new System.Windows.Forms.ListView();
            this.ecuHeader = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.panel1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.panel1.ShowBorder = false;
            // 
            // ecuList
            // 
            this.ecuList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ecuList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ecuHeader});
            resources.ApplyResources(this.ecuList, "ecuList");
            this.ecuList.Name = "ecuList";
            this.ecuList.UseCompatibleStateImageBehavior = false;
            this.ecuList.View = System.Windows.Forms.View.List;
            // 
            // ecuHeader
            // 
            resources.ApplyResources(this.ecuHeader, "ecuHeader");
            // 
            // RequestConnection
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ecuList);
            this.Controls.Add(this.panel1);
            this.Name = "RequestConnection";
            ((System.ComponentModel.ISupportInitialize)(this.panel1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel panel1;
        private ListView ecuList;
        private ColumnHeader ecuHeader;
    }
    
}

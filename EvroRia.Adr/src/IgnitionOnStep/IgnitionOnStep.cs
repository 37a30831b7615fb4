/*
 * Waits for the ignition to reach a wanted state. PropertiesClass fixes that state from the node's
 * name and marks the step as manually timed. Once CheckStatus is called, LogicClass compares the
 * current ignition status, and every later ConnectionChanged status, against it. It enables Next
 * on a match and reports each status through DataUpdated until OnEnd unsubscribes.
 */
using System;
using EvroRia.Adr.IgnitionOnStep;
using System.Xml;
using EvroRia.Common;

namespace EvroRia.Adr.IgnitionOnStep
{
    internal class PropertiesClass : StatementProperties
    {
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode) : base(parser, node)
        {
            // Only a node named exactly IgnitionOnStep targets On; every other node name targets
            // Off.
            if (node.Name == "IgnitionOnStep")
            {
                this.targetStatus = Adr.IgnitionStatus.On;
            }
            else
            {
                this.targetStatus = Adr.IgnitionStatus.Off;
            }
        }

        private EvroRia.Adr.IgnitionStatus targetStatus;
        public EvroRia.Adr.IgnitionStatus TargetStatus { get { return targetStatus; } }

        public override TimeMode ExecutionMode
        {
            get { return TimeMode.Manual; }
        }
    }
}
namespace EvroRia.Adr.IgnitionOnStep
{
    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
        }

        public void CheckStatus()
        {
            Connections.ConnectionChanged += new System.EventHandler<IgnitionStatusEventArgs>(Connections_ConnectionChanged);
            // Checked once right away, after subscribing, so a status already reached enables Next
            // without waiting for a change.
            SetNext(Connections.IgnitionStatus);
        }

        private void SetNext(IgnitionStatus status)
        {
            // A mismatch leaves Next as it is, but DataUpdated is raised for every status either
            // way.
            if (Properties.TargetStatus == status)
            {
                OnEnableNext(StatementResult.Next);
            }
            OnDataUpdated(this, new UpdateEventArgs(status));
        }

        public override void OnEnd()
        {
            Connections.ConnectionChanged -= new System.EventHandler<IgnitionStatusEventArgs>(Connections_ConnectionChanged);
            base.OnEnd();
        }

        void Connections_ConnectionChanged(object sender, IgnitionStatusEventArgs e)
        {
            SetNext(e.Status);
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Runtime.CompilerServices;
using SapiLayer1;
using System.Collections;

namespace EvroRia.Adr
{
    /// <summary>
    /// A user control that represents a generic UI when showing the statements.
    /// </summary>
    /// <typeparam name="TProperties">The properties of the statement.</typeparam>
    /// <requirements>
    /// 1) Loads the statement properties.
    /// 2) Returns the properties via properties.
    /// 3) Returns the logic via properties.
    /// </requirements>
    internal class StatementUI<TProperties, TLogic> : StatementUIControl
        where TProperties : StatementProperties
        where TLogic : StatementLogic<TProperties>, new()
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatementUI&lt;TProperties, TLogic&gt;"/> class.
        /// </summary>
        /// <param name="node">The node to create the properties with.</param>
        /// <param name="container">The container of the statement.</param>
        protected StatementUI(StatementContainer container, XmlNode node)
            : base(container)
        {
            // Description nodes and designer mode get no reporter node; every reporting step below
            // checks reporterNode for null and is skipped in that case.
            if (node.Name != "Description" && !container.Executive.DesignerMode)
            {
                reporterNode = container.Executive.Reporter.AddStatement(node.Name);
            }
            
            // TProperties must declare a public (Parser, XmlNode, bool) constructor; otherwise
            // propertiesConstructor is null and this Invoke throws.
            object[] propertyConstructorArguments = new object[] { container.Parser, node, container.Executive.DesignerMode };

            this.properties = (TProperties)propertiesConstructor.Invoke(propertyConstructorArguments);

            if (container.Executive.DesignerMode)
            {
                // The designer gets a plain logic with no EnableNext handler, so nothing enables
                // Next while designing.
                logic = new StatementLogic<TProperties>();
            }
            else
            {
                logic = new TLogic();
                logic.EnableNext += logic_EnableNext;
            }
        }

        /// <summary>
        /// Called before <see cref="StatementUIControl.Display"/>.
        /// </summary>
        public override void FirstDisplay()
        {
            base.FirstDisplay();

            if (reporterNode != null)
            {
                // StartTime must be stamped before Logic.Initialize. A logic such as the text step
                // raises EnableNext from Initialize, and that handler reads startTimeAttribute.
                startTimeAttribute = this.ReporterNode.AddTimeAttribute("StartTime");
                this.Executive.Reporter.Save();
            }

            this.logic.Initialize(this.Properties, this.ParentContainer);
            PopulateUI();
        }

        /// <summary>
        /// Called when the next button has been pressed.
        /// </summary>
        public override void OnEnd()
        {
            if (reporterNode != null)
            {
                // In manual mode the repair time runs from StartTime to EndTime. The node's
                // StandardRepairTime is copied next to it for comparison when present.
                XmlAttribute endTimeAttribute = this.ReporterNode.AddTimeAttribute("EndTime");
                if (this.Properties.ExecutionMode == StatementProperties.TimeMode.Manual)
                {
                    XmlNode repairTime = properties.Node.Attributes.GetNamedItem("StandardRepairTime");
                    if (repairTime != null)
                    {
                        reporterNode.AddAttribute("StandardRepairTime", repairTime.Value);
                    }

                    reporterNode.AddAttribute("ManualRepairTime", ElapsedTime(startTimeAttribute.Value, endTimeAttribute.Value));
                }

                this.Executive.Reporter.Save();
            }

            // Reporting is finished and saved before the logic unsubscribes and releases its
            // connections.
            Logic.OnEnd();
            base.OnEnd();
        }

        /// <summary>
        /// Returns the ecus.
        /// </summary>
        /// <returns>An enumerator of ecus that are required with out duplicates.</returns>
        public override IEnumerable<string> EcusRequired
        {
            get 
            {
                // Returns null in the designer so that designing never asks for ECU connections.
                if (this.ParentContainer.Executive.DesignerMode == true)
                {
                    return null;
                }

                return this.Properties.EcusRequired; 
            }
        }

        /// <summary>
        /// Gets the properties via a generic type.
        /// </summary>
        protected TProperties Properties
        {
            get { return this.properties; }
        }

        /// <summary>
        /// Gets the logic via a generic type.
        /// </summary>
        protected TLogic Logic
        {
            get { return this.logic as TLogic; }
        }

        /// <summary>
        /// Gets the node.
        /// </summary>
        internal override XmlNode Node
        {
            get { return this.Properties.Node; }
        }
        
        /// <summary>
        /// Computes the elapesed time in minutes from the two inputs.
        /// </summary>
        /// <param name="startTime">The first XML time stamp.</param>
        /// <param name="endTime">The second XML time stamp.</param>
        /// <returns>The difference between the time stamps in minutes.</returns>
        private static string ElapsedTime(string startTime, string endTime)
        {
            Sapi.TimeFromString(startTime);
            Sapi.TimeFromString(endTime);
            TimeSpan meantime = Sapi.TimeFromString(endTime) - Sapi.TimeFromString(startTime);
            // Rounds up, so any started minute counts. For example, 4 min 10 s gives "5", 1 s
            // gives "1" and 0 s gives "0". Invariant culture keeps the report independent of
            // locale.
            int elapsedTime = (int)Math.Ceiling(meantime.TotalMinutes);
            return elapsedTime.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Called when the next button is enabled.
        /// </summary>
        /// <param name="sender">The sender of the enable next event.</param>
        /// <param name="e">The event arguments.</param>
        private void logic_EnableNext(object sender, StatementResultEventArgs e)
        {
            // The logic may raise EnableNext off the UI thread. Invoke blocks that thread until
            // this runs on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler<StatementResultEventArgs>(this.logic_EnableNext), new object[] { sender, e });
            }
            else
            {
                if (reporterNode != null)
                {
                    XmlAttribute endTimeAttribute = this.ReporterNode.AddTimeAttribute("NextEnabled");
                    // In automatic mode the repair time runs from StartTime to the moment Next
                    // became available, rather than to the press of Next.
                    if (this.Properties.ExecutionMode == StatementProperties.TimeMode.Automatic)
                    {
                        reporterNode.AddAttribute("AutomaticRepairTime", ElapsedTime(startTimeAttribute.Value, endTimeAttribute.Value));
                    }

                    this.Executive.Reporter.Save();
                }

                // Result is set before the NextEnabled hook and the Next button so both see the
                // final result. Passing None throws here.
                this.Result = e.Result;
                this.NextEnabled();

                this.TControls.SetNext(true, this.ParentContainer);
            }
        }

        /// <summary>
        /// Called when the next button is enabled but from the base class.
        /// </summary>
        protected virtual void NextEnabled()
        {
        }

        /// <summary>
        /// Required method for designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StatementUI<TProperties, TLogic>));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.Name = "StatementUI";
            this.ResumeLayout(false);
        }

        /// <summary>The constructor of the generic properties type set during compile time.</summary>
        static readonly ConstructorInfo propertiesConstructor = typeof(TProperties).GetConstructor(
            new[] { typeof(Parser), typeof(XmlNode), typeof(bool) });

        readonly TProperties properties;
        readonly StatementLogic<TProperties> logic;
        XmlAttribute startTimeAttribute;
        readonly ReporterNode reporterNode;

        public override ReporterNode ReporterNode
        {
            get
            {
                return this.reporterNode;
            }
        }
    }
}

/*
 * Runs a step that checks whether configured fault codes are active, shows them in a list and
 * records the check in the reporter. The constructor fills the list with the configured codes.
 * FirstDisplay clears the shared code dictionary and writes Match and TestCodes. It then calls
 * Logic.CheckFaultCodeCondition and writes ActiveCodes from that same dictionary, followed by
 * Result. Finally it chooses label text from the number of configured codes, MatchAll and
 * Logic.Result.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Adr.Properties;
using EvroRia.Interfaces;

namespace EvroRia.Adr.FaultCodeCondition
{
    /// <summary>
    /// Binds the generic StatementUI to this namespace's PropertiesClass and LogicClass, which
    /// gives UIClass typed Properties and Logic members.
    /// </summary>
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            :base (container, node)
        {
        }
    }

    internal partial class UIClass : Base
    {
        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();

            // Each row holds the fault code, SPN and FMI, in the order of the list's three
            // columns.
            foreach (Code code in this.Properties.Codes)
            {
                ListViewItem item = new ListViewItem(code.FaultCode);
                item.SubItems.Add(code.Spn);
                item.SubItems.Add(code.Fmi);
                this.instrumentList.Items.Add(item);
            }


            // This is only the initial text; FirstDisplay always replaces it.
            this.labelCheckCode.Text = "Some or all of the following codes are present.";
           
        }

        public override void FirstDisplay()
        {
            // Emptied before the check runs; the ActiveCodes element below is read from this same
            // dictionary after CheckFaultCodeCondition.
            this.Executive.CurrentTroubleshootingData.Codes.Clear();
            
            this.ReporterNode.AddAttribute(
                "Match",
                this.Properties.MatchAll ? "All" : "Any");
            base.FirstDisplay();

            ReporterNode testCodesNode = this.ReporterNode.AddElement("TestCodes");

            foreach (Code code in this.Properties.Codes)
            {
                Reporter.ReporterAddCodes(testCodesNode, code);
            }
            // Sets Logic.Result, which both the Result element and the label choice below depend
            // on.
            Logic.CheckFaultCodeCondition();
            {
                ReporterNode activeCodesNode = this.ReporterNode.AddElement("ActiveCodes");
                // Active codes are the keys of the shared dictionary.
                foreach (Code code in this.Executive.CurrentTroubleshootingData.Codes.Keys)
                {
                    Reporter.ReporterAddCodes(activeCodesNode, code);

                }

                this.ReporterNode.AddElement("Result",
                    Logic.Result ? "Yes" : "No");
                {
                    string labelCheckCodeText = string.Empty;
                    // Label choice follows this order: no configured codes, then exactly one, then
                    // MatchAll, then any-match. For example, three configured codes with MatchAll
                    // false and Result false give "None of the following codes are present."
                    if (!Enumerable.Any<Code>(this.Properties.Codes))
                    {
                        if (Logic.Result)
                        {
                            labelCheckCodeText = "The following codes are present.";
                            // With no configured codes the constructor left the list empty, so it
                            // is filled here with the active codes instead.
                            foreach (Code code in this.Executive.CurrentTroubleshootingData.Codes.Keys)
                            {
                                ListViewItem item = new ListViewItem(code.FaultCode);
                                item.SubItems.Add(code.Spn);
                                item.SubItems.Add(code.Fmi);
                                this.instrumentList.Items.Add(item);
                            }
                        }
                        else
                        {
                            labelCheckCodeText = "No codes present.";
                        }
                    }
                    else if (Enumerable.Count<Code>(this.Properties.Codes) == 1)
                    {
                        // With a single configured code, MatchAll plays no part in the wording.
                        if (Logic.Result)
                        {
                            labelCheckCodeText = "The following code is present.";
                        }
                        else
                        {
                            labelCheckCodeText = "The following code is not present.";
                        }
                    }
                    else if (this.Properties.MatchAll)
                    {
                        if (Logic.Result)
                        {
                            labelCheckCodeText = "All of the following codes are present.";
                        }
                        else
                        {
                            labelCheckCodeText = "Not all of the following codes are present.";
                        }
                    }
                    else if (Logic.Result)
                    {
                        labelCheckCodeText = "Some or all of the following codes are present.";
                    }
                    else
                    {
                        labelCheckCodeText = "None of the following codes are present.";
                    }
                    this.labelCheckCode.Text = labelCheckCodeText;
                }
            }
        }
    }
}

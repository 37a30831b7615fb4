/*
 * A user control whose inner panel hosts statement controls. Adding a control docks it to fill the
 * panel and shows it, and removing one takes it out only if the panel contains it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvroRia.Adr
{
    public partial class StatementUIContainer : UserControl
    {
        public StatementUIContainer()
        {
            InitializeComponent();
        }

        public void RemoveControlFromStatementPanel(Control control)
        {
            if(statementPanel.Controls.Contains(control))
                statementPanel.Controls.Remove(control);
        }

        public void AddControlToStatementPanel(Control control)
        {
            statementPanel.Controls.Add(control);
            control.Dock = DockStyle.Fill;
            control.Show();
                
        }
    }
}

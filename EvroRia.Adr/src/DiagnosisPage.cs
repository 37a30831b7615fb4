/*
 * A tab page that stacks an optional chart, a splitter and a panel that hosts the current
 * statement's control. The constructor builds this layout once through Initialize. ChartVisible
 * shows or hides the chart and splitter together. ShowControl and DestroyCurrentControl swap the
 * control in the lower panel.
 */
namespace EvroRia.Adr
{
    using System.Windows.Forms;
    using Panel = System.Windows.Forms.Panel;
    using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;

    internal class DiagnosisPage : TabPage
    {
        private ChartInstrument chart;
        private Splitter chartSplitter;
        private Panel UIPanel = null;
        private Control currentControl;

        public DiagnosisPage()
        {
            Initialize();

            Text = Properties.Resources.TitleDiagnosisPage;
        }

        public void Initialize()
        {
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;
            panel.TabIndex = 2;

            // Chart
            chart = new ChartInstrument();
            chart.Dock = DockStyle.Top;
            // Because the chart is docked to the top, this location has no effect and the width
            // stretches with the page; the height is replaced once ChartVisible is set.
            chart.Location = new System.Drawing.Point(150, 45);
            chart.Size = new System.Drawing.Size(150, 100);
            chart.ShowLegend = false;
            chart.ShowEvents = false;
            chart.TabIndex = 0;
            chart.Visible = false;

            // chartSplitter
            chartSplitter = new Splitter();
            chartSplitter.Dock = DockStyle.Top;
            chartSplitter.TabIndex = 1;
            chartSplitter.TabStop = false;
            chartSplitter.Visible = false;
            chartSplitter.BorderStyle = BorderStyle.FixedSingle;

            // UIPanel
            UIPanel = new Panel();
            UIPanel.Dock = DockStyle.Fill;
            UIPanel.TabIndex = 2;

            // WinForms docks controls in reverse order of addition. The chart, added last, takes
            // the top, the splitter sits below it and UIPanel fills the rest.
            panel.Controls.Add(UIPanel);
            panel.Controls.Add(chartSplitter);
            panel.Controls.Add(chart);
            Controls.Add(panel);
        }

        public bool ChartVisible
        {
            set
            {
                chart.Visible = value;
                // The height is reset on every set, even when hiding, so a page 600 pixels tall
                // gets a 300-pixel chart.
                chart.Height = Height / 2;
                chartSplitter.Visible = value;
            }
        }

        public ChartInstrument Chart
        {
            get
            {
                return chart;
            }
        }

        public void ShowControl(Control control)
        {
            // The previous control is only removed, not disposed, so the caller still owns it.
            // Passing null just empties the panel.
            if (currentControl != null)
            {
                UIPanel.Controls.Remove(currentControl);
            }

            currentControl = control;
            if (control != null)
            {
                UIPanel.Controls.Add(control);
                control.Dock = DockStyle.Fill;
                control.Show();
            }
        }

        public void DestroyCurrentControl()
        {
            if (currentControl != null)
            {
                currentControl.Hide();
                UIPanel.Controls.Remove(currentControl);
                // After disposing, the field is set to null, so a second call does nothing.
                currentControl.Dispose();
                currentControl = null;
            }
        }
    }
}

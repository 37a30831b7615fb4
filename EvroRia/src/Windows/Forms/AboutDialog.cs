using System;
using System.Drawing;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Interfaces;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// The product's name, version and copyright, and the component information groups: each group's
    /// visible entries as name and value, and its commands as buttons.
    /// </summary>
    public class AboutDialog : Form
    {
        /// <summary>
        /// Added to Controls before the docked Top label and Bottom panel. WinForms lays out docked
        /// controls from the last added to the first, so this Fill list is placed last and gets
        /// only the space left between them.
        /// </summary>
        private readonly ListView components = new ListView();
        private readonly FlowLayoutPanel commands = new FlowLayoutPanel();

        public AboutDialog(IComponentInformationGroups groups)
        {
            Text = "About " + ApplicationInformation.ProductName;
            Icon = ApplicationInformation.Branding.ProductIcon;
            Size = new Size(560, 480);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;

            Label product = new Label();
            product.Dock = DockStyle.Top;
            product.Height = 64;
            product.Text = ApplicationInformation.ProductName + Environment.NewLine + ApplicationInformation.Version
                + Environment.NewLine + ApplicationInformation.Branding.Copyright;

            components.Dock = DockStyle.Fill;
            components.View = View.Details;
            components.FullRowSelect = true;
            components.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            components.Columns.Add("Name", 200);
            components.Columns.Add("Value", 320);

            commands.Dock = DockStyle.Bottom;
            commands.AutoSize = true;
            // Right to left, so OK, added first, sits at the right edge, and each group's command
            // buttons line up to its left in the order they are added.
            commands.FlowDirection = FlowDirection.RightToLeft;
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            commands.Controls.Add(ok);
            // Enter and Escape both close the dialog through OK.
            AcceptButton = CancelButton = ok;

            Controls.Add(components);
            Controls.Add(commands);
            Controls.Add(product);

            foreach (string identifier in groups.GroupIdentifiers)
            {
                IComponentInformation information = groups.GetGroupInformation(identifier);
                // The group is keyed by its identifier and headed by its display name. It is added
                // even when none of its entries are visible.
                ListViewGroup group = components.Groups.Add(identifier, groups.GetGroupName(identifier));
                foreach (string entry in information.Identifiers)
                {
                    if (information.GetVisible(entry))
                    {
                        components.Items.Add(new ListViewItem(new string[] { information.GetName(entry), information.GetValue(entry) }, group));
                    }
                }
                // A group without commands adds no buttons.
                if (information.Command != null)
                {
                    foreach (ICommand command in information.Command)
                    {
                        commands.Controls.Add(CreateButton(command));
                    }
                }
            }
        }

        private static Button CreateButton(ICommand command)
        {
            Button button = new Button();
            button.AutoSize = true;
            button.Text = command.DisplayName;
            button.Enabled = command.CanExecute;
            button.Click += (sender, e) => command.Execute();
            // After the dialog is open, this keeps the button's Enabled state in step with the
            // command.
            command.CanExecuteChanged += (sender, e) => button.Enabled = command.CanExecute;
            return button;
        }
    }
}

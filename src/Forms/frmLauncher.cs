using System;
using System.Windows.Forms;

namespace Launcher.Forms
{
    /** The launch dialog: edits the startup parameters. */
    public class frmLauncher : Form
    {
        private PropertyGrid propertyGrid = new PropertyGrid();
        private StartupParams parameters;

        public frmLauncher()
        {
            Text = "Start the platform";
            StartPosition = FormStartPosition.CenterScreen;
            Width = 480;
            Height = 520;

            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 36;
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);

            propertyGrid.Dock = DockStyle.Fill;

            Controls.Add(propertyGrid);
            Controls.Add(buttons);

            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /** The settings the launcher runs with. */
        public StartupParams Parameters
        {
            get { return parameters; }
            set
            {
                parameters = value;
                propertyGrid.SelectedObject = value;
            }
        }
    }
}

/*
 * Edits the launch parameters in a property grid that fills the dialog, with OK and Cancel in a
 * strip along the bottom. When the settings file exists, OnLoad loads it into whatever object
 * Parameters holds and then re-binds the grid, so Parameters must be assigned before the form
 * loads. Pressing OK writes the same object back to that file before the dialog closes. The file
 * name is relative, so it resolves against the process's current folder each time it is loaded or
 * saved.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Launcher.Forms
{
    /**
     * The launch dialog: edits the startup parameters, which are kept in "Launcher.cfg" in the
     * current folder between starts.
     */
    public class frmLauncher : Form
    {
        private const String SETTINGS_FILE = "Launcher.cfg";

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
            btnOK.Click += new EventHandler(btnOK_Click);

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 36;
            // A right-to-left flow puts the first control added at the right edge, so Cancel sits
            // rightmost and OK sits to its left.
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

        protected override void OnLoad(EventArgs e)
        {
            if ( File.Exists(SETTINGS_FILE))
            {
                parameters.LoadFromFile(SETTINGS_FILE);
                // Selecting the object again makes the grid show the values just loaded.
                propertyGrid.SelectedObject = parameters;
            }

            base.OnLoad(e);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            parameters.SaveToFile(SETTINGS_FILE);
        }
    }
}

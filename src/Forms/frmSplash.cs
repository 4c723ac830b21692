using System;
using System.Drawing;
using System.Windows.Forms;

namespace Launcher.Forms
{
    /** Borderless, centred window that shows the splash image while the platform starts. */
    public class frmSplash : Form
    {
        public frmSplash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackgroundImageLayout = ImageLayout.None;
        }

        /** Shows the image at its own size. */
        public void SetPicture(Image image)
        {
            BackgroundImage = image;
            ClientSize = image.Size;
        }

        public void StartSplash()
        {
            Show();
            Refresh();
        }

        public void StopSplash()
        {
            Hide();
        }
    }
}

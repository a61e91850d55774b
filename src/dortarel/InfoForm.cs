using System.Drawing;
using System.Windows.Forms;

namespace dortarel
{
    /// <summary>
    /// A short information window that closes itself after the given number of seconds.
    /// </summary>
    public class InfoForm : Form
    {
        private Label messageLabel;
        private Timer closeTimer;

        public InfoForm()
        {
            messageLabel = new Label();
            messageLabel.Dock = DockStyle.Fill;
            messageLabel.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(messageLabel);

            closeTimer = new Timer();
            closeTimer.Tick += (s, e) => { closeTimer.Stop(); Close(); };

            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 100);
            TopMost = true;
        }

        /// <summary>
        /// With wait set, the call returns when the window closes; otherwise it returns at once.
        /// </summary>
        public static void showMessage(string message, int seconds, bool wait)
        {
            InfoForm form = new InfoForm();
            form.Text = Application.ProductName;
            form.messageLabel.Text = message;
            form.closeTimer.Interval = seconds * 1000;
            form.closeTimer.Start();
            if (wait)
            {
                form.ShowDialog();
                form.Dispose();
            }
            else
            {
                form.FormClosed += (s, e) => form.Dispose();
                form.Show();
                Application.DoEvents();
            }
        }
    }
}

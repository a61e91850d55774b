using System;
using System.Drawing;
using System.Windows.Forms;

namespace dortarel.Pos
{
    /// <summary>
    /// Shown over the program while the register works, so nothing else is pressed meanwhile.
    /// </summary>
    public class CashRegBlockForm : Form
    {
        private Timer hideTimer;

        public CashRegBlockForm()
        {
            Label messageLabel = new Label();
            messageLabel.Text = i18n.i18n.t("Yazar kasa ile iletişim kuruluyor, lütfen bekleyiniz...");
            messageLabel.Dock = DockStyle.Fill;
            messageLabel.TextAlign = ContentAlignment.MiddleCenter;
            messageLabel.Font = new Font("Tahoma", 14F, FontStyle.Bold);
            Controls.Add(messageLabel);

            hideTimer = new Timer();
            hideTimer.Interval = 500;
            hideTimer.Tick += (s, e) => { hideTimer.Stop(); Hide(); };

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(500, 120);
            ShowInTaskbar = false;
            TopMost = true;
        }

        /// <summary>
        /// Hides the form half a second later, so a quick second send keeps it on screen.
        /// </summary>
        public void delayedHide()
        {
            hideTimer.Stop();
            hideTimer.Start();
        }

        public new void Show()
        {
            hideTimer.Stop();
            base.Show();
        }
    }
}

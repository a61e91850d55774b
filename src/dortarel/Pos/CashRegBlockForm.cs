using System;
using System.Drawing;
using System.Windows.Forms;

namespace dortarel.Pos
{
    /// <summary>
    /// Topmost notice shown while the register works, so the user waits for the device.
    /// </summary>
    public class CashRegBlockForm : Form
    {
        public CashRegBlockForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 90);
            Text = i18n.i18n.t("Yazar Kasa");

            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Font = new Font(Font.FontFamily, 12F, FontStyle.Bold);
            label.Text = i18n.i18n.t("Yazar kasa işlemi sürüyor, lütfen bekleyiniz...");
            Controls.Add(label);
        }

        /// <summary>
        /// Posts the hide to the message queue, so it runs at the next message pump (the caller's
        /// Application.DoEvents), after the messages already waiting.
        /// </summary>
        public void delayedHide()
        {
            if (IsHandleCreated)
                BeginInvoke(new MethodInvoker(Hide));
            else
                Hide();
        }
    }
}

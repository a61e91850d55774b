/*
 * Collects scanner keystrokes forwarded by a host form into an on-screen text box, shows the
 * control centred on its parent while a code is being typed, and hands the finished code to the
 * registered handler when the host reports Return. Two timers clear the buffer: hideTimer restarts
 * on every key and hides after a pause, while cancelTimer starts at the first key and limits the
 * whole read.
 */
using System;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.View;
using DevExpress.XtraEditors;


namespace lordetra.Gui
{
    public partial class BarcodeReadingBuffer : DevExpress.XtraEditors.XtraUserControl
    {
        private BarcodeReadEventHandler barcodeReadEventHandler_;

        public BarcodeReadingBuffer()
        {
            InitializeComponent();
            Visible = false;

            // The timeout comes from the local "BarcodeReadingTimeout" setting, with 3000 ms used
            // as the default.
            cancelTimer.Interval = DataService.getInt(DataService.getLocalSettings().getValue("BarcodeReadingTimeout", "3000"),3000);            
        }

        public void processKeyPressEvent(KeyPressEventArgs e)
        {
            // Only letters, digits and punctuation are buffered, so control keys and whitespace
            // never reach the text.
            if (Char.IsLetter(e.KeyChar) || Char.IsNumber(e.KeyChar) || Char.IsPunctuation(e.KeyChar))
            {
                textEdit1.Text += e.KeyChar;
                // cancelTimer is not restarted by later keys, so it counts from the first
                // character of the read.
                if (!cancelTimer.Enabled) cancelTimer.Enabled = true;
                this.Show();
                this.BringToFront();
                // Centres on the parent, e.g. a 1024-pixel-wide parent and this 508-pixel control
                // give Left = 258.
                Left = (Parent.Width - this.Width) / 2;
                Top = (Parent.Height - this.Height) / 2;
                // Disabling and re-enabling restarts the countdown, so the hide fires one full
                // interval after the last key.
                hideTimer.Enabled = false;
                hideTimer.Enabled = true;
            }
        }

        private void hideTimer_Tick(object sender, EventArgs e)
        {
            hideTimer.Enabled = false;
            this.Hide();
            textEdit1.Text = "";
        }

        public void ReturnKeyPressed()
        {
            String s = textEdit1.Text;
            // Empty input is dropped without calling the handler; both timers are stopped either
            // way.
            if (!String.IsNullOrEmpty(s))
                barcodeReadEventHandler_(s);

            textEdit1.Text = "";
            hideTimer.Enabled = false;
            cancelTimer.Enabled = false;
            this.Hide();
        }

        public void setOnReadEvent(BarcodeReadEventHandler barcodeReadEventHandler)
        {
            barcodeReadEventHandler_ = barcodeReadEventHandler;
        }

        private void cancelTimer_Tick(object sender, EventArgs e)
        {
            cancelTimer.Enabled = false;
            hideTimer.Enabled = false;
            this.Hide();
            textEdit1.Text = "";            
        }
    }
}

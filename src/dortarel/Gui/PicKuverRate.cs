/*
 * One button is built per entry of the rates string, plus a box for a typed rate. A rate button
 * copies its caption into the box and runs the same OK check, so both paths go through one parse.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace dortarel.Gui
{
    /// <summary>
    /// Picks the cover (kuver) rate. The named value KUVER lists the rates offered, separated by
    /// ';' or ','; a rate may also be typed. OK returns the rate in selectedRate.
    /// </summary>
    public class PicKuverRate : BaseForm
    {
        public decimal selectedRate;

        private FlowLayoutPanel ratePanel;
        private TextBox rateText;
        private Button okButton;
        private Button cancelButton;

        public PicKuverRate(string rates)
        {
            InitializeComponent();

            // Empty entries are dropped: "5;10,,15" gives 5, 10 and 15. Since ',' separates
            // entries, a listed rate like "12.5" needs a dot.
            foreach (string r in rates.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Button b = new Button();
                b.Text = r.Trim();
                b.Size = TouchScreenPresenter.getDefaultButtonSize();
                b.Font = TouchScreenPresenter.defaultButtonFontLarge;
                b.Click += (s, e) => { rateText.Text = ((Button)s).Text; okButton_Click(s, e); };
                ratePanel.Controls.Add(b);
            }
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            ratePanel = new FlowLayoutPanel();
            rateText = new TextBox();
            okButton = new Button();
            cancelButton = new Button();

            ratePanel.SetBounds(10, 10, 470, 140);
            ratePanel.AutoScroll = true;
            rateText.SetBounds(10, 165, 150, 24);
            okButton.Text = "Tamam";
            okButton.SetBounds(290, 160, 90, 35);
            okButton.Click += okButton_Click;
            cancelButton.Text = "İptal";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(390, 160, 90, 35);

            Controls.AddRange(new Control[] { ratePanel, rateText, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Text = "Kuver Oranı";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(490, 205);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The comma becomes a dot and the text is parsed invariantly, so "12,5" gives 12.5 on
            // any culture. Unparsable text keeps the form open, with no message.
            if (!decimal.TryParse(rateText.Text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out selectedRate))
                return;
            DialogResult = DialogResult.OK;
        }
    }
}

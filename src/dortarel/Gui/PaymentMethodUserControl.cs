using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Data;

namespace dortarel.Gui
{
    /// <summary>
    /// Offers the payment methods of one group (for example the credit cards) as buttons. A click
    /// on one keeps it in paymentMethod and raises closePaymentMethodClick; the cancel button
    /// raises cancelPaymentMethodClick. The host hides and disposes the control.
    /// </summary>
    public class PaymentMethodUserControl : UserControl
    {
        public string paymentGroup;
        public string paymentMethod;

        public event EventHandler closePaymentMethodClick;
        public event EventHandler cancelPaymentMethodClick;

        private FlowLayoutPanel methodPanel;
        private Button cancelButton;

        /// <summary>
        /// Lists the methods of the group that are visible for visibleType, as
        /// SqlData.getPaymentMethods selects them.
        /// </summary>
        public PaymentMethodUserControl(string paymentGroup, int visibleType)
        {
            this.paymentGroup = paymentGroup;
            InitializeComponent();

            DataSet methods = DataService.get().getPaymentMethods(paymentGroup, visibleType);
            foreach (DataRow row in methods.Tables[0].Rows)
            {
                Button b = new Button();
                b.Text = DataService.getString(row["PaymentMethod"]);
                b.Size = TouchScreenPresenter.getDefaultButtonSize();
                b.Font = TouchScreenPresenter.defaultButtonFontLarge;
                b.Click += methodButton_Click;
                methodPanel.Controls.Add(b);
            }
        }

        private void InitializeComponent()
        {
            Label groupLabel = new Label();
            methodPanel = new FlowLayoutPanel();
            cancelButton = new Button();

            groupLabel.Text = paymentGroup;
            groupLabel.Font = new Font(groupLabel.Font, FontStyle.Bold);
            groupLabel.SetBounds(10, 10, 380, 24);
            methodPanel.SetBounds(10, 40, 380, 250);
            methodPanel.AutoScroll = true;
            cancelButton.Text = i18n.i18n.t("İptal");
            cancelButton.SetBounds(300, 300, 90, 35);
            cancelButton.Click += cancelButton_Click;

            Controls.AddRange(new Control[] { groupLabel, methodPanel, cancelButton });
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = SystemColors.Control;
            Size = new Size(400, 345);
        }

        private void methodButton_Click(object sender, EventArgs e)
        {
            paymentMethod = ((Button)sender).Text;
            if (closePaymentMethodClick != null)
                closePaymentMethodClick(this, e);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (cancelPaymentMethodClick != null)
                cancelPaymentMethodClick(this, e);
        }
    }
}

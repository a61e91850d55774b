/*
 * Builds the collection form around three pieces of state. Picking a deliverer in the left list
 * raises DoDelivererSelected with that name. The set methods fill the deliverer list and the order
 * grid and store the balance, collected, old-balance and per-payment figures, and showTotals
 * rebuilds one summary label after each update. The buttons act on the grid's current row together
 * with the selected deliverer: Tahsil Et packs the amount boxes and chosen cards into DoCollect
 * and shows its answer, Açık Hesap raises DoSetPaid, and two more open the order or the customer's
 * card. View shows the form modally and disposes it once it closes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.PhoneOrder;
using lordetra.View;
using lordetra.View.PhoneOrder;

namespace lordetra.Gui.PhoneOrder
{
    /// <summary>
    /// Collecting from the deliverers: the deliverer's orders of the day and totals, a payment in
    /// cash, by card, meal card or online for the selected order, putting an order on the
    /// customer's open account, and opening the order or the customer's account card.
    /// </summary>
    public class CollectingView : dortarel.Gui.BaseForm, ICollectingView
    {
        private ListBox paketciList;
        private DataGridView siparisGrid;
        private Label tarihLabel;
        private Label toplamLabel;
        private Label mesajLabel;
        private TextBox nakitText;
        private TextBox krediText;
        private TextBox yemekText;
        private TextBox onlineText;
        private TextBox indirimText;
        private ComboBox krediKartiCombo;
        private ComboBox yemekKartiCombo;
        /// <summary>
        /// Figures for the totals line; each setter below stores one of them and redraws the whole
        /// label through showTotals.
        /// </summary>
        private decimal bakiye;
        private decimal toplanan;
        private decimal eskiBakiye;
        /// <summary>
        /// Stays null until setOrdersTotal runs, and while it is null showTotals leaves the
        /// assigned, cash, card and account figures off the line.
        /// </summary>
        private CollectingModel.CollectTotals toplamlar;

        public event EventHandler<DelivererQueryArgs> DoDelivererSelected;
        public event DoCollectEventHandler DoCollect;
        public event EventHandler<DoSetPaidEventArgs> DoSetPaid;
        public event EventHandler<DataRowSelectedEventArgs> DoShowOrder;
        public event ShowCustomerCardEventHandler DoShowDebitCard;

        public CollectingView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        /// <summary>
        /// The deliverer list raises its event only while an item is selected. The card combos come
        /// from PaymentView.paymentMethods with the payment group caption. Controls are added
        /// fill-first because WinForms docks the last-added control first: the action bar ends up
        /// lowest, the payment row above it, the header at the top, the list at the left, and the
        /// grid takes the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            paketciList = new ListBox();
            siparisGrid = new DataGridView();
            tarihLabel = new Label();
            toplamLabel = new Label();
            mesajLabel = new Label();
            FlowLayoutPanel ustPanel = new FlowLayoutPanel();
            FlowLayoutPanel odemePanel = new FlowLayoutPanel();
            FlowLayoutPanel altPanel = new FlowLayoutPanel();

            paketciList.Dock = DockStyle.Left;
            paketciList.Width = 160;
            paketciList.Font = new Font("Tahoma", 12F);
            paketciList.SelectedIndexChanged += (s, e) => { if (paketciList.SelectedItem != null && DoDelivererSelected != null) DoDelivererSelected(this, new DelivererQueryArgs(paketciList.SelectedItem.ToString())); };
            siparisGrid.Dock = DockStyle.Fill;
            siparisGrid.ReadOnly = true;
            siparisGrid.AllowUserToAddRows = false;
            siparisGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            siparisGrid.MultiSelect = false;

            ustPanel.Dock = DockStyle.Top;
            ustPanel.Height = 50;
            tarihLabel.AutoSize = true;
            tarihLabel.Font = new Font("Tahoma", 12F);
            toplamLabel.AutoSize = true;
            ustPanel.Controls.Add(tarihLabel);
            ustPanel.Controls.Add(toplamLabel);

            odemePanel.Dock = DockStyle.Bottom;
            odemePanel.Height = 40;
            nakitText = addAmount(odemePanel, "Nakit");
            krediText = addAmount(odemePanel, "Kredi Kartı");
            krediKartiCombo = addCards(odemePanel, "Kredi Kartı");
            yemekText = addAmount(odemePanel, "Yemek Kartı");
            yemekKartiCombo = addCards(odemePanel, "Yemek Kartı");
            onlineText = addAmount(odemePanel, "Online");
            indirimText = addAmount(odemePanel, "İndirim");

            altPanel.Dock = DockStyle.Bottom;
            altPanel.Height = 70;
            TableSelectionView.addButton(altPanel, "Tahsil Et", tahsilButton_Click);
            TableSelectionView.addButton(altPanel, "Açık Hesap", acikHesapButton_Click);
            TableSelectionView.addButton(altPanel, "Siparişi Aç", (s, e) => { DataRow row = seciliSatir(); if (row != null && DoShowOrder != null) DoShowOrder(this, new DataRowSelectedEventArgs { SelectedRow = row }); });
            TableSelectionView.addButton(altPanel, "Cari Kart", (s, e) => { DataRow row = seciliSatir(); if (row != null && DoShowDebitCard != null) DoShowDebitCard(row["CustomerName"].ToString()); });
            TableSelectionView.addButton(altPanel, "Kapat", (s, e) => Close());
            mesajLabel.AutoSize = true;
            mesajLabel.Font = new Font("Tahoma", 12F);
            altPanel.Controls.Add(mesajLabel);

            Controls.Add(siparisGrid);
            Controls.Add(paketciList);
            Controls.Add(ustPanel);
            Controls.Add(odemePanel);
            Controls.Add(altPanel);
            Name = "CollectingView";
            Text = "Tahsilat";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1000, 600);
        }

        /// <summary>
        /// Adds a caption and a 70-pixel amount box side by side to the flow panel and returns the
        /// box; the label gets an 8-pixel top margin.
        /// </summary>
        private static TextBox addAmount(FlowLayoutPanel panel, string caption)
        {
            Label label = new Label();
            label.Text = caption;
            label.AutoSize = true;
            label.Margin = new Padding(3, 8, 0, 0);
            TextBox text = new TextBox();
            text.Width = 70;
            panel.Controls.Add(label);
            panel.Controls.Add(text);
            return text;
        }

        private static ComboBox addCards(FlowLayoutPanel panel, string paymentGroup)
        {
            ComboBox combo = PaymentView.paymentMethods(paymentGroup, 100);
            panel.Controls.Add(combo);
            return combo;
        }

        /// <summary>
        /// Returns the DataRow behind the grid's current row, or null when there is none; the cast
        /// works because setOrderList binds a DataTable, whose rows bind as DataRowView.
        /// </summary>
        private DataRow seciliSatir()
        {
            if (siparisGrid.CurrentRow == null)
                return null;
            return ((DataRowView)siparisGrid.CurrentRow.DataBoundItem).Row;
        }

        /// <summary>
        /// Passes the box's text to DataService.decimal_TryParse with zero as the fallback
        /// argument.
        /// </summary>
        private static decimal amount(TextBox text)
        {
            return DataService.decimal_TryParse(text.Text, decimal.Zero);
        }

        /// <summary>
        /// Does nothing unless there is a selected order row, a selected deliverer and an attached
        /// DoCollect handler.
        /// </summary>
        private void tahsilButton_Click(object sender, EventArgs e)
        {
            DataRow row = seciliSatir();
            if (row == null || paketciList.SelectedItem == null || DoCollect == null)
                return;
            DoCollectEventArgs args = new DoCollectEventArgs();
            args.cashPayment_ = amount(nakitText);
            args.creditPayment_ = amount(krediText);
            args.ticketPayment_ = amount(yemekText);
            args.onlinePayment_ = amount(onlineText);
            args.discountTotal = amount(indirimText);
            // A card name is sent only when its amount is positive: credit 50 with a chosen card
            // sends that card, while credit 0 sends null even if a card is chosen.
            args.krediKarti = args.creditPayment_ > 0 ? (string)krediKartiCombo.SelectedItem : null;
            args.yemekKarti = args.ticketPayment_ > 0 ? (string)yemekKartiCombo.SelectedItem : null;
            args.onlineOdeme = args.onlinePayment_ > 0 ? "Online" : null;
            // HeaderId goes through DataService.getInt with 0 as the fallback.
            args.headerId = DataService.getInt(row["HeaderId"], 0);
            args.deliverer = new DelivererQueryArgs(paketciList.SelectedItem.ToString());
            string sonuc = DoCollect(this, args);
            // With the register feature the answer is "1" (collected) or "2" (collected with a
            // discount); any other answer is the message itself.
            if (sonuc == "1" || sonuc == "2")
                sonuc = i18n.i18n.t("Tahsilat alındı.");
            // Any answer other than the two codes is shown exactly as DoCollect returned it.
            mesajLabel.Text = sonuc;
            // The amount boxes are emptied whatever the answer, so a collection that did not go
            // through has to be typed again.
            foreach (TextBox t in new TextBox[] { nakitText, krediText, yemekText, onlineText, indirimText })
                t.Text = "";
        }

        /// <summary>
        /// Puts the selected order on the customer's account by raising DoSetPaid with its HeaderId
        /// and the selected deliverer; it is skipped without a row, a deliverer or a handler.
        /// </summary>
        private void acikHesapButton_Click(object sender, EventArgs e)
        {
            DataRow row = seciliSatir();
            if (row != null && paketciList.SelectedItem != null && DoSetPaid != null)
                DoSetPaid(this, new DoSetPaidEventArgs { headerId = DataService.getInt(row["HeaderId"], 0), selectedDeliverer = new DelivererQueryArgs(paketciList.SelectedItem.ToString()) });
        }

        private void showTotals()
        {
            // The format #,0.00 groups thousands and keeps two decimals with the current culture's
            // separators; for example, a balance of 1234.5 shows as 1,234.50 under en-US.
            string text = i18n.i18n.t("Bakiye") + ": " + bakiye.ToString("#,0.00") + "   " + i18n.i18n.t("Tahsil Edilen") + ": " + toplanan.ToString("#,0.00") + "   " + i18n.i18n.t("Eski Bakiye") + ": " + eskiBakiye.ToString("#,0.00");
            if (toplamlar != null)
                text += "   " + i18n.i18n.t("Atanan") + ": " + toplamlar.totalAssigned.ToString("#,0.00") + "   " + i18n.i18n.t("Nakit") + ": " + toplamlar.cashTotal.ToString("#,0.00") + "   " + i18n.i18n.t("Kredi Kartı") + ": " + toplamlar.creditTotal.ToString("#,0.00") + "   " + i18n.i18n.t("Açık Hesap") + ": " + toplamlar.totalDebit.ToString("#,0.00");
            toplamLabel.Text = text;
        }

        /// <summary>
        /// Replaces the names with the Name column of the first table; these names are what the
        /// deliverer events carry back.
        /// </summary>
        public void setDelivererList(DataSet dataset)
        {
            paketciList.Items.Clear();
            foreach (DataRow row in dataset.Tables[0].Rows)
                paketciList.Items.Add(row["Name"].ToString());
        }

        /// <summary>
        /// Binds the table and hides every column outside the five listed; hidden columns such as
        /// HeaderId stay in the bound rows, which the buttons read through seciliSatir.
        /// </summary>
        public void setOrderList(DataTable dataset)
        {
            siparisGrid.DataSource = dataset;
            foreach (DataGridViewColumn c in siparisGrid.Columns)
                c.Visible = Array.IndexOf(new[] { "OrderNo", "CustomerName", "PhoneNumber", "Total", "PaymentTime" }, c.Name) >= 0;
        }

        public void setDelivererBalance(decimal d)
        {
            bakiye = d;
            showTotals();
        }

        public void setOrdersTotal(CollectingModel.CollectTotals d)
        {
            toplamlar = d;
            showTotals();
        }

        public void setCollectedTotal(decimal d)
        {
            toplanan = d;
            showTotals();
        }

        public void setOldBalance(decimal p)
        {
            eskiBakiye = p;
            showTotals();
        }

        /// <summary>
        /// A day other than today is shown in red.
        /// </summary>
        public void checkDate(DateTime date)
        {
            // Only the date part is compared, so any time on today's date keeps the normal color.
            tarihLabel.ForeColor = date.Date == DateTime.Today ? SystemColors.ControlText : Color.Red;
        }

        public void setDate(DateTime date)
        {
            tarihLabel.Text = date.ToShortDateString();
        }

        public void setAuthomatic(bool authomatic)
        {
            Text = authomatic ? i18n.i18n.t("Otomatik Tahsilat") : i18n.i18n.t("Tahsilat");
        }

        /// <summary>
        /// Shown as a dialog; each opening is a new form, so a closed one is disposed.
        /// </summary>
        public void View(bool visible)
        {
            // ShowDialog blocks until the form closes, so Dispose runs only after that;
            // View(false) from an event handler closes the open dialog and lets the blocked call
            // continue.
            if (visible)
            {
                ShowDialog();
                Dispose();
            }
            else
                Close();
        }

        /// <summary>
        /// No model is kept; every figure reaches the form through the set methods.
        /// </summary>
        public void SetModel(BaseModel model)
        {
        }
    }
}

/*
 * Builds the payment form for a bill and forwards each button to the listener, which reads the
 * entered amounts back through the getters and writes totals and rows through the setters. Any
 * edit to an amount box asks the listener to recalculate, except while resetPayment clears them.
 * The amount boxes and labels sit in a two-column table, each helper adding a caption and then its
 * control so they pair up row by row. The sub-bill list keeps only display text, so a click reads
 * the header id back from the start of that text. SetModel gives the BillModel used for the
 * table's customer and for refreshing sub-bills after a payment.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Model;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Payment screen (also the quick bill of table selection): the rows of the bill chosen (main
    /// bill, a sub-bill or all bills), its totals, the amounts entered per payment kind, the early
    /// payments, and a button per listener call.
    /// </summary>
    public class PaymentView : dortarel.Gui.BaseForm, IPaymentView
    {
        private IPaymentViewListener listener;
        private BillModel billModel;
        private DataGridView detailGrid;
        private DataGridView prePaymentGrid;
        private ListBox subBillList;
        private TextBox nakitText, krediText, yemekText, onlineText, iskontoText, acikHesapText, musteriText;
        private ComboBox krediCombo, yemekCombo;
        private Label toplamLabel, odenenLabel, genelToplamLabel, kalanLabel;
        private FlowLayoutPanel buttonPanel;
        private string customerCardDiscountReason = "";
        /// <summary>
        /// Set while the amount boxes are cleared, so clearing six boxes does not cause six
        /// recalculations.
        /// </summary>
        private bool resetting;

        public PaymentView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            detailGrid = new DataGridView();
            detailGrid.Dock = DockStyle.Fill;
            detailGrid.ReadOnly = true;
            detailGrid.AllowUserToAddRows = false;
            detailGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            detailGrid.AutoGenerateColumns = false;
            detailGrid.Columns.Add(BillView.column("ProductName", "Ürün", 200));
            detailGrid.Columns.Add(BillView.column("Quantity", "Adet", 60));
            detailGrid.Columns.Add(BillView.column("Price", "Fiyat", 80));

            subBillList = new ListBox();
            subBillList.Dock = DockStyle.Top;
            subBillList.Height = 80;
            subBillList.Click += (s, e) =>
            {
                if (listener != null && subBillList.SelectedItem != null)
                    listener.DoSubBillSelected(DataService.getInt(subBillList.SelectedItem.ToString().Split(' ')[0], 0));
            };
            prePaymentGrid = new DataGridView();
            prePaymentGrid.Dock = DockStyle.Bottom;
            prePaymentGrid.Height = 90;
            prePaymentGrid.ReadOnly = true;
            prePaymentGrid.AllowUserToAddRows = false;

            Panel left = new Panel { Dock = DockStyle.Fill };
            left.Controls.Add(detailGrid);
            left.Controls.Add(subBillList);
            left.Controls.Add(prePaymentGrid);

            TableLayoutPanel amounts = new TableLayoutPanel { Dock = DockStyle.Right, Width = 330, ColumnCount = 2 };
            nakitText = amountBox(amounts, "Nakit");
            krediText = amountBox(amounts, "Kredi Kartı");
            krediCombo = methodCombo(amounts, "Kredi Kartı");
            yemekText = amountBox(amounts, "Yemek Kartı");
            yemekCombo = methodCombo(amounts, "Yemek Kartı");
            onlineText = amountBox(amounts, "Online");
            iskontoText = amountBox(amounts, "İskonto");
            acikHesapText = amountBox(amounts, "Açık Hesap");
            musteriText = new TextBox { Width = 150 };
            amounts.Controls.Add(new Label { Text = "Müşteri", AutoSize = true });
            amounts.Controls.Add(musteriText);
            toplamLabel = totalLabel(amounts, "Toplam");
            odenenLabel = totalLabel(amounts, "Ödenen");
            genelToplamLabel = totalLabel(amounts, "Genel Toplam");
            kalanLabel = totalLabel(amounts, "Kalan");

            buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 130 };
            addButton("Öde", (s, e) => listener.DoPayment(getDebitTotal() != 0, getInvoiceInfo(), method(krediCombo), method(yemekCombo), "", true, true, null, this));
            addButton("Ana Hesap", (s, e) => listener.DoReminderSelected());
            addButton("Tüm Hesaplar", (s, e) => listener.DoAllBillsSelected());
            addButton("Fatura", (s, e) => listener.NavigateToInvoice());
            addButton("Erken Ödeme", (s, e) => listener.DoPrePayment(selectedRows(), method(krediCombo), method(yemekCombo), "", this));
            addButton("Erken Ödemeyi Kaydet", (s, e) => listener.DoSavePrePayment());
            addButton("Erken Ödemeyi Temizle", (s, e) => listener.DoClearPrePayment());
            addButton("Hesap Pusulası", (s, e) => listener.DoPrintBill());
            addButton("Resmi Adisyon", (s, e) => listener.DoPrintFormalBill());
            addButton("POS'a Gönder", (s, e) => listener.DoSendToPos());
            addButton("Kapat", (s, e) => View(false));

            Controls.Add(left);
            Controls.Add(amounts);
            Controls.Add(buttonPanel);
            Name = "PaymentView";
            Text = "Ödeme";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(900, 650);
        }

        private TextBox amountBox(TableLayoutPanel panel, string text)
        {
            TextBox t = new TextBox { Width = 150, Font = new Font("Tahoma", 12F) };
            // Fires on each keystroke, so the totals follow the typing.
            t.TextChanged += (s, e) => { if (!resetting && listener != null) listener.DoNeedRecalc(); };
            panel.Controls.Add(new Label { Text = text, AutoSize = true });
            panel.Controls.Add(t);
            return t;
        }

        /// <summary>
        /// The methods of the group (PaymentMethods), the first one chosen.
        /// </summary>
        internal static ComboBox paymentMethods(string paymentGroup, int width)
        {
            ComboBox c = new ComboBox { Width = width, DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (DataRow row in DataService.get().getPaymentMethods(paymentGroup, 0).Tables[0].Rows)
                c.Items.Add(DataService.getString(row["PaymentMethod"]));
            // An empty group leaves nothing chosen, and method then gives "".
            if (c.Items.Count > 0) c.SelectedIndex = 0;
            return c;
        }

        private static ComboBox methodCombo(TableLayoutPanel panel, string paymentGroup)
        {
            ComboBox c = paymentMethods(paymentGroup, 150);
            // An empty caption keeps the combo in the second column under its amount box.
            panel.Controls.Add(new Label());
            panel.Controls.Add(c);
            return c;
        }

        private static Label totalLabel(TableLayoutPanel panel, string text)
        {
            Label l = new Label { AutoSize = true, Font = new Font("Tahoma", 12F, FontStyle.Bold) };
            panel.Controls.Add(new Label { Text = text, AutoSize = true });
            panel.Controls.Add(l);
            return l;
        }

        private void addButton(string text, EventHandler click)
        {
            TableSelectionView.addButton(buttonPanel, text, click);
        }

        private static string method(ComboBox c)
        {
            return c.SelectedItem == null ? "" : c.SelectedItem.ToString();
        }

        private static decimal amount(TextBox t)
        {
            // Text that cannot be read counts as 0.
            return DataService.getDecimal(t.Text, 0);
        }

        /// <summary>
        /// The customer typed, else the one assigned to the table, as getPayment takes it.
        /// </summary>
        private InvoiceInfo getInvoiceInfo()
        {
            InvoiceInfo info = new InvoiceInfo();
            info.customerName = musteriText.Text;
            // The typed name wins; the table's assigned customer is used only when the box is
            // empty and a model is set.
            if (String.IsNullOrEmpty(info.customerName) && billModel != null)
                info.customerName = DataService.get().getPreAssignedCust(billModel.getTableNumber());
            return info;
        }

        /// <summary>
        /// The selected rows of the bill shown, in a table of their own; SourceId names the bill
        /// row each one comes from (the early payment's details are read back by it).
        /// </summary>
        private DataTable selectedRows()
        {
            // Clone copies only the columns, so the new table starts empty and the bill's own
            // table is untouched.
            DataTable selection = ((DataTable)detailGrid.DataSource).Clone();
            selection.Columns.Add("SourceId", typeof(int));
            foreach (DataGridViewRow r in detailGrid.SelectedRows)
            {
                DataRow row = ((DataRowView)r.DataBoundItem).Row;
                selection.ImportRow(row);
                // ImportRow always adds at the end, so the last row is the one just copied; a
                // selected bill row with Id 5 gets SourceId 5.
                selection.Rows[selection.Rows.Count - 1]["SourceId"] = row["Id"];
            }
            return selection;
        }

        private void showRows(DataSet dataSet)
        {
            detailGrid.DataSource = dataSet.Tables[0];
        }

        public void setListener(IPaymentViewListener lst)
        {
            listener = lst;
        }

        public decimal getCashPayment() { return amount(nakitText); }
        public decimal getTicketPayment() { return amount(yemekText); }
        public decimal getCreditPayment() { return amount(krediText); }
        public decimal getOnlinePayment() { return amount(onlineText); }
        public decimal getDiscountTotal() { return amount(iskontoText); }
        public decimal getDebitTotal() { return amount(acikHesapText); }
        public string getCustomerName() { return musteriText.Text; }
        public string getPaymentType() { return ""; }
        public decimal getCredit1Payment() { return 0; }
        public decimal getCredit2Payment() { return 0; }
        public decimal getCredit3Payment() { return 0; }
        public decimal getCredit4Payment() { return 0; }
        public decimal getCredit5Payment() { return 0; }
        public string getPavoFaturaAciklama() { return ""; }

        public string getCustomerCardDiscountReason()
        {
            return customerCardDiscountReason;
        }

        public void setCustomerCardDiscountReason(string p)
        {
            customerCardDiscountReason = p;
        }

        public void setSubBills(DataSet dataSet)
        {
            subBillList.Items.Clear();
            foreach (DataRow row in dataSet.Tables[0].Rows)
                subBillList.Items.Add(DataService.getInt(row["HeaderId"], 0) + "  " + DataService.Format(DataService.getDecimal(row["Total"], 0)));
        }

        public void setBillData(DataSet dataSet) { showRows(dataSet); }
        public void showBillDetails(DataSet hareketDataset) { showRows(hareketDataset); }

        public void setTotal(decimal p) { toplamLabel.Text = DataService.Format(p); }
        public void setTotalPayment(decimal p) { odenenLabel.Text = DataService.Format(p); }
        public void setGrandTotal(decimal p) { genelToplamLabel.Text = DataService.Format(p); }
        public void setRemaining(decimal tutar) { kalanLabel.Text = DataService.Format(tutar); }

        /// <summary>
        /// The closed bill is named in the title (the invoice of it can be issued next); a closed
        /// sub-bill leaves the list.
        /// </summary>
        public void doPaymentMade(IBillModel model)
        {
            // The table number comes from the model passed in, which need not be the one given by
            // SetModel.
            Text = i18n.i18n.t("Ödeme") + " - " + model.getTableNumber() + " " + i18n.i18n.t("ödendi");
            // Without a BillModel from SetModel the sub-bill list keeps its old entries.
            if (billModel != null)
                setSubBills(billModel.getSubBillList());
        }

        public void setPrePaymentData(DataSet dataSet)
        {
            prePaymentGrid.DataSource = dataSet.Tables[0];
        }

        public void resetPayment()
        {
            resetting = true;
            foreach (TextBox t in new TextBox[] { nakitText, krediText, yemekText, onlineText, iskontoText, acikHesapText })
                t.Text = "";
            // Cleared after the loop, so later typing recalculates again.
            resetting = false;
        }

        public void applyPreDiscount(decimal p)
        {
            // Zero clears the box instead of showing 0; either way the change triggers a
            // recalculation unless a reset is running.
            iskontoText.Text = p == 0 ? "" : DataService.Format(p);
        }

        public void View(bool visible)
        {
            dortarel.Gui.GuiUtils.viewForm(this, visible);
        }

        public void SetModel(BaseModel model)
        {
            // A model of another type leaves billModel null, which turns off the table-customer
            // fallback and the sub-bill refresh.
            billModel = model as BillModel;
        }
    }
}

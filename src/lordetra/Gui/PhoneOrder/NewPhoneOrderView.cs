/*
 * Lays out a phone-order form with fixed positions: labeled text boxes stacked 30 pixels apart,
 * then the total, the message line and the print box, then a row of action buttons. The buttons,
 * and Enter in the phone box, only raise events (search by phone, discount, product selection,
 * save, invoice, POS). Handlers read the entered fields through the get methods and write results
 * back through the set methods. setReadOnly locks the text boxes, and View shows the form modally
 * and disposes it once it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Model;
using lordetra.Model.PhoneOrder;
using lordetra.View;

namespace lordetra.Gui.PhoneOrder
{
    /// <summary>
    /// A phone order: the caller (looked up by phone number), the address and notes, the items
    /// (product selection), discount, total, and save with or without printing.
    /// </summary>
    public class NewPhoneOrderView : dortarel.Gui.BaseForm, INewPhoneOrderView
    {
        private TextBox telefonText;
        private TextBox musteriAdiText;
        private TextBox siparisSahibiText;
        private TextBox adres1Text;
        private TextBox adres2Text;
        private TextBox tarifText;
        private TextBox musteriNotuText;
        private TextBox odemeNotuText;
        private TextBox odemeDetayiText;
        private TextBox siparisNoText;
        private TextBox indirimText;
        private Label toplamLabel;
        private Label mesajLabel;
        private CheckBox yazdirCheck;
        private bool readOnly;

        public event EventHandler DoCreateInvoice;
        public event EventHandler DoCreateOrder;
        public event EventHandler DoSearchByPhoneNumber;
        public event EventHandler NavigateToProductSelection;
        public event DoDiscountEventHandler DoDiscount;
        public event EventHandler DoPrintToPos;

        public NewPhoneOrderView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        /// <summary>
        /// Each addField call places its row at y and then adds 30 to y. The eleven fields leave y
        /// at 340, and the İndirim box sits at 310. y then becomes 360 for the total and 420 for
        /// the button row, which makes the client height 490. Pressing Enter in the phone box
        /// raises the same search event as the Ara button.
        /// </summary>
        private void InitializeComponent()
        {
            int y = 10;
            telefonText = addField("Telefon (*)", ref y);
            musteriAdiText = addField("Müşteri Adı", ref y);
            siparisSahibiText = addField("Sipariş Sahibi", ref y);
            adres1Text = addField("Adres", ref y);
            adres2Text = addField("Adres 2", ref y);
            tarifText = addField("Tarif", ref y);
            musteriNotuText = addField("Müşteri Notu", ref y);
            odemeNotuText = addField("Ödeme Notu", ref y);
            odemeDetayiText = addField("Ödeme Detayı", ref y);
            siparisNoText = addField("Sipariş No", ref y);
            siparisNoText.ReadOnly = true;
            indirimText = addField("İndirim", ref y);

            addButton("Ara", 440, 10, (s, e) => raise(DoSearchByPhoneNumber));
            addButton("İndirim Uygula", 440, indirimText.Top, indirimButton_Click);
            // The total and the Yazdır box go below the İndirim Uygula button.
            y += 20;

            toplamLabel = new Label();
            toplamLabel.Font = new Font("Tahoma", 14F, FontStyle.Bold);
            toplamLabel.SetBounds(10, y, 420, 30);
            mesajLabel = new Label();
            mesajLabel.SetBounds(10, y + 30, 540, 20);
            yazdirCheck = new CheckBox();
            yazdirCheck.Text = "Yazdır";
            yazdirCheck.Checked = true;
            yazdirCheck.SetBounds(440, y, 110, 30);
            Controls.AddRange(new Control[] { toplamLabel, mesajLabel, yazdirCheck });

            y += 60;
            addButton("Ürünler", 10, y, (s, e) => raise(NavigateToProductSelection));
            addButton("Kaydet", 120, y, (s, e) => raise(DoCreateOrder));
            addButton("Fatura", 230, y, (s, e) => raise(DoCreateInvoice));
            addButton("POS", 340, y, (s, e) => raise(DoPrintToPos));
            addButton("Kapat", 450, y, (s, e) => Close());

            telefonText.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) raise(DoSearchByPhoneNumber); };
            Name = "NewPhoneOrderView";
            Text = "Paket Sipariş";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(560, y + 70);
        }

        /// <summary>
        /// The label sits at x 10, 3 pixels lower than its box, and the 300-pixel box sits at x
        /// 130; both go straight onto the form, which is the collection setReadOnly walks.
        /// </summary>
        private TextBox addField(string caption, ref int y)
        {
            Label label = new Label();
            label.Text = caption;
            label.SetBounds(10, y + 3, 120, 20);
            TextBox text = new TextBox();
            text.SetBounds(130, y, 300, 24);
            Controls.Add(label);
            Controls.Add(text);
            y += 30;
            return text;
        }

        /// <summary>
        /// Buttons are 105 by 50 pixels; the bottom row puts them 110 pixels apart.
        /// </summary>
        private Button addButton(string text, int x, int y, EventHandler click)
        {
            Button b = new Button();
            b.Text = text;
            b.SetBounds(x, y, 105, 50);
            b.Click += click;
            Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Raises a plain event only when a handler is attached.
        /// </summary>
        private void raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The discount is parsed with the current culture; text that does not parse is ignored and
        /// raises nothing.
        /// </summary>
        private void indirimButton_Click(object sender, EventArgs e)
        {
            decimal indirim;
            if (DoDiscount != null && decimal.TryParse(indirimText.Text, out indirim))
                DoDiscount(indirim);
        }

        public string getAddress1() { return adres1Text.Text; }
        public string getAddress2() { return adres2Text.Text; }
        public string getCustomerName() { return musteriAdiText.Text; }
        public string getOrderNo() { return siparisNoText.Text; }
        public string getOrderOwnerName() { return siparisSahibiText.Text; }
        public string getPaymentNote() { return odemeNotuText.Text; }
        public string getPaymentDetail() { return odemeDetayiText.Text; }
        public string getPhoneNumber() { return telefonText.Text; }
        public string getDirections() { return tarifText.Text; }
        public string getCustomerNote() { return musteriNotuText.Text; }

        /// <summary>
        /// The address comes as the two lines joined by a tab (PhoneOrderModel.Address).
        /// </summary>
        public void setAddress(string s)
        {
            // A null address clears both lines. Text with no tab goes entirely to the first line
            // and empties the second, and anything after a second tab is dropped.
            string[] parts = (s ?? "").Split('\t');
            adres1Text.Text = parts[0];
            adres2Text.Text = parts.Length > 1 ? parts[1] : "";
        }

        public void setConsoleMessage(string p, bool warning)
        {
            mesajLabel.Text = p;
            // Warnings show in red; other messages use the normal text color.
            mesajLabel.ForeColor = warning ? Color.Red : SystemColors.ControlText;
        }

        public void setCustomerName(string s) { musteriAdiText.Text = s; }
        public void setOrderNo(string s) { siparisNoText.Text = s; }
        public void setOrderOwnerName(string s) { siparisSahibiText.Text = s; }
        public void setPaymentNote(string s) { odemeNotuText.Text = s; }
        public void setPhoneNumber(string s) { telefonText.Text = s; }
        public void setDirections(string p) { tarifText.Text = p; }
        public void setCustomerNote(string p) { musteriNotuText.Text = p; }

        public void setTotal(TotalInfo d)
        {
            // Only GrandTotal from the TotalInfo is shown.
            toplamLabel.Text = i18n.i18n.t("Toplam") + ": " + d.GrandTotal.ToString("#,0.00");
        }

        public bool isPrintEnabled()
        {
            return yazdirCheck.Checked;
        }

        /// <summary>
        /// Only text boxes placed directly on the form are changed, and siparisNoText stays
        /// read-only for both values of p; the buttons stay enabled, so their events still fire.
        /// </summary>
        public void setReadOnly(bool p)
        {
            readOnly = p;
            foreach (Control c in Controls)
                if (c is TextBox)
                    ((TextBox)c).ReadOnly = p || c == siparisNoText;
        }

        public bool isReadOnly()
        {
            return readOnly;
        }

        /// <summary>
        /// Shown as a dialog; each opening is a new form, so a closed one is disposed.
        /// </summary>
        public void View(bool visible)
        {
            // ShowDialog returns only after the form closes, so Dispose always follows the close.
            if (visible)
            {
                ShowDialog();
                Dispose();
            }
            else
                Close();
        }

        /// <summary>
        /// No model is kept; the fields are the form's only state.
        /// </summary>
        public void SetModel(BaseModel model)
        {
        }
    }
}

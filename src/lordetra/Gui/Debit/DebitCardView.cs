/*
 * A modal customer-card form that edits a Customer's details, lists the customer's sales, the
 * lines of a chosen bill and past payments, shows debit, payment and balance totals, records new
 * payments and prints reports. It works with outside handlers through events: Shown raises
 * DoShowSaleRecords, a sale-row click raises DoShowBillDetail, saving raises
 * DoSaveCustomerDetails, taking a payment raises DoDebitPayment, and ReCalcSum raises
 * DoCalcSummaries. Those handlers feed data back through setSaleRecords, setBillDetail,
 * setPaymentList and setSummaryInfo. setCustomer is expected before the form is shown, because the
 * save, payment and print handlers read the customer field. A tax-number lookup can fill the
 * invoice fields from a remote JSON service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.Debit;
using lordetra.View.Debit;
using DevExpress.XtraEditors;
using Newtonsoft.Json;
using dortarel.Gui;
using dortarel.Pos;
using dortarel.Printing;
using dortarel.Reports;
using lordetra.Controller;

namespace lordetra.Gui.Debit
{
    public partial class DebitCardView : DevExpress.XtraEditors.XtraForm, IDebitCardView
    {
        /// <summary>
        /// Overlay for choosing a card payment method; it is created by ShowPaymentMethods and is
        /// null again once the user closes or cancels it.
        /// </summary>
        public PaymentMethodUserControl m_paymentMethodControl;
        /// <summary>
        /// Method chosen for the credit-card group, set by closePaymentMethodClick and passed with
        /// each payment; the payment handler does not clear it, so it carries over to later
        /// payments.
        /// </summary>
        public string paymentMethodKredi;
        public string paymentMethodYemek;

        private decimal total = 0;
        /// <summary>
        /// Visibility mode passed unchanged to each new PaymentMethodUserControl.
        /// </summary>
        private int paymentVisibleTypeTumu = 0;
        /// <summary>
        /// Last answer from the tax-number lookup, read by btnTurmobSorgula_Click to fill the
        /// invoice fields.
        /// </summary>
        private Turmob turmob;
        /// <summary>
        /// Set as soon as the user confirms a lookup, whatever its result; the save handler tests
        /// it when Feature.RequireTurmob is "1".
        /// </summary>
        private bool isTurmobBtnClick = false;
        /// <summary>
        /// Filled in the background by getEFaturaServiceActive; it stays false until that call
        /// completes.
        /// </summary>
        public bool vePosFaturaActive;
        /// <summary>
        /// Customer passed to setCustomer; the save, payment and print handlers read it, and a zero
        /// Id is treated as a customer not yet stored.
        /// </summary>
        private Customer customer;
        /// <summary>
        /// Set to today's date in the Shown handler and printed as DebitFilterDate in the report
        /// header.
        /// </summary>
        private DateTime reportDate;
        /// <summary>
        /// A single filter dialog, reused each time the customer card report is printed.
        /// </summary>
        private ReportFilterForm dateForm = new ReportFilterForm();
        
        /// <summary>
        /// Builds the controls, applies translation and the on-screen keyboard, loads saved
        /// categories and starts the e-invoice service check without waiting for it.
        /// </summary>
        public DebitCardView()
        {
            this.InitializeComponent();
            i18n.i18n.pf(this);
            OnScreenKeyBoard.registerForAll(this);
            // The category list is a plain text file in the application folder, one category per
            // line; if the file is missing the list starts empty and is created on the first
            // successful save.
            if (File.Exists(DataService.getAppDir() + "customercategories.lst"))
            {
                cbCategory.Properties.Items.AddRange(File.ReadAllLines(DataService.getAppDir() + "customercategories.lst"));
            }

            var cikti = FeatureManager.getInstance().isEFaturaEArsivAktif();
            
            // Without a configured lookup token the lookup button's layout item is hidden, so no
            // lookup can be started.
            if (FeatureManager.getInstance().GetTurmobToken() == "")
                layTurmobSorgula.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

            // Being async void, this returns at its first await, so construction goes on before
            // vePosFaturaActive is known.
            getEFaturaServiceActive();
           
            
        }

        #region IDebitCardView
        public event DoDebitPaymentEventHandler DoDebitPayment;
        /// <summary>
        /// Copies every customer field into its editor and keeps the object for later saves,
        /// payments and prints.
        /// </summary>
        public void setCustomer(Customer customer)
        {
            this.customer = customer;
            this.customerNameText.Text = customer.CustomerName;
            this.adressText1.Text = customer.Address1;
            this.addressText2.Text = customer.Address2;
            this.taxNoText.Text = customer.TaxNumber;
            this.taxOfficeText.Text = customer.TaxOffice;
            this.phoneText.Text = customer.PhoneNumber;
            this.customerCodeText.Text = customer.CustomerCode;
            this.txtFullName.Text = customer.FullName;
            // Payments can only be taken for a customer that already has a stored Id.
            this.btnOdemeAl.Enabled = customer.Id > 0;
            this.discountText.Value = customer.DiscountRate;
            this.cbCategory.Text = customer.Category;
            this.cbCredit.Value = customer.CreditAllowance;
            this.cbxEFauraUser.EditValue = customer.EFaturaUser;
            this.txtEPosta.Text = customer.EPosta;
            this.txtAdi.Text = customer.Adi;
            this.txtSoyadi.Text = customer.Soyadi;
            this.txtTicariSicilNo.Text = customer.TicariSicilNo;

        }
        /// <summary>
        /// True opens the form modally, so the call returns only after the form closes; false
        /// closes it.
        /// </summary>
        public void View(bool visible)
        {
            if (visible)
                this.ShowDialog();
            else
                this.Close();
        }

        public void SetModel(BaseModel model)
        {
        }

        public event EventHandler DoSaveCustomerDetails;

        /// <summary>
        /// Writes the editor values back into the given customer object; the caller chooses which
        /// object is updated.
        /// </summary>
        public void updateCustomerDetails(Customer customer)
        {
            // Single quotes are removed from the first eight text fields, so a typed name such as
            // O'Neil is stored as ONeil.
            customer.CustomerName = customerNameText.Text.Replace("'", "");
            customer.Address1 = adressText1.Text.Replace("'", "");
            customer.Address2 = addressText2.Text.Replace("'", "");
            customer.TaxNumber = taxNoText.Text.Replace("'", "");
            customer.TaxOffice = taxOfficeText.Text.Replace("'", "");
            customer.PhoneNumber = phoneText.Text.Replace("'", "");
            customer.CustomerCode = customerCodeText.Text.Replace("'", "");
            customer.FullName = txtFullName.Text.Replace("'", "");
            customer.DiscountRate = discountText.Value;
            customer.Category = cbCategory.Text;
            customer.CreditAllowance = cbCredit.Value;
            // These four fields and the category are copied exactly as typed, with no quote
            // removal.
            customer.EPosta = txtEPosta.Text;
            customer.Adi = txtAdi.Text;
            customer.Soyadi = txtSoyadi.Text;
            customer.TicariSicilNo = txtTicariSicilNo.Text;
        }


        /// <summary>
        /// Walks the control tree breadth-first using a queue, yielding the root first and then
        /// each level of children; the root must not be null.
        /// </summary>
        private IEnumerable<Control> GetAllControlsIncludedChild(Control root)
        {
            var stack = new Queue<Control>();

            stack.Enqueue(root);
            do
            {
                var control = stack.Dequeue();
                yield return control;

                foreach (var child in control.Controls.OfType<Control>())
                    stack.Enqueue(child);
            } while (stack.Count > 0);

        }
        /// <summary>
        /// Save and close: runs a chain of checks in which the first failure shows a message and
        /// stops, then marks empty required fields, and only if none are missing writes the
        /// category file and raises DoSaveCustomerDetails.
        /// </summary>
        private void simpleButton1_Click(object sender, EventArgs e)
        {
            // For a new customer, an existing customer with the same name blocks the save.
            if (customer.Id == 0)
            {
                var isCustomer = DataService.get().isCustomerWithCustomerName(this.customerNameText.Text);
                if (isCustomer)
                {
                    MsgBox.ShowError("Girilen Koda Ait Müşteri Sistemde Kayıtlıdır.");
                    return;
                }
            }
            // When this setting is "1", saving needs a lookup to have been confirmed in this form
            // first.
            if (DataService.getLocalSettings().getValue("Feature.RequireTurmob", "0") == "1")
            {
                if (!isTurmobBtnClick)
                {
                    MsgBox.ShowError("Turmob sitesinden Vkn Sorgulaması Yapmalısınız.");
                    return;
                }
            }
            // When duplicate checking is on, a tax number is mandatory, and for a new customer it
            // must not already belong to another stored customer.
            if (DataService.getLocalSettings().getValue("Feature.DuplicateRegistration", "0") == "1")
            {
                if (string.IsNullOrEmpty(this.taxNoText.Text))
                {
                    MsgBox.ShowError("Veri Numarası Girilmelidir.");
                    return;
                }
                if (customer.Id == 0)
                {
                    var isVkn = DataService.get().isCustomerWithTaxNumber(customer.Id, this.taxNoText.Text);
                    if (isVkn)
                    {
                        MsgBox.ShowError("Girilen Vergi Numarasına Ait Müşteri Sistemde Kayıtlıdır.");
                        return;
                    }
                }
            }

            // Any tax number given must be 10 or 11 characters: "1234567890" passes, "12345" is
            // rejected. The editor itself caps input at 11 characters.
            if (!string.IsNullOrEmpty(this.taxNoText.Text))
            {
                if (this.taxNoText.Text.Length != 10 && this.taxNoText.Text.Length != 11)
                {
                    MsgBox.ShowError("Vergi Numarası 10 veya 11 Hane Olmalıdır.");
                    return;
                }
            }
            // Becomes true when at least one required field is found empty.
            bool ok = false;

            foreach (var contrl in GetAllControlsIncludedChild(this))
            {
                if (contrl.Tag != null && contrl.Tag.ToString() != "")
                {
                    
                    
                    // ComboBoxEdit is tested before TextEdit because a ComboBoxEdit is also a
                    // TextEdit; both branches mark an empty required field in the same way.
                    if (contrl is ComboBoxEdit)
                    {
                        ComboBoxEdit comboBox = (ComboBoxEdit)contrl;

                        // The control's Tag is used as a local setting key, and the field is
                        // required when that setting is "1". txtAdi and txtSoyadi share one tag,
                        // so one setting governs both.
                        if (DataService.getLocalSettings().getValue(comboBox.Tag.ToString(), "") == "1" && string.IsNullOrEmpty(comboBox.Text))
                        { 
                            comboBox.ErrorText = "Bu alan boş geçilemez.";
                            comboBox.Properties.Appearance.BorderColor = Color.Red;
                            comboBox.Properties.Appearance.Options.UseBorderColor = true;
                            ok = true;
                        }
                    }
                    else if (contrl is TextEdit)
                    {
                        TextEdit textEdit = (TextEdit)contrl;
                        if (DataService.getLocalSettings().getValue(textEdit.Tag.ToString(), "") == "1" && string.IsNullOrEmpty(textEdit.Text))
                        {
                            
                            textEdit.ErrorText = "Bu alan boş geçilemez.";
                            textEdit.Properties.Appearance.BorderColor = Color.Red;
                            textEdit.Properties.Appearance.Options.UseBorderColor = true;
                            ok = true;
                        }
                    }
                    
                }
            }

            if (ok == true)
            { 
                MessageBox.Show(i18n.i18n.t("Lütfen zorunlu alanları doldurunuz."));
            }
            else
            {
                // Every item in the category list, including any typed during this session, is
                // written back so that the next form loads them.
                string[] items = new string[cbCategory.Properties.Items.Count];
                for (int i = 0; i < cbCategory.Properties.Items.Count; i++)
                {
                    items[i] = "" + cbCategory.Properties.Items[i];
                }
                File.WriteAllLines(DataService.getAppDir() + "customercategories.lst", items);
                // The handlers are expected to call updateCustomerDetails and store the customer;
                // the sender is passed as null.
                DoSaveCustomerDetails(null, e);

                //vePosFatura cari kontrol
                if (DataService.get().getVePosFaturaDatabaseAktif())
                {
                    // Only when the e-invoice database is active: the account is checked there,
                    // and a customer whose tax number is listed as an e-invoice taxpayer is
                    // flagged as an e-invoice user.
                    DataService.get().vePosFaturaCariKontrol(customer.Id);

                    bool outvariable = DataService.get().isEfaturaMukellefi(customer.TaxNumber);
                    if (outvariable)
                    {
                        DataService.get().setCustomerEFaturaUser(customer.Id);
                    }
                }
            }

        }

        /// <summary>
        /// Asks the controller whether the e-invoice service is active and stores the answer once
        /// the awaited call completes.
        /// </summary>
        public async void getEFaturaServiceActive()
        {

            vePosFaturaController _vePosFatura = new vePosFaturaController ();
            vePosFaturaActive = await _vePosFatura.getEFaturaServiceActive();

        }


        public event DoShowSaleRecordsEventHandler DoShowSaleRecords;

        /// <summary>
        /// Binds the first table of the sales data to the sales grid, or leaves the grid empty when
        /// the data is null.
        /// </summary>
        public void setSaleRecords(DataSet dataSet)
        {
            gridDebit.DataSource = null;
            if (dataSet != null)
            {
                gridDebit.DataSource = dataSet.Tables[0];
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    // Once the customer has any sale, the name can no longer be edited; reports
                    // and the duplicate check look customers up by this name.
                    customerNameText.Properties.ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Runs once the form is first displayed: fixes the report date, asks the handlers for the
        /// sales records, then moves to the newest rows.
        /// </summary>
        private void DebitCardView_Shown(object sender, EventArgs e)
        {
            reportDate = DateTime.Now.Date;
            DoShowSaleRecords();

            // With sales present, focus goes to the cash editor so a payment can be typed at once,
            // and the grid jumps to its last row.
            if (this.gridView1.RowCount > 0)
            {
                this.calcEditCash.Focus();
                gridView1.MoveLastVisible();
            }
            if (this.gridViewPayments.RowCount > 0)
            {
                gridViewPayments.MoveLastVisible();
            }
        }

        /// <summary>
        /// Clicking a sale row asks the handlers for that bill's lines; rows without a DataRow
        /// behind them are ignored.
        /// </summary>
        private void gridView1_RowClick(object sender, DevExpress.XtraGrid.Views.Grid.RowClickEventArgs e)
        {
            if (this.gridView1.GetFocusedDataRow() == null)
                return;
            DoShowBillDetail(this.gridView1.GetFocusedDataRow());
        }
        public event DoShowBillDetailEventHandler DoShowBillDetail;

        /// <summary>
        /// Null data clears the bill grid, otherwise its first table is bound.
        /// </summary>
        public void setBillDetail(DataSet dataSet)
        {
            if (dataSet == null)
                gridBill.DataSource = null;
            else
            {
                gridBill.DataSource = dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Binds the payment list, locks the name as setSaleRecords does, then refreshes the totals
        /// so the labels match the new list.
        /// </summary>
        public void setPaymentList(DataSet dataSet)
        {
            gridPayments.DataSource = null;
            if (dataSet != null) {
                gridPayments.DataSource = dataSet.Tables[0];
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    customerNameText.Properties.ReadOnly = true;
                }
            }
            ReCalcSum();
        }

        #endregion

        /// <summary>
        /// Take payment: needs a customer and at least one non-zero amount; checks card method
        /// choices and discount limits, optionally sends an advance to the cash register, raises
        /// DoDebitPayment, then clears the amount fields.
        /// </summary>
        private void simpleButton4_Click(object sender, EventArgs e)
        {
            if (this.customer == null)
            {
                MsgBox.Show(i18n.i18n.t("Lütfen Müşteriyi Kaydediniz."));
                return;
            }

            // A discount alone counts as a payment entry, so a discount-only record can be made.
            if ((this.calcEditCash.Value != 0 || this.calcEditCredit.Value != 0 || this.calcEditTicket.Value != 0) || this.calcEditDiscount.Value != 0)
            {
                // A card method is required only when methods are defined for that group and the
                // matching amount is non-zero.
                DataSet kredidbCont = DataService.get().getPaymentMethods("Kredi Kartı", 0);
                if (kredidbCont.Tables[0].Rows.Count > 0)
                {
                    if (this.calcEditCredit.Value != 0)
                    {
                        if (String.IsNullOrEmpty(this.paymentMethodKredi))
                        {
                            MsgBox.Show(i18n.i18n.t("Kredi Kartı seçiniz."));
                            return;
                        }
                    }
                }
                DataSet yemekdbCont = DataService.get().getPaymentMethods("Yemek Kartı", 0);
                if (yemekdbCont.Tables[0].Rows.Count > 0)
                {
                    if (this.calcEditTicket.Value != 0)
                    {
                        if (String.IsNullOrEmpty(this.paymentMethodYemek))
                        {
                            MsgBox.Show(i18n.i18n.t("Yemek Kartı seçiniz."));
                            return;
                        }
                    }
                }

                //İskonto Kontrol
                object indirimRate = DataService.get().getDiscountLimit();
                // The limit value is read as "percent;amount"; the text ";" means neither limit is
                // set and the discount checks are skipped. An empty part parses as 0, so ";40"
                // sets only an amount limit.
                if (indirimRate.ToString() != ";")
                {

                    string[] indirimYuzde = indirimRate.ToString().Split(';');

                    decimal indirimLimit = DataService.getDecimal(indirimYuzde[0], 0);
                    decimal indirimMiktarLimit = DataService.getDecimal(indirimYuzde[1], 0);

                    // The discount may not exceed the current balance plus the amounts being paid;
                    // the balance is parsed back from its label, which setSummaryInfo fills.
                    if (this.calcEditDiscount.Value > (DataService.getDecimal(balanceLabel.Text, 0) + (this.calcEditCash.Value + this.calcEditCredit.Value + this.calcEditTicket.Value)))
                    {
                        MsgBox.Show("İndirim tutarı toplam tutarı geçemez.");
                        return;
                    }

                    decimal indirimToplam = DataService.getDecimal(balanceLabel.Text, 0) + this.calcEditCash.Value + this.calcEditCredit.Value + this.calcEditTicket.Value;
                    // Discount as a percentage of balance plus payments: balance 200 and cash 50
                    // give 250, so a discount of 30 is 12%.
                    decimal indirimDiscount = (this.calcEditDiscount.Value / indirimToplam) * 100;

                    // With both limits set, the percentage is checked first and then the amount:
                    // with "10;40" a 12% discount fails on the percentage, and with "15;20" the
                    // 12% passes but 30 fails against the amount limit of 20.
                    if (indirimLimit > 0 && indirimMiktarLimit > 0)
                    {
                        if (indirimDiscount <= indirimLimit)
                        {
                            if (calcEditDiscount.Value > indirimMiktarLimit)
                            {
                                MsgBox.Show(indirimMiktarLimit.ToString("#.##") + " TL den fazla indirim yapamazsınız.");
                                return;
                            }
                        }
                        else
                        {
                            MsgBox.Show("% " + indirimLimit.ToString("#.##") + " oranından fazla indirim yapamazsınız.");
                            return;
                        }
                    } 
                    else if (indirimLimit > 0 && indirimMiktarLimit == 0)
                    {
                        if (indirimDiscount > indirimLimit)
                        {
                            MsgBox.Show("% " + indirimLimit.ToString("#.##") + " oranından fazla indirim yapamazsınız.");
                            return;
                        }
                    }
                    else if (indirimLimit == 0 && indirimMiktarLimit > 0)
                    {
                        if (calcEditDiscount.Value > indirimMiktarLimit)
                        {
                            MsgBox.Show(indirimMiktarLimit.ToString("#.##") + " TL den fazla indirim yapamazsınız.");
                            return;
                        }
                    }
                }

                // This Payment object is used only for the cash-register advance below; the
                // recorded payment goes out through DoDebitPayment.
                Payment paymentInfo = new Payment();
                paymentInfo.Cash = this.calcEditCash.Value;
                paymentInfo.Credit = this.calcEditCredit.Value;
                paymentInfo.Ticket = this.calcEditTicket.Value;
                paymentInfo.FastSale = true;
                paymentInfo.KrediKarti = this.paymentMethodKredi;
                paymentInfo.YemekKarti = this.paymentMethodYemek;
                // Advance is the sum of the three paid amounts; the discount is kept separately.
                paymentInfo.Advance = paymentInfo.Cash + paymentInfo.Credit + paymentInfo.Ticket;
                paymentInfo.Discount = this.calcEditDiscount.Value;
                paymentInfo.setCustomerName(customerNameText.Text);
                paymentInfo.m_IdentificationNo = taxNoText.Text;

                // The advance is sent only when the box is ticked and one of the two cash-register
                // configuration flags is 1, and only cash plus credit is included, so cash 50,
                // credit 30 and ticket 20 send 80.
                if (chckAvans.Checked && (DataService._getCfgInt("Ingenico", 0) == 1 || DataService._getCfgInt("Pavo507", 0) == 1))
                {
                    if (paymentInfo.Credit > 0.0m || paymentInfo.Cash > 0.0m)
                    {
                        paymentInfo.MusteriAvansTutari = paymentInfo.Credit + paymentInfo.Cash;
                        paymentInfo.MusteriAvans = true;
                        paymentInfo.IdentificationNo = txtFullName.Text;
                        paymentInfo.setTaxNumber(taxNoText.Text);
                        CashReg.tryToSendAdvance(paymentInfo, true);
                    }
                }


                int selectedDBId = 0;
                // The fourth amount is always 0 and the id argument is 0; the card method names
                // are passed along with the amounts.
                DoDebitPayment(this.calcEditCash.Value, this.calcEditCredit.Value, this.calcEditTicket.Value, 0, this.calcEditDiscount.Value, this.edDescription.Text, selectedDBId,this.paymentMethodKredi,this.paymentMethodYemek);
                ReCalcSum();
                MsgBox.Show(i18n.i18n.t("Tahsilat alındı."));
                // The amount fields are cleared only after the payment has been raised and the
                // totals refreshed.
                this.calcEditCash.Value = 0;
                this.calcEditCredit.Value = 0;
                this.calcEditTicket.Value = 0;
                this.calcEditDiscount.Value = 0;
                this.edDescription.Text = "";

                if (this.gridView1.RowCount > 0)
                {
                    gridView1.MoveLastVisible();
                }
                if (this.gridViewPayments.RowCount > 0)
                {
                    gridViewPayments.MoveLastVisible();
                }
                
            }
            else
            {
                MsgBox.Show(i18n.i18n.t("Lütfen Ödeme Miktarı Giriniz."));
            }
        }

        /// <summary>
        /// Recalculates the totals on demand.
        /// </summary>
        private void simpleButton5_Click(object sender, EventArgs e)
        {
            ReCalcSum();
        }

        /// <summary>
        /// Shows the wait cursor while the DoCalcSummaries handlers run, and restores it in the
        /// finally block even if a handler throws.
        /// </summary>
        private void ReCalcSum()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                DoCalcSummaries(null, null);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        public event EventHandler DoCalcSummaries;

        /// <summary>
        /// Formats the summary values into the four labels; getHeaderDataSet and the discount check
        /// parse these label texts back into numbers.
        /// </summary>
        public void setSummaryInfo(DebitSummaryInfo debitSummaryInfo)
        {
            this.totalDebitLabel.Text = DataService.Format(debitSummaryInfo.debit);
            this.totalPaymetLabel.Text = DataService.Format(debitSummaryInfo.payments);
            this.balanceLabel.Text = DataService.Format(debitSummaryInfo.getBalance());
            this.openTablesLabel.Text = DataService.Format(debitSummaryInfo.openTables);
        }

        /// <summary>
        /// Prints the bill currently shown in the bill grid with the DebitCardBill report.
        /// </summary>
        private void simpleButton6_Click(object sender, EventArgs e)
        {
            if (gridBill.DataSource == null)
            {
                MsgBox.Show(i18n.i18n.t("Öncelikle bir pusula seçmelisiniz."));
            }
            else
            {
                // The DataSet bound to the grid is renamed in place, so the grid's own data set
                // carries the report's table name from then on.
                DataSet ds = ((DataTable)gridBill.DataSource).DataSet;
                changeTableName(ds, "list");
                FastReportPrintManager printManager = new FastReportPrintManager("DebitCardBill");
                printManager.AddDataset(ds, "bill");
                printManager.Print();
            }
        }

        /// <summary>
        /// Gives the first table the report's name and the set the prefix "ds", so "debit" becomes
        /// table "debit" in set "dsdebit"; a null or empty set is left unchanged.
        /// </summary>
        private void changeTableName(DataSet ds, string p)
        {
            if (ds == null)
                return;
            
            if (ds.Tables.Count == 0)
                return;

            ds.Tables[0].TableName = p;
            ds.DataSetName = "ds" + p;
        }

        /// <summary>
        /// Prints the customer card for a date range chosen in the filter dialog; cancelling the
        /// dialog prints nothing.
        /// </summary>
        private void simpleButton7_Click(object sender, EventArgs e)
        { 
            ReportFilter filter = dateForm.getFilter();
            if (filter.dialogResult != DialogResult.OK)
                return;
            var ds = DataService.get().getDebitList(customer.CustomerName, filter.startTime, filter.endTime);
            var ds2 = DataService.get().getDebitPayments(customer.CustomerName, filter.startTime, filter.endTime);
            changeTableName(ds, "debit");
            changeTableName(ds2, "payments");

            var printManager = new FastReportPrintManager("DebitCard");
            printManager.AddDataset(getHeaderDataSet(), "customer");
            printManager.AddDataset(ds, "debit");
            printManager.AddDataset(ds2, "payments");
            // Detail rows come from the customer object for the same range, and both dates are
            // passed to the report as strings.
            printManager.AddDataset(customer.getDetailedDebitList(filter.startTime, filter.endTime), "details");
            printManager.AddObjectAsString(filter.startTime, "BaslangicTarihi");
            printManager.AddObjectAsString(filter.endTime, "BitisTarihi");

            printManager.Print();
        }

        /// <summary>
        /// Builds a one-row header table from the name editor and the three total labels, so it
        /// reflects the last totals refresh.
        /// </summary>
        private DataSet getHeaderDataSet()
        {
            DataSet documentHeader = new DataSet("customer");
            documentHeader.Tables.Add(new DataTable("customer"));
            documentHeader.Tables[0].Columns.Add(new DataColumn("CustomerName"));
            documentHeader.Tables[0].Columns.Add(new DataColumn("TotalDebit", typeof(decimal)));
            documentHeader.Tables[0].Columns.Add(new DataColumn("TotalPayment", typeof(decimal)));
            documentHeader.Tables[0].Columns.Add(new DataColumn("Balance", typeof(decimal)));
            documentHeader.Tables[0].Columns.Add(new DataColumn("DebitFilterDate", typeof(DateTime)));
            DataRow newRow = documentHeader.Tables[0].NewRow();
            newRow["CustomerName"] = this.customerNameText.Text;
            newRow["TotalDebit"] = DataService.StringToDecimal(this.totalDebitLabel.Text);
            newRow["TotalPayment"] = DataService.StringToDecimal(this.totalPaymetLabel.Text);
            newRow["Balance"] = DataService.StringToDecimal(this.balanceLabel.Text);
            // This is the date set when the form was shown, not the dates chosen in the filter
            // dialog.
            newRow["DebitFilterDate"] = reportDate;
            documentHeader.Tables[0].Rows.Add(newRow);
            return documentHeader;
        }

        /// <summary>
        /// Prints a receipt for the focused payment row together with the full sales and payment
        /// sets.
        /// </summary>
        private void simpleButton2_Click(object sender, EventArgs e)
        {
            if (gridPayments.DataSource == null || gridViewPayments.GetFocusedDataRow() == null)
            {
                MsgBox.Show(i18n.i18n.t("Yazdırmak için bir ödeme kaydı seçiniz."));
            }
            else
            {
                DataSet ds = ((DataTable)gridDebit.DataSource).DataSet;
                DataSet ds2 = ((DataTable)gridPayments.DataSource).DataSet;
                changeTableName(ds, "debit");
                changeTableName(ds2, "payments");
                FastReportPrintManager printManager = new FastReportPrintManager("DebitCardPaymentTicket");
                printManager.AddDataset(getHeaderDataSet(), "customer");

                printManager.AddDataset(ds, "debit");
                printManager.AddDataset(ds2, "payments");
                // Copies only the rows whose Id matches the focused payment into a separate table,
                // so Id 42 gives the filter "Id=42".
                printManager.AddDataTable(ds2.Tables[0].Select("Id=" + gridViewPayments.GetFocusedDataRow()["Id"]).CopyToDataTable(), "SelectedPayment");
                printManager.Print();
            }
        }
        
        /// <summary>
        /// All four amount editors share this handler, and it does nothing.
        /// </summary>
        private void edCash_EditValueChanged(object sender, EventArgs e)
        {

        }

        #region FSPokemon
        
        /// <summary>
        /// Opens the method picker for one payment group, creating it centred on the form on first
        /// use and otherwise showing the instance that already exists.
        /// </summary>
        private void ShowPaymentMethods(String paymentGroup) 
        {
            if (m_paymentMethodControl == null)
            {
                m_paymentMethodControl = new PaymentMethodUserControl(paymentGroup, paymentVisibleTypeTumu);

                m_paymentMethodControl.Parent = this;
                m_paymentMethodControl.closePaymentMethodClick += closePaymentMethodClick;
                m_paymentMethodControl.cancelPaymentMethodClick += cancelPaymentMethodClick;
                // Centring example: a form 1212 pixels wide and a picker 400 wide give x = (1212 -
                // 400) / 2 = 406.
                m_paymentMethodControl.Location = new Point((this.Width - m_paymentMethodControl.Width) / 2, (this.Height - m_paymentMethodControl.Height) / 2);
            }
            
            // An instance that already exists keeps the group it was created with until it is
            // closed or cancelled.
            m_paymentMethodControl.Visible = true;
            m_paymentMethodControl.BringToFront();
        }

        /// <summary>
        /// Cancel drops the picker without changing either chosen method; the next open creates a
        /// fresh picker.
        /// </summary>
        private void cancelPaymentMethodClick(object sender, EventArgs e)
        {
            m_paymentMethodControl.Hide();
            m_paymentMethodControl.Dispose();
            m_paymentMethodControl = null;
        }

        /// <summary>
        /// Confirm stores the chosen method in the field for the picker's group, then disposes the
        /// picker so the next open starts anew.
        /// </summary>
        private void closePaymentMethodClick(object sender, EventArgs e) 
        {
            if (m_paymentMethodControl.paymentGroup == "Kredi Kartı") 
            {
                paymentMethodKredi = m_paymentMethodControl.paymentMethod;
            }
            if (m_paymentMethodControl.paymentGroup == "Yemek Kartı")
            {
                paymentMethodYemek = m_paymentMethodControl.paymentMethod;
            }
            m_paymentMethodControl.Hide();
            m_paymentMethodControl.Dispose();
            m_paymentMethodControl = null;
        }

        #endregion

        private void cashKalan_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The picker opens only when methods are defined for the credit-card group; the ticket
        /// handler below does the same for the meal-card group.
        /// </summary>
        private void creditKalan_Click(object sender, EventArgs e)
        {
            string paymentGroup = "Kredi Kartı";
            DataSet dbCont = DataService.get().getPaymentMethods(paymentGroup,0);
            if (dbCont.Tables[0].Rows.Count > 0)
            {
                ShowPaymentMethods(paymentGroup);
            }
        }

        private void ticketKalan_Click(object sender, EventArgs e)
        {
            string paymentGroup = "Yemek Kartı";
            DataSet dbCont = DataService.get().getPaymentMethods(paymentGroup, 0);
            if (dbCont.Tables[0].Rows.Count > 0)
            {
                ShowPaymentMethods(paymentGroup);
            }
        }

        private void discountKalan_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clicking the credit amount opens the same picker as the credit button.
        /// </summary>
        private void calcEditCredit_Click(object sender, EventArgs e)
        {
            string paymentGroup = "Kredi Kartı";
            DataSet dbCont = DataService.get().getPaymentMethods(paymentGroup, 0);
            if (dbCont.Tables[0].Rows.Count > 0)
            {
                ShowPaymentMethods(paymentGroup);
            }
        }

        private void calcEditTicket_Click(object sender, EventArgs e)
        {
            string paymentGroup = "Yemek Kartı";
            DataSet dbCont = DataService.get().getPaymentMethods(paymentGroup, 0);
            if (dbCont.Tables[0].Rows.Count > 0)
            {
                ShowPaymentMethods(paymentGroup);
            }
        }



        /// <summary>
        /// Takes the focused sale, loads its lines and, when a points program is configured, hands
        /// the sale over through local settings and waits for that program to finish.
        /// </summary>
        private void btnPuan_Click(object sender, EventArgs e)
        {
            DataRow selectedRow = gridView1.GetFocusedDataRow();
            if (selectedRow == null)
                return;
            
            // The sale row must carry a numeric Key; int.Parse throws on any other text.
            int headerID = int.Parse(selectedRow["Key"].ToString());              
            string head_date = selectedRow["Date"].ToString();
            // Restaurant sales load their lines from closed bills, and every other source is
            // loaded as a phone order; either way a Total column is computed as Price times
            // Quantity.
            if ("Restoran".Equals(selectedRow["Source"]))
            {
                DataSet data = DataService.get().getClosedBillData(headerID);                                
                CalculatedRow cl = new CalculatedRow();
                cl.setDataset(data);
                cl.addCalculatedRow("Total");
                cl.calculateMultiplicationRow("Total", "Price", "Quantity");
            }
            else
            {
                DataSet pdata = DataService.get().getPhoneOrder(headerID).Items.getData();                
                CalculatedRow cl = new CalculatedRow();
                cl.setDataset(pdata);
                cl.addCalculatedRow("Total");
                cl.calculateMultiplicationRow("Total", "Price", "Quantity");                
            }
            // An empty program path ends the handler after the lines are loaded.
            if (!"".Equals(FeatureManager.getInstance().getPaymentPuanExe()))
            {
                
                DataService.getLocalSettings().setValue("Feature.PaymentPuanHeaderID", headerID.ToString());
                DataService.getLocalSettings().setValue("Feature.PuanUserName", LoginModel.getUserName());
                DataService.getLocalSettings().setValue("Feature.PaymentPuanExeKapali", "1");
                DataService.getLocalSettings().setValue("Feature.PaymentPuanOdemeAlindi", "-1");
                // With no discount typed, -1 is written for the discounted amount; otherwise the
                // total payments label text is written.
                if (DataService.getDecimal(calcEditDiscount.Text, 0) == 0)
                    DataService.getLocalSettings().setValue("Feature.PaymentPuanIskontoluTutar", "-1");
                else
                 DataService.getLocalSettings().setValue("Feature.PaymentPuanIskontoluTutar", totalPaymetLabel.Text);

                // After starting the program, the loop sleeps 100 ms between checks and keeps
                // going while isPaymentPuanExeKapali returns true; it runs on the calling thread,
                // so the form does not respond until the loop ends.
                System.Diagnostics.Process.Start(FeatureManager.getInstance().getPaymentPuanExe());
                bool exeClose = false;
                do
                {
                    System.Threading.Thread.Sleep(100);
                    exeClose = !FeatureManager.getInstance().isPaymentPuanExeKapali();
                }
                while (!exeClose);

                bool puankokpitKullaniliyor = "1".Equals(DataService.getLocalSettings().getValue("PuanOkc", "0"));

                bool puanOdemeAlindiMi = true;
            }
        }


        /// <summary>
        /// Looks up the typed tax number after a yes/no confirmation and fills the name, tax
        /// office, title and address fields when the answer's cevap matches the success text.
        /// </summary>
        private void btnTurmobSorgula_Click(object sender, EventArgs e)
        {
            if (taxNoText.Text != "")
            {
                if (YesNoMessageBox.Show("Turmob sitesinden Vkn ait bilgiler aktarılacak. Devam edilsil mi?","Turmob VKN Sorgula") == DialogResult.Yes)
                {
                    // The flag is set before the lookup runs, so it stays set even when the lookup
                    // fails.
                    isTurmobBtnClick = true;
                    GetTurmobVknSorgula();
                    if (turmob != null && turmob.cevap == "İşlem Başarılı!")
                    {
                        txtAdi.Text = turmob.ad;
                        txtSoyadi.Text = turmob.soyad;
                        taxOfficeText.Text = turmob.vergiDairesiAdi;
                        if (!String.IsNullOrEmpty(turmob.unvan))
                            txtFullName.Text = turmob.unvan;
                        else
                            txtFullName.Text = turmob.ad + " " + turmob.soyad;
                        // Address pieces that are present are appended directly in this order,
                        // with no separator added here: neighbourhood, street, outer door and
                        // inner door go into line one, district and province into line two.
                        string adr = ""; string adr2 = "";
                        if (!String.IsNullOrEmpty(turmob.mahalleSemt)) adr += turmob.mahalleSemt;
                        if (!String.IsNullOrEmpty(turmob.caddeSokak)) adr += turmob.caddeSokak;
                        if (!String.IsNullOrEmpty(turmob.disKapiNo)) adr += turmob.disKapiNo;
                        if (!String.IsNullOrEmpty(turmob.icKapiNo)) adr += turmob.icKapiNo;

                        if (!String.IsNullOrEmpty(turmob.ilceAdi)) adr2 += turmob.ilceAdi;
                        if (!String.IsNullOrEmpty(turmob.ilAdi)) adr2 += turmob.ilAdi;
                        adressText1.Text = adr;
                        addressText2.Text = adr2;
                    }
                    else
                    {
                        MsgBox.Show(i18n.i18n.t("Sorgulama başarısız!!! VKN/TCKN Noyu kontrol ediniz veya Turmob servsinde sorun olabilir. Sonra tekrar deneyiniz."));                        
                    }                    
                }
            }
            
        }

        /// <summary>
        /// Async void wrapper that shows the wait cursor, stores the lookup result in the turmob
        /// field and restores the cursor in the finally block.
        /// </summary>
        public async void GetTurmobVknSorgula()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                turmob = await getTurmobVknSorgula(taxNoText.Text);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Posts the tax number with the configured token name and firm code as UTF-8 JSON, and
        /// deserializes the reply body into a Turmob.
        /// </summary>
        public static async Task<Turmob> getTurmobVknSorgula(string vkn)
        {
            var client = new HttpClient();
            var pObject = new
            {
                vkn = vkn,
                tokenName = FeatureManager.getInstance().GetTurmobToken(),
                firmaKodu = FeatureManager.getInstance().GetTurmobFirmaKodu()
        };
            var json = JsonConvert.SerializeObject(pObject);
            StringContent data = new StringContent(json, Encoding.UTF8, "application/json");
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(String.Format("http://taxlookup.example:50030/sorgula/")),
                Content = data
            };
            // The send is waited on with .Result, blocking the calling thread until the response
            // headers arrive; only reading the body is awaited.
            var response = client.SendAsync(request).Result;
            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Turmob>(result);
           
        }

        /// <summary>
        /// JSON shape of the lookup reply; properties are matched to reply keys by name, and this
        /// form reads only cevap, the name and title fields, the tax office and the address parts.
        /// </summary>
        public class Turmob
        {
            public string cevap { get; set; }
            public string vkn { get; set; }
            public string tckn { get; set; }
            public string ad { get; set; }
            public string soyad { get; set; }
            /// <summary>
            /// Typed as object so any JSON value in these fields deserializes without error.
            /// </summary>
            public object babaadi { get; set; }
            public string vergiDairesiAdi { get; set; }
            public string vergiDairesiKodu { get; set; }
            public string sirketinTuru { get; set; }
            public string faalTerkDurumu { get; set; }
            public string iseBaslamaTarihi { get; set; }
            public string isiBirakmaTarihi { get; set; }
            public string kimlikUnvani { get; set; }
            public string unvan { get; set; }
            public string kurulusTarihi { get; set; }
            public int adresTipi { get; set; }
            public object adresTipiAciklamasi { get; set; }
            public string caddeSokak { get; set; }
            public string koy { get; set; }
            public string mahalleSemt { get; set; }
            public string disKapiNo { get; set; }
            public string icKapiNo { get; set; }
            public string ilceAdi { get; set; }
            public string ilAdi { get; set; }
            public string faaliyetAdi { get; set; }
            public string faaliyetKodu { get; set; }
            public string sira { get; set; }
            public string durumKodu { get; set; }
            public object durumKoduAciklamasi { get; set; }
            public string hataDetayBilgisi { get; set; }
            public bool durumSonuc { get; set; }
        }
    }
}

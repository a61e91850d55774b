/*
 * Collects the amounts for one bill being closed and writes them out through DataService. Amounts
 * are set through properties or setPaymentInfo and the bill number through setClosedBillNumber.
 * saveAndClear then validates them, saves a header that merges these amounts with the PrePayment
 * totals, and writes detail lines for each prepayment row and for each nonzero amount. Unless fast
 * sale is on, it also records the methods on the PhoneOrderHeader row, then resets through clear.
 * The owned PrePayment follows the table number given to setTableNumber.
 */
using System;
using System.Data;
using System.Windows.Forms;
using lordetra.Model;
using dortarel.server.Json;

namespace lordetra.Data
{
    public class Payment
    {
        private decimal m_cash = 0;
        private decimal m_online = 0;
        private int m_closedBillNumber = 0;
        private decimal m_credit = 0;
        private decimal m_credit1 = 0;
        private decimal m_credit2 = 0;
        private decimal m_credit3 = 0;
        private decimal m_credit4 = 0;
        private decimal m_credit5 = 0;
        private string m_customerName = "";
        private decimal m_debit = 0;
        private decimal m_discount = 0;
        /// <summary>
        /// Created once per Payment; clear(true) empties its rows but keeps this instance.
        /// </summary>
        private PrePayment m_prePayment = new PrePayment();
        private string m_tableNumber;
        private decimal m_ticket = 0;
        private decimal m_advance = 0;
        private decimal m_puan = 0;
        private string m_taxNumber = "";
        private string m_PavoFaturaAciklama;
        private string m_KasaAciklama;
        private bool m_fisMi = true;
        private bool m_KasayaGit = true;
        private bool m_musteriAvans = false;
        private decimal m_musteriAvansTutari = 0;
        private string m_prePaymentIds = "";
        private int m_DailyBillNumber = 0;
        public string KrediKarti { get; set; }
        public string YemekKarti { get; set; }
        public string OnlineOdeme { get; set; }
        public string ETTN { get; set; }
        public bool EFaturaTipi { get; set; }

        public string BelgeNotu { get; set; }
        public int DailyBillNumber
        {
            get { return m_DailyBillNumber; }
            set { m_DailyBillNumber = value; }
        }

        /// <summary>
        /// The m_IdentificationNo property reads and writes this same field.
        /// </summary>
        public string IdentificationNo = null;
        public string m_IdentificationNo
        {
            get { return IdentificationNo; }
            set { IdentificationNo = value; }
        }
        public string InvoiceNo = null;
        public string Deliverer = null;
        /// <summary>
        /// Starts true and is not reset by clear. While true, saveAndClear requires a closed bill
        /// number and skips the PhoneOrderHeader update.
        /// </summary>
        public bool FastSale = true;
        public string Description = null;
        public string KasaAciklama
        {
            get { return m_KasaAciklama; }
            set { m_KasaAciklama = value; }
        }

        public decimal Advance
        {
            get { return m_advance; }
            set { m_advance = value; }
        }

        public decimal Cash 
        {
            get { return m_cash; }
            set { m_cash = value; }
        }

        public decimal Online
        {
            get { return m_online; }
            set { m_online = value; }
        }

        public decimal Puan
        {
            get { return m_puan; }
            set { m_puan = value; }
        }

        public decimal MusteriAvansTutari
        {
            get { return m_musteriAvansTutari; }
            set { m_musteriAvansTutari = value; }
        }

        public string PrePaymentIds
        {
            get { return m_prePaymentIds; }
            set { m_prePaymentIds = value; }
        }

        public bool MusteriAvans
        {
            get { return m_musteriAvans; }
            set { m_musteriAvans = value; }
        }


        /// <summary>
        /// Resets the amounts and per-bill texts, but leaves the table number, closed bill number,
        /// daily bill number, tax number, advance, card names, deliverer, description and fast sale
        /// flag. With clearPrePayments it also deletes the prepayment rows and saves that change.
        /// </summary>
        public void clear(bool clearPrePayments)
        {
            m_cash = 0;
            m_online = 0;
            m_credit = 0;
            m_credit1 = 0;
            m_credit2 = 0;
            m_credit3 = 0;
            m_credit4 = 0;
            m_credit5 = 0;
            m_ticket = 0;
            m_discount = 0;
            m_debit = 0;
            m_puan = 0;
            m_customerName = "";
            IdentificationNo = null;
            InvoiceNo = null;
            m_fisMi = true;
            m_musteriAvans = false;
            m_musteriAvansTutari = 0;
            m_PavoFaturaAciklama = "";
            m_KasaAciklama = "";
            if (clearPrePayments)
                getPrePayment().clear();
        }

        public decimal Credit
        {
            get { return m_credit; }
            set { m_credit = value; }
        }

        public decimal Credit1
        {
            get { return m_credit1; }
            set { m_credit1 = value; }
        }

        public decimal Credit2
        {
            get { return m_credit2; }
            set { m_credit2 = value; }
        }

        public decimal Credit3
        {
            get { return m_credit3; }
            set { m_credit3 = value; }
        }

        public decimal Credit4
        {
            get { return m_credit4; }
            set { m_credit4 = value; }
        }

        public decimal Credit5
        {
            get { return m_credit5; }
            set { m_credit5 = value; }
        }

        public decimal Debit
        {
            get { return m_debit; }
            set { m_debit = value; }
        }

        public decimal Discount
        {
            get { return m_discount; }
            set { m_discount = value; }
        }

        internal int getClosedBillNumber()
        {
            return m_closedBillNumber;
        }

        internal string getCustomerName()
        {
            return m_customerName;
        }

        public decimal getDiscountTotal()
        {
            return m_discount;
        }

        public PrePayment getPrePayment()
        {
            return m_prePayment;
        }

        public string getTableNumber()
        {
            return m_tableNumber;
        }

        public string getTaxNumber()
        {
            return m_taxNumber;
        }

        internal string getPavoFaturaAciklama()
        {
            return m_PavoFaturaAciklama;
        }

        /// <summary>
        /// Discount is not added here, while the prepayment total already includes prepayment
        /// discounts. For example, cash 20, credit 30 and a prepayment of 10 cash plus 5 discount
        /// give 65.
        /// </summary>
        public decimal getTotal()
        {
            return m_debit + m_cash + m_credit + m_online + m_ticket + getPrePayment().getTotal();
        }

        public decimal getPrePaymentTotal()
        {
            return getPrePayment().getTotal();
        }

        public bool FisMi
        {
            get { return m_fisMi; }
            set { m_fisMi = value; }
        }

        public decimal Ticket
        {
            get { return m_ticket; }
            set { m_ticket = value; }
        }

        /// <summary>
        /// Must run after setClosedBillNumber whenever fast sale, debit or the package OKC feature
        /// applies; otherwise it throws before anything is saved.
        /// </summary>
        public void saveAndClear(bool paketMi = false, bool authomaticPayment = false)
        {
            // Debt is recorded against a customer, so a nonzero debit without a name throws.
            if (m_debit != decimal.Zero)
            {
                if (String.IsNullOrEmpty(m_customerName))
                {
                    throw new InvalidOperationException("Müşteri adı belirtilmeden borç kaydı yapilamaz");
                }
            }
            if ((FeatureManager.getInstance().isPaketServisOKC() || m_debit != decimal.Zero || FastSale) && m_closedBillNumber == 0)
            {
                throw new InvalidOperationException("Closed bill number set edilmedi");
            }
            // Saves the payment header with each type combining this bill's amount and all
            // prepayments. The returned id keys every detail line below. The last flag is true
            // only for a package payment that is not automatic.
            int kasaNo = DataService.get().savePayment(getTableNumber(), m_cash + getPrePayment().getTotalCashPayment(), m_credit + getPrePayment().getTotalCreditPayment(), m_ticket + getPrePayment().getTotalTicketPayment(),
                m_online + getPrePayment().getTotalOnlinePayment(), m_discount + getPrePayment().getTotalDiscounts(), m_debit, m_customerName, m_closedBillNumber,
                ReasonModel.getInstance().getLastReasonSelection("Discount"), LoginModel.getUserName(), "", InvoiceNo, IdentificationNo, KrediKarti, YemekKarti, OnlineOdeme, Deliverer, FastSale, Description,
                paketMi && !authomaticPayment);
            // Clears the remembered discount reason after it is saved, so it does not carry over
            // to the next bill.
            ReasonModel.getInstance().setLastSelectedReason("Discount", "");
            // A non-automatic package payment with that feature on skips detail lines and the
            // header note, and only clears.
            if (paketMi && FeatureManager.getInstance().isPaketServisSefimOKUsedEnabled() && !authomaticPayment)
            {

                clear(true);
            }
            else
            {
                DataSet prePaymTable = getPrePayment().getData();
                // Each prepayment row yields one detail line per nonzero type, under the user who
                // took it; the discount line uses the current login user instead.
                if (prePaymTable != null && prePaymTable.Tables[0] != null && prePaymTable.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in prePaymTable.Tables[0].Rows)
                    {
                        if (Convert.ToDecimal(row["CashPayment"]) != decimal.Zero)
                        {
                            DataService.get().savePaymentDetail(kasaNo, "Nakit", "Nakit", Convert.ToDecimal(row["CashPayment"]), row["UserName"].ToString(), "");
                        }
                        if (Convert.ToDecimal(row["CreditPayment"]) != decimal.Zero)
                        {
                            DataService.get().savePaymentDetail(kasaNo, "Kredi Kartı", row["KrediKarti"].ToString() ?? "YOK", Convert.ToDecimal(row["CreditPayment"]), row["UserName"].ToString(), "");
                        }
                        if (Convert.ToDecimal(row["TicketPayment"]) != decimal.Zero)
                        {
                            DataService.get().savePaymentDetail(kasaNo, "Yemek Kartı", row["YemekKarti"].ToString() ?? "YOK", Convert.ToDecimal(row["TicketPayment"]), row["UserName"].ToString(), "");
                        }
                        if (Convert.ToDecimal(row["OnlinePayment"]) != decimal.Zero)
                        {
                            DataService.get().savePaymentDetail(kasaNo, "Online", row["Online"].ToString() ?? "YOK", Convert.ToDecimal(row["OnlinePayment"]), row["UserName"].ToString(), "");
                        }
                        if (Convert.ToDecimal(row["Discount"]) != decimal.Zero)
                        {
                            DataService.get().savePaymentDetail(kasaNo, "İndirim", "İndirim", (decimal)row["Discount"], LoginModel.getUserName(), "");
                        }
                    }
                }

                // This bill's own nonzero amounts each get a detail line carrying the cash note;
                // debit is stored under "DEBIT".
                if (m_cash != decimal.Zero || m_credit != decimal.Zero || m_ticket != decimal.Zero || m_debit != decimal.Zero || m_discount != decimal.Zero || m_online != decimal.Zero)
                {
                    if (m_cash != decimal.Zero)
                    {
                        DataService.get().savePaymentDetail(kasaNo, "Nakit", "Nakit", m_cash, LoginModel.getUserName(), m_KasaAciklama);
                    }
                    if (m_credit != decimal.Zero)
                    {
                        DataService.get().savePaymentDetail(kasaNo, "Kredi Kartı", KrediKarti ?? "YOK", m_credit, LoginModel.getUserName(), m_KasaAciklama);
                    }
                    if (m_ticket != decimal.Zero)
                    {
                        DataService.get().savePaymentDetail(kasaNo, "Yemek Kartı", YemekKarti ?? "YOK", m_ticket, LoginModel.getUserName(), m_KasaAciklama);
                    }
                    if (m_debit != decimal.Zero)
                    {
                        DataService.get().savePaymentDetail(kasaNo, "DEBIT", "DEBIT", m_debit, LoginModel.getUserName(), m_KasaAciklama);
                    }
                    if (m_online != decimal.Zero)
                    {
                        DataService.get().savePaymentDetail(kasaNo, "Online", OnlineOdeme ?? "YOK", m_online, LoginModel.getUserName(), m_KasaAciklama);
                    }
                    if (m_discount != decimal.Zero)
                    {
                        DataService.get().savePaymentDetail(kasaNo, "İndirim", "İndirim", m_discount, LoginModel.getUserName(), m_KasaAciklama);
                    }
                }





                //Ödeme bilgilerini tekrar ppt tablosuna kaydediyoruz.
                string odemeMetodu = "";
                string Detaylar = "";

                // Builds matching comma lists of methods and method details for the order header
                // row whose HeaderId is the closed bill number. For example, cash 10 plus credit
                // 20 with card name K gives "Nakit,Kredi Kartı" and "Nakit,K". Discount is not
                // listed.
                if (!FastSale)
                {
                    if (m_cash != decimal.Zero)
                    {
                        odemeMetodu += "Nakit,";
                        Detaylar += "Nakit,";
                    }
                    if (m_credit != decimal.Zero)
                    {
                        odemeMetodu += "Kredi Kartı,";
                        Detaylar += KrediKarti + ",";
                    }
                    if (m_ticket != decimal.Zero)
                    {
                        odemeMetodu += "Yemek Kartı,";
                        Detaylar += YemekKarti + ",";
                    }
                    if (m_debit != decimal.Zero)
                    {
                        odemeMetodu += "DEBIT,";
                        Detaylar += "DEBIT,";
                    }
                    if (m_online != decimal.Zero)
                    {
                        odemeMetodu += "Online,";
                        Detaylar += OnlineOdeme + ",";
                    }

                    // Removes the trailing comma; when every amount is zero both lists are empty
                    // strings and are still written.
                    odemeMetodu = odemeMetodu.TrimEnd(new char[] { ',' });
                    Detaylar = Detaylar.TrimEnd(new char[] { ',' });

                    DataService.get().executeSql("update PhoneOrderHeader set PaymentNote=@par1, PaymentDetail=@par2 Where HeaderId=@par3", new object[] { odemeMetodu, Detaylar, m_closedBillNumber });
                }
                // Clearing prepayments here keeps them from being counted again on the next bill
                // for the table.
                clear(true);
            }
        }

        /// <summary>
        /// The detail lines are deleted by the payment id that deleting the payment returns, so
        /// this order of calls is required.
        /// </summary>
        public void delPayment(int billNumber)
        {
            int paymentId = DataService.get().deletePayment(billNumber);
            DataService.get().deletePaymentDetail(paymentId);
        }

        internal void setClosedBillNumber(int p)
        {
            m_closedBillNumber = p;
        }

        public void setCustomerName(String p)
        {
            m_customerName = p;
        }

        public void setPavoFaturaAciklama(String p)
        {
            m_PavoFaturaAciklama = p;
        }

        public void setTaxNumber(String p)
        {
            m_taxNumber = p;
        }
        /// <summary>
        /// Overwrites every listed amount, so optional amounts that are not passed become zero.
        /// </summary>
        public void setPaymentInfo(decimal cash, decimal credit, decimal ticket, decimal online, decimal discount, decimal debit,
            decimal puan = (decimal)0, decimal credit1 = (decimal)0, decimal credit2 = (decimal)0, decimal credit3 = (decimal)0, decimal credit4 = (decimal)0, decimal credit5 = (decimal)0)
        {
            m_cash = cash;
            m_credit = credit;
            m_ticket = ticket;
            m_online = online;
            m_discount = discount;
            m_debit = debit;

            m_puan = puan;
            m_credit1 = credit1;
            m_credit2 = credit2;
            m_credit3 = credit3;
            m_credit4 = credit4;
            m_credit5 = credit5;
        }

        /// <summary>
        /// Keeps the prepayment table in step; PrePayment loads its rows by table number on first
        /// use, so this should run before that.
        /// </summary>
        public void setTableNumber(string tableNo)
        {
            m_tableNumber = tableNo;
            getPrePayment().setTableNumber(tableNo);
        }
    }
}

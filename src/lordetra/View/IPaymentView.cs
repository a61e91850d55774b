/*
 * Declares the payment screen and its listener. The view is given one IPaymentViewListener through
 * setListener. The listener's methods cover recalculating, paying, pre-payments, sub-bill
 * selection, invoicing, printing and sending to the POS. The view supplies amounts per payment
 * method, including five separate credit amounts, plus discount and debit totals. It takes bill
 * data, totals, the remaining amount and pre-payment data.
 */
using System.Data;
using lordetra.Model;

namespace lordetra.View
{
    public interface IPaymentViewListener
    {
        void DoNeedRecalc();
        /// <summary>
        /// Only the first five parameters are required. The rest default to false, true, null and
        /// null.
        /// </summary>
        void DoPayment(bool isDebit, InvoiceInfo invInfo, string paymentMethodKredi, string paymentMethodYemek, string paymentMethodOnline, bool bKasayaGit = false, bool bFis = true, string okcSeriNo = null, dortarel.Gui.BaseForm form = null);

        void NavigateToInvoice(lordetra.Data.Customer customer = null);

        void DoSubBillSelected(int altAdisyonNo);

        void DoReminderSelected();

        void DoAllBillsSelected();

        void DoPrePayment(System.Data.DataTable details, string paymentMethodKredi, string paymentMethodYemek, string paymentMethodOnline, dortarel.Gui.BaseForm form);

        /// <summary>
        /// Returns a bool, while every other listener method returns void.
        /// </summary>
        bool DoClearPrePayment();

        void DoSendToPos();

        void DoPrintBill();

        void DoPrintFormalBill();

        void DoSavePrePayment();
    }
    public interface IPaymentView : IBaseView
    {
        void setListener(IPaymentViewListener lst);

        decimal getCashPayment();
        decimal getTicketPayment();
        decimal getCreditPayment();
        decimal getOnlinePayment();

        decimal getDiscountTotal();

        void setSubBills(DataSet dataSet);

        void setBillData(DataSet dataSet);

        void setTotal(decimal p);

        void setTotalPayment(decimal p);

        void setRemaining(decimal tutar);

        void doPaymentMade(IBillModel model);

        void showBillDetails(System.Data.DataSet hareketDataset);

        void setPrePaymentData(System.Data.DataSet dataSet);

        void setGrandTotal(decimal p);

        void resetPayment();

        void applyPreDiscount(decimal p);

        decimal getDebitTotal();
        string getCustomerName();

        string getPaymentType();

        string getCustomerCardDiscountReason();
        void setCustomerCardDiscountReason(string p);
        decimal getCredit1Payment();

        decimal getCredit2Payment();

        decimal getCredit3Payment();

        decimal getCredit4Payment();
        decimal getCredit5Payment();
        string getPavoFaturaAciklama();
    }

    /// <summary>
    /// Invoice number, identity number and customer name given for a payment.
    /// </summary>
    public class InvoiceInfo
    {
        public string invoiceNo;
        public string tcKimlik;
        public string customerName;
    }
}

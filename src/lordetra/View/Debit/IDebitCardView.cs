/*
 * Declares a customer debit card view. Its events cover taking a payment, saving customer details,
 * recalculating summaries, and showing sales records or the detail of one bill row. Its setters
 * load the customer, sales records, bill detail, payment list and summary information.
 */
using System.Data;
using lordetra.Data;
using lordetra.Model.Debit;

namespace lordetra.View.Debit
{
    public delegate void DoShowSaleRecordsEventHandler();
    public interface IDebitCardView : IBaseView
    {
        event DoDebitPaymentEventHandler DoDebitPayment;
        event System.EventHandler DoSaveCustomerDetails;
        event System.EventHandler DoCalcSummaries;
        event DoShowSaleRecordsEventHandler DoShowSaleRecords;
        event DoShowBillDetailEventHandler DoShowBillDetail;

        void setCustomer(Customer customer);

        void updateCustomerDetails(Customer customer);

        void setSaleRecords(DataSet dataSet);

        void setBillDetail(DataSet dataSet);

        void setPaymentList(DataSet dataSet);

        void setSummaryInfo(DebitSummaryInfo debitSummaryInfo);
    }
}

/*
 * Drives one customer's account card. The constructor hands the customer to the model, and Bind
 * wires the view's events to handlers. Each handler asks the model for data or for an action and
 * pushes the result back into the view. Payments, detail saving, summaries, sale records and bill
 * detail all take this path. After a payment, the sale records and payments are reloaded so the
 * view shows the new entry.
 */
using System;
using System.Data;
using lordetra.Data;
using lordetra.Model.Debit;
using lordetra.View.Debit;

namespace lordetra.Controller.Debit
{
    /// <summary>
    /// Customer account card: details, sale records, payments and the balance summary of one
    /// customer.
    /// </summary>
    public class DebitCardController : BaseController<DebitCardModel, IDebitCardView>
    {
        private Customer customer;

        /// <summary>
        /// Raised after the card has been shown and closed again.
        /// </summary>
        public event EventHandler OnClose;

        public DebitCardController(Customer customer)
        {
            // Kept so that View and the save handler can hand the same customer object to the
            // view.
            this.customer = customer;
            getModel().setCustomer(customer);
        }

        protected override void Bind()
        {
            getView().DoDebitPayment += new DoDebitPaymentEventHandler(DebitCardController_DoDebitPayment);
            getView().DoSaveCustomerDetails += new EventHandler(DebitCardController_DoSaveCustomerDetails);
            getView().DoCalcSummaries += new EventHandler(DebitCardController_DoCalcSummaries);
            getView().DoShowSaleRecords += new DoShowSaleRecordsEventHandler(DebitCardController_DoShowSaleRecords);
            getView().DoShowBillDetail += new DoShowBillDetailEventHandler(DebitCardController_DoShowBillDetail);
        }

        private void DebitCardController_DoDebitPayment(decimal cash, decimal credit, decimal ticket, decimal online, decimal discount, string description, int headerId, string krediKarti, string yemekKarti)
        {
            getModel().payDebit(cash, credit, ticket, online, discount, description, headerId, krediKarti, yemekKarti);
            // Only the sale records and the payment list are refreshed here; the summary is
            // recalculated only when the view raises DoCalcSummaries.
            DebitCardController_DoShowSaleRecords();
        }

        private void DebitCardController_DoSaveCustomerDetails(object sender, EventArgs e)
        {
            // The order matters: the view first writes its edited fields into customer, then the
            // model saves, then the view is refilled from customer.
            getView().updateCustomerDetails(customer);
            getModel().saveCustomerDetails();
            getView().setCustomer(customer);
        }

        private void DebitCardController_DoCalcSummaries(object sender, EventArgs e)
        {
            getView().setSummaryInfo(getModel().getSummaryInfo());
        }

        /// <summary>
        /// Serves both the view's DoShowSaleRecords request and the refresh after each payment, so
        /// both lists always reload together.
        /// </summary>
        private void DebitCardController_DoShowSaleRecords()
        {
            getView().setSaleRecords(getModel().getSaleRecords());
            getView().setPaymentList(getModel().getPayments());
        }

        private void DebitCardController_DoShowBillDetail(DataRow row)
        {
            // The model works out the bill detail from the DataRow the view passes in.
            getView().setBillDetail(getModel().getBillDetail(row));
        }

        /// <summary>
        /// The view shows itself modally, so View(true) returns once the card is closed; OnClose
        /// is raised then.
        /// </summary>
        public override void View(bool visible)
        {
            if (visible)
                getView().setCustomer(customer);
            base.View(visible);
            // Not raised for View(false), only after a shown card has closed.
            if (visible && OnClose != null)
                OnClose(this, EventArgs.Empty);
        }
    }
}

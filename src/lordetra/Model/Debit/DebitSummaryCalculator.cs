/*
 * Builds a customer's account summary from three sources: total payments, total debit sales and
 * the balance of open tables.
 */
using System;
using System.Linq;
using System.Data;
using lordetra.Data;

namespace lordetra.Model.Debit
{
    public class DebitSummaryCalculator
    {

        private Customer customer = null;

        public DebitSummaryCalculator(Customer customer)
        {
            this.customer = customer;
        }

        internal DebitSummaryInfo calculate()
        {
            DebitSummaryInfo summaryInfo = new DebitSummaryInfo();

            DataSet payments = customer.getDebitPayments();

            if (payments != null)
            {
                // Sums cash, credit, meal card and discount columns; when the customer has no
                // payment data the total stays 0.
                String[] columns = new String[] { "CashPayment", "CreditPayment", "TicketPayment", "Discount" };
                DataRowSummaryCalculator calculator = new DataRowSummaryCalculator(payments.Tables[0].Select(), columns);
                summaryInfo.payments = calculator.getTotal();
            }

            summaryInfo.openTables = customer.getBalanceOpenTablesByCustomer(customer.CustomerName);

            var sale = customer.getDebitList();

            // Debit is the sum of the "Total" column over the customer's debit sales.
            summaryInfo.debit = new DataRowSummaryCalculator(sale, "Total").getTotal();

            return summaryInfo;
        }
    }
}

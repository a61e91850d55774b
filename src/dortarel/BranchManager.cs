using lordetra.Data;

namespace dortarel
{
    /// <summary>
    /// The branch and department this installation works for, and the common table expressions
    /// the reports and production queries read their sales, payments and collections from.
    /// </summary>
    public class BranchManager
    {
        /// <summary>
        /// Opens a WITH list and leaves it open after the last CTE, so callers either go on with
        /// ",name as (...)" or start their SELECT directly. Each CTE is named after its table with
        /// an "x" suffix. PaidBillx holds the bill lines of headers that have a Payment row, with
        /// that payment's PaymentTime and FastSale; DebitPaymentx gives its Date also as
        /// PaymentTime, the name the other payment tables use.
        /// </summary>
        public static string getFullCTEs()
        {
            return @"WITH
Paymentx AS (SELECT * FROM Payment),
BillWithHeaderx AS (SELECT * FROM BillWithHeader),
PaidBillx AS (SELECT BillWithHeader.*, Payment.PaymentTime, Payment.FastSale FROM BillWithHeader JOIN Payment ON Payment.HeaderId = BillWithHeader.HeaderId),
DeletedBillx AS (SELECT * FROM DeletedBill),
DebitPaymentx AS (SELECT DebitPayment.*, DebitPayment.[Date] AS PaymentTime FROM DebitPayment),
Collectx AS (SELECT * FROM Collect),
PhoneOrderHeaderx AS (SELECT * FROM PhoneOrderHeader),
DirectTransactionx AS (SELECT * FROM DirectTransaction)
";
        }

        /// <summary>
        /// Local setting "Branch"; empty when not set.
        /// </summary>
        public static string getSingleBranch()
        {
            return DataService.getLocalSettings().getValue("Branch", "");
        }

        /// <summary>
        /// Local setting "Department"; empty when not set.
        /// </summary>
        public static string getSingleDeparment()
        {
            return DataService.getLocalSettings().getValue("Department", "");
        }
    }
}

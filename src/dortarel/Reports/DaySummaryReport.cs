using System;
using System.Data;
using dortarel.server;

namespace dortarel.Reports
{
    /// <summary>
    /// The tables of the day summary report, each read from the CTEs of BranchManager for the time
    /// range from startTime to endTime, both ends inclusive. Sales are the lines of paid bills
    /// (PaidBillx), counted at their payment time.
    /// </summary>
    public class DaySummaryReport
    {
        private SqlData service;

        private DateTime startTime;
        private DateTime endTime;

        public DaySummaryReport()
        {
            service = lordetra.Data.DataService.get();
        }

        public void setStartTime(DateTime dateTime)
        {
            startTime = dateTime;
        }

        public void setEndTime(DateTime dateTime)
        {
            endTime = dateTime;
        }

        /// <summary>
        /// Payments left on a customer's account, one row per payment.
        /// </summary>
        public DataSet getDebitList()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    CustomerName, TableNo, Debit, PaymentTime, ReceivedByUserName, HeaderId
FROM Paymentx
WHERE ISNULL(Debit,0)<>0 AND PaymentTime>=@par1 AND PaymentTime<=@par2
ORDER BY PaymentTime", null, startTime, endTime);
        }

        /// <summary>
        /// Deleted order lines by their order date, as DaySummaries counts them, with who deleted
        /// them, when and why.
        /// </summary>
        public DataSet getDeletedProducts()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    [Date], TableNumber, ProductName, Quantity, OriginalPrice, OriginalPrice * Quantity AS Total,
    UserName, DeletingUserName, DeletingTime, DeleteReason
FROM DeletedBillx
WHERE DeletedBillx.[Date]>=@par1 AND DeletedBillx.[Date]<=@par2
ORDER BY [Date]", null, startTime, endTime);
        }

        /// <summary>
        /// One row: the number of payments and the sum of each kind of payment.
        /// </summary>
        public DataSet getPayments()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    COUNT(*) AS TotalPaymentCount,
    SUM(CashPayment) AS CashPayment,
    SUM(CreditPayment) AS CreditPayment,
    SUM(TicketPayment) AS TicketPayment,
    SUM(OnlinePayment) AS OnlinePayment,
    SUM(Discount) AS Discount,
    SUM(Debit) AS Debit
FROM Paymentx
WHERE PaymentTime>=@par1 AND PaymentTime<=@par2", null, startTime, endTime);
        }

        /// <summary>
        /// Sales per user who took the order, the highest total first.
        /// </summary>
        public DataSet getEmployeeStatistics()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    UserName,
    COUNT(DISTINCT HeaderId) AS BillCount,
    SUM(Quantity) AS Quantity,
    SUM(Price * Quantity) AS Total
FROM PaidBillx
WHERE PaymentTime>=@par1 AND PaymentTime<=@par2
GROUP BY UserName
ORDER BY Total DESC", null, startTime, endTime);
        }

        /// <summary>
        /// The count best selling products by total, with their quantity.
        /// </summary>
        public DataSet getTopProducts(int count)
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT TOP (@par3)
    ProductName,
    SUM(Quantity) AS Quantity,
    SUM(Price * Quantity) AS Total
FROM PaidBillx
WHERE PaymentTime>=@par1 AND PaymentTime<=@par2
GROUP BY ProductName
ORDER BY Total DESC", null, startTime, endTime, count);
        }

        /// <summary>
        /// Lines given free (Ikram, or sold at no price), valued at their original price.
        /// </summary>
        public DataSet getFreeItems()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    PaymentTime, TableNumber, ProductName, Quantity, OriginalPrice, OriginalPrice * Quantity AS Total,
    UserName, Comment
FROM PaidBillx
WHERE (ISNULL(Ikram,0)=1 OR ISNULL(Price,0)=0) AND PaymentTime>=@par1 AND PaymentTime<=@par2
ORDER BY PaymentTime", null, startTime, endTime);
        }

        /// <summary>
        /// Payments received on customer accounts.
        /// </summary>
        public DataSet getDebitPayments()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    CustomerName, PaymentTime, CashPayment, CreditPayment, TicketPayment, Discount,
    ReceivedByUserName, Description
FROM DebitPaymentx
WHERE PaymentTime>=@par1 AND PaymentTime<=@par2
ORDER BY PaymentTime", null, startTime, endTime);
        }

        /// <summary>
        /// Payments with a discount, with its reason.
        /// </summary>
        public DataSet getDiscountList()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    TableNo, PaymentTime, Discount, DiscountReason, CustomerName, ReceivedByUserName, HeaderId
FROM Paymentx
WHERE ISNULL(Discount,0)<>0 AND PaymentTime>=@par1 AND PaymentTime<=@par2
ORDER BY PaymentTime", null, startTime, endTime);
        }

        public DataSet getDirectTransaction()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    Name, [Date], Description, Total, Customer
FROM DirectTransactionx
WHERE DirectTransactionx.[Date]>=@par1 AND DirectTransactionx.[Date]<=@par2
ORDER BY [Date]", null, startTime, endTime);
        }

        /// <summary>
        /// Returned lines (negative quantity), valued at their original price.
        /// </summary>
        public DataSet getReturnItems()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    PaymentTime, TableNumber, ProductName, ABS(Quantity) AS Quantity, OriginalPrice,
    OriginalPrice * ABS(Quantity) AS Total, FastSale, UserName
FROM PaidBillx
WHERE ISNULL(Quantity,0)<0 AND PaymentTime>=@par1 AND PaymentTime<=@par2
ORDER BY PaymentTime", null, startTime, endTime);
        }

        /// <summary>
        /// Lines marked as waste (Zayi), valued at their original price.
        /// </summary>
        public DataSet getzayiItems()
        {
            return service.getDataSet(BranchManager.getFullCTEs() + @"SELECT
    PaymentTime, TableNumber, ProductName, Quantity, OriginalPrice, OriginalPrice * Quantity AS Total,
    UserName, Comment
FROM PaidBillx
WHERE ISNULL(Zayi,0)=1 AND PaymentTime>=@par1 AND PaymentTime<=@par2
ORDER BY PaymentTime", null, startTime, endTime);
        }
    }
}

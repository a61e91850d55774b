/*
 * Builds a per-deliverer settlement report for a time window, returning one row for each deliverer
 * with orders in PhoneOrderHeaderx created in that window. For each deliverer, correlated
 * subqueries sum bill lines (price times quantity) minus order discounts, split into all, unpaid
 * and paid orders. They also sum Collectx payments by method for the same window and derive a
 * balance from these figures. The SQL is prefixed with the CTEs returned by
 * BranchManager.getFullCTEs() and run through the shared data service.
 */
using System;
using dortarel.server;

namespace dortarel.Reports
{
    public class CollectArchive
    {


        private SqlData service;
        public CollectArchive()
        {
            // The service comes from lordetra.Data.DataService.get() once, at construction, and
            // every query from this instance runs through it.
            service = lordetra.Data.DataService.get();
        }

        /// <summary>
        /// Both bounds are inclusive, so rows stamped exactly at start or exactly at end are
        /// counted.
        /// </summary>
        public System.Data.DataSet getCollects(DateTime start, DateTime end)
        {
            // Balance is the paid orders' bill total, minus their order discounts, minus all
            // collected payments and collect discounts. For example, paid bills 500 and order
            // discounts 20, against collects of 400 cash, 50 credit and 10 discount, give 500 - 20
            // - 460 = 20. Debit uses the same bill-minus-discount form, restricted to orders whose
            // Paid is 0 or NULL.
            String sql = BranchManager.getFullCTEs() + @"SELECT 

D.Deliverer,
COUNT(*) AS OrderCount,

(SELECT SUM(ISNULL(B.Price,0)*ISNULL(B.Quantity,0))FROM PhoneOrderHeaderx
JOIN Bill B ON B.HeaderId = PhoneOrderHeaderx.HeaderId
WHERE PhoneOrderHeaderx.Deliverer=D.Deliverer AND 
PhoneOrderHeaderx.CreationTime>=@par1 AND 
PhoneOrderHeaderx.CreationTime<=@par2)
-
ISNULL((SELECT SUM(Discount) FROM PhoneOrderHeaderx
WHERE PhoneOrderHeaderx.Deliverer=D.Deliverer AND 
PhoneOrderHeaderx.CreationTime>=@par1 AND 
PhoneOrderHeaderx.CreationTime<=@par2),0) AS Total,

(SELECT SUM(ISNULL(B.Price,0)*ISNULL(B.Quantity,0))FROM PhoneOrderHeaderx
JOIN Bill B ON B.HeaderId = PhoneOrderHeaderx.HeaderId
WHERE PhoneOrderHeaderx.Deliverer=D.Deliverer AND 
ISNULL(PhoneOrderHeaderx.Paid,0)=0 AND
PhoneOrderHeaderx.CreationTime>=@par1 AND 
PhoneOrderHeaderx.CreationTime<=@par2)
-
ISNULL((SELECT SUM(Discount) FROM PhoneOrderHeaderx
WHERE PhoneOrderHeaderx.Deliverer=D.Deliverer AND 
ISNULL(PhoneOrderHeaderx.Paid,0)=0 AND
PhoneOrderHeaderx.CreationTime>=@par1 AND 
PhoneOrderHeaderx.CreationTime<=@par2),0)

AS Debit,


ISNULL((SELECT SUM(CashPayment) FROM Collectx 
WHERE Collectx.Deliverer=D.Deliverer AND 
PaymentTime>=@par1 AND PaymentTime<=@par2 
),0) AS CashPayment,

ISNULL((SELECT SUM(CreditPayment) FROM Collectx 
WHERE Collectx.Deliverer=D.Deliverer AND 
PaymentTime>=@par1 AND PaymentTime<=@par2 
),0) AS CreditPayment,

ISNULL((SELECT SUM(TicketPayment) FROM Collectx 
WHERE Collectx.Deliverer=D.Deliverer AND 
PaymentTime>=@par1 AND PaymentTime<=@par2 
),0) AS TicketPayment,


ISNULL((SELECT SUM(OnlinePayment) FROM Collectx 
WHERE Collectx.Deliverer=D.Deliverer AND 
PaymentTime>=@par1 AND PaymentTime<=@par2 
),0) AS OnlinePayment,


ISNULL((SELECT SUM(Discount) FROM Collectx 
WHERE Collectx.Deliverer=D.Deliverer AND 
PaymentTime>=@par1 AND PaymentTime<=@par2 
),0) AS Discount,

ISNULL((SELECT SUM(CashPayment) + SUM(CreditPayment)+ SUM(TicketPayment)+SUM(OnlinePayment)
FROM Collectx WHERE Collectx.Deliverer=D.Deliverer AND 
PaymentTime>=@par1 AND PaymentTime<=@par2 
),0) AS	CollectedTotal,


(SELECT SUM(ISNULL(B.Price,0)*ISNULL(B.Quantity,0))
FROM PhoneOrderHeaderx
JOIN Bill B ON B.HeaderId = PhoneOrderHeaderx.HeaderId
WHERE PhoneOrderHeaderx.Deliverer=D.Deliverer AND
ISNULL(PhoneOrderHeaderx.Paid,0)=1 AND 
PhoneOrderHeaderx.CreationTime>=@par1 AND 
PhoneOrderHeaderx.CreationTime<=@par2)
- 
ISNULL((SELECT SUM(Discount) FROM PhoneOrderHeaderx
WHERE PhoneOrderHeaderx.Deliverer=D.Deliverer AND 
ISNULL(PhoneOrderHeaderx.Paid,0)=1 AND 
PhoneOrderHeaderx.CreationTime>=@par1 AND 
PhoneOrderHeaderx.CreationTime<=@par2),0)
-
ISNULL((SELECT SUM(CashPayment) + SUM(CreditPayment)+ SUM(TicketPayment)+SUM(OnlinePayment) + SUM(Discount)
FROM Collectx WHERE Collectx.Deliverer=D.Deliverer AND 
PaymentTime>=@par1 AND PaymentTime<=@par2 
),0)  as Balance


FROM PhoneOrderHeaderx as D

WHERE D.CreationTime>=@par1 AND D.CreationTime<=@par2

GROUP BY D.Deliverer

ORDER BY D.Deliverer
";

            // The query refers to @par1 and @par2, and start and end are passed to getDataSet in
            // that order.
            return service.getDataSet(sql, null,start,end);
        
        }
    }
}

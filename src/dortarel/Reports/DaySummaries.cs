/*
 * Produces a day-by-day summary from a start time to an end time, with one result row per 24-hour
 * window. Callers set both bounds with setStartDate and setEndDate, then call getData. getData
 * generates the windows in SQL and uses CROSS APPLY aggregates to total, for each window,
 * payments, free and returned items, cancelled bills, debit payments, collects and direct
 * transactions.
 */
using System;
using System.Globalization;
using dortarel.server;

namespace dortarel.Reports
{
    public class DaySummaries
    {

        private SqlData service;

        /// <summary>
        /// If the setters are never called, these stay at DateTime's default value, and getData
        /// then produces no rows.
        /// </summary>
        private DateTime startDate;
        private DateTime endDate;
        public DaySummaries()
        {
            service = lordetra.Data.DataService.get();
        }

        public void setEndDate(DateTime dateTime)
        {
            endDate = dateTime;
        }

        public void setStartDate(DateTime dateTime)
        {
            startDate = dateTime;
        }

        public System.Data.DataSet getData()
        {
            // The invariant culture keeps the literal in a form SQL Server parses regardless of
            // the machine's locale, and the seconds are forced to 00. A start of 08:30:45 becomes
            // ...T08:30:00.
            String startDateString = startDate.ToString("yyyy-MM-dd'T'HH:mm':00'", CultureInfo.InvariantCulture);

            // TimeSpan.Days truncates to whole days, so a span of 2 days 23 hours yields 2 windows
            // and the last partial day is dropped. A span under one day yields TOP 0, which gives
            // an empty result.
            int days = (endDate - startDate).Days;

            // {0} is the start literal and {1} the day count, so any literal brace added to this
            // SQL must be doubled for String.Format. The triple cross join of sys.objects is used
            // only as a row source for numbering 1..days. Window n runs from start+(n-1) days +1
            // second to start+n days, with both bounds inclusive. The one-second offset keeps a
            // boundary instant in a single window. With a 08:00 start, window 1 covers 08:00:01 to
            // 08:00:00 of the next day. Because each CROSS APPLY aggregates without GROUP BY,
            // every window yields a row even with no activity: its sums are NULL and its count is
            // 0.
            String sql = String.Format(BranchManager.getFullCTEs() + @"
,days as (
SELECT TOP {1}
	ROW_NUMBER() OVER (ORDER BY A.object_id) as rowno
FROM 
	sys.objects as A,
	sys.objects AS C,
	sys.objects AS D),
shifts as (
SELECT
		DATEADD(ss,1,DATEADD(dd, days.rowno-1, '{0}')) as sStart,
		DATEADD(dd, days.rowno, '{0}') as sEnd
FROM
	DAYS
)
	
SELECT 	
	shifts.sStart as Date,
	p.TotalPaymentCount,
	p.CashPayment,
	p.CreditPayment,
	p.TicketPayment,
    p.OnlinePayment,
    p.Discount,
	p.Debit,
	Free.Free,
    ResReturnItems.ResReturnItems,
	Canceled.Canceled,
	DebitPayments.DebitPayment_CashPayment,
	DebitPayments.DebitPayment_CreditPayment,
	DebitPayments.DebitPayment_Discount,
	DebitPayments.DebitPayment_TicketPayment,
	Collects.Collect_CashPayment,
	Collects.Collect_CreditPayment,
	Collects.Collect_Discount,
	Collects.Collect_TicketPayment,
    Collects.Collect_OnlinePayment,
    PakReturnItems.PakReturnItems,
	DirectTransactions.DirectTransaction_CashPayment
	
FROM shifts

CROSS APPLY
(SELECT
	COUNT(*) AS TotalPaymentCount,
    SUM(CashPayment) as CashPayment,
    SUM(CreditPayment) as CreditPayment,
    SUM(TicketPayment) as TicketPayment,
    SUM(OnlinePayment) as OnlinePayment,
    SUM(Discount) as Discount,            
    SUM(Debit) as Debit
FROM Paymentx
WHERE
	Paymentx.PaymentTime>=shifts.sStart AND
	Paymentx.PaymentTime<=shifts.sEnd) as p

CROSS APPLY
(SELECT 
	SUM(OriginalPrice * Quantity) AS Free
FROM PaidBillx 
WHERE 
	PaidBillx.PaymentTime>=shifts.sStart AND
	PaidBillx.PaymentTime<=shifts.sEnd AND
	ISNULL(Price,0)=0) AS Free

CROSS APPLY
(SELECT 
	SUM(OriginalPrice * ABS(Quantity)) AS ResReturnItems
FROM PaidBillx 
WHERE 
	PaidBillx.PaymentTime>=shifts.sStart AND
	PaidBillx.PaymentTime<=shifts.sEnd AND PaidBillx.FastSale=1 AND
	ISNULL(Quantity,0)<0) AS ResReturnItems

CROSS APPLY
(SELECT 
	SUM(OriginalPrice * Quantity) as Canceled
FROM DeletedBillx 
WHERE 
     DeletedBillx.Date>=shifts.sStart AND
     DeletedBillx.Date<=shifts.sEnd) AS Canceled

CROSS APPLY
(SELECT 
	SUM(CashPayment) as DebitPayment_CashPayment,
	SUM(Discount) as DebitPayment_Discount,
	SUM(CreditPayment) as DebitPayment_CreditPayment,
	SUM(TicketPayment) as DebitPayment_TicketPayment
FROM DebitPaymentx 
WHERE 
	DebitPaymentx.PaymentTime>=shifts.sStart AND
	DebitPaymentx.PaymentTime<=shifts.sEnd
) AS DebitPayments
                    
CROSS APPLY                                        
(SELECT 
	SUM(CashPayment) as Collect_CashPayment,
	SUM(CreditPayment) as Collect_CreditPayment,
	SUM(TicketPayment) as Collect_TicketPayment,
    SUM(OnlinePayment) as Collect_OnlinePayment,
	SUM(Discount) as Collect_Discount
FROM Collectx 
WHERE
	Collectx.PaymentTime>=shifts.sStart AND
	Collectx.PaymentTime<=shifts.sEnd) AS Collects

CROSS APPLY
(SELECT 
	SUM(OriginalPrice * ABS(Quantity)) AS PakReturnItems
FROM PaidBillx 
WHERE 
	PaidBillx.PaymentTime>=shifts.sStart AND
	PaidBillx.PaymentTime<=shifts.sEnd AND PaidBillx.FastSale=0 AND
	ISNULL(Quantity,0)<0) AS PakReturnItems

CROSS APPLY
(SELECT 
	SUM(Total) AS DirectTransaction_CashPayment
FROM DirectTransactionx  
WHERE
     DirectTransactionx.[Date]>=shifts.sStart AND
     DirectTransactionx.Date<=shifts.sEnd) AS DirectTransactions ", startDateString, days);

            // The values are already inlined into the SQL text, so an empty parameter array is
            // passed.
            return service.getDataSet(sql, null, new object[0]);
        }
    }
}

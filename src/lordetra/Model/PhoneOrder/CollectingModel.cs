/*
 * Computes per-deliverer collection figures for phone orders over a date window held in start and
 * end, and lists one deliverer's orders in that window. The parameterless constructor sets the
 * window to today from midnight to the next midnight, and setDateSpan replaces it later.
 * getCollectInfoForDeliverer runs one aggregate query and copies its row into a CollectTotals,
 * whose getBalance subtracts payments from the assigned total. The deliverer list is cached in
 * delivererslist_ until refresh clears it.
 */
using System;
using System.Data;
using lordetra.Data;
using lordetra.Model;

namespace lordetra.Model.PhoneOrder {
    public class CollectingModel : BaseModel {
        private DataSet delivererslist_;

        private DateTime start;
        /// <summary>
        /// Payments must be strictly before end, while order creation times may equal it.
        /// </summary>
        private DateTime end;
        /// <summary>
        /// Set only by the parameterless constructor, from FeatureManager's isPaketServisOKC flag.
        /// </summary>
        private Boolean yazarKasaVar;

        public CollectingModel() {
            start = DateTime.Now.Date;
            end = DateTime.Now.Date.AddDays(1);
            yazarKasaVar = FeatureManager.getInstance().isPaketServisOKC();
        }

        public CollectingModel(DateTime start, DateTime end) {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// Returns all-zero totals when the name matches no Deliverer row, because the query then
        /// returns no rows.
        /// </summary>
        public CollectTotals getCollectInfoForDeliverer(DelivererQueryArgs p) {
            CollectTotals totals = new CollectTotals();
            // @par1 and @par2 are start and end, and @par3 is the deliverer name. Non-fast-sale
            // payments in [start, end) are summed by type. The assigned and debit totals take, per
            // order, the bill lines minus the header discount, for paid and unpaid orders created
            // in [start, end]. oldbalance is the paid order totals before start minus all
            // non-fast-sale payments before start. The LEFT JOINs from Deliverer keep a row even
            // for a deliverer with no activity.
            DataTable data = DataService.get().getDataTableDirectly(@"
With TPayments as (
select 
	sum(CashPayment) CashPayment,
	sum(CreditPayment) CreditPayment,
    sum(TicketPayment) TicketPayment,
    sum(OnlinePayment) OnlinePayment,
    sum(Discount) Discount,
	Deliverer
from Payment
where 
	PaymentTime>=@par1 and PaymentTime<@par2 and FastSale=0
GROUP BY Deliverer),

assignedtotals as (
SELECT 
	SUM(AssignedTotal) AssignedTotal,
	Deliverer from (
SELECT 
	SUM(Bill.Price * Bill.Quantity)-PhoneOrderHeader.Discount AssignedTotal, 
	Deliverer
from Bill 
JOIN PhoneOrderHeader on PhoneOrderHeader.HeaderId = Bill.HeaderId
WHERE 
	ISNULL(Paid,0)=1 and
	PhoneOrderHeader.CreationTime >= @par1 and
    PhoneOrderHeader.CreationTime <= @par2
group by Deliverer,PhoneOrderHeader.Id,PhoneOrderHeader.Discount) v
GROUP BY Deliverer
),

debittotals as (
SELECT 
	SUM(AssignedTotal) DebitTotal,
	Deliverer from (
SELECT 
	SUM(ROUND(Bill.Price * Bill.Quantity,2))-PhoneOrderHeader.Discount AssignedTotal, 
	Deliverer
from Bill 
JOIN PhoneOrderHeader on PhoneOrderHeader.HeaderId = Bill.HeaderId
WHERE 
	ISNULL(Paid,0)=0 and
	PhoneOrderHeader.CreationTime >= @par1 and
    PhoneOrderHeader.CreationTime <= @par2
group by Deliverer,PhoneOrderHeader.Id,PhoneOrderHeader.Discount) v
GROUP BY Deliverer
),

oldPayments as (
SELECT 
	SUM(ISNULL(CashPayment,0)+ ISNULL(CreditPayment,0) + ISNULL(TicketPayment,0) + ISNULL(OnlinePayment,0)) payments, Deliverer
FROM Payment
WHERE
	PaymentTime < @par1  and FastSale=0
group by Deliverer
),


oldassignedtotals as (
SELECT 
	SUM(AssignedTotal) AssignedTotal,
	Deliverer from (
SELECT 
	SUM(ROUND(Bill.Price * Bill.Quantity,2))-PhoneOrderHeader.Discount AssignedTotal, 
	Deliverer
from Bill 
JOIN PhoneOrderHeader on PhoneOrderHeader.HeaderId = Bill.HeaderId

WHERE 
	ISNULL(Paid,0)=1 and
	PhoneOrderHeader.CreationTime < @par1
group by Deliverer,PhoneOrderHeader.Id,PhoneOrderHeader.Discount) v
GROUP BY Deliverer)

select
	Name deliverer,
	ISNULL(TPayments.CashPayment,0)  CashPayment,
	ISNULL(TPayments.CreditPayment,0)  CreditPayment,
	ISNULL(TPayments.Discount,0)  Discount, 
	ISNULL(TPayments.TicketPayment,0)  TicketPayment, 
    ISNULL(Tpayments.OnlinePayment,0) OnlinePayment,
	assignedtotals.AssignedTotal totalAssigned,
	debittotals.DebitTotal totalDebit,
	 ISNULL(oldassignedtotals.AssignedTotal,0) - ISNULL(oldPayments.payments,0) oldbalance
from Deliverer
LEFT JOIN TPayments ON TPayments.Deliverer = Deliverer.Name
LEFT JOIN assignedtotals on assignedtotals.Deliverer = Deliverer.Name
LEFT JOIN debittotals on debittotals.Deliverer = Deliverer.Name
LEFT JOIN oldPayments on oldPayments.Deliverer = Deliverer.Name
LEFT JOIN oldassignedtotals on oldassignedtotals.Deliverer = Deliverer.Name
WHERE
    Deliverer.Name = @par3", new object[] {start, end, p.deliverer_ });
            if (data.Rows.Count > 0)
            {
                var row = data.Rows[0];

                totals.cashTotal += DataService.decimal_TryParse(row["CashPayment"].ToString(), decimal.Zero);
                totals.creditTotal += DataService.decimal_TryParse(row["CreditPayment"].ToString(), decimal.Zero);
                totals.ticketTotal += DataService.decimal_TryParse(row["TicketPayment"].ToString(), decimal.Zero);
                totals.onlineTotal += DataService.decimal_TryParse(row["OnlinePayment"].ToString(), decimal.Zero);
                totals.discountTotal += DataService.decimal_TryParse(row["Discount"].ToString(), decimal.Zero);
                // totalAssigned and totalDebit are not wrapped in ISNULL, so a deliverer without
                // such orders gives DBNull, whose empty ToString is parsed with decimal.Zero
                // supplied as the default.
                totals.totalAssigned = DataService.decimal_TryParse(row["totalAssigned"].ToString(), decimal.Zero);
                totals.totalDebit = DataService.decimal_TryParse(row["totalDebit"].ToString(), decimal.Zero);
                totals.oldBalance = DataService.decimal_TryParse(row["oldBalance"].ToString(), decimal.Zero);
            }

            return totals;
        }

        /// <summary>
        /// Loads the deliverers once and returns that same DataSet until refresh sets the field
        /// back to null.
        /// </summary>
        public DataSet getDelivererList() {
            if (delivererslist_ == null) {
                delivererslist_ = DataService.get().getDeliverers();
            }
            return delivererslist_;
        }

        /// <summary>
        /// With startDate given, the window runs from that instant to one day later; otherwise the
        /// model's start and end are used. Because Payment is LEFT JOINed, an order appears once
        /// per payment row, and with a null paymentId when it has none.
        /// </summary>
        public DataTable getOrdersByDeliverers(DelivererQueryArgs args, DateTime? startDate = null) {
            DataTable dataTable = DataService.get().getDataTableDirectly(@"select *, (SELECT SUM(Price * Quantity) from Bill 
            where Bill.HeaderId = PhoneOrderHeader.HeaderId) - PhoneOrderHeader.Discount 
            as Total,
            Payment.Id as paymentId,
            BH.BillState,
            Payment.PaymentTime
            from PhoneOrderHeader 
            LEFT JOIN Payment ON Payment.headerId = PhoneOrderHeader.headerId 
            LEFT JOIN BillHeader BH ON BH.Id = PhoneOrderHeader.HeaderId
            where 
            PhoneOrderHeader.CreationTime >= @par1 and
            PhoneOrderHeader.CreationTime <= @par2 and 
            PhoneOrderHeader.Deliverer=@par3", new object[] {
            startDate.HasValue ? startDate.Value : start,
            startDate.HasValue ? startDate.Value.AddDays(1) : end, args.deliverer_
        });

            return dataTable;
        }

        /// <summary>
        /// Drops only the deliverer cache; the date window stays.
        /// </summary>
        internal void refresh() {
            delivererslist_ = null;
        }

        internal void setDateSpan(DateTime dateTime, DateTime dateTime_2) {
            start = dateTime;
            end = dateTime_2;
        }
        public class CollectTotals {
            public decimal cashTotal;
            public decimal creditTotal;
            public decimal ticketTotal;
            public decimal discountTotal;
            public decimal onlineTotal;
            public decimal totalAssigned;
            public decimal totalDebit;
            public decimal oldBalance;

            /// <summary>
            /// Discount is counted as a payment, so it lowers the balance just as cash does.
            /// </summary>
            public decimal getTotalPayment() {
                return cashTotal + creditTotal + ticketTotal + onlineTotal + discountTotal;

            }
            /// <summary>
            /// Math.Round on decimal rounds half to even at the cent level before decimal.Round to
            /// 2 places. For example, assigned 150.00 with cash 100 and credit 20.50 gives 29.50.
            /// </summary>
            public decimal getBalance() {
                return decimal.Round(Math.Round((totalAssigned - getTotalPayment()) * 100) / 100, 2, MidpointRounding.AwayFromZero); ;

            }
        }




    }
}

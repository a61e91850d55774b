/*
 * Flat property bag for one phone-order record, covering order header, payment and bill header
 * fields. It has no behaviour, and nothing in it checks or links values.
 */
using System;
using lordetra.Data;
using lordetra.Model;

namespace lordetra.Model.PhoneOrder
{
    public class OrderDetail
    {
        /// <summary>
        /// Unset int properties stay 0 and unset bool flags stay false.
        /// </summary>
        public int Id { get; set; }
        public string Address { get; set; }
        public string CustomerName { get; set; }
        public string OrderNo { get; set; }
        public string OrderOwnerName { get; set; }
        public string PaymentNote { get; set; }
        public string PhoneNumber { get; set; }
        public string Deliverer { get; set; }
        public bool Paid { get; set; }
        public int HeaderId { get; set; }
        /// <summary>
        /// DateTime properties are non-nullable and hold DateTime.MinValue until set.
        /// </summary>
        public DateTime CreationTime { get; set; }
        public string CreatedByUserName { get; set; }
        public string Directions { get; set; }
        public string CustomerNote { get; set; }
        /// <summary>
        /// This discount is a whole number, unlike the decimal discount amounts in TotalInfo.
        /// </summary>
        public int Discount { get; set; }
        /// <summary>
        /// Properties typed object can hold any value, DBNull included, and need a cast or
        /// conversion before arithmetic or comparison.
        /// </summary>
        public object TrackingNumber { get; set; }
        public DateTime AssignDate { get; set; }
        public string PaymentDetail { get; set; }
        public int DailyNumber { get; set; }
        public bool Aktarildi { get; set; }
        public bool IsSynced { get; set; }
        public bool IsUpdated { get; set; }
        public DateTime ScheduledDate { get; set; }
        public int PaketEntegrasyonId { get; set; }
        public object PvEntId { get; set; }
        public object PvPaid { get; set; }
        /// <summary>
        /// Numbered names such as Id1, HeaderId1, Deliverer1, Aktarildi2 and BillState1 are
        /// independent properties. Nothing ties them to their unnumbered namesakes, so each must be
        /// set on its own.
        /// </summary>
        public object Id1 { get; set; }
        public object TableNo { get; set; }
        public object CashPayment { get; set; }
        public object CreditPayment { get; set; }
        public object TicketPayment { get; set; }
        public object OnlinePayment { get; set; }
        public object Discount1 { get; set; }
        public object Debit { get; set; }
        public object CustomerName1 { get; set; }
        public object PaymentTime { get; set; }
        public object ReceivedByUserName { get; set; }
        public object HeaderId1 { get; set; }
        public object DiscountReason { get; set; }
        public object PersonName { get; set; }
        public object InvoiceNo { get; set; }
        public object IdentificationNo { get; set; }
        public object KrediKarti { get; set; }
        public object YemekKarti { get; set; }
        public object Deliverer1 { get; set; }
        public object FastSale { get; set; }
        public object OnlineOdeme { get; set; }
        public object Description { get; set; }
        public object Aktarildi1 { get; set; }
        public object IsSynced1 { get; set; }
        public object IsUpdated1 { get; set; }
        public object EFaturaTipi { get; set; }
        public object ETTN { get; set; }
        public object BelgeNotu { get; set; }
        public int Id2 { get; set; }
        public int BillState { get; set; }
        public int BillType { get; set; }
        public object SubBillNo { get; set; }
        public object PaymentId { get; set; }
        public string TableNumber { get; set; }
        public object Persons { get; set; }
        public string Fisno { get; set; }
        public object FormalBillId { get; set; }
        public object DailyBillNumber { get; set; }
        public object TableGroupId { get; set; }
        public bool Aktarildi2 { get; set; }
        public bool IsSynced2 { get; set; }
        public bool IsUpdated2 { get; set; }
        /// <summary>
        /// Shares its name with the Total column that getOrdersByDeliverers computes as bill lines
        /// minus the header discount.
        /// </summary>
        public decimal Total { get; set; }
        public object paymentId1 { get; set; }
        public int BillState1 { get; set; }
        public object PaymentTime1 { get; set; }
    }
}

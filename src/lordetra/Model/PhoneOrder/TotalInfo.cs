/*
 * Holds an order total, its discount, and the derived grand total and discount rate.
 */
namespace lordetra.Model.PhoneOrder {
    public class TotalInfo {

        public TotalInfo(decimal total, decimal discountAmount) {
            Total = total;
            Discount = discountAmount;
            // ChangeInTotal is still 0 at this point, so GrandTotal equals total minus discount.
            // Later setter calls do not recompute it.
            GrandTotal = Total - Discount + ChangeInTotal;
        }

        private decimal total;
        private decimal discount;
        private decimal grandTotal;
        private decimal changeInTotal;


        public decimal GrandTotal { get => grandTotal; set => grandTotal = value; }
        public decimal Discount { get => discount; set => discount = value; }
        public decimal Total { get => total; set => total = value; }
        /// <summary>
        /// Percent of Total: total 200 with discount 30 gives 15. It is 0 when either value is
        /// zero.
        /// </summary>
        public decimal DiscountRate { get => (discount == 0 || Total == 0) ? 0 : Discount / Total * 100; }
        public decimal ChangeInTotal { get => changeInTotal; set => changeInTotal = value; }
    }
}

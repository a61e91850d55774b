/*
 * Splits and checks Payment amounts. cut moves part of a payment into a new one for a single bill.
 * The check methods throw SefException when the amount paid plus discount misses a total by a cent
 * or more. savePayment and deletePayment guard the calls that store or remove a payment.
 */
using System;
using lordetra.Data;
using lordetra.Model;

namespace lordetra.Controller
{
    public class PaymentFactory
    {
        /// <summary>
        /// Draws up to total from p in a fixed order (cash, credit, ticket, debit, then discount).
        /// Each pass takes Math.Min(leftTotal, amount) from the first tender still above zero and
        /// recomputes leftTotal from p2's totals. Example: for a total of 100 with 60 cash, the
        /// first pass moves all 60 cash and the next pass takes what is still missing from credit.
        /// The loop also ends when no tender is left.
        /// </summary>
        internal static Payment cut(Payment p, decimal total)
        {
            Payment p2 = new Payment();
            p2.setCustomerName ( p.getCustomerName());
            p2.setClosedBillNumber(p.getClosedBillNumber()) ;
            p2.setTableNumber ( p.getTableNumber());

            decimal leftTotal = total;

            while (leftTotal > 0)
            {
                if (p.Cash > 0)
                {
                    decimal cut = Math.Min(leftTotal, p.Cash);

                    p2.Cash += (Math.Min(leftTotal, p.Cash));
                    p.Cash -= cut;
                }
                else if (p.Credit > 0)
                {
                    decimal cut = Math.Min(leftTotal, p.Credit);

                    p2.Credit += cut;
                    p.Credit -= cut;
                }
                else if (p.Ticket > 0)
                {
                    decimal cut = Math.Min(leftTotal, p.Ticket);

                    p2.Ticket += cut;
                    p.Ticket -= cut;
                }
                else if (p.Debit > 0)
                {
                    decimal cut = Math.Min(leftTotal, p.Debit);

                    p2.Debit += (Math.Min(leftTotal, p.Debit));
                    p.Debit -= cut;
                }
                else if (p.Discount  > 0)
                {
                    decimal cut = Math.Min(leftTotal, p.Discount);

                    p2.Discount += (Math.Min(leftTotal, p.Discount));
                    p.Discount -= cut;
                }
                else
                {
                    //DEBUG PREVENT INIFITE LOOP
                    break;
                }

                leftTotal = total - (p2.getTotal() + p2.getDiscountTotal());
            }
            // When p2 misses total by 0.01 or more, the moved amounts go back to p and null is
            // returned after a message, so callers must check for null.
            if (Math.Abs(total - (p2.getTotal() + p2.getDiscountTotal())) >= (decimal)0.01)
            {
                p.Cash += p2.Cash;
                p.Credit += p2.Credit;
                p.Ticket += p2.Ticket;
                p.Debit += p2.Debit;
                p.Discount += p2.Discount;
                MsgBox.Show(i18n.i18n.t("Cut fonksiyonu başarısız. Yetersiz ödeme") );
                return null;
            }

            return p2;
        }

        public static Payment createPayment(decimal cash )
        {
            Payment p = new Payment();
            p.Cash = cash;
            return p;
        }

        /// <summary>
        /// Throws when the amount paid plus discount differs from the bill total by 0.01 or more;
        /// smaller rounding differences pass.
        /// </summary>
        internal static void checkPaymentIsEnough(Payment p, lordetra.Model.HasOrderData bill)
        {
            if (Math.Abs((p.getTotal() + p.getDiscountTotal()) - bill.getTotal()) >= (decimal)0.01)
                throw new SefException("Eksik yada fazla ödeme. Ödeme : " + DataService.Format(p.getTotal()) + " Pusula :" + DataService.Format(bill.getTotal()));

        }

        internal static void checkPaymentAllIsEnough(Payment p, decimal total)
        {
            if (Math.Abs((p.getTotal() + p.getDiscountTotal()) - total) >= (decimal)0.01)
                throw new SefException("Eksik yada fazla ödeme. Ödeme : " + DataService.Format(p.getTotal()) + " Pusula :" + DataService.Format(total));

        }

        /// <summary>
        /// A nonzero debit requires a customer name. The closed bill number is set only when it is
        /// nonzero; otherwise the payment keeps whatever number it already had.
        /// </summary>
        public static void savePayment(int closedBillNumber,string tableNumber, Payment p, bool paketMi = false, bool authomaticPayment = false)
        {
            if (closedBillNumber != 0)
            {  
                if (p.Debit != 0)
                {
                    if (string.IsNullOrEmpty(p.getCustomerName()))
                        throw new SefException("CustomerName cannot be empty");
                }

                p.setTableNumber(tableNumber);
                p.setClosedBillNumber(closedBillNumber);
                p.saveAndClear(paketMi, authomaticPayment);
            }

            else
            {
                if (p.Debit != 0)
                {
                    if (string.IsNullOrEmpty(p.getCustomerName()))
                        throw new SefException("CustomerName cannot be empty");
                }
                p.setTableNumber(tableNumber);
                p.saveAndClear(paketMi, authomaticPayment);
            }
                

        }


        /// <summary>
        /// A zero bill number throws SefException instead of deleting.
        /// </summary>
        public static void deletePayment(int billNumber, Payment p)
        {
            if(billNumber !=0)
            {
                p.delPayment(billNumber);
            }
            else
                throw new SefException("HeaderId set edilmeden ödeme silinemez.");
        }

        
        
    }
}

/*
 * Records partial payments taken on a table before its bill closes, one row each, in a DataSet
 * loaded from DataService by table number on first use. The whole set is saved back after every
 * add and every clear. Payment reads the per-type totals and the rows when it closes the bill.
 */
using System;
using System.Data;
using lordetra.Model;
using dortarel.server.Json;

namespace lordetra.Data
{
    public class PrePayment
    {
        private DataSet m_data;
        private string m_tableNumber;
        /// <summary>
        /// Sets the table number before the first getData so a lazy load uses it. A card or online
        /// method name is stored only when its amount is positive, and Total sums every amount
        /// including the discount. Details are stored as JSON, and the whole set is saved.
        /// </summary>
        public void addPrePayment(decimal nakitOdeme, decimal krediOdeme, decimal yemekCekiOdeme, decimal onlineOdeme, decimal discount, string tableNumber, DataTable details,
            string paymentMethodKredi, string paymentMethodYemek, string paymentMethodOnline, bool pos = false)
        {
            m_tableNumber = tableNumber;
            DataRow row = getData().Tables[0].NewRow();

            if(krediOdeme > decimal.Zero){
                row["KrediKarti"] = paymentMethodKredi;
            }
            if (yemekCekiOdeme > decimal.Zero)
            {
                row["YemekKarti"] = paymentMethodYemek;
            }
            if (onlineOdeme > decimal.Zero)
            {
                row["Online"] = paymentMethodOnline;
            }

            row["PaymentTime"] = DateTime.Now;
            row["TableNumber"] = tableNumber;
            row["CashPayment"] = nakitOdeme;
            row["CreditPayment"] = krediOdeme;
            row["TicketPayment"] = yemekCekiOdeme;
            row["OnlinePayment"] = onlineOdeme;
            row["Discount"] = discount;
            row["Total"] = nakitOdeme + krediOdeme + yemekCekiOdeme + onlineOdeme + discount;
            row["UserName"] = LoginModel.getUserName();
            row["Pos"] = pos;
            if (details != null) row["Details"] = JsonTable.fromTable(details).toJson();
            getData().Tables[0].Rows.Add(row);
            DataService.get().savePrePayment(getData(), tableNumber);
        }

        /// <summary>
        /// Deletes the rows by index and then passes the set, rows deleted, to savePrePayment for
        /// the current table.
        /// </summary>
        public void clear()
        {
            for (int i = 0; i < getData().Tables[0].Rows.Count; i++)
            {
                getData().Tables[0].Rows[i].Delete();
            }
            DataService.get().savePrePayment(getData(), getTableNumber());
        }

        /// <summary>
        /// Loads once; after that, a changed table number does not reload the rows.
        /// </summary>
        public DataSet getData()
        {
            if (m_data == null)
            {
                m_data = DataService.get().getPrePaymentData(getTableNumber());
            }
            return m_data;
        }

        private string getTableNumber()
        {
            return m_tableNumber;
        }

        /// <summary>
        /// Rounds the summed Total to cents half-to-even, then to two decimals away from zero, as
        /// Order.calcTotal does.
        /// </summary>
        public decimal getTotal()
        {
            return Decimal.Round(Math.Round(new DataRowSummaryCalculator(getData(), "Total").getTotal() * 100) / 100, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Sums one column over all rows, counting unreadable values as 0.
        /// </summary>
        private decimal getTotalByType(string field)
        {
            DataTable dt = getData().Tables[0];
            decimal total;
            total = default(decimal);
            foreach (DataRow dr in dt.Rows)
            {
                total += DataService.getDecimal(dr[field], 0);
            }            
            return total;
        }

        public decimal getTotalCashPayment()
        {
            return getTotalByType("CashPayment");
        }

        public decimal getTotalCreditPayment()
        {
            return getTotalByType("CreditPayment");
        }

        public decimal getTotalTicketPayment()
        {
            return getTotalByType("TicketPayment");
        }

        public decimal getTotalOnlinePayment()
        {
            return getTotalByType("OnlinePayment");
        }

        public void setTableNumber(string tableNumber)
        {
            m_tableNumber = tableNumber;
        }

        internal decimal getTotalDiscounts()
        {
            return getTotalByType("Discount");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using lordetra.Data;

namespace lordetra.Model.Kuver
{
    /// <summary>
    /// Cover charge (kuver) of a table bill. A product of type "Kuver" is a fixed charge per
    /// person: its line on the bill always holds the header's Persons as quantity, priced at the
    /// named value kuverTutari when that is set, otherwise at the product price, and named
    /// kuverAciklamasi when that is set. A product of type "OransalKuver" is a percentage: its
    /// line is priced at rate % of the other lines; the rate is the one written on the line's
    /// comment, otherwise the product price.
    /// </summary>
    public class KuverManager
    {
        private const string RATE_PREFIX = "%";

        private static KuverManager instance;
        private static readonly object instanceLock = new object();

        private string predefinedUserName;

        public static KuverManager getInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new KuverManager();
                return instance;
            }
        }

        /// <summary>
        /// Fixed cover lines added by applyTo are written under this user, as the order lines are;
        /// null or empty means the logged-in user.
        /// </summary>
        public void setPredefinedUserName(string userName)
        {
            predefinedUserName = userName;
        }

        /// <summary>
        /// Products of type Kuver and OransalKuver, in Id order. The list is cached under the
        /// "products" key, so a product change that marks "products" dirty reloads it.
        /// </summary>
        public List<Product> getKuverProducts()
        {
            DataSet ds = DataService.get().getDataSet("select * from Product where ProductType=@par1 or ProductType=@par2 order by Id",
                "products_kuver", Product.FIXED_KUVER_PRODUCT_TYPE, Product.ORANSAL_KUVER_PRODUCT_TYPE);
            List<Product> list = new List<Product>();
            foreach (DataRow row in ds.Tables[0].Rows)
                list.Add(new Product(row));
            return list;
        }

        /// <summary>
        /// A line name is a cover when it ends with "KUVER" (the name the product list and the
        /// reservation cover use), equals the kuverAciklamasi named value, or is the name of a
        /// cover product.
        /// </summary>
        public bool isKuver(string productName)
        {
            return isKuver(productName, getKuverProducts(), DataService.get().getNamedValue("kuverAciklamasi"));
        }

        private static bool isKuver(string productName, List<Product> kuverProducts, string aciklama)
        {
            if (string.IsNullOrEmpty(productName))
                return false;
            if (productName.EndsWith("KUVER", StringComparison.OrdinalIgnoreCase))
                return true;
            if (!string.IsNullOrEmpty(aciklama) && productName == aciklama)
                return true;
            return kuverProducts.Any(p => productName == p.ProductName);
        }

        /// <summary>
        /// Total of the cover lines (Price × Quantity) on the bill.
        /// </summary>
        public decimal getKuverAmount(IBillModel bill)
        {
            DataSet data = bill.getData(false);
            if (data == null)
                return 0;
            List<Product> kuverProducts = getKuverProducts();
            string aciklama = DataService.get().getNamedValue("kuverAciklamasi");
            DataRow[] rows = data.Tables[0].Select().Where(r => isKuverRow(r, kuverProducts, aciklama)).ToArray();
            return new DataRowSummaryCalculator(rows, "Price").getMultiplicationTotalWith("Quantity");
        }

        /// <summary>
        /// Writes the chosen percentage on the line's comment ("%10"), where applyTo reads it.
        /// </summary>
        public void setCustomRateOnComment(DataRow row, decimal rate)
        {
            row["Comment"] = RATE_PREFIX + rate.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Brings the bill's cover lines up to date: the fixed cover first (added, re-counted to
        /// the header's Persons, or removed when no other line is left), then the percentage
        /// covers, whose base then includes the fixed cover. Returns true when a line changed, so
        /// the caller saves the bill. A closed bill is left as it is.
        /// </summary>
        public bool applyTo(BillModel bill)
        {
            if (bill.isClosed())
                return false;
            DataSet data = bill.getData(false);
            if (data == null || data.Tables.Count == 0)
                return false;

            List<Product> kuverProducts = getKuverProducts();
            if (kuverProducts.Count == 0)
                return false;

            bool changed = applyFixed(bill, data.Tables[0], kuverProducts);
            if (applyRates(data.Tables[0], kuverProducts))
                changed = true;
            return changed;
        }

        /// <summary>
        /// Prices every percentage cover line of the table at its rate of the other lines' total;
        /// also used for phone orders (ServiceCalc). Returns true when a price changed.
        /// </summary>
        internal bool applyRates(DataTable table)
        {
            return applyRates(table, getKuverProducts());
        }

        private bool applyRates(DataTable table, List<Product> kuverProducts)
        {
            List<Product> rateProducts = kuverProducts.Where(p => p.getProductType() == ProductTypes.OransalKuver).ToList();
            if (rateProducts.Count == 0)
                return false;

            DataRow[] live = table.Select();
            DataRow[] rateRows = live.Where(r => findProduct(r, rateProducts) != null).ToArray();
            if (rateRows.Length == 0)
                return false;

            DataRow[] baseRows = live.Except(rateRows).ToArray();
            decimal baseTotal = new DataRowSummaryCalculator(baseRows, "Price").getMultiplicationTotalWith("Quantity");

            bool changed = false;
            foreach (DataRow row in rateRows)
            {
                decimal rate = getCustomRate(row, findProduct(row, rateProducts).Price);
                decimal price = Math.Round(baseTotal / 100 * rate, 2, MidpointRounding.AwayFromZero);
                if (DataService.getDecimal(row["Price"]) != price)
                {
                    row["Price"] = price;
                    markUpdated(row);
                    changed = true;
                }
            }
            return changed;
        }

        private bool applyFixed(BillModel bill, DataTable table, List<Product> kuverProducts)
        {
            Product fixedKuver = kuverProducts.FirstOrDefault(p => p.getProductType() == ProductTypes.SabitFiyatliKuver);
            if (fixedKuver == null)
                return false;

            DataRow[] live = table.Select();
            DataRow[] kuverRows = live.Where(r => DataService.getInt(r["ProductId"], 0) == fixedKuver.Id).ToArray();
            string aciklama = DataService.get().getNamedValue("kuverAciklamasi");
            bool hasOtherLines = live.Any(r => !isKuverRow(r, kuverProducts, aciklama));

            // A bill with nothing but cover lines loses its fixed cover.
            if (!hasOtherLines)
            {
                foreach (DataRow row in kuverRows)
                    row.Delete();
                return kuverRows.Length > 0;
            }

            int persons = 0;
            if (bill.getHeaderId() != 0)
                persons = DataService.getInt(DataService.get().getSqlValue("select Persons from BillHeader where Id=@par1", bill.getHeaderId()), 0);
            // Without a person count there is nothing to charge per person.
            if (persons <= 0)
                return false;

            if (kuverRows.Length == 0)
            {
                Order order = new Order();
                order.setTableNo(bill.getTableNumber());
                order.setPredefinedUserName(predefinedUserName);
                order.setAddingQuantity(persons);
                DataRow newRow = order.add(0, 0, fixedKuver, -1, -1, new string[] { }, 0);

                decimal tutar = DataService.getDecimal(DataService.get().getNamedValue("kuverTutari"), 0);
                if (tutar > 0)
                {
                    newRow["Price"] = tutar;
                    newRow["OriginalPrice"] = tutar;
                }
                if (!string.IsNullOrEmpty(aciklama))
                    newRow["ProductName"] = aciklama;

                bill.addOrder(newRow);
                return true;
            }

            bool changed = false;
            if (DataService.getDecimal(kuverRows[0]["Quantity"]) != persons)
            {
                kuverRows[0]["Quantity"] = (decimal)persons;
                markUpdated(kuverRows[0]);
                changed = true;
            }
            // One fixed cover line per bill.
            for (int i = 1; i < kuverRows.Length; i++)
            {
                kuverRows[i].Delete();
                changed = true;
            }
            return changed;
        }

        private static bool isKuverRow(DataRow row, List<Product> kuverProducts, string aciklama)
        {
            return findProduct(row, kuverProducts) != null || isKuver(DataService.getString(row["ProductName"]), kuverProducts, aciklama);
        }

        private static Product findProduct(DataRow row, List<Product> products)
        {
            int productId = DataService.getInt(row["ProductId"], 0);
            return products.FirstOrDefault(p => p.Id == productId);
        }

        /// <summary>
        /// The rate written by setCustomRateOnComment, or defaultRate when the comment holds none.
        /// </summary>
        private static decimal getCustomRate(DataRow row, decimal defaultRate)
        {
            string comment = DataService.getString(row["Comment"]);
            decimal rate;
            if (comment != null && comment.StartsWith(RATE_PREFIX)
                && decimal.TryParse(comment.Substring(RATE_PREFIX.Length), NumberStyles.Number, CultureInfo.InvariantCulture, out rate))
                return rate;
            return defaultRate;
        }

        private static void markUpdated(DataRow row)
        {
            if (row.Table.Columns.Contains("IsUpdated"))
                row["IsUpdated"] = true;
        }
    }
}

/*
 * Builds and edits an in-memory order as a single DataTable named "Order" inside a DataSet, with
 * one row per product line added. Callers first set per-order context with the setters: price
 * context, table number, adding quantity and predefined user name. They then call an add overload,
 * which resolves the Product when given an id, prices it through getPrice and fills every column
 * with a value or a default. Options travel as one pipe-separated string that OptionsToString and
 * StringToOptions convert to and from arrays, and setNewOptions uses the same parsing to swap
 * option surcharges on an existing row. getTotal and calcTotal derive amounts from Price times
 * Quantity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using lordetra.Model;
using dortarel.Model;
using dortarel.server.Json;
using static dortarel.Model.ProductTemplatesModelPriceListHolder;

namespace lordetra.Data
{
    public class Order
    {
        /// <summary>
        /// Values written to the OrderState column by add, which chooses among them from the
        /// reservation id and the FeatureManager default state.
        /// </summary>
        public static int ORDER_STATE_RESERVATION = -2;
        public static int ORDER_STATE_PENDING = -1;
        public static int ORDER_STATE_NORMAL = 0;
        /// <summary>
        /// Every row added by add goes into Tables[0] of this set; setData and Clear replace the
        /// whole set, and the Data property and getData return this same instance.
        /// </summary>
        private DataSet m_data;
        public DataSet Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
        /// <summary>
        /// Copied into the TableNumber column of each new row by add; setData reloads it from the
        /// first row of an adopted set.
        /// </summary>
        private string m_tableNo;
        private string tableGroupId;
        private string extOrderNo;
        private int nPeople = 0;
        /// <summary>
        /// Stays null until setPriceContext is called; add, getPrice and setNewOptions pass it on
        /// to the template and option pricing.
        /// </summary>
        private ProductTemplatesModelPriceListHolder.PriceContext pcx = null;
        /// <summary>
        /// Used as the Quantity of every later add until setAddingQuantity changes it, so a value
        /// set for one line carries over to the following lines.
        /// </summary>
        public decimal addingQuantity  = Decimal.One;

        public Order()
        {
            m_data = createNewDataSet();
        }

        /// <summary>
        /// Creates the order table schema used by the constructor and Clear; the Id column
        /// auto-increments, so add never sets it.
        /// </summary>
        public static DataSet createNewDataSet()
        {
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(new DataTable("Order"));
            dataSet.Tables[0].Columns.Add("Id", typeof(int)).AutoIncrement = true;
            dataSet.Tables[0].Columns.Add("Date", typeof(DateTime));
            dataSet.Tables[0].Columns.Add("UserName", typeof(string));
            dataSet.Tables[0].Columns.Add("TableNumber", typeof(string));
            dataSet.Tables[0].Columns.Add("ProductName", typeof(string));
            dataSet.Tables[0].Columns.Add("ProductId", typeof(int));
            dataSet.Tables[0].Columns.Add("Choice1Id", typeof(int));
            dataSet.Tables[0].Columns.Add("Choice2Id", typeof(int));
            dataSet.Tables[0].Columns.Add("Options", typeof(string));
            dataSet.Tables[0].Columns.Add("Price", typeof(decimal));
            dataSet.Tables[0].Columns.Add("Quantity", typeof(decimal));
            dataSet.Tables[0].Columns.Add("Comment", typeof(string));
            dataSet.Tables[0].Columns.Add("HeaderId", typeof(int));
            dataSet.Tables[0].Columns.Add("OrderId", typeof(int));
            dataSet.Tables[0].Columns.Add("OriginalPrice", typeof(decimal));
            dataSet.Tables[0].Columns.Add("Printed", typeof(bool));
            dataSet.Tables[0].Columns.Add("OrderState", typeof(int));
            dataSet.Tables[0].Columns.Add("CampaignFree", typeof(bool));
            dataSet.Tables[0].Columns.Add("CampaignSold", typeof(bool));
            dataSet.Tables[0].Columns.Add("Canceling", typeof(bool));
            dataSet.Tables[0].Columns.Add("Aktarildi", typeof(bool));
            dataSet.Tables[0].Columns.Add("CampaignDetailId", typeof(int));
            dataSet.Tables[0].Columns.Add("isReady", typeof(int));
            dataSet.Tables[0].Columns.Add("isSee", typeof(bool));
            dataSet.Tables[0].Columns.Add("ReadyDate", typeof(DateTime));
            dataSet.Tables[0].Columns.Add("UserK", typeof(string));
            dataSet.Tables[0].Columns.Add("ExtOrderNo", typeof(string));
            dataSet.Tables[0].Columns.Add("IsSynced", typeof(bool));
            dataSet.Tables[0].Columns.Add("IsUpdated", typeof(bool));
            dataSet.Tables[0].Columns.Add("VatRate", typeof(decimal));
            dataSet.Tables[0].Columns.Add("Zayi", typeof(bool));
            dataSet.Tables[0].Columns.Add("Ikram", typeof(bool));
            dataSet.Tables[0].Columns.Add("MenuName", typeof(string));
            dataSet.Tables[0].Columns.Add("MenuSiraNo", typeof(int));
            dataSet.Tables[0].Columns.Add("AktarimDurumu", typeof(int));
            return dataSet;
        }

        /// <summary>
        /// Public entry for a Product already loaded; forwards with no custom product info.
        /// </summary>
        public DataRow add(int menuId, int menuSiraNo, Product u, int choice1Id, int choice2Id, string[] options, int reservationId, String tag = "", string comment = "", bool zayi = false, bool ikram = false)
        {
            return add(menuId, menuSiraNo, u, choice1Id, choice2Id, options, null, reservationId, tag, comment, zayi, ikram);
        }

        /// <summary>
        /// Core add: builds a complete row, appends it to Tables[0] and returns it so the caller
        /// can adjust it further through setQuantity or setPrice.
        /// </summary>
        internal DataRow add(int menuId, int menuSiraNo, Product u, int choice1Id, int choice2Id, string[] options, CustomProductInfo customProductInfo, int reservationId, String tag = "", string comment = "", bool zayi=false, bool ikram = false)
        {
            DataRow newRow = m_data.Tables[0].NewRow();
            newRow["Date"] = DateTime.Now;

            // A predefined user name takes precedence; otherwise the logged-in name is used,
            // falling back to "Admin" when that name is empty or its lookup throws.
            if (!String.IsNullOrEmpty(predefinedUserName))
            {
                newRow["UserName"] = predefinedUserName;
            }
            else
            {
                try
                {
                    if (!String.IsNullOrEmpty(LoginModel.getUserName()))
                        newRow["UserName"] = LoginModel.getUserName();
                    else
                        newRow["UserName"] = "Admin";
                }
                catch
                {
                    newRow["UserName"] = "Admin";
                }
            }
            // The tag, empty by default, is prefixed to the encoded product name.
            newRow["ProductName"] = tag + u.encodeProductName(choice1Id, choice2Id, customProductInfo);
            newRow["ProductId"] = u.Id;
            newRow["Choice1Id"] = choice1Id;
            newRow["Choice2Id"] = choice2Id;
            newRow["Options"] = OptionsToString(options);
            // Priced with whatever price context was set beforehand and with the menu id, so menu
            // lines use the menu price as their base.
            newRow["Price"] = getPrice(pcx, u, choice1Id, choice2Id, options, customProductInfo, menuId);
            newRow["Quantity"] = addingQuantity;
            // OriginalPrice keeps the computed price, so a later setPrice or setPriceFastFood
            // changes only Price.
            newRow["OriginalPrice"] = newRow["Price"];
            // A reservation state is used only with a positive reservation id. For example,
            // reservationId 5 with a default of -2 gives -2, while reservationId 0 with a default
            // of -2 falls through to NORMAL. A negative reservationId always ends in NORMAL.
            if (reservationId > 0 && FeatureManager.getInstance().getDefaultOrderState() == ORDER_STATE_RESERVATION)
                newRow["OrderState"] = ORDER_STATE_RESERVATION;
            else if (reservationId > 0 && FeatureManager.getInstance().getDefaultOrderState() == ORDER_STATE_PENDING)
                newRow["OrderState"] = ORDER_STATE_PENDING;
            else if (reservationId == 0 && FeatureManager.getInstance().getDefaultOrderState() == ORDER_STATE_PENDING)
                newRow["OrderState"] = ORDER_STATE_PENDING;
            else
                newRow["OrderState"] = ORDER_STATE_NORMAL;
            newRow["TableNumber"] = getTableNo();
            newRow["CampaignFree"] = false;
            newRow["CampaignSold"] = false;
            newRow["Canceling"] = false;
            newRow["Aktarildi"] = false;
            newRow["CampaignDetailId"] = 0;
            newRow["isReady"] = 0;
            newRow["isSee"] = 0;
            newRow["ExtOrderNo"] = "";
            newRow["IsSynced"] = false;
            newRow["IsUpdated"] = false;
            newRow["VatRate"] = u.VatRate;
            // ReadyDate starts as the creation time rather than staying empty.
            newRow["ReadyDate"] = DateTime.Now;
            newRow["Comment"] = comment;
            newRow["Zayi"] = zayi;
            newRow["Ikram"] = ikram;
            // A menu id of 0 marks a line outside any menu; otherwise the menu name is looked up
            // for display.
            if (menuId == 0)
                newRow["MenuName"] = "";
            else
                newRow["MenuName"] = DataService.get().getMenuName(menuId);
            newRow["MenuSiraNo"] = menuSiraNo;

            newRow["AktarimDurumu"] = 0;

            m_data.Tables[0].Rows.Add(newRow);
            return newRow;
        }

        /// <summary>
        /// Must be called before add or setNewOptions for the context to affect their prices.
        /// </summary>
        internal void setPriceContext(ProductTemplatesModelPriceListHolder.PriceContext priceContext)
        {
            pcx = priceContext;
        }

        public DataSet getData()
        {
            return m_data;
        }


        /// <summary>
        /// Sums the template price of the base product, then the first choice, then the second
        /// choice, then every option, and finally lets a nonzero custom price replace the whole
        /// sum. If the template pricing returns the base prices unchanged, a base of 50, a choice
        /// of 10, a second choice of 5 and options of 6 give 71, and a custom price of 40 turns
        /// that into 40. Only the base call receives the menu id.
        /// </summary>
        public static decimal getPrice(ProductTemplatesModelPriceListHolder.PriceContext ctx, Product u, int choice1Id, int choice2Id, string[] options, CustomProductInfo ci, int menuId = 0)
        {
            decimal price = new decimal(0.0);

            decimal baseSecimPrice;
            baseSecimPrice = default(decimal);

            if (menuId > 0)
            {
                // Reloads the product by id to get the name under which the menu product price is
                // looked up.
                Product pMenu = DataService.get().getProductById(u.Id);


                decimal menuProductPrice = DataService.get().getMenuProductPrice(menuId, pMenu.ProductName);

                price = ProductTemplatesModel.getPrice(ctx, u.Id, 0, 0, 0, menuProductPrice, menuId);
                // A choice id of -1 means no choice, so id 0 counts as a selection; the second
                // choice is priced only when a first choice is present, because it is found
                // through the first.
                if (choice1Id > -1)
                {
                    baseSecimPrice = u.getChoice1ById(choice1Id).Price;
                    price += ProductTemplatesModel.getPrice(ctx, u.Id, choice1Id, 0, 0, baseSecimPrice, 0);
                    if (choice2Id > -1)
                    {
                        baseSecimPrice = u.getChoice1ById(choice1Id).getChoice2ById(u, choice2Id).Price;
                        price += ProductTemplatesModel.getPrice(ctx, u.Id, choice1Id, choice2Id, 0, baseSecimPrice, 0);
                    }
                }
            }
            else
            {
                price = ProductTemplatesModel.getPrice(ctx, u.Id, 0, 0, 0, u.Price, 0);
                if (choice1Id > -1)
                {
                    baseSecimPrice = u.getChoice1ById(choice1Id).Price;
                    price += ProductTemplatesModel.getPrice(ctx, u.Id, choice1Id, 0, 0, baseSecimPrice, 0);
                    if (choice2Id > -1)
                    {
                        baseSecimPrice = u.getChoice1ById(choice1Id).getChoice2ById(u, choice2Id).Price;
                        price += ProductTemplatesModel.getPrice(ctx, u.Id, choice1Id, choice2Id, 0, baseSecimPrice, 0);
                    }
                }
            }
            

            // Each option string is split into a name and a quantity, and its amount is priced
            // against the product's option list; options must be a non-null array, since foreach
            // over null throws.
            foreach (string opt in options)
            {
                string optionName = OptionParser.GetSecenekAdi(opt);
                int optionQuantity = OptionParser.GetSecenekMiktar(opt);
                price += OptionParser.getSecenekTutari(ctx, optionName, optionQuantity, u.getOptions());
            }

            // A custom price of zero leaves the computed price in place.
            if (ci != null)
            {
             if (ci.m_customProductPrice != decimal.Zero)
                {
                    price = ci.m_customProductPrice;
                }
            }
            return price;
        }

        /// <summary>
        /// Splits on '|', trims each piece and drops blanks, so "a | b ||" gives ["a", "b"]; null
        /// or empty input gives an empty array.
        /// </summary>
        public static string[] StringToOptions(string options)
        {
            if (string.IsNullOrEmpty(options))
            {
                options = "";
            }
            String[] arr = options.Split(new char[]{'|'});
            List<string> ret = new List<string>();
            foreach (String s in arr)
            {
                if (!string.IsNullOrEmpty(s.Trim()))
                {
                    ret.Add(s.Trim());
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Builds "| a| b| " and then trims pipes and spaces from both ends, giving "a| b", which
        /// StringToOptions reads back as ["a", "b"]. An empty array gives "".
        /// </summary>
        public static string OptionsToString(string[] secenekler)
        {
            String ret = "| ";
            foreach (String s in secenekler)
                ret += s + "| ";
            return ret.Trim(new char[] { '|', ' ' });
        }

        public void setTableNo(String tableNo)
        {
            m_tableNo = tableNo;
        }

        public void setTableGroupId(String tableGroupNo)
        {
            this.tableGroupId = tableGroupNo;
        }

        public void setExtOrderNo(String extraOrderNo)
        {
            this.extOrderNo = extraOrderNo;
        }

        /// <summary>
        /// Adopts the set as-is and takes the table number from its first row; an empty set leaves
        /// the previous table number in place.
        /// </summary>
        public void setData(DataSet ds)
        {
            m_data = ds;
            if (m_data.Tables[0].Rows.Count > 0)
            {
                setTableNo(m_data.Tables[0].Rows[0]["TableNumber"].ToString());
            }
        }

        /// <summary>
        /// Replaces only the row data; the table number, price context, people count and adding
        /// quantity keep their values.
        /// </summary>
        internal void Clear()
        {
            m_data = createNewDataSet();
        }

        /// <summary>
        /// Loads the product by id and reuses the Product overload, keeping all optional flags.
        /// </summary>
        public DataRow add(int menuId, int menuSiraNo, int urunId, int secim1Id, int secim2Id, string[] secenekler, int reservationId, String tag = "", string comment = "", bool zayi = false, bool ikram = false)
        {
            Product p = DataService.get().getProductById(urunId);
            return add(menuId, menuSiraNo, p, secim1Id, secim2Id, secenekler, reservationId, tag, comment, zayi, ikram);
        }

        /// <summary>
        /// Variant for custom product info that always uses an empty tag and comment and leaves
        /// both flags off.
        /// </summary>
        internal DataRow add(int menuId, int menuSiraNo, int productId, int choice1Id, int choice2Id, string[] options, CustomProductInfo customProductInfo, int reservationId)
        {
            Product p = DataService.get().getProductById(productId);
            return add(menuId, menuSiraNo, p, choice1Id, choice2Id, options, customProductInfo, reservationId, "", "", false, false);
        }

        /// <summary>
        /// Sums Price multiplied by Quantity over the order rows.
        /// </summary>
        internal decimal getTotal()
        {
            return new DataRowSummaryCalculator(m_data, "Price").getMultiplicationTotalWith("Quantity");
        }

        /// <summary>
        /// Reads both values as text with 0 as the fallback, multiplies them, and rounds cents with
        /// Math.Round, which uses round-half-to-even for decimal. For example, quantity 3 at price
        /// 3.335 gives 10.005, then 1000.5, then 1000, so the result is 10.00. The last rounding
        /// keeps two decimals away from zero.
        /// </summary>
        internal static decimal calcTotal(DataRow row)
        {
            string qty = row["Quantity"].ToString();
            string price = row["Price"].ToString();
            return Decimal.Round(Math.Round(DataService.decimal_TryParse(qty, 0) * DataService.decimal_TryParse(price, 0) * 100) / 100, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Quantities are stored to four decimals, so 1.23456 becomes 1.2346.
        /// </summary>
        public void setQuantity(decimal qty, DataRow dataRow)
        {
            dataRow["Quantity"] = Math.Round(qty, 4);
        }

        /// <summary>
        /// The index counts positions in Rows, the same positions remove uses.
        /// </summary>
        public void setQuantity(decimal qty, int rowIndex)
        {
            DataRow row = getData().Tables[0].Rows[rowIndex];
            setQuantity(qty, row);
        }

        public int getCount()
        {
            return getData().Tables[0].Rows.Count;
        }

        /// <summary>
        /// DataRow.Delete removes a row still in the Added state from Rows at once, shifting later
        /// indexes, but only marks a loaded row as Deleted, which leaves it counted by getCount.
        /// </summary>
        public void remove(int p)
        {
            DataRow selectedRow = getData().Tables[0].Rows[p];
            selectedRow.Delete();
        }

        public String getTableNo()
        {
            return m_tableNo;
        }

        public String getTableGroupNo()
        {
            return tableGroupId;
        }

        public String getExtOrderNo()
        {
            return extOrderNo;
        }

        /// <summary>
        /// Reads the name from the first row only, and returns null for an empty order.
        /// </summary>
        public String getUserName()
        {
            if (getData().Tables[0].Rows.Count == 0)
            {
                return null;
            }
            return getData().Tables[0].Rows[0]["UserName"].ToString();
        }

        internal void setAddingQuantity(decimal p)
        {
            addingQuantity = p;
        }

        /// <summary>
        /// When set, add stamps this name on every new row instead of the logged-in user, until it
        /// is set again.
        /// </summary>
        string  predefinedUserName = null;
        internal void setPredefinedUserName(string p)
        {
            predefinedUserName = p;
        }

        /// <summary>
        /// Changes Price only; OriginalPrice keeps the value add computed.
        /// </summary>
        public void setPrice(decimal price, DataRow newRow)
        {
            newRow["Price"] = price;
        }


        /// <summary>
        /// Bu fonksiyon fastfood formunda fiyat degistirildiginde kullanilirillir. (OrderScreenForm)
        /// </summary>
        /// <param name="price">fiyat</param>
        /// <param name="rowIndex">fiyatı degistirilecek satir</param>
        public void setPriceFastFood(decimal price, int rowIndex)
        {
            DataRow newRow = getData().Tables[0].Rows[rowIndex];
            newRow["Price"] = price;
        }

        /// <summary>
        /// Replaces a row's options and moves its price by the difference in option surcharges,
        /// both priced with the current price context. For example, a row priced 60 whose old
        /// options cost 8 and whose new options cost 5 becomes 57. Other parts of the price, such
        /// as a manually set price, stay in the result.
        /// </summary>
        internal void setNewOptions(List<string> list, DataRow editingRow)
        {
            Product p = DataService.get().getProductById(DataService.getInt(editingRow["ProductId"], 0));
            String[] optionsInt = Order.StringToOptions(DataService.getString(editingRow["Options"]));

            decimal secimFiyati;
            secimFiyati = default(decimal);

            decimal secimFiyati2;
            decimal key;
            foreach (String opt in optionsInt)
            {
                String secimAdi = OptionParser.GetSecenekAdi(opt);
                int secimMiktar = OptionParser.GetSecenekMiktar(opt);
                secimFiyati += OptionParser.getSecenekTutari(pcx, secimAdi, secimMiktar, p.getOptions());
            }

            secimFiyati2 = default(decimal);
            foreach (String opt in list)
            {
                String secimAdi = OptionParser.GetSecenekAdi(opt);
                int secimMiktar = OptionParser.GetSecenekMiktar(opt);
                secimFiyati2 += OptionParser.getSecenekTutari(pcx, secimAdi, secimMiktar, p.getOptions());
            }

            // A price that cannot be read counts as 0 before the difference is applied.
            key = DataService.getDecimal(editingRow["Price"], 0);
            editingRow["Price"] = key - secimFiyati + secimFiyati2;
            editingRow["Options"] = OptionsToString(list.ToArray());
        }

        public int getPeople()
        {
            return nPeople;
        }

        public void setPeople(int nPeople)
        {
            this.nPeople = nPeople;
        }
    }
}

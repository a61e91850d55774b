/*
 * Builds display labels for order rows. The label is the product name, prefixed with "MenuName-"
 * when the row has a menu name and with "qty X " unless the formatted quantity is exactly "1". The
 * styled variant first shortens the dotted product name using the list style read from settings
 * once, when the class is first used. Later changes to that setting are therefore not seen by this
 * class for the rest of the process.
 */
using System;
using System.Data;

namespace lordetra.Data
{
    public class ProductNameFormatter
    {
        public static string formatProductNameWithQty(System.Data.DataRow row)
        {
            decimal qty = DataService.getDecimal(row["Quantity"], 0);
            string prname = row["ProductName"].ToString();
            if (!String.IsNullOrEmpty(row["MenuName"].ToString()))
                prname = row["MenuName"].ToString() + "-" + prname;

            return formatProductNameWithQty(prname, DataService.FormatQty(qty));
        }

        /// <summary>
        /// Example: quantity text "2" with "Lunch-Pizza" gives "2 X Lunch-Pizza". Quantity "1"
        /// returns the name alone, and an empty quantity text is shown as "0".
        /// </summary>
        private static String formatProductNameWithQty(String productName, String qty)
        {
            if (string.Equals("1",qty))
                return productName;
            else
            {
                if (String.IsNullOrEmpty(qty))
                    qty = "0";
                return qty + " X " + productName; 
            }
        }

        private static string formatProductNameWithQty(System.Data.DataRow row, int produtNameListStyle)
        {
            decimal qty = DataService.getDecimal(row["Quantity"], 0);

            string pname = formatProductName(DataService.getString(row["ProductName"]), produtNameListStyle);
            if (!String.IsNullOrEmpty(row["MenuName"].ToString()))
                pname = row["MenuName"].ToString() + "-" + pname;

            return formatProductNameWithQty(pname, DataService.FormatQty(qty));
        }

        /// <summary>
        /// Style 0 keeps the full dotted name, 1 keeps its last part and 2 its first part; any
        /// other value keeps the full name. The menu prefix is added after this, so it is never cut
        /// off.
        /// </summary>
        private static string formatProductName(string p, int produtNameListStyle)
        {
            if (produtNameListStyle == 0)
                return p;
            else if (produtNameListStyle == 1)
                return Product.getLastPart(p);
            else if (produtNameListStyle == 2)
                return Product.getFirstPart(p);

            return p;
        }

        


        static int productListStyle = lordetra.Model.SettingsModel.getProductNameListStyle();
        public static string formatProductNameWithQtyWithStyle(DataRow row)
        {
            return formatProductNameWithQty(row, productListStyle);
        }
    }
}

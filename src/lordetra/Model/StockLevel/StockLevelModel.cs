/*
 * Read-side access to stock levels through one shared instance. The stock-level DataSet is loaded
 * on first use and reused until refresh clears it. getStockLevelInfo finds the first row for a
 * product name and copies its Inventory and CriticalLevel into a new StockLevelInfo.
 */
using System.Data;
using lordetra.Data;

namespace lordetra.Model.StockLevel
{
    public class StockLevelModel
    {
        private static StockLevelModel instance;

        DataSet data;

        private DataSet getData()
        {
            if (data == null)
            {
                data = DataService.get().getStockLevels();
            }
            return data;
        }

        public static StockLevelModel getInstance()
        {
            if (instance == null)
            {
                instance = new StockLevelModel();
            }
            return instance;
        }

        private DataRow getRowByProductName(string productName)
        {
            DataSet dataSet = getData();
            // The product name is quoted through DataService.qs before it goes into the Select
            // filter.
            DataRow[] rows = dataSet.Tables[0].Select("ProductName=" + DataService.qs( productName));

            if (rows.Length == 0)
            {
                return null;
            }
            else
            {
                return rows[0];
            }
        }

        /// <summary>
        /// Returns null when the product has no row. Changes made to the returned object do not
        /// touch the cached DataSet.
        /// </summary>
        public StockLevelInfo getStockLevelInfo(string p)
        {
            DataRow row = getRowByProductName(p);
            if (row == null)
                return null;
            StockLevelInfo stockLevelInfo = new StockLevelInfo(p, DataService.getDecimal(row["Inventory"]), DataService.getDecimal(row["CriticalLevel"]));

            return stockLevelInfo;
        }

        public void refresh()
        {
            data = null;
        }

    }
}

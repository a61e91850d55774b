/*
 * Applies order quantities to stock levels. Each row's Quantity is multiplied by a factor and
 * passed, by ProductName, to that product's StockLevelInfo consume. Products without stock info
 * are skipped silently. setStokLevelInfo hands a StockLevelInfo to DataService for storage.
 */
using System.Data;
using lordetra.Data;
using lordetra.Printing;

namespace lordetra.Model.StockLevel {
    public class StockLevelServerModel {
        private static StockLevelServerModel instance;

        /// <summary>
        /// factor scales every row, so quantity 1.5 with factor 2 consumes 3. The printable-order
        /// overload uses 1.
        /// </summary>
        public void consume(DataTable dataTable, decimal factor)
        {
            var productName = "";
            decimal qty;
            foreach (DataRow row in dataTable.Rows)
            {
                productName = row["ProductName"].ToString();
                qty = DataService.getDecimal(row["Quantity"]);
                consume(productName, qty * factor);
            }
        }

        private void consume(string productName, decimal qty) {
            StockLevelInfo stockLevelInfo = getStockLevelInfo(productName);
            if (stockLevelInfo == null)
                return;

            stockLevelInfo.consume(qty);
        }

        public void consume(IPrintableOrder orderModel) { 
            consume(orderModel.getOrderData(), 1M);
        }

        public static StockLevelServerModel getInstance() {
            if (instance == null)
                instance = new StockLevelServerModel();
            return instance;
        }

        public StockLevelInfo getStockLevelInfo(string p) {
            return null;
        }

        public void setStokLevelInfo(StockLevelInfo stokLevelInfo) {
               DataService.get().setStockLevelInfo(stokLevelInfo);
        }
    }
}

/*
 * Describes one product's stock: inventory, critical threshold, and a leveling flag that starts
 * true. consume lowers inventory by a quantity, and hasReachedCriticalLevel compares inventory
 * with the threshold. No bounds are enforced, so inventory can go below zero and the flag is only
 * stored.
 */
using System;

namespace lordetra.Model.StockLevel {

    public class StockLevelInfo {
        private decimal criticalLevel;
        private decimal inventory;
        private string productName;
        private Boolean stockLevelingEnabled;

        public StockLevelInfo(string poductName, decimal inventory, decimal criticalLevel) {
            productName = poductName;
            this.inventory = inventory;
            this.criticalLevel = criticalLevel;
            this.stockLevelingEnabled = true;
        }

        internal void consume(decimal qty) {
            // A negative qty raises the inventory instead.
            setInventory(getInventory() - qty);
        }

        public decimal getCriticalLevel() {
            return criticalLevel;
        }

        public decimal getInventory() {
            return inventory;
        }

        public string getProductName() {
            return productName;
        }

        public Boolean hasReachedCriticalLevel() {
            // The check is inclusive: inventory 5 with critical level 5 already counts as reached.
            return inventory <= this.criticalLevel;
        }

        public void setCriticalLevel(decimal p) {
            this.criticalLevel = p;
        }

        public void setInventory(decimal p) {
            inventory = p;
        }

        public void setProductName(string p) {
            productName = p;
        }

        public void setStockLevelingEnabled(Boolean p) {
            stockLevelingEnabled = p;
        }

        internal Boolean isStokLevelingEnabled() {
            return stockLevelingEnabled;
        }
    }
}

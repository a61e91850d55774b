/*
 * Central access point for material stock and movements, with every query and save scoped to the
 * branch and department from BranchManager. getInstance lazily creates one shared instance that
 * callers reuse. transaction stamps a Losses or Procurements set with type, date, branch and
 * department before DataService saves it, and getSavedTransaction reads such a set back.
 * getDetails turns the stored movement history of one material into separate in and out quantity
 * columns.
 */
using System;
using System.Linq;
using System.Data;
using lordetra.Data;

namespace lordetra.Production
{
    public class MaterialModel
    {
        public enum MaterialTransactionTypes { Production, Procurement, Losses };

        private static MaterialModel instance;

        private DataRow[] findMaterialRows(string p)
        {
            DataRow[] rows = this.getInventory(DateTime.MaxValue).Tables[0].Select("MaterialName = " + DataService.qs( p));
            return rows;
        }

        public DataSet getInventory(DateTime date)
        {
            return DataService.get().getMaterialList(date, dortarel.BranchManager.getSingleBranch(), dortarel.BranchManager.getSingleDeparment());
        }

        protected MaterialModel() {}

        public static MaterialModel getInstance()
        {
            if (instance == null)
                instance = new MaterialModel();
            return instance;
        }

        private Material getMaterial(string p)
        {
            DataRow[] materialRows = findMaterialRows(p);
            if( materialRows.Length > 0 )
                return new Material( materialRows[0]["MaterialName"].ToString() );
            return null;
        }

        public void transaction(DataSet ds, MaterialTransactionTypes type, DateTime date)
        {
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Deleted rows are skipped because reading or writing their fields throws; they
                // are still passed to saveMaterialTransaction with the rest of the set.
                if (row.RowState == DataRowState.Deleted) continue;

                // The enum is stored as its integer: Production 0, Procurement 1, Losses 2.
                row["TransactionType"] = Convert.ToInt32(type);
                row["Date"] = date;
                row["Branch"] = dortarel.BranchManager.getSingleBranch();
                row["Department"] = dortarel.BranchManager.getSingleDeparment();
            }
            DataService.get().saveMaterialTransaction(ds);
        }

        public DataSet getSavedTransaction(DateTime baseDate, MaterialTransactionTypes materialTransactionTypes)
        {
            return DataService.get().getMaterialTransaction(baseDate, Convert.ToInt32(materialTransactionTypes), dortarel.BranchManager.getSingleBranch(), dortarel.BranchManager.getSingleDeparment() );
        }

        public DataSet getMaterialList()
        {
            // Takes the inventory at a date one year past now.
            return getInventory(DateTime.Now.AddYears(1));
        }


        public DataSet getDetails(string materialName)
        {
            DataSet ds = DataService.get().getMaterialTransactionDetail(materialName, dortarel.BranchManager.getSingleBranch(), dortarel.BranchManager.getSingleDeparment());
            ds.Tables[0].Columns.Add(new DataColumn("QuantityIn", typeof(decimal)));
            ds.Tables[0].Columns.Add(new DataColumn("QuantityOut", typeof(decimal)));
            ds.Tables[0].Columns.Add(new DataColumn("TransactionTypeString", typeof(string)));

            // transactionTypestrings is indexed directly by the stored type integer, so its order
            // must follow the enum's declaration order.
            int losses = Convert.ToInt32(MaterialTransactionTypes.Losses);
            int procurement = Convert.ToInt32( MaterialTransactionTypes.Procurement );
            int production = Convert.ToInt32(MaterialTransactionTypes.Production);
            string[] transactionTypestrings = new string[]{"Üretim","Alım", "Kayıp"};

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                row["QuantityIn"] = 0;
                row["QuantityOut"] = 0;
                int transactionType = DataService.getInt(row["TransactionType"],0);
                decimal qty = DataService.getDecimal( row["Quantity"].ToString(), 0);
                row["TransactionTypeString"] = transactionTypestrings[transactionType];

                // Each row ends with one non-zero side: a Losses row (type 2) with Quantity 5 gets
                // QuantityIn 0 and QuantityOut 5, while a Procurement row (type 1) with 5 gets
                // QuantityIn 5; Production also counts as outgoing.
                if (losses == transactionType)
                    row["QuantityOut"] = qty;
                if (production == transactionType)
                    row["QuantityOut"] = qty;
                if (procurement == transactionType)
                    row["QuantityIn"] = qty;
            }
            return ds;
        }

        public decimal getInventory(string p, DateTime date)
        {
            DataSet inv = this.getInventory(date);

            // Returns 0 when the material has no inventory row; if several rows match, only the
            // first one's Inventory value is used.
            DataRow[] rows = inv.Tables[0].Select("MaterialName=" + DataService.qs(p));
            if (rows.Length == 0)
                return 0;
            return DataService.getDecimal(rows[0]["Inventory"]);
        }

        
    }
}

/*
 * Records material losses as rows of a MaterialTransaction table and saves them through
 * MaterialModel as Losses-type transactions for a date; the DateTime constructor loads the losses
 * already saved for that date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using lordetra.Data;

namespace lordetra.Production
{
    public class Losses : MaterialTransaction
    {
        public void add(string matName, decimal qty)
        {
            DataRow row = Tables[0].NewRow();
            row["Date"] = DateTime.Now;
            row["MaterialName"] = matName;
            row["Quantity"] = qty;
            Tables[0].Rows.Add(row);
        }

        public Losses() {}

        public Losses(DataSet ds)
        {
            // The first table is removed from ds before being added here, since a DataTable can
            // belong to one DataSet only; null or table-less input keeps the empty default table.
            if (ds != null)
                if (ds.Tables.Count > 0)
                {
                    DataTable table = ds.Tables[0];
                    ds.Tables.Remove(table);
                    Tables.Clear();
                    Tables.Add(table);
                }
        }

        public Losses(DateTime date) : this( MaterialModel.getInstance().getSavedTransaction(date, MaterialModel.MaterialTransactionTypes.Losses)) {}

        public void save(DateTime date)
        {
            MaterialModel.getInstance().transaction(this, MaterialModel.MaterialTransactionTypes.Losses, date );
        }
        
    }
}

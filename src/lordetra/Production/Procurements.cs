/*
 * Mirrors Losses for purchases: add appends a material row, save stamps the set as Procurement
 * transactions for the given date through MaterialModel, and the DateTime constructor loads the
 * procurements already saved for that date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using lordetra.Data;

namespace lordetra.Production
{
    public class Procurements : MaterialTransaction
    {
        public Procurements(DateTime date) : this( MaterialModel.getInstance().getSavedTransaction(date, MaterialModel.MaterialTransactionTypes.Procurement))
        {
        }

        public Procurements(){}

        public Procurements(DataSet ds)
        {
            if( ds != null )
                if (ds.Tables.Count > 0)
            {
                // Moves rather than copies the first table, so the passed DataSet loses it; null
                // or table-less input leaves the empty default table.
                DataTable table = ds.Tables[0];
                ds.Tables.Remove(table);
                Tables.Clear();
                Tables.Add(table);
            }
        }

        public void add(string matName, decimal qty)
        {
            DataRow row = Tables[0].NewRow();
            row["Date"] = DateTime.Now;
            row["MaterialName"] = matName;
            row["Quantity"] = qty;
            Tables[0].Rows.Add(row);
        }

        public void save(DateTime date)
        {
            MaterialModel.getInstance().transaction(this, MaterialModel.MaterialTransactionTypes.Procurement, date );
        }

    }
}

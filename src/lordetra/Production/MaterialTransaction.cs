/*
 * Sets up the single "list" table shared by Losses and Procurements; MaterialModel.transaction
 * fills TransactionType, Date, Branch and Department on save, and MaterialName, given no type, is
 * a string column.
 */
using System;
using System.Data;

namespace lordetra.Production
{
    public class MaterialTransaction : DataSet
    {
        public MaterialTransaction()
        {
            Tables.Add(new DataTable("list"));
            Tables[0].Columns.Add(new DataColumn("MaterialName"));
            Tables[0].Columns.Add("Quantity", typeof(decimal));
            Tables[0].Columns.Add("Date", typeof(DateTime));
            Tables[0].Columns.Add("TransactionType", typeof(int));
            Tables[0].Columns.Add("Description", typeof(string));
            Tables[0].Columns.Add("Branch", typeof(string));
            Tables[0].Columns.Add("Department", typeof(string));

        }



    }
}

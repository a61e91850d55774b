/*
 * Replaces a DataSet's first table with a copy sorted by the given field list.
 */
using System.Data;

namespace lordetra.Model
{
    public class DataSetOrderBy
    {
        public static void Sort(DataSet ds, string sortFieldList)  //Sort DataSet
        {
            if (ds!=null)
            { 
                if (ds.Tables.Count == 0)
                    return;

                ds.Tables[0].DefaultView.Sort = sortFieldList;
                DataTable dt = ds.Tables[0].DefaultView.ToTable();
                // The sorted copy is added last, so it is at index 0 again only when the DataSet
                // held a single table.
                ds.Tables.Remove(ds.Tables[0]);
                ds.Tables.Add(dt);
            }
            else
            {
            }
        }
    }
}

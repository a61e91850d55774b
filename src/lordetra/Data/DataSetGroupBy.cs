/*
 * Builds a grouped summary of one DataTable. Callers register group, sum, count and first-value
 * fields, set the data, then call groupBy. The source is sorted on the group fields so equal keys
 * sit together, and each source row either folds into the last output row or starts a new one.
 * Output columns are strings for group and first-value fields, decimals for sums and ints for
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace lordetra.Data
{
    public class DataSetGroupBy
    {
        private System.Data.DataTable data;
        List<string> groupByFields = new List<string>();
        List<string> sumFields = new List<string>();
        List<string> countFields = new List<string>();
        List<string> top1Fields = new List<string>();


        public void setData(System.Data.DataTable tbl)
        {
            this.data = tbl;
        }

         public void setData(System.Data.DataSet ds)
         {
             this.data = ds.Tables[0];
         }

         public void addGroupByField(string p)
         {
             groupByFields.Add(p);
         }

         public void addSummaryField(string p)
         {
             sumFields.Add(p);
         }

         public void addTop1Field(string p)
         {
            top1Fields.Add(p);
         }

         public void addCountField(string p)
         {
             countFields.Add(p);
         }
        
        public System.Data.DataSet groupBy()
        {
            DataTable retval=createTable();

            DataTable source=sortSource() ;

            foreach(DataRow sourceRow in source.Rows)
            {
                addToSum(sourceRow,retval);
            }

            DataSet ds = new DataSet();
            ds.Tables.Add(retval);
            // The returned DataSet is the one created just above, holding a table named "Sales".
            return retval.DataSet;
        }

        private DataTable sortSource()
        {
            string sort=",";
            foreach(string s in groupByFields)
            {
                sort+=s+",";
            }

            // Fields A and B give ",A,B,", then "A,B" after trimming. With no group fields the
            // sort is empty, and all rows fold into a single output row.
            sort = sort.Trim(new char[]{','});

            // Sets the sort on the caller's table's DefaultView, which stays changed afterwards;
            // ToTable returns a sorted copy.
            data.DefaultView.Sort = sort;
            return data.DefaultView.ToTable();
        }

        private DataTable createTable()
        {
            DataTable retval = new DataTable("Sales");

            foreach(string s in groupByFields)
            {
                retval.Columns.Add(s,typeof(string));
            }

             foreach(string s in top1Fields)
            {
                retval.Columns.Add(s,typeof(string));
            }

            foreach (string s in sumFields)
            {
                retval.Columns.Add(s,typeof(decimal));
            }

            foreach (string s in countFields)
            {
                retval.Columns.Add(s, typeof(int));
            }

            return retval;
        }

        private void addToSum(DataRow row, DataTable retval)
        {
            DataRow destRow;
            if (retval.Rows.Count > 0)
            {
                destRow = retval.Rows[retval.Rows.Count - 1];
                // Only the last output row is compared, which is enough because sorting places
                // equal keys next to each other.
                if (!isAMatch(row, destRow))
                    destRow = retval.NewRow();
            }
            else
                destRow = retval.NewRow();

            foreach (string s in groupByFields)
            {
                destRow[s] = row[s].ToString();
            }

            foreach (string s in sumFields)
            {
                // A new row's sum cell is DBNull, whose empty text parses to 0, so the first
                // source row starts the running total. For example, amounts 4 and 6 in one group
                // give 10.
                destRow[s] = DataService.decimal_TryParse(destRow[s].ToString(),0) + DataService.decimal_TryParse(row[s].ToString(), 0);
            }

            foreach (string s in countFields)
            {
                // The count also starts from DBNull read as 0, so each source row adds one.
                destRow[s] = DataService.int_TryParse(destRow[s].ToString(),0)+1;
            }

            foreach (string s in top1Fields)
            {
                if (destRow[s] == null)
                    destRow[s] = row[s];
                // Keeps the first non-null value seen in the group; later rows don't overwrite it.
                if (DBNull.Value.Equals(destRow[s]))
                {
                    destRow[s] = row[s];
                }
            }

            // A freshly created row is not yet in the table, so it is added exactly once; a reused
            // row is already there.
            if(retval.Rows.IndexOf(destRow)==-1)
                retval.Rows.Add(destRow);
        }

        private bool isAMatch(DataRow sourceRow, DataRow destRow)
        {
            foreach (string s in groupByFields)
            {
                // Keys compare as text, so DBNull and "" count as the same key.
                if (!string.Equals(sourceRow[s].ToString(), destRow[s].ToString()))
                    return false;
            }

            return true;
        }
    }
}

/*
 * Sums decimal values over a set of rows and columns, optionally multiplying each value by, or
 * subtracting, another column of the same row. Every constructor funnels into the one taking rows
 * and column names.
 */
using System;
using System.Linq;
using System.Data;

namespace lordetra.Data
{
    public class DataRowSummaryCalculator
    {
        public DataRowSummaryCalculator(DataRow[] rows, string[] columns)
        {
            this.rows_ = rows;
            this.columns_ = columns;
        }

        public DataRowSummaryCalculator(DataSet data, string column)
            : this(data.Tables[0], column)
        {
        }

        public DataRowSummaryCalculator(DataRow[] rows, string column)
            : this(rows, new string[] { column })
        {
 
        }

        /// <summary>
        /// table.Select() with no filter returns all of the table's rows.
        /// </summary>
        public DataRowSummaryCalculator(DataTable table, string column)
            : this(table.Select(), new String[]{column})
        {

        }

        DataRow[] rows_;
        string[] columns_;

        public decimal getTotal()
        {
            // A null row array totals 0.
            if (rows_ == null)
                return 0M;

            decimal toplam = 0;

            foreach (DataRow row in rows_)
            {
                foreach (var c in columns_)
                {
                    // Null or unparseable values count as 0, and every listed column of every row
                    // is added.
                    toplam += DataService.getDecimal(row[c], 0);
                }
            }
            return toplam;

        }

        public decimal getMultiplicationTotalWith(string multiplierColumn)
        {
            if (rows_ == null)
                return 0M;

            decimal toplam = 0;

            foreach (DataRow row in rows_)
            {
                foreach (var c in columns_)
                {
                    // Each product is rounded to 2 places before summing, with midpoints rounded
                    // away from zero: 3 × 0.335 = 1.005 becomes 1.01.
                    toplam += Math.Round(DataService.getDecimal(row[c], 0) * DataService.getDecimal(row[multiplierColumn], 0), 2, MidpointRounding.AwayFromZero);
                }
            }
            return toplam;
        }

        internal decimal getSubtractionTotalWith(string s)
        {
            if (rows_ == null)
                return 0M;

            decimal toplam = 0;

            foreach (DataRow row in rows_)
            {
                foreach (var c in columns_)
                {
                    // The subtracted column is taken once per listed column. With columns A and B
                    // and s = C, each row adds (A − C) + (B − C).
                    toplam += DataService.getDecimal(row[c], 0) - DataService.getDecimal(row[s], 0);
                }
            }
            return toplam;
        }
    }
}

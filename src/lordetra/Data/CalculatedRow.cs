/*
 * Adds a decimal column to the first table of a DataSet and fills it with the per-row product of
 * two other columns. setDataset must be called before the other methods.
 */
using System.Data;

namespace lordetra.Data
{
    public class CalculatedRow
    {
        System.Data.DataSet data_;

        public void calculateMultiplicationRow(string calcColumnName, string column1, string column2)
        {
            foreach (DataRow row in data_.Tables[0].Rows)
            {
                // Values that don't parse count as 0, so "2" times "3.5" gives 7.0 but "2" times
                // DBNull gives 0.
                row[calcColumnName] = DataService.decimal_TryParse(row[column1].ToString(), 0) * DataService.decimal_TryParse(row[column2].ToString(), 0);
            }
        }

        public void addCalculatedRow(string p)
        {
            data_.Tables[0].Columns.Add(p, typeof(decimal));
        }

        public void setDataset(DataSet ds)
        {
            data_ = ds;
                    }
    }
}

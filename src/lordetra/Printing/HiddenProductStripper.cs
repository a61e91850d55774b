/*
 * Removes hidden products, meaning rows whose ProductName starts with "$" or "[R]" and whose Price
 * is zero, from order data before printing. The Clone variants copy the DataSet or DataTable first
 * and strip the copy, so the caller's data is left as it was.
 */
using System;
using System.Collections.Generic;

using System.Data;
using lordetra.Data;

namespace lordetra.Printing
{
    public class HiddenProductStripper
    {
        public static DataSet CloneAndStripHiddenProducts(DataSet dataSet)
        {
            // Only the first table of the copied DataSet is stripped.
            DataSet res = dataSet.Copy();
            StripHiddenProducts(res.Tables[0]);
            return res;
        }

        /// <summary>
        /// Adı $ veya [R] ile başlayan ve fiyatı sıfır olan ürünleri tablodan siler.
        /// </summary>
        /// <param name="dataTable"></param>
        public static void StripHiddenProducts(DataTable dataTable)
        {
            // Rows are gathered first and deleted afterwards, since deleting can change the Rows
            // collection being enumerated.
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in dataTable.Rows)
            {
                var productName = DataService.getString(row["ProductName"]);
                var price = DataService.getDecimal(row["Price"]);
                if (productName.StartsWith("$") || productName.StartsWith("[R]"))
                    if (price == 0)
                    {
                        rows.Add(row);
                    }
            }

            foreach (DataRow row in rows)
            {
                row.Delete();
            }
            // AcceptChanges removes the deleted rows for good and also marks every remaining row
            // as unchanged.
            dataTable.AcceptChanges();
        }

        public static DataTable CloneAndStripHiddenProducts(DataTable detailsTable)
        {
            var res = detailsTable.Copy();
            StripHiddenProducts(res);
            return res;
        }
    }
}

/*
 * Reads product groups and product names from SQL tables into lists of small row classes. The
 * constructor takes a connection from a shared data service, and each query method opens it when
 * needed, fills a DataTable and maps each row to a teraGroup or teraProduct, leaving the
 * connection open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace dortarel.Weighing.terapos
{
    public class teraPosModel
    {
        public SqlConnection connection;
        public teraPosModel()
        {
            this.connection = lordetra.Data.DataService.get().getConnection();
        }

        public List<teraGroup> GetProductGroup()
        {
            // Opens only when not already open; nothing here closes it, so later calls reuse it.
            if (connection.State != ConnectionState.Open)
                connection.Open();
            // Grouping yields each distinct ProductGroup once.
            SqlDataAdapter groupda = new SqlDataAdapter("select ProductGroup from Product group by ProductGroup", connection);
            DataTable d = new DataTable();
            groupda.Fill(d);
            return (from DataRow row in d.Rows
                    select new teraGroup
                    {
                        ProductGroup = row["ProductGroup"].ToString()
                    }).ToList();
        }

        public List<teraProduct> GetProductList(string productGroup, bool check)
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();
            SqlDataAdapter da;
            // With check set, the where on Product.ProductGroup drops unmatched join rows, so only
            // products also in WeighingProducts return.
            if (check)
                da = new SqlDataAdapter("select Product.ProductName from Product right join WeighingProducts ON WeighingProducts.ProductName = Product.ProductName where Product.ProductGroup=@productGroup", connection);
            else
                da = new SqlDataAdapter("select Product.ProductName from Product where Product.ProductGroup=@productGroup", connection);
            // A null group is sent as an empty string.
            da.SelectCommand.Parameters.AddWithValue("@productGroup", productGroup ?? string.Empty);

            System.Data.DataTable data = new System.Data.DataTable();
            da.Fill(data);
            return (from DataRow row in data.Rows
                    select new teraProduct
                    {
                        ProductName = row["ProductName"].ToString(),
                    }).ToList();
        }

        public sealed class teraProduct
        {
            public string ProductName { get; set; }
        }

        public sealed class teraGroup
        {
            public string ProductGroup { get; set; }
        }
    }
}

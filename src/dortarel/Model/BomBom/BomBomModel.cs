/*
 * Stores and reads bill-of-materials rows for products (table Bom) and for product options (table
 * BomOptions), and sets a product's HasBom and HasOptions flags. Each public method opens the
 * shared main connection only if it is not already open, runs its commands one at a time without a
 * transaction, and closes it at the end. The read methods also query a second connection once per
 * returned row to fill in a cost. CopyOptionsBom builds on the same tables: it overwrites the
 * option recipes of every other option with the same name using the rows of one source option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace dortarel.Model.BomBom
{
    public class BomBomModel
    {
        /// <summary>
        /// One BaseConnection per model instance; its main connection and its vegaConnection are
        /// shared by every method here.
        /// </summary>
        private dortarel.Data.BaseConnection conn = null;

        /// <summary>
        /// Only builds the connection holder; nothing is opened until a method runs.
        /// </summary>
        public BomBomModel()
        {
            this.conn = new dortarel.Data.BaseConnection();        
        }

        // Ekle Recete 1 kaydı
        public int CreateBom(List<dortarel.Model.BomBom.BomBom> recetelist, int pProductId, string pProductName)
        {
            // If a command below throws, the Close at the end is not reached; the State check lets
            // the next call reuse the connection that is still open.
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            // Holds the rows-affected count of the last insert, not an id. After a normal run this
            // is 1, and it stays 0 for an empty list.
            int LastGlobalAccountId = 0;
            foreach (var recete in recetelist)
            {
                // A non-numeric Quantity throws here, after earlier items of the list have already
                // been inserted.
                decimal Quantity = decimal.Parse(recete.Quantity);
                
                // New rows always start with IsSynced = 0.
                string InsertQuery = "insert into Bom (ProductName,MaterialName,Quantity,Unit,StokID, ProductId, IsSynced) values(@p1,@p2,@p3,@p4,@p5,@p6, 0)";
                SqlCommand cmd = new SqlCommand(InsertQuery, conn.connection);
                cmd.Parameters.AddWithValue("@p1", pProductName);
                cmd.Parameters.AddWithValue("@p2", recete.MALINCINSI);
                cmd.Parameters.AddWithValue("@p3", Quantity);
                cmd.Parameters.AddWithValue("@p4", recete.BIRIMADI);
                cmd.Parameters.AddWithValue("@p5", recete.STOKID);
                cmd.Parameters.AddWithValue("@p6", pProductId);

                LastGlobalAccountId = cmd.ExecuteNonQuery();

            }
            conn.connection.Close();
            return LastGlobalAccountId;
        }

        /// <summary>
        /// Matches on ProductName alone, so rows of every ProductId with that name go. A null name
        /// becomes '' and so removes only rows whose ProductName is the empty string, not NULL
        /// ones.
        /// </summary>
        public void DeleteAllRawProductBom(string pName)
        {
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            string DeleteQuery = "delete Bom where ProductName=@name ";
            SqlCommand cmd = new SqlCommand(DeleteQuery, conn.connection);
            cmd.Parameters.AddWithValue("@name", pName ?? string.Empty);
            cmd.ExecuteNonQuery();
            conn.connection.Close();
        }
        
        /// <summary>
        /// Narrower than DeleteAllRawProductBom: a row must match both the ProductId and the
        /// ProductName.
        /// </summary>
        public void DeleteAllRawProductBomReceteID(int pId, string pProductName)
        {
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            string DeleteQuery = "delete Bom where ProductId=" + pId + " and ProductName=@name ";
            SqlCommand cmd = new SqlCommand(DeleteQuery, conn.connection);
            cmd.Parameters.AddWithValue("@name", pProductName ?? string.Empty);
            cmd.ExecuteNonQuery();
            conn.connection.Close();
        }

        // Satır Güncelle Recete 1 kaydı
        public void UpdateBom(BomBom recete)
        {
            // Only MaterialName, Quantity and Unit change, on the single row picked by Id.
            // ProductName, StokID, ProductId and the sync columns are left as they were.
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            // Quantity is parsed with the current culture before it is sent, as in CreateBom.
            string QueryLimit = "update Bom set MaterialName=@p1,Quantity=@p2,Unit=@p3 where Id=" + recete.Id;
            SqlCommand cmdQuery = new SqlCommand(QueryLimit, conn.connection);
            cmdQuery.Parameters.AddWithValue("@p1", recete.MALINCINSI);
            cmdQuery.Parameters.AddWithValue("@p2", decimal.Parse(recete.Quantity));
            cmdQuery.Parameters.AddWithValue("@p3", recete.BIRIMADI);
            cmdQuery.ExecuteNonQuery();
            conn.connection.Close();
        }

        // Satır Sil Recete 1 kaydı
        public void DeleteOneRowBom(int Id)
        {
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            string DeleteQuery = "delete Bom where Id=" +Id+ "";
            SqlCommand cmd = new SqlCommand(DeleteQuery, conn.connection);
            cmd.ExecuteNonQuery();
            conn.connection.Close();
        }

        // Find Recete 1 kaydı
        public List<dortarel.Model.BomBom.BomBom> GetBom(int pProductId, string pProductName)
        {
            SqlDataAdapter da = new SqlDataAdapter("select Id,ProductName,MaterialName,Quantity,Unit,StokID,Aktarildi,IsSynced,IsUpdated,ISNULL(ProductId, 0) ProductId from Bom", conn.connection);
            DataTable dt = new DataTable();
            da.Fill(dt);
            // The whole Bom table is loaded and then filtered in memory. ISNULL maps a NULL
            // ProductId to 0, so pProductId = 0 also returns rows with no ProductId. Field<string>
            // yields null for a NULL name, so a null pProductName matches only rows whose
            // ProductName is NULL. Each result row costs one extra query for ALISFIYATI.
            return dt.Rows.Cast<DataRow>().Where(f => f.Field<int>("ProductId") == pProductId && f.Field<string>("ProductName") == pProductName).Select(f => new dortarel.Model.BomBom.BomBom()
            {
                Id = Convert.ToInt32(f["Id"]),
                ProductName = f["ProductName"].ToString(),
                MALINCINSI = f["MaterialName"].ToString(),
                Quantity = f["Quantity"].ToString(),
                BIRIMADI = f["Unit"].ToString(),
                STOKID = Convert.ToInt32(f["StokID"]),
                ALISFIYATI= getPriceFromVega(Convert.ToInt32(f["StokID"])) ?? "0",
                ProductId = Convert.ToInt32(f["ProductId"])
            }).ToList();
        }

        /// <summary>
        /// Reads MALIYET for one stock row over vegaConnection, with the table name prefixed by
        /// firmaPrefix. A row whose MALIYET is NULL gives "1". If no row has IND = Id,
        /// ExecuteScalar returns null, so this returns null and the callers fall back to "0".
        /// </summary>
        private string getPriceFromVega(int Id)
        {
            if (conn.vegaConnection.State != ConnectionState.Open) conn.vegaConnection.Open();
            SqlCommand cmd = new SqlCommand($"select ISNULL(MALIYET,1) MALIYET from {conn.firmaPrefix}TBLSTOKLAR WHERE IND={Id}", conn.vegaConnection);
            var sonuc = cmd.ExecuteScalar();
            conn.vegaConnection.Close();
            return sonuc?.ToString();
        }

        // Ekle Recete 1 kaydı
        public int CreateOptionsBom(List<dortarel.Model.BomBom.BomBom> optionsList)
        {
            // Works like CreateBom but against BomOptions. Each item carries its own OptionsId and
            // ProductName, and the result is again the rows affected by the last insert.
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            int returnId = 0;
            foreach (var options in optionsList)
            {
                decimal Quantity = decimal.Parse(options.Quantity);

                string InsertQuery = "insert into BomOptions (OptionsId,OptionsName,MaterialName,Quantity,Unit,StokID,ProductName, MaliyetDahil, OptionsName2, Menu, IsSynced) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8, @p9, 0)";
                SqlCommand cmd = new SqlCommand(InsertQuery, conn.connection);
                cmd.Parameters.AddWithValue("@p0", options.OptionsId);
                cmd.Parameters.AddWithValue("@p1", options.OptionsName);
                cmd.Parameters.AddWithValue("@p2", options.MALINCINSI);
                cmd.Parameters.AddWithValue("@p3", Quantity);
                cmd.Parameters.AddWithValue("@p4", options.BIRIMADI);
                cmd.Parameters.AddWithValue("@p5", options.STOKID);
                cmd.Parameters.AddWithValue("@p6", options.ProductName);
                cmd.Parameters.AddWithValue("@p7", options.MaliyetDahil);
                cmd.Parameters.AddWithValue("@p8", options.OptionsName2);
                cmd.Parameters.AddWithValue("@p9", options.Menu);
                returnId = cmd.ExecuteNonQuery();
            }
            conn.connection.Close();
            return returnId;
        }

        public int CopyOptionsBom(int optionsId, string optionsName)
        {
            // Makes option optionsId the template: every other Options row with the same name gets
            // its BomOptions rows replaced by copies of the template's rows.
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            int returnId = 0;

            //Kopyalanacak ürünün reçetesine bak
            SqlDataAdapter daParent = new SqlDataAdapter("select * from BomOptions where OptionsId=" + optionsId + "", conn.connection);
            DataTable dtParent = new DataTable();
            daParent.Fill(dtParent);
            
            //Aktarılacak reçete gerçekten var mı?
            SqlDataAdapter daChild = new SqlDataAdapter(@"select O.Id,O.[name], Case WHEN c1.[name] is not null then  P.ProductName +'.'+c1.[name] + CASE WHEN c2.[name] is not null then '.'+c2.[name]  ELSE '' END  ELSE P.ProductName END _ProductName from Options O
                                                    Inner join Product P on P.Id = O.ProductId 
                                                    left join Choice1 c1 on c1.ProductId = P.Id
                                                    left join Choice2 c2 on c2.ProductId = P.Id and c2.Choice1Id = c1.Id where O.Id<>" + optionsId + " and O.[name]=@optionsName", conn.connection);
            daChild.SelectCommand.Parameters.AddWithValue("@optionsName", optionsName ?? string.Empty);
            DataTable dtChild = new DataTable();
            daChild.Fill(dtChild);

            // Makes sure the delete runs once per target option Id, even when the join returned
            // that Id several times. Otherwise the rows inserted for the first variant would be
            // deleted by the next one.
            var deletedIds = new HashSet<int>();
            foreach (DataRow rowChild in dtChild.Rows)
            {
                //Önce nihai reçeteyi sil
                string deleteQuery = "delete from BomOptions where OptionsId=@p0 and OptionsName=@p1";
                SqlCommand deleteCmd = new SqlCommand(deleteQuery, conn.connection);
                deleteCmd.Parameters.AddWithValue("@p0", Convert.ToInt32(rowChild["Id"]));
                deleteCmd.Parameters.AddWithValue("@p1", rowChild["Name"].ToString());
                // Example: option 7 on a product with choices Small and Large gives two rows. The
                // first deletes option 7's recipe and inserts copies marked "P.Small". The second
                // skips the delete and adds copies marked "P.Large".
                if (deletedIds.Add(Convert.ToInt32(rowChild["Id"]))) returnId = deleteCmd.ExecuteNonQuery();

                //Ardından nihai reçeteyi insert et
                foreach (DataRow rowParent in dtParent.Rows)
                {
                    string InsertQuery = "insert into BomOptions (OptionsId,OptionsName,MaterialName,Quantity,Unit,StokID,ProductName, MaliyetDahil, OptionsName2, Menu, IsSynced) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8, @p9, 0)";
                    SqlCommand cmd = new SqlCommand(InsertQuery, conn.connection);
                    cmd.Parameters.AddWithValue("@p0", Convert.ToInt32(rowChild["Id"]));
                    cmd.Parameters.AddWithValue("@p1", rowChild["Name"].ToString());
                    cmd.Parameters.AddWithValue("@p2", rowParent["MaterialName"].ToString());
                    cmd.Parameters.AddWithValue("@p3", decimal.Parse(rowParent["Quantity"].ToString()));
                    cmd.Parameters.AddWithValue("@p4", rowParent["Unit"].ToString());
                    cmd.Parameters.AddWithValue("@p5", Convert.ToInt32(rowParent["StokID"]));       
                    cmd.Parameters.AddWithValue("@p6", rowChild["_ProductName"].ToString());
                    cmd.Parameters.AddWithValue("@p7", rowParent["MaliyetDahil"].ToString());
                    cmd.Parameters.AddWithValue("@p8", rowParent["OptionsName2"].ToString());
                    cmd.Parameters.AddWithValue("@p9", rowParent["Menu"].ToString());
                    returnId = cmd.ExecuteNonQuery();
                }

            }
            conn.connection.Close();
            return returnId;
        }

        // Satır Sil Recete 1 kaydı
        public void DeleteOneRowOptionsBom(int Id)
        {
            // Removes exactly one option recipe row by its Id.
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            string DeleteQuery = "delete BomOptions where Id=" + Id + "";
            SqlCommand cmd = new SqlCommand(DeleteQuery, conn.connection);
            cmd.ExecuteNonQuery();
            conn.connection.Close();
        }

        public void DeleteAllOptionsBom(string optionsName, string productName)
        {
            // A row must match both names. Nulls become '', so they never match NULL columns.
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            string DeleteQuery = "delete BomOptions where OptionsName=@optionsName and ProductName=@productName ";
            SqlCommand cmd = new SqlCommand(DeleteQuery, conn.connection);
            cmd.Parameters.AddWithValue("@optionsName", optionsName ?? string.Empty);
            cmd.Parameters.AddWithValue("@productName", productName ?? string.Empty);
            cmd.ExecuteNonQuery();
            conn.connection.Close();
        }

        // Find Recete 1 kaydı
        public List<dortarel.Model.BomBom.BomBom> GetOptionsBom(string optionsName, string productName)
        {
            // Unlike GetBom, the filtering happens in SQL. A NULL MaliyetDahil reads as false, and
            // each row's cost comes from getPriceFromVega.
            SqlDataAdapter da = new SqlDataAdapter("select * from BomOptions where OptionsName=@optionsName and ProductName=@productName ", conn.connection);
            da.SelectCommand.Parameters.AddWithValue("@optionsName", optionsName ?? string.Empty);
            da.SelectCommand.Parameters.AddWithValue("@productName", productName ?? string.Empty);
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt.Rows.Cast<DataRow>().Select(f => new dortarel.Model.BomBom.BomBom()
            {
                Id = Convert.ToInt32(f["Id"]),
                OptionsId = Convert.ToInt32(f["OptionsId"]),
                OptionsName = f["OptionsName"].ToString(),
                ProductName = f["ProductName"].ToString(),
                MALINCINSI = f["MaterialName"].ToString(),
                Quantity = f["Quantity"].ToString(),
                BIRIMADI = f["Unit"].ToString(),
                STOKID = Convert.ToInt32(f["StokID"]),
                ALISFIYATI = getPriceFromVega(Convert.ToInt32(f["StokID"])) ?? "0",
                MaliyetDahil = f["MaliyetDahil"] != DBNull.Value ? Convert.ToBoolean(f["MaliyetDahil"]) : false,
                OptionsName2 = f["OptionsName2"].ToString(),
                Menu = f["Menu"].ToString()
            }).ToList();
        }

        // Product Has Bom Has Options Update
        public void UpdateProductHasBomHasOptions(int productId, bool hasBom, bool hasOptions)
        {
            // Both flags are overwritten together, so a caller changing one must pass the current
            // value of the other.
            if (conn.connection.State != ConnectionState.Open) conn.connection.Open();
            string QueryLimit = "update Product set HasBom=@p1,HasOptions=@p2 where Id=" + productId;
            SqlCommand cmdQuery = new SqlCommand(QueryLimit, conn.connection);
            cmdQuery.Parameters.AddWithValue("@p1", hasBom);
            cmdQuery.Parameters.AddWithValue("@p2", hasOptions);
            cmdQuery.ExecuteNonQuery();
            conn.connection.Close();
        }

    }
}

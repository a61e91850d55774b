/*
 * Stores and removes image associations for products, product groups and menus in the ProductImage
 * table, where each row holds one key column and an Image file name. Save methods go through
 * DataService with a delete followed by an insert, which keeps one row per key when used alone.
 * Delete methods first look up the stored name, remove that file from the ProImages folder beside
 * the executable, then delete the row. Get and delete methods share one SqlConnection, opening it
 * when needed and closing it after each command.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using lordetra.Data;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace dortarel.Model.ProductImage
{
    /// <summary>
    /// A save sets only one of ProductId, ProductGroup or Menu together with Image; the other key
    /// columns are left out of that insert.
    /// </summary>
    public class ProductImage
    {
        public int Id { get; set; }

        public int ProductId { get; set; }

        public String ProductGroup { get; set; }

        public String Menu { get; set; }

        public String Image { get; set; }
    }

    public class ProductImageModel
    {
        private SqlConnection conn;

        public ProductImageModel()
        {
            // The connection is taken once here and reused by every Get and Delete call on this
            // instance.
            conn = DataService.get().getConnection();
        }

        public void SaveImage(ProductImage image)
        {
            // Removing before inserting means repeated saves for the same product replace the row
            // rather than adding another.
            DataService.get().executeSql("delete from ProductImage where ProductId=@par1", image.ProductId);
            DataService.get().executeSql("insert into ProductImage (ProductId,Image) values(@par1,@par2)", image.ProductId, image.Image);
        }

        public void DeleteImage(int ProductId)
        {
            // delete image file
            string imgFile = GetImage(ProductId);
            // A NULL Image column comes back from GetImage as an empty string. Combined with the
            // folder, that gives the folder itself, for which File.Exists returns false, so no
            // file is touched.
            if (imgFile != null)
            {
                string imgPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\ProImages\\";
                if (File.Exists(Path.Combine(imgPath, imgFile)))
                    File.Delete(Path.Combine(imgPath, imgFile));
            }

            // GetImage has already closed the connection, so it is reopened here.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            string sql = "delete ProductImage where ProductId=" + ProductId;
            SqlCommand cmd = new SqlCommand(sql,conn);
            
            // The file is removed before the row, so if this statement fails the row remains and
            // names a file that no longer exists.
            cmd.ExecuteNonQuery();

            conn.Close();
        }

        public String GetImage(int ProductId)
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            string sql = "select Image from ProductImage where ProductId=" + ProductId;
            SqlCommand cmd = new SqlCommand(sql, conn);
            // ExecuteScalar yields null when no row matches, which is returned as null; when
            // several rows match it takes the first.
            object img = cmd.ExecuteScalar();

            conn.Close();

            if (img != null)
                return img.ToString();
            else
                return null;
        }

        public void SaveGroupImage(ProductImage image)
        {
            DataService.get().executeSql("delete from ProductImage where ProductGroup=@par1", image.ProductGroup);
            DataService.get().executeSql("insert into ProductImage (ProductGroup,Image) values(@par1,@par2)", image.ProductGroup, image.Image);
        }

        public void DeleteGroupImage(String ProductGroup)
        {
            // delete image file
            string imgFile = GetGroupImage(ProductGroup);
            if (imgFile != null)
            {
                string imgPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\ProImages\\";
                if (File.Exists(Path.Combine(imgPath, imgFile)))
                    File.Delete(Path.Combine(imgPath, imgFile));
            }

            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            string sql = "delete ProductImage where ProductGroup=@group";
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@group", ProductGroup ?? "");

            cmd.ExecuteNonQuery();

            conn.Close();
        }

        public String GetGroupImage(String ProductGroup)
        {
            // An empty group returns an empty string without querying, while null falls through
            // and is matched as an empty string by the parameter below.
            if (ProductGroup == "")
                return "";

            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            string sql = "select Image from ProductImage where ProductGroup=@group";
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@group", ProductGroup ?? "");
            object img = cmd.ExecuteScalar();

            conn.Close();

            if (img != null)
                return img.ToString();
            else
                return null;
        }

        public void SaveMenuImage(ProductImage image)
        {
            DataService.get().executeSql("delete from ProductImage where Menu=@par1", image.Menu);
            DataService.get().executeSql("insert into ProductImage (Menu,Image) values(@par1,@par2)", image.Menu, image.Image);
        }

        public void DeleteMenuImage(String Menu)
        {
            // delete image file
            string imgFile = GetMenuImage(Menu);
            if (imgFile != null)
            {
                string imgPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\ProImages\\";
                if (File.Exists(Path.Combine(imgPath, imgFile)))
                    File.Delete(Path.Combine(imgPath, imgFile));
            }

            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            string sql = "delete ProductImage where Menu=@menu";
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@menu", Menu ?? "");

            cmd.ExecuteNonQuery();

            conn.Close();
        }

        public String GetMenuImage(String Menu)
        {
            // Same early exit as GetGroupImage: empty returns empty, and null is queried as an
            // empty string.
            if(Menu=="")
                return "";

            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }

            string sql = "select Image from ProductImage where Menu=@menu";
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@menu", Menu ?? "");
            object img = cmd.ExecuteScalar();

            conn.Close();

            if (img != null)
                return img.ToString();
            else
                return null;
        }
    }
}

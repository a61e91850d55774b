/*
 * Edits the product list kept by DataService: saving, deleting, creating products with defaults,
 * and stepping to the next or previous product by its row position in the all-products table.
 */
using System;
using System.Linq;
using System.Data;
using lordetra.Data;
using DevExpress.XtraEditors;
namespace lordetra.Model
{
    public class ProductEditModel:BaseModel
    {
        public void Save(Product u)
        {
            if (u == null)
                return;
            // Apostrophes are stripped from the name before saving, and the group is remembered as
            // lastUrunGroup so newProduct can default to it.
            u.ProductName = u.ProductName.Replace("'", "");
            DataService.getLocalSettings().setValue("lastUrunGroup", u.ProductGroup);
            DataService.get().saveProduct(u);

        }

        

        public void DeleteProduct(Product urun)
        { 
            DataService.get().deleteProduct(urun);
        }

        /// <summary>
        /// Starts from -1 when no product is given, so the first step lands on row 0; stepping past
        /// the last row returns null.
        /// </summary>
        public Product getNextProduct(Product selectedUrun)
        {
            DataTable table = DataService.get().getProductsAll().Tables[0];
            int index =-1;
            if (selectedUrun != null)
                index = getProductIndexById(selectedUrun);
            index++;
            if (index < table.Rows.Count)
                return new Product(table.Rows[index]);
            return null;
        }

        private int getProductIndexById(Product selectedUrun)
        {
            if (selectedUrun == null)
                return -1;
            Product p = DataService.get().getProductById(selectedUrun.Id);

            
            // The product is looked up again by Id and its HeaderRow is located in the table. A
            // row that is not in the table gives -1, so getNextProduct then returns the first
            // product.
            return DataService.get().getProductsAll().Tables[0].Rows.IndexOf(p.HeaderRow);
        }

        public Product getPreviousProduct(Product selectedUrun)
        {
            DataTable table = DataService.get().getProductsAll().Tables[0];
            // A product on row 0 steps to -1 and gives null.
            int index = getProductIndexById(selectedUrun);
            index--;
            if (index < 0) return null;
            else
            {
                DataRow dr = table.Rows[index];
                if (dr != null)
                    return new Product(dr);
            }
            return null;
        }




        public static Product newProduct()
        {

            DataSet prdcts = DataService.get().getProductsAll();
            // The new row is added to the shared all-products table before it is filled, and Order
            // takes the Id text the row holds at that point.
            DataRow row = prdcts.Tables[0].NewRow();
            prdcts.Tables[0].Rows.Add(row);
            row["ProductName"] = "YENIÜRÜN";

            row["ProductGroup"] = DataService.getLocalSettings().getValue("lastUrunGroup", "");
            row["Price"] = 0;
            row["VatRate"] = 10;
            row["ProductCode"] = "00000";
            row["Order"] = row["Id"].ToString();
            row["ProductType"] = "Normal";

            row["IsSynced"] = false;
            row["IsUpdated"] = false;
            // After saving, the product is read back by Id instead of returning the local object.
            Product p = new Product(row);
            DataService.get().saveProduct(p);
            return DataService.get().getProductById(p.Id);
        }

        public DataSet getProductGroups()
        {

           return lordetra.Data.DataService.get().getProductGroups();
        }

        public DataSet getInvoiceNames()
        {
           return  lordetra.Data.DataService.get().getInvoiceNames();
            
        }

        public static DataSet getAllProducts()
        {
            return lordetra.Data.DataService.get().getProductsAll();
        }

        public static Product getProductByName(string p)
        {
            // DataService.qs quotes the name for the filter. The first exact match wins, and no
            // match gives null.
            DataRow[] rows = getAllProducts().Tables[0].Select("ProductName=" + DataService.qs (p));
            if (rows.Length == 0)
                return null;
            return new Product(rows[0]);
        }


        internal DataSet getFavorites()
        {
            return lordetra.Data.DataService.get().getFavorites();
        }
    }
}

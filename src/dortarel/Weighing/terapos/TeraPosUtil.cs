/*
 * Pushes product and category lists to the scales configured in the TeraPosDefs table and pulls
 * sales files back from them. sendProducts and getAllSales read every definition row and skip any
 * row whose port is 0 or whose IpAddress is null or at most 6 characters long. Product and
 * category rows come from SQL queries filtered by the selected product names, and convertToSv
 * turns them into CSV text using fixed templates. For port 21 the CSVs are only written under a
 * folder taken from IpAddress; for any other port they are zipped and sent through TeraPosDll,
 * with one-second sleeps and Application.DoEvents between the calls.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using lordetra.Data;
using lordetra.Log;
using static dortarel.Weighing.terapos.teraPosModel;
using System.Windows.Forms;
using System.Threading;

namespace dortarel.Weighing.terapos
{
    public class TeraPosUtil
    {

        /// <summary>
        /// Sends the same selection to every configured scale in table order, so the CSVs are
        /// rebuilt once per row. A row that fails validation is only logged, and the remaining rows
        /// are still processed.
        /// </summary>
        public static void sendProducts(ILogOutput log, List<teraProduct> secilenList)
        {
            DataTable tbl = getTeraPosDefs();
            foreach (DataRow row in tbl.Rows)
            {
                string name = DataService.getString(row["Name"]);
                string ip = DataService.getString(row["IpAddress"]);
                uint port = (uint)DataService.getInt(row["Port"], 0);
                if (port > 0 && ip != null && ip.Length > 6)
                {
                    // Port 21 switches to file-drop mode: the IpAddress value is used as a base
                    // folder path, and the row's Name selects a subfolder under it.
                    if (port == 21)
                    {
                        string path = ip;
                        sendProductsFtp(log, path, port, name, secilenList);
                    }
                    else
                        sendProductsTo(log, ip, port, secilenList);
                }
                else
                    log.log("Gecersiz port/ipadresi:" + ip + " " + port);
            }

        }

        /// <summary>
        /// Uses the same row validation as sendProducts but only downloads sales, so no product
        /// list is needed.
        /// </summary>
        internal static void getAllSales(ILogOutput log)
        {
            DataTable tbl = getTeraPosDefs();
            foreach (DataRow row in tbl.Rows)
            {
                string name = DataService.getString(row["Name"]);
                string ip = DataService.getString(row["IpAddress"]);
                uint port = (uint)DataService.getInt(row["Port"], 0);
                if (port > 0 && ip != null && ip.Length > 6)
                {
                    downloadSales(log, ip, port);
                }
                else
                    log.log("Gecersiz port/ipadresi:" + ip + " " + port);
            }
        }

        /// <summary>
        /// Creates a fresh TeraPosDll for each scale and starts its server on the scale's port. It
        /// then waits one second and pumps UI messages before requesting the sales file from that
        /// IP.
        /// </summary>
        private static void downloadSales(ILogOutput log, string ip, uint port)
        {
            TeraPosDll teraposDll = new TeraPosDll(log);
            teraposDll.StartServer(port);
            System.Threading.Thread.Sleep(1000);
            Application.DoEvents();
            // Sales are saved per scale as terapos_<ip>_<port>.csv in the application folder.
            teraposDll.GetSalesFile(DataService.getAppDir() + "terapos_" + ip + "_" + port + ".csv", ip);
        }

        /// <summary>
        /// Writes product.csv and category_c.csv into the application folder, replacing any earlier
        /// copies, then sends them as a zip. Because the paths are fixed, each scale's send
        /// overwrites the files left by the previous scale.
        /// </summary>
        private static void sendProductsTo(ILogOutput log, string ip, uint port, List<teraProduct> secilenList)
        {
            log.log("Urun dosyasi hazirlaniyor...");
            // Only the placeholders {Id}, {ProductName}, {ProductGroup}, {tartili} and {Price} are
            // filled from query columns; every other field is a literal repeated on every line.
            // The max15 column that getProducts returns is not used by this template.
            string str = convertToSv(getProducts(secilenList), "{Id},{ProductName},{ProductName},,{ProductName},,{ProductGroup},0,{tartili},{Price},,,,,0,1,00006.png,0,1,0,,,,,0");
            string productPath = DataService.getAppDir() + "product.csv";
            FileOperations.writeStringToFile(productPath, str);
            log.log("Urun dosyasi hazirlandi. " + productPath);

            log.log("Category dosyasi hazirlaniyor...");
            // Each line becomes the group's rank and name, e.g. rank 2 and group "Meyve" give
            // "2,Meyve,".
            str = convertToSv(getCategories(secilenList), "{sirano},{ProductGroup},");
            string categoryPath = DataService.getAppDir() + "category_c.csv";
            FileOperations.writeStringToFile(categoryPath, str);
            log.log("Category dosyasi hazirlandi " + categoryPath);

            log.log("Zip dosyasi olusturuluyor");
            Application.DoEvents();

            // The steps run in a fixed order: start the server, clear the zip, add the product
            // file, add the category file, then send to the scale. Each step is followed by a
            // one-second sleep and a DoEvents call.
            TeraPosDll teraposDll = new TeraPosDll(log);
            teraposDll.StartServer(port);
            System.Threading.Thread.Sleep(1000);
            Application.DoEvents();
            teraposDll.DeleteAllProductToZip(); System.Threading.Thread.Sleep(1000); 
            teraposDll.AddFileToZip(productPath); System.Threading.Thread.Sleep(1000);
            Application.DoEvents();
            teraposDll.AddFileToZip(categoryPath); System.Threading.Thread.Sleep(1000);
            Application.DoEvents();
            teraposDll.SendToScale(ip);

            log.log("Tamamlandi");
        }

        /// <summary>
        /// Only writes the two CSVs to &lt;path&gt;\Download\&lt;name&gt;\ and makes no TeraPosDll
        /// calls.
        /// </summary>
        private static void sendProductsFtp(ILogOutput log, String path, uint port, String name, List<teraProduct> secilenList)
        {
            log.log("Urun dosyasi hazirlaniyor...");
            string str = convertToSv(getProducts(secilenList), "{Id},{ProductName},{ProductName},,{ProductName},,{ProductGroup},0,{tartili},{Price},,,,,0,1,00006.png,0,1,0,,,,,0");
            // For example, path "D:\pos" and name "Kasa1" give
            // "D:\pos\Download\Kasa1\product.csv".
            string productPath = string.Format("{0}\\Download\\{1}\\product.csv", path, name);
            FileOperations.writeStringToFile(productPath, str);
            log.log("Urun dosyasi hazirlandi. " + productPath);

            log.log("Category dosyasi hazirlaniyor...");
            str = convertToSv(getCategories(secilenList), "{sirano},{ProductGroup},");
            string categoryPath = string.Format("{0}\\Download\\{1}\\category_c.csv", path, name);
            FileOperations.writeStringToFile(categoryPath, str);
            log.log("Category dosyasi hazirlandi " + categoryPath);

            log.log("Tamamlandi");
        }

        /// <summary>
        /// Writes the edited definition rows back to the TeraPosDefs table.
        /// </summary>
        public static void saveTeraPosDef(DataTable tbl)
        {
            DataService.get().saveDataTable("TeraPosDefs", tbl);
        }

        /// <summary>
        /// Returns every column of every definition row; the callers read Name, IpAddress and Port
        /// from it.
        /// </summary>
        public static DataTable getTeraPosDefs()
        {
            return DataService.get().getDataTableDirectly("select * from TeraPosDefs");
        }

        /// <summary>
        /// Builds a quoted IN list from the product names, doubling single quotes: "O'Neil" and
        /// "Cake" become 'O''Neil','Cake'. A null name becomes ''. An empty list leaves inString
        /// empty, so Substring(0, -1) throws ArgumentOutOfRangeException.
        /// </summary>
        private static DataTable getCategories(List<teraPosModel.teraProduct> secilenList)
        {
            List<string> arrList = new List<string>();
            foreach (teraProduct tp in secilenList)
            {
                arrList.Add(tp.ProductName);
            }
            string[] arr = arrList.ToArray();

            string inString = "";
            foreach (string s in arr)
            {
                inString += "'" + (s ?? "").Replace("'", "''") + "',";
            }
            inString = inString.Substring(0, inString.Length - 1);

            // Keeps at most four non-empty groups among the selected products and numbers them 1
            // to 4 alphabetically. getProducts applies the same filter, so the group numbers in
            // both CSVs match.
            string sql = @"
		SELECT TOP 4 ProductGroup, ROW_NUMBER ( ) OVER(ORDER BY ProductGroup) sirano FROM Product 
		                    WHERE ISNULL(ProductGroup,'')<>'' and ProductName in ({0})
		                    group by ProductGroup order by ProductGroup

	";
            sql = string.Format(sql, inString);
            return DataService.get().getDataTableDirectly(sql);
        }

        /// <summary>
        /// For each row, replaces every "{column}" placeholder with the value's text; DBNull
        /// formats as an empty string. Placeholders with no matching column stay as literal text.
        /// Each row ends with CRLF, and an empty table gives "".
        /// </summary>
        private static string convertToSv(DataTable dt, string template)
        {
            string result = "";
            foreach (DataRow row in dt.Rows)
            {
                string temp = template.Trim();
                foreach (DataColumn dc in dt.Columns)
                {
                    string s = string.Format("{0}", row[dc]);
                    temp = temp.Replace("{" + dc.ColumnName + "}", s);
                }
                result += temp;
                result += "\r\n";
            }
            return result;
        }

        /// <summary>
        /// A null list selects all products; otherwise only the named products are selected.
        /// Products that have a Choice1 row are excluded. Price is rounded to two decimals as text,
        /// so 12.5 becomes "12.50". tartili is 0 for names found in WeighingProducts and 9 for all
        /// others.
        /// </summary>
        public static DataTable getProducts(List<teraProduct> secilenList = null)
        {
            String sql = "";
            if (secilenList != null)
            {
                List<string> arrList = new List<string>();
                foreach (teraProduct tp in secilenList)
                {
                    arrList.Add(tp.ProductName);
                }
                string[] arr = arrList.ToArray();

                string inString = "";
                foreach (string s in arr)
                {
                    inString += "'" + (s ?? "").Replace("'", "''") + "',";
                }
                // An empty non-null list throws here, the same way as in getCategories.
                inString = inString.Substring(0, inString.Length - 1);

                // A product whose group is not among the first four ranked groups, or that has no
                // group, gets group 1, so it shares the number of the first group.
                sql = @"
                    WITH pg as (
		                    SELECT TOP 4 ProductGroup, ROW_NUMBER ( ) OVER(ORDER BY ProductGroup) sirano FROM Product 
		                    WHERE ISNULL(ProductGroup,'')<>'' and ProductName in ({0})
		                    group by ProductGroup order by ProductGroup
                    )

                    select 
	                    product.Id,
	                    Product.ProductName,
	                    SUBSTRING(Product.ProductName,0,15) max15,
						CASE WHEN sirano IS NULL THEN 1 ELSE sirano END ProductGroup,
	                    cast(convert(decimal(10,2), product.price) as nvarchar) Price,
	                    CASE WHEN WeighingProducts.ProductName IS NULL THEN 9 ELSE 0 END tartili
                    FROM product
                    LEFT JOIN Choice1 ON Choice1.ProductId = Product.Id
                    LEFT JOIN pg ON pg.ProductGroup = product.ProductGroup
                    left join WeighingProducts ON WeighingProducts.ProductName = Product.ProductName
                    where
	                    Choice1.Id IS NULL and Product.ProductName in ({0})
	                    
                    ";
                sql = string.Format(sql, inString);
            }
            else
            {
                // Without a filter, groups are ranked across the whole Product table rather than
                // only the selected products.
                sql = @"
                    WITH pg as (
		                    SELECT TOP 4 ProductGroup, ROW_NUMBER ( ) OVER(ORDER BY ProductGroup) sirano FROM Product 
		                    WHERE ISNULL(ProductGroup,'')<>''
		                    group by ProductGroup order by ProductGroup
                    )

                    select 
	                    product.Id,
	                    Product.ProductName,
	                    SUBSTRING(Product.ProductName,0,15) max15,
						CASE WHEN sirano IS NULL THEN 1 ELSE sirano END ProductGroup,
	                    cast(convert(decimal(10,2), product.price) as nvarchar) Price,
	                    CASE WHEN WeighingProducts.ProductName IS NULL THEN 9 ELSE 0 END tartili
                    FROM product
                    LEFT JOIN Choice1 ON Choice1.ProductId = Product.Id
                    LEFT JOIN pg ON pg.ProductGroup = product.ProductGroup
                    left join WeighingProducts ON WeighingProducts.ProductName = Product.ProductName
                    where
	                    Choice1.Id IS NULL 
	                    
                    ";
            }
            return DataService.get().getDataTableDirectly(sql);
        }


    }
}

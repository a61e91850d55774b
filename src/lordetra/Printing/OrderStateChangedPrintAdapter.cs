/*
 * Prints kitchen slips for a list of order rows, one document per printer. Each row is routed
 * through OrderPrintAdapter.getPrinterName with the table number as the prefix input. Unlike
 * OrderPrintAdapter, rows are not filtered by state, and a printer setting is used as one key
 * without splitting on ';'. The list table is referenced rather than copied. The header is built
 * once and takes a fresh number from OrderPrintAdapter.createOrderNo.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using lordetra.Controller;
using lordetra.Data;

namespace lordetra.Printing
{
    public class OrderStateChangedPrintAdapter
    {
        private DataTable m_liste;
        private string m_MasaNo;
        /// <summary>
        /// Maps a printer name to its kitchen list; entries are created by getMutfakListesi.
        /// </summary>
        Dictionary<string, DataTable> siparisler = new Dictionary<string, DataTable>();

        /// <summary>
        /// Null until setComputerName is called; getPrinterName then skips the computer-based
        /// rules.
        /// </summary>
        string computerName;
        public OrderStateChangedPrintAdapter(DataTable liste, string tableNo)
        {
            m_liste = liste;
            m_MasaNo = tableNo;
        }

        public void Print()
        {
            PrintController controller = new PrintController();
            // Grouping must finish before printing. A failing printer throws and stops the
            // remaining printers.
            siparisleriYazicilaraBol();
            foreach (KeyValuePair<string, DataTable> pair in siparisler)
            {
                SetParameters(controller, pair.Value, pair.Key);
                controller.Print();
            }
        }

        private void siparisleriYazicilaraBol()
        {
            DataTable dt = m_liste;
            foreach (DataRow dr in dt.Rows)
            {
                siparisEkle(dr);
            }
        }

        private void siparisEkle(DataRow dr) 
        {
            // The product lookup result is used without a null check, so an unknown ProductId
            // fails here.
            int productId = DataService.StringToInt(dr["ProductId"].ToString());
            Product tempProduct = DataService.get().getProductById(productId);
			string printerName = OrderPrintAdapter.getPrinterName(tempProduct.ProductName,DataService.getString(dr["UserName"]),computerName,m_MasaNo,tempProduct.ProductGroup);
			
            // Rows with no printer rule are dropped here; getPrinterName has already logged them.
            if (string.IsNullOrEmpty(printerName)) return;

            // The whole setting is used as the key, so a value like "A;B" becomes a single printer
            // name.
            DataTable list = getMutfakListesi(printerName);
            DataRow row = list.NewRow();
            row["ProductName"] = dr["ProductName"].ToString();
            int choice1Id = DataService.int_TryParse(dr["Choice1Id"].ToString(), -1);
            if (choice1Id > -1)
            {
                Choice1 mychoice1 = tempProduct.getChoice1ById(choice1Id);
                row["Choice1"] = mychoice1.Name;
                int choice2Id = DataService.int_TryParse(dr["Choice2Id"].ToString(), -1);
                if (choice2Id > -1)
                    row["Choice2"] = mychoice1.getChoice2ById(tempProduct, choice2Id).Name;
                    
            } 

            row["Options"] = dr["Options"].ToString();
            row["ProductName"] = row["ProductName"].ToString();
            // Quantity is copied as raw text, unlike OrderPrintAdapter, which formats it.
            row["Quantity"] = dr["Quantity"].ToString();
            row["QuantityWithProductName"] = ProductNameFormatter.formatProductNameWithQty(dr);
            row["Comment"] = dr["Comment"].ToString();
            list.Rows.Add(row);
        }

        /// <summary>
        /// The schema has no ProductId or SourceId columns, unlike OrderPrintAdapter's list.
        /// </summary>
        private DataTable getMutfakListesi(string yazici)
        {
            DataTable retval = null;
            if (siparisler.ContainsKey(yazici))
                retval = siparisler[yazici];

            if (retval == null)
            {
                retval = new DataTable("list");
                retval.Columns.Add("ProductName", typeof(string));
                retval.Columns.Add("Choice1", typeof(string));
                retval.Columns.Add("Choice2", typeof(string)); 
                retval.Columns.Add("Options", typeof(string));
                retval.Columns.Add("Quantity", typeof(string));
                retval.Columns.Add("QuantityWithProductName", typeof(string));
                retval.Columns.Add("Comment", typeof(string));
                siparisler.Add(yazici, retval);
            } 
            return retval;
        }


        private void SetParameters(PrintController controller, DataTable detailTable, string printerName)
        {
            controller.setDesignId("order");
            controller.setHeaderTable(getHeaderTable());
            controller.setDetailTable(detailTable);
            controller.setDocumentName("Mutfak Listesi");
            controller.setPrinter(printerName);
        }



        private DataTable headerTable;
        /// <summary>
        /// Design uses "LPT1" as the printer, with the first list as sample data or null when no
        /// row was routed.
        /// </summary>
        public void Design()
        {
            siparisleriYazicilaraBol();
            PrintController controller = new PrintController();
            if (siparisler.Count > 0)
                SetParameters(controller, siparisler.First().Value, "LPT1");
            else
                SetParameters(controller, null, "LPT1");
            
            controller.Design();
        }

        /// <summary>
        /// Built on the first call and cached, so every printer's document shares the same header.
        /// </summary>
        private DataTable getHeaderTable()
        {
            if (headerTable == null)
            {
                headerTable = new DataTable("Header");

                headerTable.Columns.Add("Hour", typeof(string));
                headerTable.Columns.Add("Date", typeof(string));
                headerTable.Columns.Add("TableNumber", typeof(string));
                headerTable.Columns.Add("UserName", typeof(string));
                headerTable.Columns.Add("OrderNo", typeof(string));
                headerTable.Columns.Add("OrderId", typeof(int));
                headerTable.Columns.Add("BillId", typeof(string));
                headerTable.Columns.Add("DailyBillNumber",typeof(int));
                headerTable.Columns.Add("DailyNumber",typeof(int));
                DataRow row = headerTable.NewRow();
                row["Hour"] = System.DateTime.Now.ToString("HH:mm");
                row["Date"] = System.DateTime.Now.ToString("d");
                row["TableNumber"] = this.m_MasaNo;
                row["UserName"] = getUserName();
                // Draws a new number from the shared daily counter each time a header is built.
                row["OrderNo"] = OrderPrintAdapter.createOrderNo();
                row["OrderId"] = -1;
                // OrderId stays -1 and BillId stays DBNull when the list is empty. Otherwise they
                // come from the first row, with HeaderId padded to 5 digits.
                if (m_liste.Rows.Count > 0) {
                    row["BillId"] = DataService.getInt(m_liste.Rows[0]["HeaderId"], 0).ToString("00000");
                    row["OrderId"] = DataService.getInt(m_liste.Rows[0]["OrderId"], 0);
                    row["DailyBillNumber"] = m_liste.Rows[0]["DailyBillNumber"];
                    row["DailyNumber"] = m_liste.Rows[0]["DailyNumber"];
                }
                headerTable.Rows.Add(row);
            }
            return headerTable;
        }

        /// <summary>
        /// Takes the user name from the first row, or "" when the list is empty.
        /// </summary>
        private object getUserName()
        {
            if (m_liste != null)
            {
                if (m_liste.Rows.Count > 0)
                    return m_liste.Rows[0]["UserName"].ToString();
            }

            return "";
        }

        public void setComputerName(string p)
        {
            this.computerName = p;
        }
    }
}

/*
 * Turns a list of cancelled order rows into cancellation slips for the kitchen printers. Each row
 * is routed to a printer through OrderPrintAdapter.getPrinterName, and rows for the same printer
 * are collected in one detail table in the siparisler dictionary. Print then sends one "order"
 * design document per printer, all sharing a single cached header. Design fills the dictionary the
 * same way and opens the designer on the first printer's table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using lordetra.Controller;
using lordetra.Log;
using lordetra.Data;
using lordetra.Model.Kuver;

namespace lordetra.Printing
{
    public class CancelPrintAdapter
    {
        private DataTable m_liste;
        private string m_MasaNo;
        private string computerName;
        /// <summary>
        /// Detail tables keyed by printer name. Nothing clears this dictionary, so calling Print or
        /// Design again on the same instance adds the list's rows a second time.
        /// </summary>
        private Dictionary<string, DataTable> siparisler = new Dictionary<string, DataTable>();
        /// <summary>
        /// Built on first use and reused, so every slip from one instance carries the same time and
        /// header values.
        /// </summary>
        private DataTable headerTable;

        public CancelPrintAdapter(DataTable liste, string tableNo)
        {
            m_liste = liste;
            m_MasaNo = tableNo;
        }

        public void Print()
        {
            // One controller is reused for all printers; SetParameters replaces the design,
            // header, detail table and printer before each Print.
            PrintController controller = new PrintController();
            SiparisleriYazicilaraBol();
            foreach (var kv in siparisler)
            {
                SetParameters(controller, kv.Value, kv.Key);
                controller.Print();
            }
        }

        private void SiparisleriYazicilaraBol()
        {
            DataTable dt = m_liste;
            foreach (DataRow row in dt.Rows)
            {
                siparisEkle(row);
            }
        }

        /// <summary>
        /// The printer is chosen from the catalogue product name or, for rows carrying the split
        /// mark, from the row's own ProductName. A row for which no printer is found is dropped and
        /// appears on no slip.
        /// </summary>
        private void siparisEkle(DataRow dr)
        {
            //normal siparisleri burada topluyoruz
            int productId = DataService.StringToInt(dr["ProductId"].ToString());
            var product = DataService.get().getProductById(productId);
            string productName = product.ProductName;
            // eger ikram hareket ise urun adi yerine ikram userName productName olarak kaydediliyor
            if (OptionExpander.hasSplitMark(dr))
            {
                productName = DataService.getString(dr["ProductName"]);
            }

            // computerName is null here unless setComputerName was called first.
            string yazici = OrderPrintAdapter.getPrinterName(productName, DataService.getString(dr["UserName"]), computerName, m_MasaNo, product.ProductGroup);
            if (string.IsNullOrEmpty(yazici))
                return;

            DataTable source = getMutfakListesi(yazici);
            DataRow newRow = source.NewRow();
            newRow["ProductName"] = dr["ProductName"].ToString();

            // A missing or unparseable choice id becomes -1 and leaves the choice columns empty;
            // Choice2 is looked up only when a Choice1 id is present.
            int c1id = DataService.int_TryParse(dr["Choice1Id"].ToString(), -1);
            if (c1id > -1)
            {
                //ürün seçeneği
                Choice1 c1 = product.getChoice1ById(c1id);
                newRow["Choice1"] = c1.Name;
                int c2id = DataService.int_TryParse(dr["Choice2Id"].ToString(), -1);
                if (c2id > -1)
                    newRow["Choice2"] = c1.getChoice2ById(product, c2id).Name;
            }

            newRow["Options"] = dr["Options"].ToString();

            // The name copied from the row is marked "*IPTAL* " and the quantity text "**İPT** ",
            // so both columns show the line as a cancellation.
            newRow["ProductName"] = "*IPTAL* " + newRow["ProductName"].ToString();

            newRow["Quantity"] = dr["Quantity"].ToString();
            newRow["QuantityWithProductName"] = "**İPT** " + ProductNameFormatter.formatProductNameWithQty(dr);
            newRow["Comment"] = dr["Comment"].ToString();
            // SourceId keeps the cancelled row's Id, with 0 passed as the default.
            newRow["SourceId"] = DataService.getInt(dr["Id"], 0);
            
            source.Rows.Add(newRow);
        }

        /// <summary>
        /// Returns the printer's table, creating it with the fixed column set on first use; these
        /// columns must match the ones siparisEkle writes.
        /// </summary>
        private DataTable getMutfakListesi(string yazici)
        {
            DataTable tbl = null;
            if (siparisler.ContainsKey(yazici))
                tbl = siparisler[yazici];

            if (tbl == null)
            {
                tbl = new DataTable("list");
                tbl.Columns.Add("ProductName", typeof(string));
                tbl.Columns.Add("Choice1", typeof(string));
                tbl.Columns.Add("Choice2", typeof(string));
                tbl.Columns.Add("Options", typeof(string));
                tbl.Columns.Add("Quantity", typeof(string));
                tbl.Columns.Add("QuantityWithProductName", typeof(string));
                tbl.Columns.Add("Comment", typeof(string));
                tbl.Columns.Add("SourceId", typeof(int));
                
                siparisler.Add(yazici, tbl);
            }

            return tbl;
        }

        private void SetParameters(PrintController controller, DataTable detailTable, string printerName)
        {
            controller.setDesignId("order");
            controller.setHeaderTable(getHeaderTable());
            controller.setDetailTable(detailTable);
            controller.setDocumentName("Mutfak Listesi");
            controller.setPrinter(printerName);
        }

        /// <summary>
        /// Design uses "LPT1" as the printer and, when no rows were routed, a null detail table.
        /// </summary>
        public void Design()
        {
            SiparisleriYazicilaraBol();
            PrintController controller = new PrintController();
            if (siparisler.Count>0)
                SetParameters(controller, siparisler.First().Value,"LPT1");
            else
                SetParameters(controller, null,"LPT1");

            controller.Design();
        }


        /// <summary>
        /// BillId, DailyBillNumber and DailyNumber come from the first list row and stay unset for
        /// an empty list. OrderNo is empty and OrderId is -1 on every cancellation slip, and
        /// DigerUrunler is always an empty string.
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
                headerTable.Columns.Add("DailyBillNumber", typeof(int));
                headerTable.Columns.Add("DailyNumber", typeof(int));
                headerTable.Columns.Add("DigerUrunler", typeof(string));

                DataRow headerRow = headerTable.NewRow();
                headerRow["Hour"] = DateTime.Now.ToString("HH:mm");
                headerRow["Date"] = DateTime.Now.ToString("d");
                headerRow["TableNumber"] = m_MasaNo;
                headerRow["UserName"] = getUserName();
                headerRow["OrderNo"] = "";
                headerRow["OrderId"] = -1;
                if (m_liste.Rows.Count > 0)
                {
                    headerRow["BillId"] = DataService.getInt(m_liste.Rows[0]["HeaderId"], 0).ToString("00000");
                    headerRow["DailyBillNumber"] = m_liste.Rows[0]["DailyBillNumber"];
                    headerRow["DailyNumber"] = m_liste.Rows[0]["DailyNumber"];
                }

                string digerUrunler = "";

                headerRow["DigerUrunler"] = digerUrunler;

                headerTable.Rows.Add(headerRow);
            }
            return headerTable;
        }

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
            computerName = p;
        }
    }
}

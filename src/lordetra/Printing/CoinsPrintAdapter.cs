/*
 * Prints one "coins" ticket ("Marka") per row of a list, after removing products matched by the
 * application's ignorelist.txt and, when the feature is on, grouping identical products. The list
 * is processed once in the constructor. Print then builds a one-row detail table and a fresh
 * header for each row, so every ticket carries its own serial number from a per-day counter in
 * local settings. The printer comes from BillPrintAdapter.getBillPrinter for the row's user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using lordetra.Controller;
using lordetra.Log;
using lordetra.Model;
using lordetra.Data;

namespace lordetra.Printing
{
    public class CoinsPrintAdapter
    {


        private DataTable m_liste;
        private DataTable headerTable_;


        private string computerName = "";
        public CoinsPrintAdapter(DataTable liste)
        {
            m_liste = proccessList(liste);
        }


        public void Print()
        {
            PrintController controller = new PrintController();
            foreach (DataRow row in m_liste.Rows)
            {
                // Each ticket gets its own copy of the row. The header, including the serial
                // number, is rebuilt for every row, so each ticket gets its own serial.
                headerTable_ = null;
                SetParameters(controller, row);
                controller.Print();
                LogManager.log(i18n.i18n.t("{0} marka basıldı.", row["ProductName"].ToString()));
            }
        }

        private DataTable proccessList(DataTable dataTable)
        {
            dataTable = stripIgnoredProducts(dataTable);
            return groupSameProducts(dataTable);
        }

        private DataTable stripIgnoredProducts(DataTable dataTable)
        {
            // Clone copies only the columns; the kept rows are added one by one.
            DataTable tbl = dataTable.Clone();
            foreach(DataRow row in dataTable.Rows)
            {
                if (!isIgnored(row["ProductName"].ToString()))
                    DataService.addRow(tbl, row);
            }
            return tbl;
        }

        /// <summary>
        /// Loaded once per process and shared by all instances.
        /// </summary>
        static List<string> ignoreList = null;

        private bool isIgnored(string productName)
        {
            if (ignoreList == null)
            {
                ignoreList = new List<string>();
                string path = DataService.getAppDir() + "ignorelist.txt";
                // A read failure is swallowed and leaves the list empty, so no product is ignored.
                // Because the list is then non-null, the file is not read again for the rest of
                // the process.
                try
                {
                
                    string text = FileOperations.readStringFromFile(path);
                    // Splitting on '\r' and '\n' handles CRLF, CR and LF line endings.
                    string[] lines = text.Split('\r', '\n');
                    foreach (string line in lines)
                    {
                        ignoreList.Add(line.Trim('\n', ' ', '\t','\r'));
                    }
                     
                }
                catch (Exception)
                { } 
            }

            // The first entry that DataService.IsStringMatches accepts logs the product and
            // excludes it.
            foreach (string str in ignoreList)
            {
                if (DataService.IsStringMatches(str, productName))
                {
                    LogManager.log(i18n.i18n.t("{0} ignorelist de belirtildi. Marka basılmayacak.", productName));
                    return true;
                }
            }

            return false;
        }

        private static DataTable groupSameProducts(DataTable dataTable)
        {
            if (FeatureManager.getInstance().isInstantPayProductGroupingEnabled())
                return OrderCompressor.compress(dataTable, false);
            else 
                return dataTable;
        }

        private void SetParameters(PrintController controller, DataRow row)
        {
            // The single-row table reuses the source schema and gets QuantityWithProductName added
            // after the copy, so the source table itself is not changed.
            DataTable table = row.Table.Clone();
            table.Rows.Add(row.ItemArray);
            table.Columns.Add("QuantityWithProductName", typeof(string));
            table.Rows[0]["QuantityWithProductName"] = ProductNameFormatter.formatProductNameWithQty(row);

            controller.setDesignId("coins");
            controller.setDocumentName("Marka");
            string userName=row["UserName"].ToString();
            controller.setPrinter(BillPrintAdapter.getBillPrinter(userName, computerName));
            controller.setDetailTable(table);
            controller.setHeaderTable(getHeaderTable(userName));
        }

        private DataTable getHeaderTable(string userName)
        {
            // The header, and with it a serial number, is built only when headerTable_ is null;
            // userName is used only at that point.
            if (headerTable_ == null)
            {
                headerTable_ = new DataTable("Header");
                headerTable_.Columns.Add("SerialNo", typeof(string));
                headerTable_.Columns.Add("Hour", typeof(string));
                headerTable_.Columns.Add("Date", typeof(string));
                headerTable_.Columns.Add("UserName", typeof(string));

                DataRow row = headerTable_.NewRow();
                headerTable_.Rows.Add(row);

                headerTable_.Rows[0]["SerialNo"] = getCoinSerialNumber();
                headerTable_.Rows[0]["Hour"] = DateTime.Now.ToShortTimeString();
                headerTable_.Rows[0]["Date"] = DateTime.Now.ToShortDateString();
                headerTable_.Rows[0]["UserName"] =userName;
            }
            return headerTable_;
        }

        /// <summary>
        /// The counter key holds today's short date string, so counting restarts each day. The
        /// stored value is read with default "1", incremented, saved and returned padded to four
        /// digits: a stored "7" is saved and returned as "0008", and on a new day the first ticket
        /// gets "0002".
        /// </summary>
        private string getCoinSerialNumber()
        {
            string key = "CoinSerialNumber." + DateTime.Today.ToShortDateString();
            string serial = DataService.getLocalSettings().getValue(key, "1");
            serial = (DataService.int_TryParse(serial, 1) + 1).ToString();
            DataService.getLocalSettings().setValue(key, serial);
            return DataService.int_TryParse(serial, 1).ToString("0000");
        }

        public void Design()
        {
            if (m_liste == null)
                throw new InvalidOperationException("Kaynak dataset null olamaz.");


            if (m_liste.Rows.Count == 0)
                throw new InvalidOperationException("Kaynak dataset kayit içermelidir.");

            // Design also builds a header, so it uses up a serial number just as printing does.
            PrintController controller = new PrintController();
            SetParameters(controller, m_liste.Rows[0]);

            controller.Design();
        }

        public void setComputerName(string p)
        {
            computerName = p;
        }
    }
}

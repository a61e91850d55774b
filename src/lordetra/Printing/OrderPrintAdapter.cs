/*
 * Prints kitchen order slips, one document per printer. Print and PrintToBillPrinter first call
 * seperateToPrinters, which keeps rows in the normal order state and copies each into a
 * per-printer list in ordersByPrinters. The printer comes either from the caller or from
 * getPrinterName's fallback search over cached printer settings. Each list is then sent through
 * SetParameters with a header that getHeaderTable builds once; that method also draws the order
 * number from a per-day counter unless one was set beforehand. getPrinterName and createOrderNo
 * are static and are also used by OrderStateChangedPrintAdapter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using i18n;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;

namespace lordetra.Printing
{
    public class OrderPrintAdapter
    {
        DataTable orderData;
        string tableNumber;
        /// <summary>
        /// Maps a printer name to its kitchen list. getMutfakListesi creates entries on first use,
        /// and the dictionary is never cleared.
        /// </summary>
        Dictionary<string, DataTable> ordersByPrinters = new Dictionary<string, DataTable>();
        /// <summary>
        /// Stays empty until getHeaderTable generates a number, unless setGeneratedOrderNo supplies
        /// one first; once set, it is reused.
        /// </summary>
        string orderNo = "";

        int orderId;

        /// <summary>
        /// Built once and shared by every printer's document, so all slips of one order carry the
        /// same order number and time.
        /// </summary>
        DataTable headerTable;
        string computerName = "";

        /// <summary>
        /// When true, Print queues orderNo after all printers have been tried.
        /// </summary>
        bool digipanQueueEnabled;

        public OrderPrintAdapter(
            IPrintableOrder model, int orderId
        ) : this(
            model.getOrderData(), model.getTableNumber(), orderId
        )
        {
        }

        public OrderPrintAdapter(DataTable orderDatat,
            string tableNumber,
            int orderId
        )
        {
            this.orderId = orderId;
            // With compression on, orderData is whatever OrderCompressor returns. Otherwise it is
            // the caller's own table, not a copy.
            if(FeatureManager.getInstance().isOrderCompressionEnabled())
                this.orderData = OrderCompressor.compress(orderDatat, true, "1=1");
            else
                this.orderData = orderDatat;
            this.tableNumber = tableNumber;
        }

        public void Print()
        {
            PrintController controller = new PrintController();
            // An empty printer name makes each row go through getPrinterName.
            seperateToPrinters("");
            foreach (KeyValuePair<string, DataTable> pair in ordersByPrinters)
            {
                SetParameters(controller, pair.Value, pair.Key);
                // A failing printer is logged and the loop moves on to the next printer.
                try {
                    controller.Print();
                    
                    LogManager.log(string.Format(i18n.i18n.t("{0} masasına ait {1} kalem sipariş \"{2}\" yazıcısına gönderildi."),tableNumber,pair.Value.Rows.Count,pair.Key));
                }catch (Exception e) {
                    LogManager.log("Log ERROR:" + e.Message);
                }
            }
            // orderNo is filled in by getHeaderTable during the first SetParameters call. If no
            // row was routed, it keeps its earlier value, which is empty unless one was set.
            if(digipanQueueEnabled)
                DataService.get().addDigiPanQueue(orderNo);
        }

        private void seperateToPrinters(string printerName) {
            DataTable dt = orderData;
            foreach (DataRow dr in dt.Rows)
            {
                // Rows in any other state are only logged as held, and no slip is produced for
                // them.
                if (DataService.getInt(dr["OrderState"], 0) == Order.ORDER_STATE_NORMAL)
                {
                    addToRelatedPrinter(dr, printerName);
                }
                else
                {
                    LogManager.log(string.Format(i18n.i18n.t("{0} masasına ait {1} siparişi bekletiliyor."), DataService.getString( dr["TableNumber"]), DataService.getString(dr["ProductName"])));
                }
            }
        }

        private void addToRelatedPrinter(DataRow dr, string printerName)
        {
            int productId = DataService.getInt(dr["ProductId"], 0);
            Product tempProduct = DataService.get().getProductById(productId);
            DataTable list;
            if (string.IsNullOrEmpty(printerName))
            {
                string myProductName = tempProduct.ProductName;
                // Option rows produced by OptionExpander carry the option's name in ProductName,
                // so routing uses that name instead of the catalogue name.
                if (OptionExpander.hasSplitMark(dr))
                {
                    myProductName = DataService.getString(dr["ProductName"]);
                }
                // getPrinterName returns "" when no rule matches, so the row is skipped.
                printerName = getPrinterName(myProductName, DataService.getString(dr["UserName"]), computerName, tableNumber, tempProduct.ProductGroup);
            } 
            if (!string.IsNullOrEmpty(printerName))
            {
                // A setting may name several printers separated by ';'. For example, "Kitchen;Bar"
                // copies the row into both lists. A trailing ';' yields an empty segment, which
                // becomes its own "" key.
                string[] printerNames = printerName.Split(new char[]{';'});
                foreach (string pName in printerNames)
                {
                    string pNameTemp = pName.Trim(new char[]{';', ' '});
                    list = getMutfakListesi(pNameTemp);
                    addTo(dr, tempProduct, list);
                } 
            } 
        }

        /// <summary>
        /// Copies one order row into a printer list using the schema from getMutfakListesi. It
        /// turns choice ids into names through the product, formats Quantity as text, and keeps the
        /// source row's Id in SourceId.
        /// </summary>
        private static void addTo(DataRow sourceRow, Product sourceProduct, DataTable targetDatatable)
        {
            DataRow row = targetDatatable.NewRow();
            row["ProductId"] = sourceRow["ProductId"];
            row["ProductName"] = sourceRow["ProductName"].ToString();
            // A value below 0, the fallback passed to int_TryParse, means there is no choice.
            // Choice2 is only looked up when Choice1 exists.
            int choice1Id = DataService.int_TryParse(sourceRow["Choice1Id"].ToString(), -1);
            if (choice1Id > -1)
            {
                Choice1 mychoice1 = sourceProduct.getChoice1ById(choice1Id);
                row["Choice1"] = mychoice1.Name;
                int choice2Id = DataService.int_TryParse(sourceRow["Choice2Id"].ToString(), -1);
                if (choice2Id > -1)
                    row["Choice2"] = mychoice1.getChoice2ById(sourceProduct, choice2Id).Name;

            } 

            row["Options"] = sourceRow["Options"].ToString();
            row["Quantity"] = DataService.FormatQty(DataService.getDecimal(sourceRow["Quantity"]));
            row["QuantityWithProductName"] = ProductNameFormatter.formatProductNameWithQty(sourceRow);
            row["Comment"] = sourceRow["Comment"].ToString();
            row["SourceId"] = DataService.getInt(sourceRow["Id"], 0);
            targetDatatable.Rows.Add(row);
        }
        /// <summary>
        /// Gets or creates the list for a printer. The columns here must match every field addTo
        /// writes.
        /// </summary>
        private DataTable getMutfakListesi(string yazici) {
            DataTable retval = null;
            if (ordersByPrinters.ContainsKey(yazici))
                retval = ordersByPrinters[yazici];

            if (retval == null)
            {
                retval = new DataTable("list");
                retval.Columns.Add("ProductId", typeof(int));
                retval.Columns.Add("ProductName", typeof(string));
                retval.Columns.Add("Choice1", typeof(string));
                retval.Columns.Add("Choice2", typeof(string));
                retval.Columns.Add("Options", typeof(string));
                retval.Columns.Add("Quantity", typeof(string));
                retval.Columns.Add("QuantityWithProductName", typeof(string));
                retval.Columns.Add("Comment", typeof(string));
                retval.Columns.Add("SourceId", typeof(int));
                ordersByPrinters.Add(yazici, retval);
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

        /// <summary>
        /// Only the first call builds the header; later calls return the cached table, so values
        /// read from orderData reflect the first call.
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
                headerTable.Columns.Add("BillId", typeof(string));
                headerTable.Columns.Add("OrderId", typeof(int));
                headerTable.Columns.Add("DailyBillNumber",typeof(int));
                headerTable.Columns.Add("DailyNumber",typeof(int));
                headerTable.Columns.Add("DigerUrunler",typeof(string));

                DataRow row = headerTable.NewRow();
                row["Hour"] = DateTime.Now.ToString("HH:mm");
                row["Date"] = DateTime.Now.ToString("d");
                row["TableNumber"] = this.tableNumber;
                row["UserName"] = getUserName();
                row["OrderId"] = orderId;
                if (orderData.Rows.Count > 0) {
                    // HeaderId is zero-padded to 5 digits, so 42 becomes "00042". With no order
                    // rows, BillId and the daily numbers stay DBNull.
                    row["BillId"] = DataService.getInt(orderData.Rows[0]["HeaderId"], 0).ToString("00000");
                    row["DailyBillNumber"] = orderData.Rows[0]["DailyBillNumber"];
                    row["DailyNumber"] = orderData.Rows[0]["DailyNumber"];
                }
                
                if (string.IsNullOrEmpty(orderNo))
                {
                    orderNo = createOrderNo();
                }

                row["OrderNo"] = orderNo;
                string temp = "";
                foreach(DataRow tempRow in orderData.Rows)
                    temp += tempRow["ProductName"].ToString() + ",";
                row["DigerUrunler"] = temp;
                headerTable.Rows.Add(row);
            }
            return headerTable;
        }

        ///format: 0001,0002,0003
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string createOrderNo()
        {
            // The key carries today's short date, so each day counts separately; the date text
            // depends on the current culture. Synchronized locks on the type, so callers in this
            // process each get a different number. For example, stored "7" stores "8" and returns
            // "0008".
            string orderdate = "OrderSerialNumber." + DateTime.Today.ToShortDateString() ;
            string orderNo = DataService.getLocalSettings().getValue(orderdate,"1");
            orderNo = (DataService.int_TryParse(orderNo,1) + 1).ToString();
            DataService.getLocalSettings().setValue(orderdate,orderNo);
            return DataService.int_TryParse(orderNo,1).ToString("0000");
        }

        /// <summary>
        /// Takes the user name from the first order row, or "" when there are no rows.
        /// </summary>
        private string getUserName()
        {
            if (orderData != null)
            {
                if (orderData.Rows.Count > 0)
                    return orderData.Rows[0]["UserName"].ToString();
            }

            return "";
        }




        /// <summary>
        /// Uses the first printer's list as sample data, or a null detail table when nothing was
        /// routed.
        /// </summary>
        public void Design()
        {
            seperateToPrinters("");
            PrintController controller = new PrintController();
            if (ordersByPrinters.Count > 0)
                SetParameters(controller, ordersByPrinters.First().Value, ""); 
            else
                SetParameters(controller, null, ""); 
            controller.Design();

        }


        public void PrintToBillPrinter()
        {
            // Throws when orderData has no rows.
            string userName = orderData.Rows[0]["UserName"].ToString();
            string printer = BillPrintAdapter.getBillPrinter(userName, computerName);
            PrintController controller = new PrintController();
            // A non-empty bill printer bypasses getPrinterName for every row. If getBillPrinter
            // returns "", routing falls back to the per-row search. Unlike Print, a print failure
            // here is not caught.
            seperateToPrinters(printer);
            foreach (KeyValuePair<string, DataTable> pair in ordersByPrinters)
            {
                SetParameters(controller, pair.Value, pair.Key);
                controller.Print();
            }
        }

        public void setDigipanQuesEnabled(bool p)
        {
            this.digipanQueueEnabled = p;
        }

        public string getGeneratedOrderNo()
        {
            return orderNo;
        }

        public void setGeneratedOrderNo(string orderNo)
        {
            this.orderNo = orderNo;
        }

        public void setComputerName(string p)
        {
            this.computerName = p;
        }

        /// <summary>
        /// Loaded on the first lookup and then kept for the life of the process. It is shared by
        /// every instance and by OrderStatePrintAdapter callers, so later setting changes are not
        /// seen.
        /// </summary>
        private static System.Data.DataSet printerSettings = null;
        public static string getPrinterName(
            string productName, string userName, string computerName, string tablePrefix, string productGroup
            )
        {
            if(printerSettings == null)
                printerSettings = DataService.get().getOrderPrinterSetttingsList();
            System.Data.DataSet dsPrinters = printerSettings;

            // Turning "" into null makes findPrinterRows return nothing for the ComputerName
            // strategies, so they are skipped.
            if("".Equals(computerName))
                computerName = null;
                // Tried in order, and the first strategy with any matching row wins. The order is:
                // exact product name, then product group, then "*" for the product in settings,
                // then "*" for the user, computer or table, then "*" for both. Within each level,
                // user comes before computer, which comes before table prefix.
                PrinterSearchStrategy[] stList = new PrinterSearchStrategy[] {
                    new PrinterSearchStrategy("UserName","ProductName",userName,productName),
                    new PrinterSearchStrategy("ComputerName","ProductName",computerName,productName),
                    new PrinterSearchStrategy("TablePrefix","ProductName",tablePrefix,productName),
                    new PrinterSearchStrategy("UserName","ProductGroup",userName,productGroup),
                    new PrinterSearchStrategy("ComputerName","ProductGroup",computerName,productGroup),
                    new PrinterSearchStrategy("TablePrefix","ProductGroup",tablePrefix,productGroup),
                    new PrinterSearchStrategy("UserName","ProductName",userName,"*"),
                    new PrinterSearchStrategy("ComputerName","ProductName",computerName,"*"),
                    new PrinterSearchStrategy("TablePrefix","ProductName",tablePrefix,"*"),
                    new PrinterSearchStrategy("UserName","ProductGroup",userName,"*"),
                    new PrinterSearchStrategy("ComputerName","ProductGroup",computerName,"*"),
                    new PrinterSearchStrategy("TablePrefix","ProductGroup",tablePrefix,"*"),
                    new PrinterSearchStrategy("UserName","ProductName","*",productName),
                    new PrinterSearchStrategy("ComputerName","ProductName","*",productName),
                    new PrinterSearchStrategy("TablePrefix","ProductName","*",productName),
                    new PrinterSearchStrategy("UserName","ProductGroup","*",productGroup),
                    new PrinterSearchStrategy("ComputerName","ProductGroup","*",productGroup),
                    new PrinterSearchStrategy("TablePrefix","ProductGroup","*",productGroup),
                    new PrinterSearchStrategy("UserName","ProductName","*","*"),
                    new PrinterSearchStrategy("ComputerName","ProductName","*","*"),
                    new PrinterSearchStrategy("TablePrefix","ProductName","*","*"),
                    new PrinterSearchStrategy("UserName","ProductGroup","*","*"),
                    new PrinterSearchStrategy("ComputerName","ProductGroup","*","*"),
                    new PrinterSearchStrategy("TablePrefix","ProductGroup","*","*"),
                };
                DataRow [] drFound = new DataRow[0];
                for(int i = 0; i < stList.Length; i++) {
                    drFound = findPrinterRows(dsPrinters, stList[i]);
                    if(drFound.Length>0)
                        break;
                }
                if(!(drFound.Length>0))
                {
                    LogManager.log(i18n.i18n.t("{0} ÜRÜNÜ MUTFAK YAZICI TANIMI YOK. KULLANICI:{1}  BİLGİSAYAR: {2}", new object[] { productName, userName, computerName }));
                    return "";
                }
                // When several settings rows match, the first one returned by Select supplies the
                // printer.
                return drFound[0]["PrinterName"].ToString();
        }

        /// <summary>
        /// Pairs a settings column and value that identify the source (user, computer or table
        /// prefix) with a column and value that identify the product (name or group).
        /// findPrinterRows needs both to match.
        /// </summary>
        class PrinterSearchStrategy
        {
            public string sourceColumn;
            public string targetColumn;
            public string sourceValue;
            public string targetValue;

            public PrinterSearchStrategy(string sourceColumn, string targetColumn, string sourceValue, string targetValue)
            {
                this.sourceColumn = sourceColumn;
                this.targetColumn = targetColumn;
                this.sourceValue = sourceValue;
                this.targetValue = targetValue;
            }

            public PrinterSearchStrategy()
            {
            }

        }

        /// <summary>
        /// Searches only the first table of the settings data set. A null value on either side
        /// returns no rows.
        /// </summary>
        private static DataRow[] findPrinterRows(System.Data.DataSet ds, PrinterSearchStrategy st)
        {
            if(st.sourceValue == null)
                return new DataRow[]{};
            if(st.targetValue == null)
                return new DataRow[]{};
            // For table prefixes, the table number is matched against each non-empty TablePrefix
            // setting with LIKE. For example, prefix "B" matches table "B12". Other sources need
            // an exact match.
            if ("TablePrefix".Equals(st.sourceColumn))
                return ds.Tables[0].Select(string.Format("ISNULL(TablePrefix,'')<>'' AND ISNULL({1},'') LIKE ISNULL(TablePrefix,'')+'%'  AND {2}={3}",
                                                st.sourceColumn, DataService.qs(st.sourceValue), st.targetColumn, DataService.qs(st.targetValue)));
            else
                return ds.Tables[0].Select(string.Format("{0}={1} AND {2}={3}",
                                                st.sourceColumn, DataService.qs(st.sourceValue), st.targetColumn, DataService.qs(st.targetValue)));
        }
    }
}

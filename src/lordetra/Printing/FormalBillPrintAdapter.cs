/*
 * Builds the formal bill (the "formal_bill" design) for one IBillModel and passes it to a
 * PrintController as an order detail table, a one-row footer with total, discount and grand total,
 * and a one-row header. Print and Design each create a fresh controller and run SetParameters;
 * only Print applies a view set through setView. The printer is chosen from the formal bill
 * printer settings by user and computer name, and the form line count and cut suppression come
 * from local settings.
 */
using System;
using System.Linq;
using lordetra.Model;
using lordetra.View;
using lordetra.Data;
using System.Data;
using lordetra.Controller;
using lordetra.Log;

namespace lordetra.Printing
{
    public class FormalBillPrintAdapter
    {
        private IBillModel m_model;
        private string m_userName;
        private decimal discount=0;
        /// <summary>
        /// Optional view handed to the controller before printing; Design does not use it.
        /// </summary>
        private IPrintView customPrintView = null;
        /// <summary>
        /// Static, so it is loaded once and shared by every instance.
        /// </summary>
        private static DataSet printerSettings = null;
        private string m_computerName = "";
        public FormalBillPrintAdapter(IBillModel model)
        {
            m_model = model;
        }

        public void Print()
        {
            PrintController controller = new PrintController();
            if (customPrintView != null)
            {
                controller.setView(customPrintView);
            }
            SetParameters(controller);

            controller.Print();
        }

        private void SetParameters(PrintController controller)
        {
            //Order
            string table = "";
            string operator1 = "";
            string operator2 = "";
            int headerId = 0;

            controller.setDesignId("formal_bill");
            controller.setPrinter(getFormalBillPrinter(m_userName, m_computerName));
            // Both settings default to 0; the cut command is suppressed only when the setting is
            // exactly 1.
            controller.setFormLineCount(DataService.getInt(DataService.getLocalSettings().getValue("FormalBill.FormLineCount", "0"), 0));
            controller.setSuppressCutCommand(DataService.getInt(DataService.getLocalSettings().getValue("FormalBill.SuppressCutCommand", "0"),0)==1);
            

            if (((HasOrderData)m_model).getData(false) != null)
            {
                // Uses a copy with hidden zero-price products removed, leaving the model's DataSet
                // untouched.
                DataTable dt = HiddenProductStripper.CloneAndStripHiddenProducts(((HasOrderData)m_model).getData(false)).Tables[0];
                dt.Columns.Add("ProductNameFirstPart", typeof(string));
                dt.Columns.Add("ProductNameLastPart", typeof(string));
                dt.Columns.Add("QuantityWithProductName", typeof(string));
                dt.Columns.Add("Total", typeof(string));
                dt.Columns.Add("TotalText", typeof(string));
                dt.Columns.Add("PriceText", typeof(string));

                foreach (DataRow row in dt.Rows)
                { 
                    row["ProductNameLastPart"] = row["ProductName"].ToString();
                    row["ProductNameFirstPart"] = row["ProductName"].ToString();
                    row["QuantityWithProductName"] = ProductNameFormatter.formatProductNameWithQty(row);

                    // Total uses the quantity format and TotalText the normal number format, both
                    // for the same line total.
                    row["Total"] = DataService.FormatQty(Order.calcTotal(row));
                    row["TotalText"] = DataService.Format(Order.calcTotal(row));
                    
                    // A name containing dots puts the first segment in the first part and the last
                    // segment in the last part, so "A.B.C" gives "A" and "C". A name without a dot
                    // fills both parts with the whole name.
                    var str = row["ProductName"].ToString().Split('.');
                    if (str.Length > 1)
                    {

                        row["ProductNameLastPart"] = str.Last();
                        row["ProductNameFirstPart"] = str.First();
                    }
                    if ((bool)row["Ikram"])
                        row["PriceText"] = "İKRAM";
                    else
                        row["PriceText"] = DataService.Format((decimal)row["Price"]);
                }

                // The table number, operators and header id are taken before grouping, from the
                // first and last ungrouped rows; headerId stays 0 when there are no rows.
                if (dt.Rows.Count > 0)
                {
                    table = dt.Rows[0]["TableNumber"].ToString();
                    operator1 = dt.Rows[0]["UserName"].ToString();
                    operator2 = dt.Rows[dt.Rows.Count - 1]["UserName"].ToString();

                    headerId = DataService.getInt(dt.Rows[0]["HeaderId"], 0);
                }
                if (FeatureManager.getInstance().isFormalBillProductGroupingEnabled())
                    dt = OrderCompressor.compress(dt);
                controller.setDetailTable(dt);
            }

            //Footer
            DataTable footerTable = new DataTable("Footer");
            footerTable.Columns.Add("Total", typeof(string));
            footerTable.Columns.Add("Discount", typeof(string));
            footerTable.Columns.Add("GrandTotal", typeof(string));
            
            DataRow footerRow = footerTable.NewRow();
            footerRow["Total"] = DataService.Format(this.m_model.getTotal());
            footerRow["Discount"] = "";
            // The first placeholder gets the percentage discount / total * 100, unrounded and held
            // in disAmount; the second gets the amount held in disRate. Example: total 200 and
            // discount 30 give 15, shown as "İskonto %15 (30)" in DataService's number format.
            if (discount > 0)
            {
                string disRate = DataService.Format(discount);
                string disAmount = "0";
                if (m_model.getTotal() != 0)
                    disAmount = DataService.Format((discount / m_model.getTotal()) * 100);
                footerRow["Discount"] = string.Format(i18n.i18n.t("İskonto %{0} ({1})"), disAmount, disRate);
            }
            else
            {
                if (!string.IsNullOrEmpty(m_model.getPreDiscount()))
                {
                    if (m_model.getPreDiscount().Contains("%"))
                        footerRow["Discount"] = string.Format(i18n.i18n.t("İskonto {0} ({1})"), m_model.getPreDiscount(), DataService.Format(m_model.getCalculatedPreDiscountAmount()));
                    else
                        footerRow["Discount"] = "İskonto " + DataService.Format(m_model.getCalculatedPreDiscountAmount());
                }
            }
            // Both the pre-discount amount and the explicit discount are subtracted, so total 200,
            // pre-discount 20 and discount 30 give 150.
            footerRow["GrandTotal"] = DataService.Format(m_model.getTotal() - m_model.getCalculatedPreDiscountAmount()-discount);
            footerTable.Rows.Add(footerRow);
            controller.setFooterTable(footerTable);

            //Header
            DataTable headerTable = new DataTable("Header");
            headerTable.Columns.Add("Hour", typeof(string));
            headerTable.Columns.Add("Date", typeof(string));
            headerTable.Columns.Add("TableNumber", typeof(string));
            headerTable.Columns.Add("FirstOrderUserName", typeof(string));
            headerTable.Columns.Add("LastOrderUserName", typeof(string));
            headerTable.Columns.Add("HeaderId", typeof(int));

            DataRow headerRow = headerTable.NewRow();
            // The header time is the moment of printing, not the order's date.
            headerRow["Hour"] = DateTime.Now.ToString("HH:mm");
            headerRow["Date"] = DateTime.Now.ToString("d");
            headerRow["TableNumber"] = table;
            headerRow["FirstOrderUserName"] = operator1;
            headerRow["LastOrderUserName"] = operator2;
            headerRow["HeaderId"] = headerId;
            headerTable.Rows.Add(headerRow);
            controller.setHeaderTable(headerTable);

            controller.setDocumentName("Hesap Pusulasi");
        }

        /// <summary>
        /// Tries this user, this computer, the '*' user row and the '*' computer row in that order,
        /// and returns the printer of the first matching row. With no match it logs and returns an
        /// empty string.
        /// </summary>
        public string getFormalBillPrinter(string userName, string computerName)
        {
            // Loaded on the first call and kept for the life of the process.
            if (printerSettings == null)
                printerSettings = DataService.get().getFormalBillPrinterSettings();
            DataRow[] rows = printerSettings.Tables[0].Select(string.Format("UserName={0}", DataService.qs(userName)));
            if (rows.Length == 0)
                rows = printerSettings.Tables[0].Select("ComputerName=" + DataService.qs(computerName));
            if (rows.Length == 0)
                rows = printerSettings.Tables[0].Select("UserName='*'");
            
            if (rows.Length == 0)
                rows = printerSettings.Tables[0].Select("ComputerName='*'");
            if (rows.Length == 0)
            {
                LogManager.log(i18n.i18n.t("{0} KULLANICISI VEYA {1} BILGISAYARI ICIN RESMİ ADİSYON YAZICI TANIMI YAPILMAMIŞ.", userName,computerName));
                return "";
            }

            return rows[0]["PrinterName"].ToString();
        }

        public void Design()
        {
             
            PrintController controller = new PrintController();
            SetParameters(controller);

            controller.Design();
        }

        public void setUserName(string userName)
        {
            m_userName = userName;
        }

        public void setComputerName(string p)
        {
            m_computerName = p;
        }

        public void setDiscount(decimal p)
        {
            discount = p;
        }
        
        public void setView(IPrintView printView)
        {
            this.customPrintView = printView;
        }
    }
}

/*
 * Builds the customer bill (the "bill" design) for one IBillModel and hands it to a
 * PrintController as three tables: an "Order" detail table, a one-row "Footer" with totals,
 * discount and payments, and a one-row "Header" with table, bill id, operators and dates. Print,
 * Design and getModel each create a fresh controller and run SetParameters before acting, so every
 * call reads the model, settings and database again. The user and computer names choose the
 * printer through the static getBillPrinter lookup, which CoinsPrintAdapter also uses. A discount
 * set by setDiscount, or loaded from the payment record, takes precedence over the model's
 * pre-discount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lordetra.Model;
using lordetra.View;
using lordetra.Data;
using System.Data;
using lordetra.Controller;
using lordetra.Log;

namespace lordetra.Printing
{
    public class BillPrintAdapter
    {
        private IBillModel m_model;
        private string m_userName;
        private string computerName = "";
        /// <summary>
        /// Explicit discount amount; when above zero it replaces the model's pre-discount in the
        /// footer text and the grand total. SetParameters may also fill it from the payment record,
        /// and because it is a field, that value stays for later Print, Design or getModel calls on
        /// the same instance.
        /// </summary>
        private decimal discount=0;
        
        public BillPrintAdapter(IBillModel model)
        {
            m_model = model;
        }

        public void Print()
        {
            PrintController controller = new PrintController();
            SetParameters(controller);

            controller.Print();
        }

        /// <summary>
        /// Fills the controller in this order: design and printer, then detail, footer and header.
        /// The header uses TableNumber, BillId and the operator names gathered while the detail
        /// table is built, and the footer's payment lookup uses BillId, so the detail step has to
        /// run first.
        /// </summary>
        private void SetParameters(PrintController controller)
        {
            controller.setDesignId("bill");
            controller.setPrinter(getBillPrinter(m_userName, computerName));
            string TableNumber="";
            string Operator1 = "";
            string Operator2 = "";
            int BillId=0;
            //Order
            if (((HasOrderData)m_model).getData(false) != null)
            {
                // Works on a copy with hidden zero-price products removed, so the columns added
                // below never touch the model's own DataSet.
                DataTable orderTable = HiddenProductStripper.CloneAndStripHiddenProducts(((HasOrderData)m_model).getData(false)).Tables[0];
                if (orderTable.Rows.Count > 0)
                {
                    // The operator names come from the users of the first and last order lines,
                    // read before the couvert row is moved.
                    Operator1 = orderTable.Rows[0]["UserName"].ToString();
                    Operator2 = orderTable.Rows[orderTable.Rows.Count - 1]["UserName"].ToString();
                }

                orderTable.TableName = "Order";

                orderTable.Columns.Add("ProductNameFirstPart", typeof(string));
                orderTable.Columns.Add("ProductNameLastPart", typeof(string));
                orderTable.Columns.Add("QuantityWithProductName", typeof(string));
                orderTable.Columns.Add("Total", typeof(string));
                orderTable.Columns.Add("PriceText", typeof(string));


                foreach (DataRow row in orderTable.Rows)
                {
                    row["ProductNameLastPart"] = "**" + row["ProductName"].ToString();
                    row["ProductNameFirstPart"] = row["ProductName"].ToString();
                    row["QuantityWithProductName"] = ProductNameFormatter.formatProductNameWithQty(row);

                    row["Total"] = DataService.Format(Order.calcTotal(row));
                    
                    // These assignments replace the values written a few lines up, so the split
                    // made by Product decides what the design shows.
                    row["ProductNameLastPart"] = Product.getLastPart(row["ProductName"].ToString());
                    row["ProductNameFirstPart"] = Product.getFirstPart(row["ProductName"].ToString());

                    // Complimentary lines print the fixed word "İKRAM" instead of a price.
                    if ((bool)row["Ikram"])
                        row["PriceText"] = "İKRAM";
                    else
                        row["PriceText"] = DataService.Format((decimal)row["Price"]);


                }

                // The couvert row is moved before grouping, so it appears last on the bill whether
                // or not the grouped table is used.
                moveKuverRowToTheEnd(orderTable);

                if(FeatureManager.getInstance().isBillProductGroupingEnabled())
                    controller.setDetailTable(OrderCompressor.compress(orderTable));
                else
                    controller.setDetailTable(orderTable);



                // Table number and bill id are read from whatever row is first after the couvert
                // move, and from the ungrouped orderTable. With no rows, BillId stays 0.
                if (orderTable.Rows.Count > 0)
                {
                    TableNumber = orderTable.Rows[0]["TableNumber"].ToString();


                    BillId = (int)orderTable.Rows[0]["HeaderId"];
                }

            }
            //Footer
            DataTable footerTable = new DataTable("Footer");
            footerTable.Columns.Add("Total", typeof(string));
            footerTable.Columns.Add("Discount", typeof(string));
            footerTable.Columns.Add("DiscountRate", typeof(decimal));
            footerTable.Columns.Add("GrandTotal", typeof(string));
            footerTable.Columns.Add("GrandTotal$", typeof(string));
            footerTable.Columns.Add("GrandTotal€", typeof(string));
            footerTable.Columns.Add("GrandTotal£", typeof(string));
            footerTable.Columns.Add("PrePayments", typeof(string));
            footerTable.Columns.Add("Reminder", typeof(string));
            footerTable.Columns.Add("CashPayment", typeof(decimal));
            footerTable.Columns.Add("CreditPayment", typeof(decimal));
            footerTable.Columns.Add("TicketPayment", typeof(decimal));
            footerTable.Columns.Add("OnlinePayment", typeof(decimal));
            footerTable.Columns.Add("Debit", typeof(decimal));
            
            DataRow footerRow = footerTable.NewRow();
            
            footerRow["Total"] = DataService.Format(m_model.getTotal());

            decimal PrePayments = getPrePayments();
            footerRow["PrePayments"] = DataService.Format(PrePayments);
            footerRow["Discount"] = "";
            footerRow["DiscountRate"] = 0;

            // With the payment print mode on, each payment row overwrites the payment columns, so
            // the last row's values are shown. The discount is taken from the first row with a
            // nonzero value, and only if no discount was set before.
            if (FeatureManager.getInstance().isPaymentPrintBillModEnabled())
            {
                DataSet paymentDs = DataService.get().getPayment(BillId);
                foreach (DataRow row in paymentDs.Tables[0].Rows)
                {
                    footerRow["CashPayment"] = DataService.Format((decimal)row["CashPayment"]);
                    footerRow["CreditPayment"] = DataService.Format((decimal)row["CreditPayment"]);
                    footerRow["TicketPayment"] = DataService.Format((decimal)row["TicketPayment"]);
                    footerRow["OnlinePayment"] = DataService.Format((decimal)row["OnlinePayment"]);
                    footerRow["Debit"] = DataService.Format((decimal)row["Debit"]);
                    if (discount==0)
                        discount = (decimal)row["Discount"];
                }
            }

            // The couvert amount stays 0 unless the feature includes the couvert after discount;
            // it is then left out of the base on which the discount rate is computed.
            decimal kuver = new decimal();
            if (FeatureManager.getInstance().IncludeCouvertAfterDiscount())
                kuver=lordetra.Model.Kuver.KuverManager.getInstance().getKuverAmount(m_model);

            if (discount > 0)
            {
                string disAmount = DataService.Format(discount);
                string disRate = "0";
                // The rate is discount / (total - couvert) * 100, rounded to one decimal. Example:
                // total 110, couvert 10 and discount 20 give 20 / 100 * 100 = 20.0, so the text
                // reads "İskonto %20 (20)" in DataService's number format.
                if (Math.Abs(m_model.getTotal()) > 0.001m)
                {
                    disRate = DataService.Format( Math.Round((discount / (m_model.getTotal() - kuver)) * 100, 1) );    
                }
                footerRow["Discount"] = string.Format(i18n.i18n.t("İskonto %{0} ({1})"), disRate, disAmount);
                footerRow["DiscountRate"] = DataService.getDecimal(disRate,0);
            }
            else
            {
                // Without an explicit discount, the model's pre-discount string is shown. A value
                // containing "%" is printed as given, followed by the computed amount; any other
                // value is printed as "İskonto" plus the amount.
                if (!string.IsNullOrEmpty(m_model.getPreDiscount()))
                {
                    if (m_model.getPreDiscount().Contains("%"))
                    {
                        footerRow["Discount"] = string.Format(i18n.i18n.t("İskonto {0} ({1})"), m_model.getPreDiscount(), DataService.Format(m_model.getCalculatedPreDiscountAmount()));
                    }
                    else
                    {
                        footerRow["Discount"] = "İskonto " + DataService.Format(m_model.getCalculatedPreDiscountAmount());
                    }
                    // This rate is rounded to a whole number, unlike the one-decimal rate above.
                    if (Math.Abs(m_model.getTotal()) > 0.001m)
                        footerRow["DiscountRate"] = DataService.Format(Math.Round(m_model.getCalculatedPreDiscountAmount() / (m_model.getTotal() - kuver) * 100));
                }
            }

            // Example: total 100, no explicit discount and a pre-discount amount of 15 give 85;
            // with 30 prepaid for the table, Reminder is 55.
            decimal grandTotal = m_model.getTotal() - (discount > 0 ? discount : m_model.getCalculatedPreDiscountAmount());
            footerRow["GrandTotal"] = DataService.Format(grandTotal);
            footerRow["Reminder"] = DataService.Format(grandTotal - PrePayments);

            // The same grand total, converted from the default currency into dollars, euros and
            // pounds by ExchangeRatesModel.
            footerRow["GrandTotal$"] = DataService.Format( ExchangeRatesModel.getInstance().FromDefaultCurrency("$", grandTotal));
            footerRow["GrandTotal€"] = DataService.Format(ExchangeRatesModel.getInstance().FromDefaultCurrency("€", grandTotal));
            footerRow["GrandTotal£"] = DataService.Format(ExchangeRatesModel.getInstance().FromDefaultCurrency("£", grandTotal));

            footerTable.Rows.Add(footerRow);
            controller.setFooterTable(footerTable);

            //Header
            DataTable headerTable = new DataTable("Header");
            headerTable.Columns.Add("Hour", typeof(string));
            headerTable.Columns.Add("Date", typeof(string));
            headerTable.Columns.Add("TableNumber", typeof(string));
            headerTable.Columns.Add("BillId", typeof(string));
            headerTable.Columns.Add("FirstOrderUserName", typeof(string));
            headerTable.Columns.Add("LastOrderUserName", typeof(string));
            headerTable.Columns.Add("DailyBillNo", typeof(int));
            headerTable.Columns.Add("DailyBillNumber", typeof(int));
            headerTable.Columns.Add("DailyNumber", typeof(int));
            
            // The header date is the Date of the first row of the model's unstripped data, with
            // the current time as the fallback passed to DataService.getDateTime.
            DateTime date = DateTime.Now;
            // Calls getData again, with the same null check used above.
            if(((HasOrderData)m_model).getData(false) != null && ((HasOrderData)m_model).getData(false).Tables[0].Rows.Count > 0)
                date=DataService.getDateTime(((HasOrderData)m_model).getData(false).Tables[0].Rows[0]["Date"],DateTime.Now);

            DataRow headerRow = headerTable.NewRow();
            headerRow["Hour"] = date.ToString("HH:mm");
            headerRow["Date"] = date.ToString("d");
            headerRow["TableNumber"] = TableNumber;
            // The bill id is zero-padded to five digits, so 42 becomes "00042".
            headerRow["BillId"] = BillId.ToString("00000");
            headerRow["FirstOrderUserName"] = Operator1;
            headerRow["LastOrderUserName"] = Operator2;
            headerRow["DailyBillNo"] = getDailyBillNo(BillId);
            // DailyBillNumber and DailyNumber are copied from the first row of the unstripped
            // data; with no rows they stay DBNull in the header.
            if (((HasOrderData)m_model).getData(false) != null && ((HasOrderData)m_model).getData(false).Tables[0].Rows.Count > 0)
            {
                headerRow["DailyBillNumber"] = ((HasOrderData)m_model).getData(false).Tables[0].Rows[0]["DailyBillNumber"];
                headerRow["DailyNumber"] = ((HasOrderData)m_model).getData(false).Tables[0].Rows[0]["DailyNumber"];
            }
            // A sub-bill appends its own number to the table, so table "12" and sub-bill 2 print
            // as "12/2".
            if (m_model is SubBillModel)
            {
                headerRow["TableNumber"] = TableNumber + "/" + (m_model as SubBillModel).getBillNumber();
            }
            headerTable.Rows.Add(headerRow);
            controller.setHeaderTable(headerTable);

            controller.setDocumentName("Hesap Pusulasi");
        }

        /// <summary>
        /// Only the first row that KuverManager recognises as couvert is moved. A copy of its
        /// values is appended and the original removed, so the table keeps the same rows with that
        /// one at the end, and the other rows keep their order.
        /// </summary>
        private void moveKuverRowToTheEnd(DataTable detailTable)
        {
            DataRow foundRow = null;
            foreach(DataRow row in detailTable.Rows)
            {
                if(lordetra.Model.Kuver.KuverManager.getInstance().isKuver(DataService.getString(row["ProductName"])))
                {
                    foundRow = row;
                    break;
                }
            }
            if (foundRow != null)
            {
                detailTable.Rows.Add(foundRow.ItemArray);
                detailTable.Rows.Remove(foundRow);
            }
        }

        private int getDailyBillNo(int headerId)
        {
            return DataService.get().getDailyBillNo(headerId);
        }

        private int getDailyBillNumber()
        {
            return DataService.get().getDailyBillNumber();
        }

        /// <summary>
        /// Prepayments are looked up by the model's table number, not by bill id.
        /// </summary>
        private decimal getPrePayments()
        {
            PrePayment pre = new PrePayment();
            pre.setTableNumber(m_model.getTableNumber());
            return pre.getTotal();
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

        public PrintModel getModel()
        {
            PrintController controller = new PrintController();
            SetParameters(controller);
            return controller.getModel();
        }

        /// <summary>
        /// Tries, in order, a row for this exact user, one for this computer, a user wildcard '*'
        /// row and a computer wildcard '*' row, and takes the first row of the first non-empty
        /// match. With no match it logs the missing setting and returns an empty string.
        /// </summary>
        public static string getBillPrinter(string userName, string computerName)
        {
            // Settings are loaded on the first call and kept in the static field for every later
            // call and instance; nothing in this class reloads them.
            if (billPrinterSettings == null)
                billPrinterSettings = DataService.get().getBillPrinterSetttingsList();
            DataRow[] rows = billPrinterSettings.Tables[0].Select(string.Format("UserName={0}",DataService.qs(userName)));
            if (rows.Length == 0)
                rows = billPrinterSettings.Tables[0].Select("ComputerName=" + DataService.qs(computerName));
            if (rows.Length == 0)
                rows = billPrinterSettings.Tables[0].Select("UserName='*'");
            
            if (rows.Length == 0)
                rows = billPrinterSettings.Tables[0].Select("ComputerName='*'");

            if (rows.Length==0)
            {
                LogManager.log(i18n.i18n.t("{0} KULLANICISI VEYA {1} BILGISAYARI ICIN PUSULA YAZICISI TANIMI YAPILMAMIŞ.",userName,computerName));
                return "";
            }

            return rows[0]["PrinterName"].ToString();
        }

        private static DataSet billPrinterSettings = null;

        public void setComputerName(string p)
        {
            computerName = p;
        }


        public void setDiscount(decimal p)
        {
            discount = p;
        }

        
    }
}

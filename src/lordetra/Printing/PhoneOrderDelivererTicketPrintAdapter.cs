/*
 * Prepares the "phone_order" document for a phone order and either prints it or opens it in the
 * designer. SetParameters fills a PrintController with a Detail table built from the order items
 * plus display columns, a Footer with total, balance, discount and grand total, and a Header with
 * customer, address and order fields. Print and Design differ only in the final controller call.
 * The printer is chosen from the user name on the first item row and a computer name that stays
 * empty unless setComputerName is called first.
 */
using System;
using System.Data;
using System.Linq;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.PhoneOrder;

namespace lordetra.Printing
{
    public class PhoneOrderDelivererTicketPrintAdapter
    {
        private PhoneOrderModel m_model;
        /// <summary>
        /// Stays empty until setComputerName runs and is passed as-is to
        /// BillPrintAdapter.getBillPrinter.
        /// </summary>
        private string computerName = "";

        public PhoneOrderDelivererTicketPrintAdapter(lordetra.Model.PhoneOrder.PhoneOrderModel model)
        {
            this.m_model = model;
        }

        public void Print()
        {
            PrintController PrintController = new PrintController();
            SetParameters(PrintController);
            PrintController.Print();
        }

        private void SetParameters(PrintController controller)
        {
            controller.setDesignId("phone_order");
            // getUserName reads the first item row, so the order needs at least one item even
            // though the null check on the item data comes after this call.
            controller.setPrinter(BillPrintAdapter.getBillPrinter(getUserName(), getComputerName()));

            if (m_model.Items.getData() != null)
            {
                // Hidden products are stripped first; grouping through OrderCompressor happens
                // only when the feature flag is on.
                DataTable tableForBill = HiddenProductStripper.CloneAndStripHiddenProducts(m_model.Items.getData().Tables[0]);
                if (FeatureManager.getInstance().isPhoneOrderBillProductGroupingEnabled())
                    tableForBill = OrderCompressor.compress(tableForBill, true, "1=1");

                tableForBill.Columns.Add("PriceText", typeof(string));
                tableForBill.TableName = "Detail";

                tableForBill.Columns.Add("ProductNameFirstPart", typeof(string));
                tableForBill.Columns.Add("ProductNameLastPart", typeof(string));
                tableForBill.Columns.Add("QuantityWithProductName", typeof(string));

                // Total is added only when missing, because adding a column whose name already
                // exists makes DataColumnCollection.Add throw.
                if (tableForBill.Columns.IndexOf("Total") == -1)
                {
                    tableForBill.Columns.Add("Total", typeof(decimal));
                }
                tableForBill.Columns.Add("TotalText", typeof(string));

                foreach (DataRow row in tableForBill.Rows)
                {
                    row["ProductNameLastPart"] = row["ProductName"].ToString();
                    row["ProductNameFirstPart"] = row["ProductName"].ToString();
                    // Example: "A.B.C" gives first part "A" and last part "C"; a name without a
                    // dot keeps the full name in both.
                    string[] tokens = row["ProductName"].ToString().Split('.');
                    if (tokens.Length > 1)
                    {
                        row["ProductNameLastPart"] = tokens.Last();
                        row["ProductNameFirstPart"] = tokens.First();
                    }

                    row["QuantityWithProductName"] = ProductNameFormatter.formatProductNameWithQty(row);

                    // The cast requires the Ikram column to hold a non-null boolean.
                    if ((bool)row["Ikram"])
                        row["PriceText"] = "İKRAM";
                    else
                        row["PriceText"] = DataService.Format(DataConverter.toFloat(row["Price"]));

                    // A zero Total is recomputed as quantity × price rounded to two decimals, with
                    // Math.Round halving to even; a total that is still zero prints as "İKRAM".
                    if (DataService.getDecimal(row["Total"]) == 0) row["Total"] = Decimal.Round(Math.Round(DataService.getDecimal(row["Quantity"], 0) * DataService.getDecimal(row["Price"], 0) * 100) / 100, 2, MidpointRounding.AwayFromZero);
                    if (DataService.getDecimal(row["Total"]) == 0)
                        row["TotalText"] = "İKRAM";
                    else row["TotalText"] = DataService.Format(DataService.getDecimal(row["Total"]));
                }
                controller.setDetailTable(tableForBill);
            }

            #region header, footer, document name

            DataTable footer = new DataTable("Footer");

            footer.Columns.Add("Total", typeof(string));
            footer.Columns.Add("Balance", typeof(decimal));
            footer.Columns.Add("BalanceText", typeof(string));
            footer.Columns.Add("Discount", typeof(decimal));
            footer.Columns.Add("DiscountText", typeof(string));
            footer.Columns.Add("GrandTotal", typeof(decimal));

            DataRow footerRow = footer.NewRow();
            // Total is stored as formatted text, and GrandTotal later reads it back through
            // DataService.getDecimal.
            footerRow["Total"] = DataService.Format(m_model.getTotal().Total);
            footer.Rows.Add(footerRow);
            controller.setFooterTable(footer);

            DataTable header = new DataTable("Header");

            header.Columns.Add("Hour", typeof(string));
            header.Columns.Add("Date", typeof(string));
            header.Columns.Add("CustomerName", typeof(string));
            header.Columns.Add("PhoneNumber", typeof(string));
            header.Columns.Add("OrderOwnerName", typeof(string));
            header.Columns.Add("Address1", typeof(string));
            header.Columns.Add("Address2", typeof(string));
            header.Columns.Add("Deliverer", typeof(string));
            header.Columns.Add("OrderNo", typeof(string));
            header.Columns.Add("PaymentNote", typeof(string));
            header.Columns.Add("PaymentDetail", typeof(string));
            header.Columns.Add("Directions", typeof(string));
            header.Columns.Add("CustomerNote", typeof(string));
            header.Columns.Add("Balance", typeof(decimal));
            header.Columns.Add("BalanceText", typeof(string));
            header.Columns.Add("CreationTime", typeof(DateTime));
            header.Columns.Add("HeaderId", typeof(int));
            header.Columns.Add("DailyNumber", typeof(int));

            DataRow headerRow = header.NewRow();
            headerRow["Hour"] = m_model.CreationTime.ToString("HH:mm");
            headerRow["Date"] = m_model.CreationTime.ToString("d");
            headerRow["CreationTime"] = m_model.CreationTime;
            headerRow["CustomerName"] = m_model.CustomerName;
            headerRow["PhoneNumber"] = m_model.PhoneNumber;
            headerRow["OrderOwnerName"] = m_model.OrderOwnerName;
            headerRow["Address1"] = m_model.getAddress1();
            headerRow["Address2"] = m_model.getAddress2();
            headerRow["Deliverer"] = m_model.Deliverer;
            headerRow["OrderNo"] = m_model.OrderNo;
            headerRow["PaymentNote"] = m_model.PaymentNote;
            headerRow["Directions"] = m_model.Directions;
            headerRow["CustomerNote"] = m_model.CustomerNote;
            headerRow["HeaderId"] = m_model.HeaderId;
            headerRow["PaymentDetail"] = m_model.PaymentDetail;
            headerRow["DailyNumber"] = m_model.PhoneOrderDailyNumber;

            header.Rows.Add(headerRow);
            controller.setHeaderTable(header);

            controller.setDocumentName("Sipariş");
            #endregion header, footer

            #region balance
            // The balance is looked up by customer name; these rows are already in their tables,
            // so values set now still reach the printout.
            decimal bill_cari = DataService.get().getAccountBalance(m_model.CustomerName);
            headerRow["Balance"] = bill_cari;
            // A balance within 0.01 of zero leaves BalanceText empty, whether it is owed or in
            // credit.
            if (Math.Abs(bill_cari) > 0.01M)
                headerRow["BalanceText"] = "Bakiyeniz " + DataService.Format(bill_cari);
            else
                headerRow["BalanceText"] = "";

            footerRow["Balance"] = bill_cari;
            footerRow["BalanceText"] = headerRow["BalanceText"];
            #endregion

            #region discount

            footerRow["Discount"] = m_model.Discount;
            footerRow["DiscountText"] = "";

            // Any nonzero discount, negative ones included, gets a text line.
            if (m_model.Discount != 0)
            {
                footerRow["DiscountText"] = "İskonto " + DataService.Format(m_model.Discount);
            }

            #endregion discount

            // Example: a total of 120.00 and a discount of 20.00 give a GrandTotal of 100.00.
            footerRow["GrandTotal"] = DataService.getDecimal(footerRow["Total"]) - m_model.Discount;
        }

        private string getComputerName()
        {
            return computerName;
        }

        private string getUserName()
        {
            // Throws if the item table has no rows.
            return m_model.Items.getData().Tables[0].Rows[0]["UserName"].ToString();
        }

        /// <summary>
        /// Uses the same parameters as Print, so the designer works with this order's real data.
        /// </summary>
        public void Design()
        {
            PrintController PrintController = new PrintController();
            SetParameters(PrintController);
            PrintController.Design();
        }

        public void setComputerName(String p)
        {
            computerName = p;
        }
    }
}

/*
 * Builds and sends the invoice document. The constructor keeps copies of the header, detail and
 * totals tables. Print and Design each create a fresh PrintController, load it through
 * SetParameters, and then either print or open the designer. SetParameters works on further
 * copies: it adds net-of-VAT prices to the detail rows, the grand total in words to the footer,
 * and the current time and date to the header. Because the stored copies are never changed, both
 * entry points can be called repeatedly.
 */
using System;
using System.Data;
using lordetra.Controller;
using lordetra.Data;
using lordetra.Log;
using lordetra.Model;

namespace lordetra.Printing
{
    public class InvoicePrintAdapter
    {
        private DataTable header;
        private DataTable detail;
        private DataTable totals;

        /// <summary>
        /// Reads the same data set three times. The table names must exist in it, otherwise the
        /// indexer returns null and Copy throws.
        /// </summary>
        public InvoicePrintAdapter(lordetra.Model.InvoiceModel model) : this(model.getInvoiceData().Tables["header"], model.getInvoiceData().Tables["details"], model.getInvoiceData().Tables["total"])
        {
            
        }

        public InvoicePrintAdapter(DataTable header, DataTable detail, DataTable totals)
        {
            // Copies keep later edits by the caller from changing what gets printed.
            this.header = header.Copy();
            this.detail = detail.Copy();
            this.totals = totals.Copy();
        }

        public void Print()
        {
            PrintController controller = new PrintController();
            SetParameters(controller);
            controller.Print();
        }

        public void Design()
        {
            PrintController controller = new PrintController();
            SetParameters(controller);
            controller.Design();
        }

        private void SetParameters(PrintController controller)
        {
            controller.setDesignId("invoice");
            controller.setPrinter(SettingsModel.getFaturaYazicisi());

            DataTable detail = this.detail;
            // Everything below adds columns and values to the table this call returns, not to the
            // stored copy.
            detail = HiddenProductStripper.CloneAndStripHiddenProducts(detail);
            // A numeric net price is kept next to its formatted text, so the layout can either
            // calculate with it or show it.
            DataColumn column1 = new DataColumn("PriceWithoutVatF", typeof(decimal));
            DataColumn column2 = new DataColumn("PriceWithoutVat", typeof(string));

            detail.Columns.Add(column1);
            detail.Columns.Add(column2);

            foreach (DataRow row in detail.Rows)
            {
                decimal vatRate = DataService.getDecimal(row["VatRate"], 0);
                decimal price = DataService.getDecimal(row["Price"], 0);
                // Backs VAT out of a gross price: net = price * 100 / (100 + rate), rounded to 2
                // places. For example, price 118 at rate 18 gives 100.00. A missing rate reads as
                // 0, so the price is treated as already net.
                decimal vatValue = Math.Round((price / (100 + vatRate)) * 100, 2);
                row["PriceWithoutVatF"] = vatValue;
                row["PriceWithoutVat"] = DataService.Format(vatValue);
            }

            controller.setDetailTable(detail);


            DataTable dt = this.totals.Copy();
            dt.Columns.Add(new DataColumn("GrandTotalText", typeof(string)));
            // Only the first totals row is used; an empty totals table makes this line throw.
            dt.Rows[0]["GrandTotalText"] = MoneyToText.RepresentMoneyAsText(DataService.StringToDecimal(dt.Rows[0]["GrandTotal"].ToString()));
            controller.setFooterTable(dt); 




            DataTable dth = this.header.Copy();
            dth.Columns.Add("Hour", typeof(string));
            dth.Columns.Add("Date", typeof(string));
            DataRow rowh = dth.Rows[0];
            // Stamps the print time, not the invoice time. Date uses the current culture's short
            // date pattern.
            rowh["Hour"] = DateTime.Now.ToString("HH:mm");
            rowh["Date"] = DateTime.Now.ToString("d");
            controller.setHeaderTable(dth);
            controller.setDocumentName("Fatura");
        }

    }
}

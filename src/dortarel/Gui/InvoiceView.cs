/*
 * Builds the invoice dialog from the model's invoice data set: the "header" table gives the
 * proposed invoice number, and "details" and "total" fill two read-only grids. On save, the typed
 * number goes to InvoiceNumbers.consume first, then the number, name and identification number are
 * stored on the model and the invoice is printed. The dialog closes with OK only when all three
 * steps return; any exception is shown as a message and the dialog stays open for correction.
 */
using System;
using System.Data;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Model;
using lordetra.Printing;

namespace dortarel.Gui
{
    /// <summary>
    /// Invoice of a paid bill: shows its lines and totals, takes the invoice number, customer name
    /// and identity/tax number, stores them on the payment and prints the invoice.
    /// </summary>
    public class InvoiceView : BaseForm
    {
        private readonly InvoiceModel model;
        private readonly TextBox invoiceNo = new TextBox { Width = 200 };
        private readonly TextBox customerName = new TextBox { Width = 300 };
        private readonly TextBox identificationNo = new TextBox { Width = 200 };

        /// <summary>
        /// The customer given, or else the customer name given, fills the customer fields.
        /// </summary>
        public InvoiceView(InvoiceModel model, Customer customer, Form owner, string customerName, bool eFatura)
        {
            this.model = model;
            Text = i18n.i18n.t("Fatura");
            Width = 700;
            Height = 500;
            DataSet data = model.getInvoiceData();
            // Row 0 of the header table is read, so the data set needs at least one header row, or
            // the constructor throws.
            invoiceNo.Text = DataService.getString(data.Tables["header"].Rows[0]["InvoiceNo"]);
            Customer c = customer ?? model.GetCustomer();
            // Only a null customerName falls back to the customer's name: passing "" with a
            // customer set leaves the field empty. The identification number has no override and
            // comes from the customer alone.
            this.customerName.Text = customerName ?? (c != null ? c.CustomerName : "");
            identificationNo.Text = c != null ? c.TaxNumber : "";

            FlowLayoutPanel fields = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 70 };
            fields.Controls.Add(new Label { Text = i18n.i18n.t("Fatura No"), AutoSize = true });
            fields.Controls.Add(invoiceNo);
            fields.Controls.Add(new Label { Text = i18n.i18n.t("Müşteri"), AutoSize = true });
            fields.Controls.Add(this.customerName);
            fields.Controls.Add(new Label { Text = i18n.i18n.t("TC Kimlik / Vergi No"), AutoSize = true });
            fields.Controls.Add(identificationNo);

            DataGridView details = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, DataSource = data.Tables["details"] };
            DataGridView totals = new DataGridView { Dock = DockStyle.Bottom, Height = 60, ReadOnly = true, DataSource = data.Tables["total"] };
            Button save = new Button { Text = i18n.i18n.t("Kaydet ve Yazdır"), Dock = DockStyle.Bottom, Height = 40 };
            save.Click += save_Click;
            // The Fill grid is added first and is therefore docked last, taking only the space
            // left by the top panel, the totals grid and the button. Save, added after the totals
            // grid, sits below it.
            Controls.Add(details);
            Controls.Add(totals);
            Controls.Add(save);
            Controls.Add(fields);
        }

        private void save_Click(object sender, EventArgs e)
        {
            try
            {
                // If this call throws, nothing is stored or printed.
                InvoiceNumbers.consume(invoiceNo.Text);
                model.updateInvoiceInfo(invoiceNo.Text, customerName.Text, identificationNo.Text, false, false, "", "");
                new InvoicePrintAdapter(model).Print();
                // Closes the modal dialog with OK only after printing has returned.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message);
            }
        }
    }
}

/*
 * Builds a dialog for a FastReport print with three choices: a design file name from the .frx
 * files in designsPath, a printer name and a copy count. The current options decide what is
 * preselected. Clicking OK copies the choices back into the same FrxPrintOptions object and calls
 * SaveSettings, and the button's DialogResult then closes the dialog.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace dortarel.Printing
{
    /// <summary>
    /// Asks which design (.frx in the designs folder), printer and copy count a FastReport print
    /// uses; OK writes the choice into the options and saves them.
    /// </summary>
    public class PrintDialog : Form
    {
        private readonly FrxPrintOptions options;
        /// <summary>
        /// DropDownList allows only the listed design files. When ReportFileName is not among them,
        /// nothing ends up selected.
        /// </summary>
        private readonly ComboBox design = new ComboBox { Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Editable, so a printer name that is not installed can still be typed.
        /// </summary>
        private readonly ComboBox printer = new ComboBox { Width = 300 };
        /// <summary>
        /// Limits the copy count to the range 1 to 99.
        /// </summary>
        private readonly NumericUpDown copies = new NumericUpDown { Minimum = 1, Maximum = 99, Value = 1 };

        public PrintDialog(string designsPath, FrxPrintOptions options, FastReport.Report report)
        {
            this.options = options;
            Text = i18n.i18n.t("Yazdır");
            Width = 360;
            Height = 260;
            // A missing folder leaves the design list empty instead of throwing.
            if (Directory.Exists(designsPath))
                foreach (string f in Directory.GetFiles(designsPath, "*.frx"))
                    design.Items.Add(Path.GetFileName(f));
            design.SelectedItem = options.ReportFileName;
            foreach (string p in PrinterSettings.InstalledPrinters)
                printer.Items.Add(p);
            // An empty saved printer falls back to the default printer name.
            printer.Text = string.IsNullOrEmpty(options.Printer) ? options.getDefaultPrinterName() : options.Printer;
            // A count of 0 or less keeps the value 1, and a count of 150 is clamped to 99.
            if (options.Copies > 0)
                copies.Value = Math.Min(options.Copies, 99);

            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.Add(new Label { Text = i18n.i18n.t("Tasarım"), AutoSize = true });
            panel.Controls.Add(design);
            panel.Controls.Add(new Label { Text = i18n.i18n.t("Yazıcı"), AutoSize = true });
            panel.Controls.Add(printer);
            panel.Controls.Add(new Label { Text = i18n.i18n.t("Kopya"), AutoSize = true });
            panel.Controls.Add(copies);
            // Because the button carries DialogResult.OK, ShowDialog returns OK after ok_Click has
            // run.
            Button ok = new Button { Text = i18n.i18n.t("Tamam"), DialogResult = DialogResult.OK };
            ok.Click += ok_Click;
            panel.Controls.Add(ok);
            Controls.Add(panel);
            // Pressing Enter acts as clicking OK.
            AcceptButton = ok;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // With no design selected, the previous ReportFileName is kept.
            if (design.SelectedItem != null)
                options.ReportFileName = design.SelectedItem.ToString();
            options.Printer = printer.Text;
            options.Copies = (int)copies.Value;
            options.SaveSettings();
        }
    }
}

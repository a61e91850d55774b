using System;
using System.Data;
using System.Windows.Forms;
using lordetra.Model;

namespace dortarel.Printing
{
    /// <summary>
    /// Edits the dot-matrix layout: one grid per page part (header, details, footer), each row a
    /// printed column with its line, column, length, alignment and font. Save raises OnSave.
    /// </summary>
    public class DotMatrixPrintDesign : Form
    {
        public event EventHandler OnSave;

        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };

        public DotMatrixPrintDesign()
        {
            Text = i18n.i18n.t("Yazıcı Tasarımı");
            Width = 800;
            Height = 500;
            Button save = new Button { Text = i18n.i18n.t("Kaydet"), Dock = DockStyle.Bottom, Height = 40 };
            save.Click += delegate { if (OnSave != null) OnSave(this, EventArgs.Empty); };
            Controls.Add(tabs);
            Controls.Add(save);
        }

        public void setDesignData(DataSet designData)
        {
            tabs.TabPages.Clear();
            foreach (DataTable table in designData.Tables)
            {
                TabPage page = new TabPage(table.TableName);
                page.Controls.Add(new DataGridView { Dock = DockStyle.Fill, DataSource = table });
                tabs.TabPages.Add(page);
            }
        }

        /// <summary>
        /// The model names the printer the layout is for.
        /// </summary>
        public void setModel(PrintModel model)
        {
            Text = i18n.i18n.t("Yazıcı Tasarımı") + " - " + model.getPrinter();
        }
    }
}

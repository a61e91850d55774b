/*
 * Three tabs edit the kitchen, bill and formal bill printer tables, bound straight to the DataSets
 * the controller passes in. bind rebinds a grid and turns its user and product columns into
 * drop-downs. The kitchen grid is bound only in setProductList, so the kitchen list must arrive
 * before the products. "Tüm Ürünleri Ekle" routes every product not yet listed to the printer
 * chosen in the box. Save first commits the grids' pending edits, then raises DoSave and shows any
 * exception its handler throws.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using lordetra.Model;
using lordetra.View;
using dortarel.Gui;

namespace lordetra.Gui
{
    /// <summary>
    /// Printer settings: the kitchen (OrderPrinter), bill (BillPrinter) and formal bill
    /// (FormalBillPrinter) rows, edited in place in the data sets the controller saves on DoSave.
    /// A "*" in the user, computer or product column matches any, as the print adapters read it.
    /// </summary>
    public class PrinterSettingsView : dortarel.Gui.BaseForm, IPrinterSettingsView
    {
        private DataGridView orderPrinterGrid;
        private DataGridView billPrinterGrid;
        private DataGridView formalBillPrinterGrid;
        private ComboBox printerCombo;
        /// <summary>
        /// Kept without being bound until setProductList, so its product column can be built from
        /// the products.
        /// </summary>
        private DataSet orderPrinters;
        private DataSet products;
        /// <summary>
        /// Empty until setUserList, so a grid bound before then offers only "*" in its user column.
        /// </summary>
        private string[] userNames = new string[0];

        public event EventHandler DoSave;
        public event EventHandler DoAddAllUrun;

        public PrinterSettingsView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            TabControl tabs = new TabControl();
            TabPage orderPage = new TabPage("Mutfak Yazıcıları");
            TabPage billPage = new TabPage("Pusula Yazıcıları");
            TabPage formalBillPage = new TabPage("Resmi Adisyon Yazıcıları");
            orderPrinterGrid = newGrid();
            billPrinterGrid = newGrid();
            formalBillPrinterGrid = newGrid();
            printerCombo = new ComboBox();

            printerCombo.Size = new Size(200, 30);
            foreach (string printer in PrinterSettings.InstalledPrinters)
                printerCombo.Items.Add(printer);
            FlowLayoutPanel orderButtons = new FlowLayoutPanel();
            orderButtons.Dock = DockStyle.Bottom;
            orderButtons.Height = 70;
            orderButtons.Controls.Add(printerCombo);
            TableSelectionView.addButton(orderButtons, "Tüm Ürünleri Ekle", addAll_Click);
            orderPage.Controls.Add(orderPrinterGrid);
            orderPage.Controls.Add(orderButtons);
            billPage.Controls.Add(billPrinterGrid);
            formalBillPage.Controls.Add(formalBillPrinterGrid);

            tabs.Dock = DockStyle.Fill;
            tabs.TabPages.AddRange(new TabPage[] { orderPage, billPage, formalBillPage });
            FlowLayoutPanel altPanel = new FlowLayoutPanel();
            altPanel.Dock = DockStyle.Bottom;
            altPanel.Height = 70;
            TableSelectionView.addButton(altPanel, "Kaydet", save_Click);
            TableSelectionView.addButton(altPanel, "Çıkış", (s, e) => View(false));

            Controls.Add(tabs);
            Controls.Add(altPanel);
            Name = "PrinterSettingsView";
            Text = "Yazıcı Ayarları";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(900, 600);
        }

        private DataGridView newGrid()
        {
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.RowHeadersWidth = 30;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // A cell value the grid cannot show or parse, such as one missing from a combo column,
            // is dropped without an exception being thrown.
            grid.DataError += (s, e) => { e.ThrowException = false; };
            grid.DataBindingComplete += (s, e) =>
            {
                // Runs after every bind: Id is hidden, the known columns get translated headers,
                // and any other column keeps its own name.
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    column.Visible = column.DataPropertyName != "Id";
                    // The same index i is used in both arrays, so the two lists must stay in the
                    // same order; for example "ProductName" is at 3 and gets "Ürün".
                    int i = Array.IndexOf(new string[] { "UserName", "ComputerName", "TablePrefix", "ProductName", "ProductGroup", "PrinterName" }, column.DataPropertyName);
                    if (i >= 0)
                        column.HeaderText = i18n.i18n.t(new string[] { "Kullanıcı", "Bilgisayar", "Masa Öneki", "Ürün", "Ürün Grubu", "Yazıcı" }[i]);
                }
            };
            return grid;
        }

        private void save_Click(object sender, EventArgs e)
        {
            foreach (DataGridView grid in new DataGridView[] { orderPrinterGrid, billPrinterGrid, formalBillPrinterGrid })
            {
                // Commits the cell being edited into its row before the currency manager is asked
                // about the current row.
                grid.EndEdit();
                if (grid.DataSource == null)
                    continue;
                // The row being edited is kept, an empty row begun for adding is dropped.
                CurrencyManager list = (CurrencyManager)BindingContext[grid.DataSource];
                // Position is -1 when the list has no rows.
                DataRowView current = list.Position >= 0 ? list.Current as DataRowView : null;
                // A row whose values are all empty strings, DBNull included, counts as a blank
                // added row and is cancelled. A new row with only a printer typed in is kept.
                if (current != null && Array.Exists(current.Row.ItemArray, v => v.ToString() != ""))
                    list.EndCurrentEdit();
                else
                    list.CancelCurrentEdit();
            }
            // An exception from the save handler is shown to the user, and the form stays open
            // with its edits.
            try
            {
                if (DoSave != null)
                    DoSave(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex);
            }
        }

        /// <summary>
        /// Every product not yet routed by name gets a row for all users ("*") to the printer
        /// chosen beside the button.
        /// </summary>
        private void addAll_Click(object sender, EventArgs e)
        {
            if (orderPrinters == null || products == null)
                return;
            DataTable table = orderPrinters.Tables[0];
            foreach (DataRow product in products.Tables[0].Rows)
            {
                // Deleted rows are skipped, since reading a field of a deleted row throws.
                if (product.RowState == DataRowState.Deleted)
                    continue;
                string productName = product["ProductName"].ToString();
                // Any existing row naming the product, whatever its user or printer, counts as
                // already routed; the name goes through DataService.qs before entering the filter.
                if (table.Select("ProductName=" + lordetra.Data.DataService.qs(productName)).Length > 0)
                    continue;
                DataRow row = table.NewRow();
                row["UserName"] = "*";
                row["ProductName"] = productName;
                // The box's text may be typed as well as picked, and it is empty when nothing is
                // chosen.
                row["PrinterName"] = printerCombo.Text;
                table.Rows.Add(row);
            }
            // Bound again, so the grid shows the rows added.
            bind(orderPrinterGrid, orderPrinters);
            if (DoAddAllUrun != null)
                DoAddAllUrun(this, EventArgs.Empty);
        }

        /// <summary>
        /// The user column offers "*" and the users, the product column "*" and the products.
        /// </summary>
        private void bind(DataGridView grid, DataSet data)
        {
            // Clearing the source and columns first makes the columns be generated anew, so combo
            // columns from an earlier bind do not remain.
            grid.DataSource = null;
            grid.Columns.Clear();
            grid.DataSource = data.Tables[0];
            // A copy is walked, because replaceWithCombo removes and inserts columns in the live
            // collection.
            foreach (DataGridViewColumn column in new System.Collections.ArrayList(grid.Columns))
            {
                // Applies to any grid with these columns. The bill grids, bound after the products
                // have arrived, get the product drop-down too.
                if (column.DataPropertyName == "UserName")
                    replaceWithCombo(grid, column, userNames);
                else if (column.DataPropertyName == "ProductName" && products != null)
                    replaceWithCombo(grid, column, productNames());
            }
        }

        private static void replaceWithCombo(DataGridView grid, DataGridViewColumn column, string[] values)
        {
            DataGridViewComboBoxColumn combo = new DataGridViewComboBoxColumn();
            combo.DataPropertyName = column.DataPropertyName;
            combo.HeaderText = column.HeaderText;
            combo.Name = column.Name;
            combo.Items.Add("*");
            foreach (string value in values)
                combo.Items.Add(value);
            // Values already stored stay selectable even when no longer in the list.
            foreach (DataRow row in ((DataTable)grid.DataSource).Rows)
            {
                string value = row[column.DataPropertyName].ToString();
                if (value != "" && !combo.Items.Contains(value))
                    combo.Items.Add(value);
            }
            // The combo is inserted at the removed column's index and given its display position,
            // so the column stays where it was shown.
            int index = column.Index;
            int displayIndex = column.DisplayIndex;
            grid.Columns.RemoveAt(index);
            grid.Columns.Insert(index, combo);
            combo.DisplayIndex = displayIndex;
        }

        private string[] productNames()
        {
            DataTable table = products.Tables[0];
            string[] names = new string[table.Rows.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = table.Rows[i]["ProductName"].ToString();
            return names;
        }

        public void setOrderPrinterSettingsList(DataSet data)
        {
            // Only stored here; binding waits for setProductList.
            orderPrinters = data;
        }

        public void setUserList(DataSet dataSet)
        {
            DataTable table = dataSet.Tables[0];
            // Read at the next bind, so grids already bound keep their old user list.
            userNames = new string[table.Rows.Count];
            for (int i = 0; i < userNames.Length; i++)
                userNames[i] = table.Rows[i]["UserName"].ToString();
        }

        /// <summary>
        /// The controller hands the lists over in the order kitchen printers, users, products,
        /// bill printers, formal bill printers; the kitchen grid is bound once the products are in.
        /// </summary>
        public void setProductList(DataSet dataSet)
        {
            products = dataSet;
            // With no kitchen list yet, nothing is bound here and the kitchen grid stays empty.
            if (orderPrinters != null)
                bind(orderPrinterGrid, orderPrinters);
        }

        public void setBillPrinterSettingsList(DataSet data)
        {
            // Uses the users and products set so far, so this needs setUserList and setProductList
            // to have come first.
            bind(billPrinterGrid, data);
        }

        public void setFormalBillPrinterSettingsList(DataSet data)
        {
            bind(formalBillPrinterGrid, data);
        }

        public void View(bool visible)
        {
            GuiUtils.viewForm(this, visible);
        }

        public void SetModel(BaseModel model)
        {
        }
    }
}

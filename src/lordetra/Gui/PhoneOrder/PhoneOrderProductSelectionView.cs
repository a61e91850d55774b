/*
 * Shows product groups across the top and one level of buttons in the middle, for products, menu
 * items or choices. showButtons builds each level, and each button raises its selection event with
 * an ItemSelectedHandlerArgs; the next level comes back through ViewMenuProduct, ViewChoice1 and
 * ViewChoice2, which reuse the same middle panel. The order lines sit in a grid on the right. The
 * cancel, free, options and quantity buttons act on the grid's current row, and the quantity box
 * supplies how many units of a product to add. Options, a hand-typed product and a stock level are
 * each asked for in a small modal dialog built by sor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.StockLevel;
using lordetra.View;
using dortarel.Gui;

namespace lordetra.Gui.PhoneOrder
{
    /// <summary>
    /// Items of a phone order: product groups, products, their choices and options, and the
    /// order lines with cancel, free, options, quantity, barcode and stock level. Members of
    /// IOrderView that belong to table orders only (payment, bill, table change) do nothing here.
    /// </summary>
    public class PhoneOrderProductSelectionView : dortarel.Gui.BaseForm, IPhoneOrderProductSelectionOrderView
    {
        private FlowLayoutPanel groupPanel;
        private FlowLayoutPanel productPanel;
        private DataGridView orderGrid;
        private NumericUpDown adetUpDown;
        private TextBox barkodText;
        /// <summary>
        /// The last product list given to setProductList; setOrderData redraws it after each change
        /// to the order lines.
        /// </summary>
        private DataSet urunler;

        public event EventHandler DoClear;
        public event EventHandler DoClose;
        public event EventHandler NavigateToCustomers;
        public event EventHandler NavigateToDirectTransaction;
        public event EventHandler NavigateToPayment;
        public event EventHandler NavigateToBill;
        public event EventHandler NavigateToProducts;
        public event EventHandler DoChangeTable;
        public event EventHandler<DataRowSelectedEventArgs> DoEditOptions;
        public event EventHandler<DataRowSelectedEventArgs> OnQuantityChange;
        public event SeceneklerSelectedHandler DoOptionsSelected;
        public event ItemSelectedHandler DoChoice1Selected;
        public event ItemSelectedHandler DoChoice2Selected;
        public event ItemSelectedHandler DoGroupSelected;
        public event ItemSelectedHandler DoProductSelected;
        public event CustomProductEnteredEventHandler DoCustomProductEntered;
        public event DoInstantPayEventHandler DoInstantPay;
        public event BarcodeReadEventHandler DoBarcodeRead;
        public event EventHandler<DataRowSelectedEventArgs> DoMakeItFree;
        public event EventHandler<DataRowSelectedEventArgs> DoCancelOrder;
        public event EventHandler<DataRowSelectedEventArgs> DoReturnOrder;
        public event EventHandler SendToPos;
        public event EventHandler DoSwitchStockLevelsMode;
        public event SetStockLevelsEventHandler DoSetStockLevels;

        public PhoneOrderProductSelectionView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        /// <summary>
        /// The form has no title-bar close button, so Tamam's DoClose is the form's own way out.
        /// The quantity box runs from 1 to 1000. Enter in the barcode box raises DoBarcodeRead with
        /// its text without clearing it. Because the bottom bar is added last, it docks first; the
        /// groups then take the top, the grid the right edge, and the products the rest.
        /// </summary>
        private void InitializeComponent()
        {
            groupPanel = new FlowLayoutPanel();
            productPanel = new FlowLayoutPanel();
            orderGrid = new DataGridView();
            FlowLayoutPanel altPanel = new FlowLayoutPanel();
            adetUpDown = new NumericUpDown();
            barkodText = new TextBox();

            groupPanel.Dock = DockStyle.Top;
            groupPanel.Height = 70;
            productPanel.Dock = DockStyle.Fill;
            productPanel.AutoScroll = true;
            orderGrid.Dock = DockStyle.Right;
            orderGrid.Width = 420;
            orderGrid.ReadOnly = true;
            orderGrid.AllowUserToAddRows = false;
            orderGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            orderGrid.MultiSelect = false;
            altPanel.Dock = DockStyle.Bottom;
            altPanel.Height = 140;

            adetUpDown.Minimum = 1;
            adetUpDown.Maximum = 1000;
            adetUpDown.Width = 60;
            altPanel.Controls.Add(adetUpDown);
            barkodText.Width = 140;
            barkodText.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter && DoBarcodeRead != null) DoBarcodeRead(barkodText.Text); };
            altPanel.Controls.Add(barkodText);
            TableSelectionView.addButton(altPanel, "İptal", (s, e) => raise(DoCancelOrder));
            TableSelectionView.addButton(altPanel, "İkram", (s, e) => raise(DoMakeItFree));
            TableSelectionView.addButton(altPanel, "Seçenekler", (s, e) => raise(DoEditOptions));
            TableSelectionView.addButton(altPanel, "+", (s, e) => adetDegistir(1));
            TableSelectionView.addButton(altPanel, "-", (s, e) => adetDegistir(-1));
            TableSelectionView.addButton(altPanel, "Stok", (s, e) => { if (DoSwitchStockLevelsMode != null) DoSwitchStockLevelsMode(this, EventArgs.Empty); });
            TableSelectionView.addButton(altPanel, "Tamam", (s, e) => { if (DoClose != null) DoClose(this, EventArgs.Empty); });

            Controls.Add(productPanel);
            Controls.Add(orderGrid);
            Controls.Add(groupPanel);
            Controls.Add(altPanel);
            Name = "PhoneOrderProductSelectionView";
            Text = "Paket Sipariş Ürünleri";
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1000, 650);
        }

        /// <summary>
        /// The cast relies on setOrderData binding a DataTable, whose rows bind as DataRowView;
        /// with no current row the result is null.
        /// </summary>
        private DataRow seciliSatir()
        {
            if (orderGrid.CurrentRow == null)
                return null;
            return ((DataRowView)orderGrid.CurrentRow.DataBoundItem).Row;
        }

        /// <summary>
        /// Raises a row event with the current order line; nothing happens without both a handler
        /// and a current row.
        /// </summary>
        private void raise(EventHandler<DataRowSelectedEventArgs> handler)
        {
            DataRow row = seciliSatir();
            if (handler != null && row != null)
                handler(this, new DataRowSelectedEventArgs { SelectedRow = row });
        }

        /// <summary>
        /// A line with Quantity 1 and the minus button gives 0, which is refused, so the quantity
        /// cannot go below 1 this way. Plus on a quantity of 2 writes 3 into the bound row before
        /// OnQuantityChange is raised, so handlers see the new value.
        /// </summary>
        private void adetDegistir(int fark)
        {
            DataRow row = seciliSatir();
            if (row == null)
                return;
            decimal adet = DataService.getDecimal(row["Quantity"]) + fark;
            if (adet <= 0)
                return;
            row["Quantity"] = adet;
            raise(OnQuantityChange);
        }

        /// <summary>
        /// One button per row; the handler gets the row's id (idColumn) and caption (textColumn).
        /// </summary>
        private void showButtons(FlowLayoutPanel panel, DataTable table, string idColumn, string textColumn, Action<DataRow, ItemSelectedHandlerArgs> click)
        {
            // The old buttons are cleared first, so a null table leaves the panel empty. Without
            // an idColumn every Id is 0. Each button's lambda keeps its own row and args object,
            // so a click reports that row's values.
            panel.Controls.Clear();
            if (table == null)
                return;
            foreach (DataRow row in table.Rows)
            {
                DataRow r = row;
                ItemSelectedHandlerArgs args = new ItemSelectedHandlerArgs();
                args.Id = idColumn == null ? 0 : DataService.getInt(r[idColumn], 0);
                args.Text = r[textColumn].ToString();
                TableSelectionView.addButton(panel, args.Text, (s, e) => click(r, args));
            }
        }

        public void setGroupList(DataTable dataSet)
        {
            // Groups carry no id (Id 0), so handlers can only tell them apart by Text, which is
            // the ProductGroup value.
            showButtons(groupPanel, dataSet, null, "ProductGroup", (r, a) => { if (DoGroupSelected != null) DoGroupSelected(a); });
        }

        public void setProductList(DataSet dataSet, string urunGroup)
        {
            // The list is remembered so that setOrderData can show it again later.
            urunler = dataSet;
            showButtons(productPanel, dataSet == null ? null : dataSet.Tables[0], "Id", "ProductName", (r, a) =>
            {
                // Menu rows of the list have an _Id of "M" + menu id.
                if (r["_Id"].ToString().StartsWith("M"))
                    a.Selected = new TouchScreenPresenter.Selected { selectedMenuId = a.Id };
                else
                    a.Selected = new TouchScreenPresenter.Selected { selectedProductId = a.Id };
                // Handlers receive the args object owned by the button, with Selected replaced on
                // each click.
                if (DoProductSelected != null) DoProductSelected(a);
            });
        }

        public void ViewMenuProduct(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null)
        {
            showButtons(productPanel, d.Tables[0], "Id", "ProductName", (r, a) =>
            {
                // Keeps the menu id and sequence number from Selected and adds the clicked
                // product's id. Selected is read at click time, so it must not be null when these
                // buttons are in use.
                a.Selected = new TouchScreenPresenter.Selected { selectedMenuId = Selected.selectedMenuId, selectedMenuSiraNo = Selected.selectedMenuSiraNo, selectedProductId = a.Id };
                if (DoProductSelected != null) DoProductSelected(a);
            });
        }

        public void ViewChoice1(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null)
        {
            // The caller's Selected goes out unchanged, which ties the choice to the product or
            // menu already picked.
            showButtons(productPanel, d.Tables[0], "Id", "Name", (r, a) => { a.Selected = Selected; if (DoChoice1Selected != null) DoChoice1Selected(a); });
        }

        public void ViewChoice2(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null)
        {
            // Same as ViewChoice1, but the second choice level raises DoChoice2Selected.
            showButtons(productPanel, d.Tables[0], "Id", "Name", (r, a) => { a.Selected = Selected; if (DoChoice2Selected != null) DoChoice2Selected(a); });
        }

        /// <summary>
        /// The options of the product as a checked list; those in defaultSelection come checked.
        /// </summary>
        public void ViewOptions(DataTable options, DataTable optionCats, string title, string[] defaultSelection, DataRow editingRow, TouchScreenPresenter.Selected Selected = null)
        {
            // Only the Name column is listed. Names are matched to defaultSelection by exact
            // string equality, so case and spacing must agree.
            CheckedListBox liste = new CheckedListBox();
            liste.CheckOnClick = true;
            liste.Dock = DockStyle.Fill;
            foreach (DataRow row in options.Rows)
            {
                string name = row["Name"].ToString();
                liste.Items.Add(name, defaultSelection != null && Array.IndexOf(defaultSelection, name) >= 0);
            }
            // Closing the dialog without Tamam drops the selection and raises nothing.
            if (sor(title, liste) != DialogResult.OK)
                return;
            List<string> items = new List<string>();
            foreach (object o in liste.CheckedItems)
                items.Add(o.ToString());
            if (DoOptionsSelected != null)
                DoOptionsSelected(new SeceneklerSelectedArgs(items), editingRow);
        }

        /// <summary>
        /// Name and price of a product typed in by hand.
        /// </summary>
        public void ViewCustomProductEditor(Product p)
        {
            TextBox adText = new TextBox();
            adText.Text = p.ProductName;
            adText.Dock = DockStyle.Top;
            TextBox fiyatText = new TextBox();
            fiyatText.Dock = DockStyle.Top;
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;
            // With Dock Top the control added last sits highest, so the name box appears above the
            // price box.
            panel.Controls.Add(fiyatText);
            panel.Controls.Add(adText);
            decimal fiyat;
            // The product is raised only on OK and only with a price that parses as a decimal in
            // the current culture; a bad price is dropped without a message.
            if (sor(p.ProductName, panel) == DialogResult.OK && decimal.TryParse(fiyatText.Text, out fiyat) && DoCustomProductEntered != null)
                DoCustomProductEntered(new CustomProductEnteredArgs { m_info = new CustomProductInfo(fiyat, adText.Text) });
        }

        public void showStockLevelingGui(StockLevelInfo info)
        {
            // Starts from the current inventory; the product name and critical level go back
            // unchanged alongside the new stock value.
            TextBox stokText = new TextBox();
            stokText.Text = info.getInventory().ToString();
            stokText.Dock = DockStyle.Top;
            decimal stok;
            if (sor(info.getProductName(), stokText) == DialogResult.OK && decimal.TryParse(stokText.Text, out stok) && DoSetStockLevels != null)
                DoSetStockLevels(new StockLevelInfo(info.getProductName(), stok, info.getCriticalLevel()));
        }

        /// <summary>
        /// A small dialog holding the given control, with an OK button.
        /// </summary>
        private DialogResult sor(string baslik, Control icerik)
        {
            // AcceptButton makes Enter act as Tamam and return OK, while closing the window
            // returns Cancel; ShowDialog(this) lets CenterParent center the dialog on this form.
            using (Form dialog = new Form())
            {
                Button tamamButton = new Button();
                tamamButton.Text = "Tamam";
                tamamButton.Dock = DockStyle.Bottom;
                tamamButton.Height = 50;
                tamamButton.DialogResult = DialogResult.OK;
                dialog.Controls.Add(icerik);
                dialog.Controls.Add(tamamButton);
                dialog.AcceptButton = tamamButton;
                dialog.Text = baslik;
                dialog.Name = "SecimDialog";
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ClientSize = new Size(300, 300);
                return dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// After an item is added the products of the group are shown again in place of its
        /// choices.
        /// </summary>
        public void setOrderData(DataTable dataTable, bool isChangeQty = false)
        {
            // Only the ProductName, Quantity and Price columns stay visible.
            orderGrid.DataSource = dataTable;
            foreach (DataGridViewColumn c in orderGrid.Columns)
                c.Visible = c.Name == "ProductName" || c.Name == "Quantity" || c.Name == "Price";
            // Until a product list has been given, the middle panel is left as it is.
            if (urunler != null)
                setProductList(urunler, "");
        }

        public decimal getAddingQuantity(string productName, decimal price)
        {
            // Every add takes the quantity box's value, from 1 to 1000, whatever the product.
            return adetUpDown.Value;
        }

        public void hideSubMenus()
        {
            // Only the middle panel is emptied; the group buttons stay.
            productPanel.Controls.Clear();
        }

        public void setTableNo(TableNumberEnteredArgs v)
        {
        }

        public void CancelOrder(DataRow dataRow)
        {
        }

        public int getNPeople()
        {
            return 0;
        }

        public void setBillData(DataSet dataSet)
        {
        }

        public void setReservationInfo(int reservationId)
        {
        }

        public bool getNewFastTable()
        {
            return false;
        }

        public void setFastTableCikisYapma(bool v)
        {
        }

        /// <summary>
        /// Shown as a dialog; each opening is a new form, so a closed one is disposed.
        /// </summary>
        public void View(bool visible)
        {
            if (visible)
            {
                // ShowDialog blocks until the form closes, so Dispose runs only after that.
                ShowDialog();
                Dispose();
            }
            else
                Close();
        }

        public void SetModel(BaseModel model)
        {
        }
    }
}

/*
 * Builds a touch-screen order form in code and turns its button clicks into events for a
 * controller to handle. The controller fills the form through setGroupList, setProductList and the
 * View and set methods; every choice, option, custom product and stock screen goes through
 * showSelection, which clears selectionPanel, so only one of them is shown at a time. The row
 * buttons act on the current row of the order grid. The quantity to add comes from
 * getAddingQuantity: either the Adet box or a modal weighing dialog. SetModel must be called
 * before the people count can reach the model, because changes are ignored while model is null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using dortarel.Gui;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.StockLevel;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Order screen of a table: product groups and their products as buttons, then the choices
    /// (Choice1, Choice2, menu products), the options or the custom product editor the controller
    /// asks for. The pending order rows and the table's saved bill are shown in two grids; the
    /// row buttons act on the selected pending row. Key presses outside the text boxes go to the
    /// barcode buffer. The people count is given to the order model.
    /// </summary>
    public class OrderView : BaseForm, IOrderView
    {
        private FlowLayoutPanel groupPanel;
        private FlowLayoutPanel productPanel;
        private FlowLayoutPanel selectionPanel;
        private CheckedListBox optionList;
        private Label titleLabel;
        private Label masaLabel;
        private TextBox customNameText;
        private TextBox customPriceText;
        private NumericUpDown adetNumeric;
        private NumericUpDown kisiNumeric;
        private ComboBox odemeTipiCombo;
        private DataGridView orderGrid;
        private DataGridView billGrid;
        private SefButton adisyonButton;
        /// <summary>
        /// Added to Controls as well; OnKeyPress feeds it and it reports a finished barcode through
        /// DoBarcodeRead.
        /// </summary>
        private BarcodeReadingBuffer barcodeBuffer;
        /// <summary>
        /// Set only by SetModel. It stays null until then, and also when the model given is not an
        /// OrderModel.
        /// </summary>
        private OrderModel model;

        /// <summary>
        /// Each event is raised with this form as sender, except NavigateToBill, whose sender is
        /// the bill button.
        /// </summary>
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

        public OrderView()
        {
            // Builds every control first, so all controls already exist when pf runs.
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        /// <summary>
        /// Controls.Add order sets the layout, because Windows Forms docks from the last control
        /// added to the first. altPanel is docked to the bottom first, with satirPanel above it. At
        /// the top come ustPanel, then groupPanel, productPanel and selectionPanel in turn, and
        /// gridPanel fills what is left. Inside gridPanel, orderGrid is added after billGrid, so it
        /// takes its 500 pixels on the left before billGrid fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            groupPanel = new FlowLayoutPanel();
            productPanel = new FlowLayoutPanel();
            selectionPanel = new FlowLayoutPanel();
            optionList = new CheckedListBox();
            titleLabel = new Label();
            masaLabel = new Label();
            customNameText = new TextBox();
            customPriceText = new TextBox();
            adetNumeric = new NumericUpDown();
            kisiNumeric = new NumericUpDown();
            orderGrid = new DataGridView();
            billGrid = new DataGridView();
            barcodeBuffer = new BarcodeReadingBuffer();
            FlowLayoutPanel ustPanel = new FlowLayoutPanel();
            FlowLayoutPanel altPanel = new FlowLayoutPanel();
            FlowLayoutPanel satirPanel = new FlowLayoutPanel();
            Panel gridPanel = new Panel();

            ustPanel.Dock = DockStyle.Top;
            ustPanel.Height = 40;
            masaLabel.AutoSize = true;
            masaLabel.Font = new Font("Tahoma", 14F, FontStyle.Bold);
            ustPanel.Controls.Add(masaLabel);
            ustPanel.Controls.Add(new Label { Text = "Kişi", AutoSize = true });
            kisiNumeric.Maximum = 999;
            // The people count goes to the order: SaveOrder opens the bill header with it.
            EventHandler kisi = (s, e) => { if (model != null) model.setPeople((int)kisiNumeric.Value); };
            kisiNumeric.ValueChanged += kisi;
            kisiNumeric.Leave += kisi;
            ustPanel.Controls.Add(kisiNumeric);
            ustPanel.Controls.Add(new Label { Text = "Adet", AutoSize = true });
            adetNumeric.DecimalPlaces = 2;
            adetNumeric.Maximum = 9999;
            adetNumeric.Value = 1;
            ustPanel.Controls.Add(adetNumeric);
            // The payment type of "Hızlı Ödeme"; debit asks for the customer of the bill.
            ustPanel.Controls.Add(new Label { Text = "Ödeme Tipi", AutoSize = true });
            odemeTipiCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(PaymentType)) };
            ustPanel.Controls.Add(odemeTipiCombo);
            titleLabel.AutoSize = true;
            ustPanel.Controls.Add(titleLabel);

            groupPanel.Dock = DockStyle.Top;
            groupPanel.Height = 70;
            productPanel.Dock = DockStyle.Top;
            productPanel.Height = 140;
            productPanel.AutoScroll = true;
            selectionPanel.Dock = DockStyle.Top;
            selectionPanel.Height = 110;
            selectionPanel.AutoScroll = true;
            optionList.CheckOnClick = true;
            optionList.Size = new Size(200, 100);

            orderGrid.Dock = DockStyle.Left;
            orderGrid.Width = 500;
            billGrid.Dock = DockStyle.Fill;
            foreach (DataGridView grid in new DataGridView[] { orderGrid, billGrid })
            {
                grid.ReadOnly = true;
                grid.AllowUserToAddRows = false;
                grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                grid.MultiSelect = false;
                // Only the product, options, quantity and price of each row are shown.
                grid.DataBindingComplete += (s, e) =>
                {
                    foreach (DataGridViewColumn c in ((DataGridView)s).Columns)
                        c.Visible = Array.IndexOf(new[] { "ProductName", "Options", "Quantity", "Price" }, c.DataPropertyName) >= 0;
                };
            }
            gridPanel.Dock = DockStyle.Fill;
            gridPanel.Controls.Add(billGrid);
            gridPanel.Controls.Add(orderGrid);

            satirPanel.Dock = DockStyle.Bottom;
            satirPanel.Height = 66;
            TableSelectionView.addButton(satirPanel, "Seçenek Değiştir", (s, e) => raiseRow(DoEditOptions));
            TableSelectionView.addButton(satirPanel, "İkram", (s, e) => raiseRow(DoMakeItFree));
            TableSelectionView.addButton(satirPanel, "Satır Sil", (s, e) => raiseRow(DoCancelOrder));
            TableSelectionView.addButton(satirPanel, "İade", (s, e) => raiseRow(DoReturnOrder));
            TableSelectionView.addButton(satirPanel, "Temizle", (s, e) => raise(DoClear));
            TableSelectionView.addButton(satirPanel, "Stok Seviye", (s, e) => raise(DoSwitchStockLevelsMode));
            // The TeraPOS scales' sales are added to this order (TeraPosImport).
            if (FeatureManager.getInstance().isTeraPosEnabled())
                TableSelectionView.addButton(satirPanel, "TeraPOS", (s, e) => { using (var f = new dortarel.Weighing.terapos.TeraPosImport(model)) f.ShowDialog(this); setOrderData(model.getOrderData()); });

            altPanel.Dock = DockStyle.Bottom;
            altPanel.Height = 66;
            adisyonButton = new SefButton();
            adisyonButton.Text = "Adisyon";
            adisyonButton.Tag = "Bill";
            adisyonButton.Size = new Size(110, 60);
            // The bill button is the sender: OrderController reads its Tag ("Reservation" opens
            // the reservation's bill).
            adisyonButton.Click += (s, e) => { if (NavigateToBill != null) NavigateToBill(adisyonButton, EventArgs.Empty); };
            altPanel.Controls.Add(adisyonButton);
            TableSelectionView.addButton(altPanel, "Ödeme", (s, e) => raise(NavigateToPayment));
            TableSelectionView.addButton(altPanel, "Hızlı Ödeme", (s, e) => instantPay());
            TableSelectionView.addButton(altPanel, "POS'a Gönder", (s, e) => raise(SendToPos));
            TableSelectionView.addButton(altPanel, "Masa Değiştir", (s, e) => raise(DoChangeTable));
            TableSelectionView.addButton(altPanel, "Cariler", (s, e) => raise(NavigateToCustomers));
            TableSelectionView.addButton(altPanel, "Kasa İşlemi", (s, e) => raise(NavigateToDirectTransaction));
            TableSelectionView.addButton(altPanel, "Ürünler", (s, e) => raise(NavigateToProducts));
            // Closing saves the pending rows (FinalizeOrder), then table selection returns.
            TableSelectionView.addButton(altPanel, "Kaydet Çık", (s, e) => raise(DoClose));

            Controls.Add(gridPanel);
            Controls.Add(selectionPanel);
            Controls.Add(productPanel);
            Controls.Add(groupPanel);
            Controls.Add(ustPanel);
            Controls.Add(satirPanel);
            Controls.Add(altPanel);
            Controls.Add(barcodeBuffer);

            barcodeBuffer.setOnReadEvent(barcode => { if (DoBarcodeRead != null) DoBarcodeRead(barcode); });
            KeyPreview = true;
            Name = "OrderView";
            Text = "Sipariş";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1100, 700);
        }

        private void raise(EventHandler handler)
        {
            // With no subscribers the event field is null, so the call is skipped.
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void raiseRow(EventHandler<DataRowSelectedEventArgs> handler)
        {
            // CurrentRow is null when the grid is empty or unbound. DataBoundItem is a DataRowView
            // only when the grid is bound to a DataTable, as setOrderData does.
            DataRowView row = orderGrid.CurrentRow == null ? null : orderGrid.CurrentRow.DataBoundItem as DataRowView;
            // Nothing is raised without a current row. Each raise carries a new, empty Selected.
            if (handler != null && row != null)
                handler(this, new DataRowSelectedEventArgs { SelectedRow = row.Row, Selected = new TouchScreenPresenter.Selected() });
        }

        private void instantPay()
        {
            // Without a handler, no payment type is read.
            if (DoInstantPay == null) return;
            // With no item selected, the payment falls back to cash.
            PaymentType paymentType = odemeTipiCombo.SelectedItem == null ? PaymentType.cash : (PaymentType)odemeTipiCombo.SelectedItem;
            // paymentType goes by ref, so a handler may change it, but this method does not read
            // it back. The amount is 0 and the three strings are empty.
            DoInstantPay(ref paymentType, 0, "", "", "");
        }

        /// <summary>
        /// Typed characters (a scanner types too) go to the barcode buffer unless a text or number
        /// box has the focus; Enter ends the barcode.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // KeyPreview, set in InitializeComponent, lets the form see keys aimed at its child
            // controls, so base handlers run first.
            base.OnKeyPress(e);
            // Typing into the custom product boxes or the Adet and Kişi fields must not be taken
            // as a barcode.
            if (ActiveControl is TextBoxBase || ActiveControl is UpDownBase) return;
            if (e.KeyChar == '\r')
                barcodeBuffer.ReturnKeyPressed();
            else
                barcodeBuffer.processKeyPressEvent(e);
        }

        private void showSelection(string title)
        {
            // Clearing removes the previous screen's buttons. It also detaches reused controls
            // such as optionList and the custom text boxes, so they can be added again later.
            titleLabel.Text = title;
            selectionPanel.Controls.Clear();
        }

        /// <summary>
        /// args is called once per row, in table order, when the buttons are built. handler is a
        /// function so the event is read at click time; reading the event field while building
        /// would keep the subscriber list of that moment.
        /// </summary>
        private void showItems(DataTable table, string nameColumn, string title, Func<DataRow, ItemSelectedHandlerArgs> args, Func<ItemSelectedHandler> handler)
        {
            showSelection(title);
            foreach (DataRow row in table.Rows)
            {
                // A new args object per iteration keeps each button bound to its own row's values.
                ItemSelectedHandlerArgs a = args(row);
                a.Text = row[nameColumn].ToString();
                TableSelectionView.addButton(selectionPanel, a.Text, (s, e) => { ItemSelectedHandler h = handler(); if (h != null) h(a); });
            }
        }

        public void hideSubMenus()
        {
            // selectionPanel stays visible, so a choice or option screen on it remains usable.
            groupPanel.Visible = false;
            productPanel.Visible = false;
        }

        public void setOrderData(DataTable dataTable, bool isChangeQty = false)
        {
            // Rebinding replaces the whole pending-row list in the grid. The visible columns are
            // filtered again in DataBindingComplete.
            orderGrid.DataSource = dataTable;
            // A new order state ends any open choice, option or custom product screen.
            selectionPanel.Controls.Clear();
        }

        public void setGroupList(DataTable dataSet)
        {
            groupPanel.Controls.Clear();
            // A null table leaves the group row empty.
            if (dataSet == null) return;
            foreach (DataRow row in dataSet.Rows)
            {
                string name = row["ProductGroup"].ToString();
                TableSelectionView.addButton(groupPanel, name, (s, e) => { if (DoGroupSelected != null) DoGroupSelected(new ItemSelectedHandlerArgs { Text = name, Selected = new TouchScreenPresenter.Selected() }); });
            }
        }

        public void setProductList(DataSet dataSet, string urunGroup)
        {
            productPanel.Controls.Clear();
            if (dataSet == null) return;
            // Only the first table of the set is read.
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                // Menu rows of the product list have an _Id starting with 'M'.
                bool menu = row["_Id"].ToString().StartsWith("M");
                int id = DataService.getInt(row["Id"], 0);
                ItemSelectedHandlerArgs a = new ItemSelectedHandlerArgs { Id = id, Text = row["ProductName"].ToString(), Selected = new TouchScreenPresenter.Selected() };
                // Example: a row with _Id "M5" and Id 5 gives selectedMenuId 5 and
                // selectedProductId 0. A non-menu row with Id 5 gives the reverse.
                a.Selected.selectedMenuId = menu ? id : 0;
                a.Selected.selectedProductId = menu ? 0 : id;
                TableSelectionView.addButton(productPanel, a.Text, (s, e) => { if (DoProductSelected != null) DoProductSelected(a); });
            }
        }

        public void ViewOptions(DataTable options, DataTable optionCats, string title, string[] defaultSelection, DataRow editingRow, TouchScreenPresenter.Selected Selected = null)
        {
            showSelection(title);
            optionList.Items.Clear();
            foreach (DataRow row in options.Rows)
            {
                string name = row["Name"].ToString();
                // An option starts checked only when its name exactly matches an entry of
                // defaultSelection.
                optionList.Items.Add(name, defaultSelection != null && Array.IndexOf(defaultSelection, name) >= 0);
            }
            selectionPanel.Controls.Add(optionList);
            // The checked names are collected when Tamam is clicked, not when the list is built.
            // editingRow is passed back unchanged with them.
            TableSelectionView.addButton(selectionPanel, "Tamam", (s, e) =>
            {
                List<string> items = new List<string>();
                foreach (object item in optionList.CheckedItems) items.Add(item.ToString());
                if (DoOptionsSelected != null) DoOptionsSelected(new SeceneklerSelectedArgs(items), editingRow);
            });
        }

        public void ViewChoice1(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null)
        {
            // The same Selected object is given to every button's args, so a handler that changes
            // it changes it for all of them.
            showItems(d.Tables[0], "Name", parentProductName, r => new ItemSelectedHandlerArgs { Id = DataService.getInt(r["Id"], 0), Selected = Selected }, () => DoChoice1Selected);
        }

        public void ViewChoice2(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null)
        {
            showItems(d.Tables[0], "Name", parentProductName, r => new ItemSelectedHandlerArgs { Id = DataService.getInt(r["Id"], 0), Selected = Selected }, () => DoChoice2Selected);
        }

        public void ViewMenuProduct(DataSet d, string parentProductName, TouchScreenPresenter.Selected Selected = null)
        {
            // siraNo is captured by the args function, and showItems calls that function once per
            // row in order. For three menu rows this gives selectedMenuSiraNo 1, 2 and 3.
            int siraNo = 0;
            showItems(d.Tables[0], "ProductName", parentProductName, r => new ItemSelectedHandlerArgs
            {
                Id = DataService.getInt(r["Id"], 0),
                Selected = new TouchScreenPresenter.Selected { selectedMenuId = DataService.getInt(r["MenuId"], 0), selectedMenuSiraNo = ++siraNo, selectedProductId = DataService.getInt(r["Id"], 0) }
            }, () => DoProductSelected);
        }

        public void ViewCustomProductEditor(Product p)
        {
            showSelection(p.ProductName);
            // The name box starts empty, and the price box starts with the product's formatted
            // price.
            customNameText.Text = "";
            customPriceText.Text = DataService.Format(p.Price);
            selectionPanel.Controls.Add(customNameText);
            selectionPanel.Controls.Add(customPriceText);
            TableSelectionView.addButton(selectionPanel, "Ekle", (s, e) =>
            {
                // The price text is parsed only when Ekle is clicked, so an edited price is used.
                if (DoCustomProductEntered != null)
                    DoCustomProductEntered(new CustomProductEnteredArgs { m_info = new CustomProductInfo(DataService.getDecimal(customPriceText.Text), customNameText.Text) });
            });
        }

        public void setTableNo(TableNumberEnteredArgs v)
        {
            masaLabel.Text = v.tableNo;
        }

        public void showStockLevelingGui(StockLevelInfo info)
        {
            showSelection(info.getProductName());
            // Object initializers assign in order, so Maximum is set before Value. Value must lie
            // within 0..99999, since Minimum keeps its default of 0; a value outside that range
            // makes the setter throw.
            NumericUpDown stok = new NumericUpDown { Maximum = 99999, DecimalPlaces = 2, Value = info.getInventory() };
            selectionPanel.Controls.Add(stok);
            TableSelectionView.addButton(selectionPanel, "Tamam", (s, e) =>
            {
                // The entered stock is written into info first, so the handler receives the new
                // inventory. The screen is cleared only after the handler returns.
                info.setInventory(stok.Value);
                if (DoSetStockLevels != null) DoSetStockLevels(info);
                selectionPanel.Controls.Clear();
            });
        }

        public void CancelOrder(DataRow dataRow)
        {
            // Removing the row from its bound table also removes it from orderGrid.
            dataRow.Table.Rows.Remove(dataRow);
        }

        /// <summary>
        /// A product marked weighed (WeighingModel) is weighed when a scale is set up (WeMachType):
        /// the quantity is what WeighingHelper reads; Tamam takes it, İptal or no reading adds
        /// nothing (0).
        /// </summary>
        public decimal getAddingQuantity(string productName, decimal price)
        {
            // Both the weighing feature and the product's weighing flag must hold. Otherwise the
            // Adet value is used; for example, 2.50 adds 2.50.
            if (FeatureManager.getInstance().isWeighingEnabled() && dortarel.Model.WeighingModel.getInstance().isWeighing(productName))
                return tart(productName, price);
            return adetNumeric.Value;
        }

        private decimal tart(string productName, decimal price)
        {
            // Stays 0 unless Tamam is clicked and WeighingHelper.iptal is false after Tamam().
            decimal miktar = 0;
            using (Form form = new Form())
            using (Timer timer = new Timer())
            {
                Label agirlik = new Label { Dock = DockStyle.Fill, Font = new Font("Tahoma", 20F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 66 };
                TableSelectionView.addButton(buttons, "Tamam", (s, e) => { dortarel.Weighing.WeighingHelper.Tamam(); if (!dortarel.Weighing.WeighingHelper.iptal) miktar = dortarel.Weighing.WeighingHelper.miktar; form.Close(); });
                TableSelectionView.addButton(buttons, "İptal", (s, e) => { dortarel.Weighing.WeighingHelper.Iptal(); form.Close(); });
                form.Controls.Add(agirlik);
                form.Controls.Add(buttons);
                form.Text = productName;
                form.Name = "TeraziForm";
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(360, 160);
                // The weight display refreshes every 200 ms.
                timer.Interval = 200;
                // The weight read and the price of that amount at the product's price (KgFiyat).
                timer.Tick += (s, e) =>
                {
                    dortarel.Weighing.WeighingHelper.SetKgToplamTutar();
                    agirlik.Text = dortarel.Weighing.WeighingHelper.TeraziAgirlik + " kg" + Environment.NewLine + dortarel.Weighing.WeighingHelper.KgFiyat.ToString("N2");
                };
                // Set before the dialog opens, so the first tick already prices the weight with
                // this product's price.
                dortarel.Weighing.WeighingHelper.SatisFiyati = price;
                // Over TCP the scale is read on a thread until Tamam or İptal closes the connection.
                form.Shown += (s, e) => { timer.Start(); dortarel.Weighing.WeighingHelper.Init(); };
                // Blocks until Tamam, İptal or the window's close button closes the dialog.
                // Closing with the close button leaves miktar at 0.
                form.ShowDialog(this);
                // Runs after the dialog closes, however it was closed.
                dortarel.Weighing.WeighingHelper.DisableCasIPTimer();
                dortarel.Weighing.WeighingHelper.DisableCasPDTimer();
            }
            return miktar;
        }

        public int getNPeople()
        {
            // The count shown: under Mono a typed count reaches Value only with Enter.
            return DataService.getInt(kisiNumeric.Text, 0);
        }

        public void setBillData(DataSet dataSet)
        {
            // A null set unbinds the grid. Otherwise only the first table is shown.
            billGrid.DataSource = dataSet == null ? null : dataSet.Tables[0];
        }

        public void setReservationInfo(int reservationId)
        {
            // The controller reads this Tag when the bill button is clicked. For example,
            // reservation 0 gives "Bill".
            adisyonButton.Tag = reservationId > 0 ? "Reservation" : "Bill";
        }

        public bool getNewFastTable()
        {
            // Always false, so no new fast table is ever requested from this form.
            return false;
        }

        /// <summary>
        /// The fast table panel's stay-on-exit flag; this form has no fast table panel.
        /// </summary>
        public void setFastTableCikisYapma(bool v)
        {
        }

        public void View(bool visible)
        {
            GuiUtils.viewForm(this, visible);
        }

        public void SetModel(BaseModel model)
        {
            // A model that is not an OrderModel becomes null, and the people count changes are
            // then ignored.
            this.model = model as OrderModel;
        }
    }
}

/*
 * Builds the bill screen for one table and turns its button clicks and list clicks into events for
 * the presenter, which pushes data back through the set and show methods. The row actions read the
 * current row of the bill grid, or of the sub-bill grid for moving a row back, and raise nothing
 * when no row is selected or no handler is attached. The sub-bill list keeps each header id beside
 * its display text, so a click can name the sub-bill to open. Both grids share one column layout
 * bound by column name, so the tables given to them must carry ProductName, Quantity and Price.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Model;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Bill screen: the table's rows and total on the left, its sub-bills and the open sub-bill on
    /// the right, and a button per action. Row actions apply to the selected row of the bill (or
    /// of the sub-bill, for moving back); the pay buttons use the payment type chosen in the list.
    /// </summary>
    public class BillView : dortarel.Gui.BaseForm, IBillView
    {
        private DataGridView billGrid;
        private DataGridView subBillGrid;
        private ListBox subBillList;
        private Label totalLabel;
        private Label subBillTotalLabel;
        private Label lockLabel;
        private ComboBox paymentTypeCombo;
        private FlowLayoutPanel buttonPanel;

        public event DoCancelOrderEventHandler DoCancelOrder;
        public event EventHandler DoChangeTable;
        public event EventHandler<DataRowSelectedEventArgs> DoMakeItFree;
        public event EventHandler<DataRowSelectedEventArgs> DoMakeItFree_SingleItem;
        public event EventHandler<DataRowSelectedEventArgs> DoMakeItZayi_SingleItem;
        public event EventHandler<DataRowSelectedEventArgs> DoMoveToBill;
        public event EventHandler<DataRowSelectedEventArgs> DoMoveToSubBill;
        public event EventHandler DoMakeAllFree;
        public event EventHandler DoNewSubBill;
        public event EventHandler DoPrint;
        public event DoShowAltPusulaEventHandler DoShowSubBill;
        public event EventHandler DoShowSubBillList;
        public event EventHandler DoSubBillPrint;
        public event EventHandler DoPrintFormalBill;
        public event EventHandler DoChangeSubBillTable;
        public event EventHandler DoSendToPos;
        public event EventHandler DoSendSubBillToPos;
        public event PayBillEventHandler DoPayBill;
        public event PayBillEventHandler DoPaySubBill;
        public event EventHandler DoUnLockTable;
        public event StartOrderEventHandler DoStartOrder;
        public event EventHandler DoEAdisyonPrint;

        /// <summary>
        /// Builds every control and handler before returning, so the events can be attached as soon
        /// as the form exists.
        /// </summary>
        public BillView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        /// <summary>
        /// The Fill grid is added before the docked labels so it is laid out last and takes only
        /// the space they leave; the form adds its Fill panel first for the same reason.
        /// </summary>
        private void InitializeComponent()
        {
            billGrid = newGrid();
            subBillGrid = newGrid();
            subBillList = new ListBox();
            totalLabel = new Label();
            subBillTotalLabel = new Label();
            lockLabel = new Label();
            paymentTypeCombo = new ComboBox();
            buttonPanel = new FlowLayoutPanel();

            Panel left = new Panel { Dock = DockStyle.Fill };
            totalLabel.Dock = DockStyle.Bottom;
            totalLabel.Height = 30;
            totalLabel.Font = new Font("Tahoma", 14F);
            lockLabel.Dock = DockStyle.Top;
            lockLabel.Height = 20;
            left.Controls.Add(billGrid);
            left.Controls.Add(lockLabel);
            left.Controls.Add(totalLabel);

            Panel right = new Panel { Dock = DockStyle.Right, Width = 330 };
            subBillList.Dock = DockStyle.Top;
            subBillList.Height = 100;
            subBillList.DisplayMember = "Text";
            subBillList.Click += (s, e) =>
            {
                if (DoShowSubBill != null && subBillList.SelectedItem != null)
                    DoShowSubBill(((SubBillItem)subBillList.SelectedItem).HeaderId);
            };
            subBillTotalLabel.Dock = DockStyle.Bottom;
            subBillTotalLabel.Height = 30;
            subBillTotalLabel.Font = new Font("Tahoma", 14F);
            right.Controls.Add(subBillGrid);
            right.Controls.Add(subBillList);
            right.Controls.Add(subBillTotalLabel);

            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Height = 260;
            addButton("İptal", (s, e) => { DataRow r = selected(billGrid); if (DoCancelOrder != null && r != null) DoCancelOrder(r, false); });
            addButton("Tümünü İptal", (s, e) => { DataRow r = selected(billGrid); if (DoCancelOrder != null && r != null) DoCancelOrder(r, true); });
            addButton("İkram", (s, e) => raise(DoMakeItFree, billGrid));
            addButton("1 Adet İkram", (s, e) => raise(DoMakeItFree_SingleItem, billGrid));
            addButton("1 Adet Zayi", (s, e) => raise(DoMakeItZayi_SingleItem, billGrid));
            addButton("Tümü İkram", (s, e) => raise(DoMakeAllFree));
            addButton("Siparişi Başlat", (s, e) =>
            {
                DataRow r = selected(billGrid);
                if (DoStartOrder != null && r != null) DoStartOrder(new int[] { DataService.getInt(r["Id"], 0) });
            });
            addButton("Masa Değiştir", (s, e) => raise(DoChangeTable));
            addButton("Yeni Alt Pusula", (s, e) => raise(DoNewSubBill));
            addButton("Alt Pusulaya >", (s, e) => raise(DoMoveToSubBill, billGrid));
            addButton("< Pusulaya", (s, e) => raise(DoMoveToBill, subBillGrid));
            addButton("Alt Pusulalar", (s, e) => raise(DoShowSubBillList));
            addButton("Alt Pusula Yazdır", (s, e) => raise(DoSubBillPrint));
            addButton("Alt Pusula Masa Değiştir", (s, e) => raise(DoChangeSubBillTable));
            addButton("Hesap Pusulası", (s, e) => raise(DoPrint));
            addButton("Resmi Adisyon", (s, e) => raise(DoPrintFormalBill));
            addButton("e-Adisyon", (s, e) => raise(DoEAdisyonPrint));
            addButton("POS'a Gönder", (s, e) => raise(DoSendToPos));
            addButton("Alt Pusula POS", (s, e) => raise(DoSendSubBillToPos));
            addButton("Kilidi Aç", (s, e) => raise(DoUnLockTable));
            paymentTypeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            paymentTypeCombo.Width = 110;
            foreach (PaymentType pt in Enum.GetValues(typeof(PaymentType)))
                paymentTypeCombo.Items.Add(pt);
            paymentTypeCombo.SelectedIndex = 0;
            buttonPanel.Controls.Add(paymentTypeCombo);
            addButton("Öde", (s, e) => { if (DoPayBill != null) DoPayBill((PaymentType)paymentTypeCombo.SelectedItem); });
            addButton("Alt Pusula Öde", (s, e) => { if (DoPaySubBill != null) DoPaySubBill((PaymentType)paymentTypeCombo.SelectedItem); });
            addButton("Kapat", (s, e) => View(false));

            Controls.Add(left);
            Controls.Add(right);
            Controls.Add(buttonPanel);
            Name = "BillView";
            Text = "Adisyon";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(900, 760);
        }

        /// <summary>
        /// Columns are fixed and not generated, so extra columns in a bound table stay hidden and a
        /// missing column leaves its cells empty.
        /// </summary>
        private static DataGridView newGrid()
        {
            DataGridView g = new DataGridView();
            g.Dock = DockStyle.Fill;
            g.ReadOnly = true;
            g.AllowUserToAddRows = false;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            g.MultiSelect = false;
            g.AutoGenerateColumns = false;
            g.Columns.Add(column("ProductName", "Ürün", 170));
            g.Columns.Add(column("Quantity", "Adet", 50));
            g.Columns.Add(column("Price", "Fiyat", 70));
            return g;
        }

        /// <summary>
        /// Shared with PaymentView, which builds its detail grid from the same helper.
        /// </summary>
        internal static DataGridViewTextBoxColumn column(string name, string header, int width)
        {
            DataGridViewTextBoxColumn c = new DataGridViewTextBoxColumn();
            c.DataPropertyName = name;
            c.HeaderText = header;
            c.Width = width;
            return c;
        }

        private void addButton(string text, EventHandler click)
        {
            TableSelectionView.addButton(buttonPanel, text, click);
        }

        /// <summary>
        /// Gives null when the grid has no current row or is not bound to DataRowViews, for example
        /// before any data is set; callers treat null as "no selection" and skip the event.
        /// </summary>
        private static DataRow selected(DataGridView grid)
        {
            if (grid.CurrentRow == null) return null;
            DataRowView v = grid.CurrentRow.DataBoundItem as DataRowView;
            return v == null ? null : v.Row;
        }

        private void raise(EventHandler handler)
        {
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both a handler and a selected row are needed, so clicking an action with nothing
        /// selected does nothing.
        /// </summary>
        private void raise(EventHandler<DataRowSelectedEventArgs> handler, DataGridView grid)
        {
            DataRow r = selected(grid);
            if (handler != null && r != null)
                handler(this, new DataRowSelectedEventArgs { SelectedRow = r });
        }

        /// <summary>
        /// A sub-bill of the list: its header id and total.
        /// </summary>
        private class SubBillItem
        {
            /// <summary>
            /// The value passed to DoShowSubBill when this entry is clicked.
            /// </summary>
            public int HeaderId { get; set; }
            /// <summary>
            /// Shown in the list through DisplayMember "Text"; for header id 7 with a total of 120
            /// it reads "7  " followed by the formatted 120.
            /// </summary>
            public string Text { get; set; }
        }

        public void setBillData(DataSet dataSet)
        {
            // Binds the first table only; any other tables in the set are ignored.
            billGrid.DataSource = dataSet.Tables[0];
        }

        public void setBillTotal(decimal p)
        {
            totalLabel.Text = i18n.i18n.t("Toplam") + ": " + DataService.Format(p);
        }

        /// <summary>
        /// Rebuilds the list from scratch on each call; HeaderId and Total values that cannot be
        /// read become 0.
        /// </summary>
        public void setSubBillList(DataSet altPusulaListesi)
        {
            subBillList.Items.Clear();
            foreach (DataRow row in altPusulaListesi.Tables[0].Rows)
            {
                int headerId = DataService.getInt(row["HeaderId"], 0);
                subBillList.Items.Add(new SubBillItem { HeaderId = headerId, Text = headerId + "  " + DataService.Format(DataService.getDecimal(row["Total"], 0)) });
            }
        }

        public void setSubBillTotal(decimal toplam)
        {
            subBillTotalLabel.Text = i18n.i18n.t("Alt Pusula") + ": " + DataService.Format(toplam);
        }

        public void showSubBill(SubBillModel altPusulaModel)
        {
            // A null model clears the grid, so no earlier sub-bill stays on screen.
            subBillGrid.DataSource = altPusulaModel == null ? null : altPusulaModel.getData(false).Tables[0];
        }

        public void setTableIsLocked(bool p)
        {
            // False empties the label instead of hiding it, so the layout does not move.
            lockLabel.Text = p ? i18n.i18n.t("Masa kilitli") : "";
        }

        public void setReservationView()
        {
            Text = i18n.i18n.t("Rezervasyon");
        }

        public void View(bool visible)
        {
            dortarel.Gui.GuiUtils.viewForm(this, visible);
        }

        public void SetModel(BaseModel model)
        {
        }
    }
}

/*
 * Shows a button for each table group and for each table in the chosen group; a table number typed
 * into the box drives the bottom buttons. Group buttons raise TableGroupEntered. setTableList
 * rebuilds the table buttons, remembers the group that the typed-number events carry, and colors
 * the buttons. TableChecker reports changes through onOccupiedTablesChange, and the form moves
 * showOccupied onto the UI thread, where each table button is orange when its text names an
 * occupied table. Table buttons carry their reservation id, while typed numbers carry 0.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Model;
using lordetra.Data;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Table selection: a button per table group and per table of the chosen group. A table
    /// number typed into the box is used by the bill, formal bill and payment buttons. Occupied
    /// tables (TableChecker) are shown in orange.
    /// </summary>
    public class TableSelectionView : dortarel.Gui.BaseForm, ITableSelectionView, TableChecker.ITableCheckerListener
    {
        private FlowLayoutPanel groupPanel;
        private FlowLayoutPanel tablePanel;
        private TextBox masaNoText;
        private Label bildirimLabel;
        private Button cikisButton;
        /// <summary>
        /// Empty until setTableList runs, so typed-number events raised before then carry an empty
        /// group.
        /// </summary>
        private string seciliMasaGroup = "";

        public event BaseEventHandler<TableNumberEnteredArgs> DoPrintBill;
        public event BaseEventHandler<TableNumberEnteredArgs> DoPrintFormalBill;
        public event BaseEventHandler<TableNumberEnteredArgs> TableNumberEntered;
        public event BaseEventHandler<string> TableGroupEntered;
        public event EventHandler DoExit;
        public event BaseEventHandler<TableNumberEnteredArgs> DoShowContent;
        public event EventHandler NavigateToDirectTransaction;

        public TableSelectionView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
            TableChecker.addListener(this);
        }

        /// <summary>
        /// Called from TableChecker's polling thread.
        /// </summary>
        public void onOccupiedTablesChange()
        {
            // Without a window handle BeginInvoke would throw, so the update is skipped;
            // setTableList colors the buttons again when they are rebuilt.
            if (IsHandleCreated)
                BeginInvoke(new MethodInvoker(showOccupied));
        }

        private void showOccupied()
        {
            foreach (Control b in tablePanel.Controls)
                b.BackColor = TableChecker.isTableOccupied(b.Text) ? Color.Orange : SystemColors.Control;
        }

        private void InitializeComponent()
        {
            groupPanel = new FlowLayoutPanel();
            tablePanel = new FlowLayoutPanel();
            FlowLayoutPanel altPanel = new FlowLayoutPanel();
            masaNoText = new TextBox();
            bildirimLabel = new Label();
            cikisButton = new Button();

            groupPanel.Dock = DockStyle.Top;
            groupPanel.Height = 70;
            tablePanel.Dock = DockStyle.Fill;
            tablePanel.AutoScroll = true;
            altPanel.Dock = DockStyle.Bottom;
            altPanel.Height = 140;

            masaNoText.Font = new Font("Tahoma", 14F);
            masaNoText.Size = new Size(100, 30);
            altPanel.Controls.Add(masaNoText);
            AcceptButton = addButton(altPanel, "Masa Aç", (s, e) => raise(TableNumberEntered, masaNoText.Text));
            addButton(altPanel, "Hesap Pusulası", (s, e) => raise(DoPrintBill, masaNoText.Text));
            addButton(altPanel, "Resmi Adisyon", (s, e) => raise(DoPrintFormalBill, masaNoText.Text));
            addButton(altPanel, "Ödeme", (s, e) => raise(DoShowContent, masaNoText.Text));
            addButton(altPanel, "Kasa İşlemi", (s, e) => { if (NavigateToDirectTransaction != null) NavigateToDirectTransaction(this, EventArgs.Empty); });
            cikisButton = addButton(altPanel, "ÇIKIŞ", (s, e) => { if (DoExit != null) DoExit(this, EventArgs.Empty); });
            bildirimLabel.AutoSize = true;
            bildirimLabel.Font = new Font("Tahoma", 12F);
            altPanel.Controls.Add(bildirimLabel);

            Controls.Add(tablePanel);
            Controls.Add(groupPanel);
            Controls.Add(altPanel);
            Name = "TableSelectionView";
            Text = "Masa Seçimi";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(800, 600);
        }

        /// <summary>
        /// Also used by SettingsView. Each button is 110 by 60 and is appended to the end of the
        /// flow panel.
        /// </summary>
        internal static Button addButton(FlowLayoutPanel panel, string text, EventHandler click)
        {
            Button b = new Button();
            b.Text = text;
            b.Size = new Size(110, 60);
            b.Click += click;
            panel.Controls.Add(b);
            return b;
        }

        private void raise(BaseEventHandler<TableNumberEnteredArgs> handler, string tableNo)
        {
            // An empty or missing number raises nothing. Otherwise the event carries an empty
            // second field, the remembered group and reservation id 0.
            if (handler != null && !String.IsNullOrEmpty(tableNo))
                handler(new TableNumberEnteredArgs(tableNo, "", seciliMasaGroup, 0));
        }

        public void setTableList(string tableGroup, DataTable dataSet)
        {
            seciliMasaGroup = tableGroup;
            tablePanel.Controls.Clear();
            foreach (DataRow row in dataSet.Rows)
            {
                string tableNo = row["TableNumber"].ToString();
                // Read once while the buttons are built, with 0 as the fallback. tableNo and
                // reservationId are fresh locals on each pass, so each button's handler raises its
                // own values.
                int reservationId = DataService.getInt(row["ReservationId"], 0);
                addButton(tablePanel, tableNo, (s, e) =>
                {
                    if (TableNumberEntered != null)
                        TableNumberEntered(new TableNumberEnteredArgs(tableNo, "", tableGroup, reservationId));
                });
            }
            // The new buttons are colored right away instead of waiting for the next occupancy
            // change.
            showOccupied();
        }

        public void seTableGroups(String tableGroup, DataTable table)
        {
            groupPanel.Controls.Clear();
            foreach (DataRow row in table.Rows)
            {
                string name = row["Name"].ToString();
                addButton(groupPanel, name, (s, e) => { if (TableGroupEntered != null) TableGroupEntered(name); });
            }
            // The tables of the given group are shown; an empty name gives the default group.
            if (TableGroupEntered != null)
                TableGroupEntered(tableGroup);
        }

        public void setExitText(string p)
        {
            cikisButton.Text = p;
        }

        public IPaymentView getQuickBillView()
        {
            // The locator creates a view on each call.
            return (IPaymentView)Locator.CreateInstance(typeof(IPaymentView));
        }

        public void showNotification(string p)
        {
            // The text is translated before it is shown.
            bildirimLabel.Text = i18n.i18n.t(p);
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

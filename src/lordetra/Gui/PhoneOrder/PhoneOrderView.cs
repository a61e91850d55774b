/*
 * Shows the phone orders of the working date and reports each user action to a controller as an
 * event. The controller answers through setOrderList, setDeliverersData and setWorkingDate. Edit,
 * delete, double-click and deliverer assignment all act on the HeaderId of the selected order row,
 * and none of them is raised when no row is selected. Deliverer names are edited in the side grid,
 * where each row is tied to its DataRow in the deliverers' table. Saving copies the grid into that
 * table before DoSaveDeliverersData fires, then rebuilds the assign box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Model;
using lordetra.View;
using dortarel.Gui;

namespace lordetra.Gui.PhoneOrder
{
    /// <summary>
    /// Phone-order list of the working date: new order by phone number, edit, delete, deliverer
    /// assignment, the deliverer list and collecting. Closing it ends the program.
    /// </summary>
    public class PhoneOrderView : dortarel.Gui.BaseForm, IPhoneOrderView
    {
        private DateTimePicker calismaTarihiPicker;
        private TextBox telefonText;
        private DataGridView siparisGrid;
        private ComboBox paketciCombo;
        private DataGridView paketciGrid;
        /// <summary>
        /// The deliverers' table from the last setDeliverersData. paketcileriAktar and
        /// paketcileriListele both read it, so they assume setDeliverersData has already run.
        /// </summary>
        private DataTable paketciler;
        /// <summary>
        /// True only while setWorkingDate assigns the picker, so the ValueChanged raised by that
        /// assignment is not reported back as a user's change of date.
        /// </summary>
        private bool tarihAyarlaniyor;

        public event EventHandler NavigateToCollect;
        public event EventHandler NavigateToCollect_Authomatic;
        public event NavigateToNewPhoneOrderEventHandler NavigateToNewPhoneOrder;
        public event DoRefreshHandler DoRefresh;
        public event EventHandler DoSaveDeliverersData;
        public event EventHandler<AssignDelivererEventArgs> DoAssignDeliverer;
        public event EventHandler<ChangeWorkingDateEventArgs> DoChangeWorkingDate;
        public event NavigateToEditPhoneOrderEventHandler NavigateToEditPhoneOrder;
        public event NavigateToEditPhoneOrderEventHandler DoDeletePhoneOrder;

        public PhoneOrderView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            FlowLayoutPanel ustPanel = new FlowLayoutPanel();
            FlowLayoutPanel altPanel = new FlowLayoutPanel();
            calismaTarihiPicker = new DateTimePicker();
            telefonText = new TextBox();
            siparisGrid = new DataGridView();
            paketciCombo = new ComboBox();
            paketciGrid = new DataGridView();

            ustPanel.Dock = DockStyle.Top;
            ustPanel.Height = 70;
            altPanel.Dock = DockStyle.Bottom;
            altPanel.Height = 70;

            calismaTarihiPicker.Format = DateTimePickerFormat.Short;
            calismaTarihiPicker.Width = 120;
            calismaTarihiPicker.ValueChanged += calismaTarihiPicker_ValueChanged;
            ustPanel.Controls.Add(calismaTarihiPicker);
            telefonText.Font = new Font("Tahoma", 14F);
            telefonText.Width = 180;
            ustPanel.Controls.Add(telefonText);
            AcceptButton = TableSelectionView.addButton(ustPanel, "Yeni Sipariş", (s, e) => { if (NavigateToNewPhoneOrder != null) NavigateToNewPhoneOrder(telefonText.Text); });
            TableSelectionView.addButton(ustPanel, "Düzenle", (s, e) => raise(NavigateToEditPhoneOrder));
            TableSelectionView.addButton(ustPanel, "Sil", (s, e) => raise(DoDeletePhoneOrder));
            TableSelectionView.addButton(ustPanel, "Yenile", (s, e) => { if (DoRefresh != null) DoRefresh(); });

            paketciCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            paketciCombo.Width = 150;
            altPanel.Controls.Add(paketciCombo);
            TableSelectionView.addButton(altPanel, "Paketçi Ata", paketciAtaButton_Click);
            TableSelectionView.addButton(altPanel, "Tahsilat", (s, e) => { if (NavigateToCollect != null) NavigateToCollect(this, EventArgs.Empty); });
            TableSelectionView.addButton(altPanel, "Otomatik Tahsilat", (s, e) => { if (NavigateToCollect_Authomatic != null) NavigateToCollect_Authomatic(this, EventArgs.Empty); });
            TableSelectionView.addButton(altPanel, "Paketçileri Kaydet", (s, e) => { paketciGrid.EndEdit(); paketcileriAktar(); if (DoSaveDeliverersData != null) DoSaveDeliverersData(this, EventArgs.Empty); paketcileriListele(); });

            siparisGrid.Dock = DockStyle.Fill;
            siparisGrid.ReadOnly = true;
            siparisGrid.AllowUserToAddRows = false;
            siparisGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            siparisGrid.MultiSelect = false;
            siparisGrid.CellDoubleClick += (s, e) => raise(NavigateToEditPhoneOrder);
            paketciGrid.Dock = DockStyle.Right;
            paketciGrid.Width = 200;
            // The grid keeps its own rows, each holding its deliverer's row (Tag): Mono's grid bound
            // to the table adds two rows for its new row and leaves the typed one pending.
            paketciGrid.Columns.Add("Name", "Paketçi");

            Controls.Add(siparisGrid);
            Controls.Add(paketciGrid);
            Controls.Add(ustPanel);
            Controls.Add(altPanel);
            Name = "PhoneOrderView";
            Text = "Paket Servis";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(900, 600);
            // The list of the working date is asked for when the window opens.
            Load += (s, e) => { if (DoRefresh != null) DoRefresh(); };
            FormClosed += (s, e) => Application.Exit();
        }

        private int seciliHeaderId()
        {
            // An empty list has no current row; 0 then stands for no order chosen, and callers
            // raise nothing for it.
            if (siparisGrid.CurrentRow == null)
                return 0;
            // The row is a DataRowView because setOrderList binds the grid to a DataTable.
            return lordetra.Data.DataService.getInt(((DataRowView)siparisGrid.CurrentRow.DataBoundItem)["HeaderId"], 0);
        }

        private void raise(NavigateToEditPhoneOrderEventHandler handler)
        {
            int headerId = seciliHeaderId();
            if (handler != null && headerId != 0)
                handler(headerId);
        }

        private void paketciAtaButton_Click(object sender, EventArgs e)
        {
            int headerId = seciliHeaderId();
            if (DoAssignDeliverer != null && headerId != 0 && paketciCombo.SelectedItem != null)
                DoAssignDeliverer(this, new AssignDelivererEventArgs { HeaderiId = headerId, Deliverer = paketciCombo.SelectedItem.ToString(), RefreshList = true });
        }

        private void calismaTarihiPicker_ValueChanged(object sender, EventArgs e)
        {
            // Only the date part is passed: a picker value with any time of day becomes midnight
            // of that day.
            if (!tarihAyarlaniyor && DoChangeWorkingDate != null)
                DoChangeWorkingDate(this, new ChangeWorkingDateEventArgs { date_ = calismaTarihiPicker.Value.Date });
        }

        public void setOrderList(DataSet dataSet)
        {
            siparisGrid.DataSource = dataSet.Tables[0];
            // Only these seven columns stay visible. Any other column of the table, such as
            // HeaderId, is hidden but can still be read through the bound row.
            foreach (DataGridViewColumn c in siparisGrid.Columns)
                c.Visible = Array.IndexOf(new[] { "OrderNo", "CustomerName", "PhoneNumber", "Address", "Deliverer", "Total", "PaymentTime" }, c.Name) >= 0;
        }

        public void setDeliverersData(DataSet dataSet)
        {
            paketciler = dataSet.Tables[0];
            paketciGrid.Rows.Clear();
            // Rows.Add returns the new row's index, so each loaded row gets its DataRow as Tag.
            // Rows typed in later have no Tag until paketcileriAktar runs.
            foreach (DataRow row in paketciler.Rows)
                paketciGrid.Rows[paketciGrid.Rows.Add(row["Name"])].Tag = row;
            paketcileriListele();
        }

        // The names in the grid go into the deliverers' table: a new row as a new deliverer, a row
        // deleted from the grid (Mono raises no UserDeletingRow) as a deleted one.
        private void paketcileriAktar()
        {
            List<DataRow> listede = new List<DataRow>();
            foreach (DataGridViewRow row in paketciGrid.Rows)
            {
                if (row.IsNewRow)
                    continue;
                // An untagged row was typed by the user. A new DataRow is appended and tied to it,
                // so a second save updates that row instead of adding it again.
                if (row.Tag == null)
                    row.Tag = paketciler.Rows.Add();
                DataRow paketci = (DataRow)row.Tag;
                // Only a changed name is written, so a save updates no deliverer left as it was.
                if (!Equals(paketci["Name"], row.Cells[0].Value))
                    paketci["Name"] = row.Cells[0].Value;
                listede.Add(paketci);
            }
            // Select() returns only rows not already deleted, so no row is deleted twice. A table
            // row whose grid row is gone was removed by the user.
            foreach (DataRow row in paketciler.Select())
                if (!listede.Contains(row))
                    row.Delete();
        }

        // The box beside "Paketçi Ata" offers the deliverers of the list beside it as saved.
        private void paketcileriListele()
        {
            paketciCombo.Items.Clear();
            foreach (DataRow row in paketciler.Rows)
                paketciCombo.Items.Add(row["Name"].ToString());
        }

        public void setWorkingDate(DateTime dateTime)
        {
            // The flag is raised around the assignment, so the change reaches the picker without
            // firing DoChangeWorkingDate.
            tarihAyarlaniyor = true;
            calismaTarihiPicker.Value = dateTime;
            tarihAyarlaniyor = false;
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

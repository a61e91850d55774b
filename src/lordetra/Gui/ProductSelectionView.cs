/*
 * Lists the product table of a ProductSelectionModel in a read-only, single-row grid and reports
 * each row the user moves to through SelectionChanged; the bottom buttons close with OK or raise
 * DeleteRequest, and double-clicking a data row also closes with OK. The binding flag gates
 * CurrentCellChanged: it starts true, so the cell changes made while the grid binds and while
 * select() moves to the preselected row raise nothing, and the Shown handler clears it after its
 * first select(). setSelected stores the row, and select() finds it by DataRow reference.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Model;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Product list of the product editor: each row the user moves to is raised with
    /// SelectionChanged, so the editor shows it; "Sil" raises DeleteRequest for it. Shown modally,
    /// as the editor that opens it.
    /// </summary>
    public class ProductSelectionView : dortarel.Gui.BaseForm, IProductSelectionView
    {
        private DataGridView productGrid;
        private bool binding = true;
        /// <summary>
        /// The row to move to. It is matched by reference against each grid row's DataRowView.Row,
        /// so it has to come from the same table as the grid's DataSource.
        /// </summary>
        private DataRow selected;

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler DeleteRequest;

        public ProductSelectionView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            productGrid = new DataGridView();
            FlowLayoutPanel altPanel = new FlowLayoutPanel();
            Button tamamButton = new Button();
            Button silButton = new Button();

            productGrid.Dock = DockStyle.Fill;
            productGrid.ReadOnly = true;
            productGrid.AllowUserToAddRows = false;
            productGrid.AllowUserToDeleteRows = false;
            productGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            productGrid.MultiSelect = false;
            productGrid.RowHeadersVisible = false;
            productGrid.DataBindingComplete += productGrid_DataBindingComplete;
            productGrid.CurrentCellChanged += productGrid_CurrentCellChanged;
            productGrid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) DialogResult = DialogResult.OK; };

            tamamButton.Text = "Tamam";
            tamamButton.Size = new Size(120, 50);
            tamamButton.DialogResult = DialogResult.OK;
            silButton.Text = "Sil";
            silButton.Size = new Size(120, 50);
            silButton.Click += (s, e) => { if (DeleteRequest != null) DeleteRequest(this, EventArgs.Empty); };
            altPanel.Dock = DockStyle.Bottom;
            altPanel.Height = 60;
            altPanel.Controls.Add(tamamButton);
            altPanel.Controls.Add(silButton);

            Controls.Add(productGrid);
            Controls.Add(altPanel);
            AcceptButton = tamamButton;
            Name = "ProductSelectionView";
            Text = "Ürün Seç";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(600, 500);
            Shown += (s, e) => { select(); binding = false; };
        }

        private void productGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewColumn column in productGrid.Columns)
            {
                string name = column.DataPropertyName;
                // Other columns stay bound but hidden. Every column other than ProductName gets
                // width 100, hidden ones included.
                column.Visible = name == "ProductName" || name == "ProductGroup" || name == "ProductCode" || name == "Price";
                column.Width = name == "ProductName" ? 250 : 100;
                if (name == "ProductName") column.HeaderText = i18n.i18n.t("Ürün Adı");
                if (name == "ProductGroup") column.HeaderText = i18n.i18n.t("Ürün Grubu");
                if (name == "ProductCode") column.HeaderText = i18n.i18n.t("Ürün Kodu");
                if (name == "Price") column.HeaderText = i18n.i18n.t("Fiyat");
            }
        }

        private void productGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            // Nothing is raised while binding or positioning is under way, or when there is no
            // subscriber.
            if (binding || SelectionChanged == null)
                return;
            DataRow row = currentRow();
            // A null row means there is no current row or it is not bound to a DataRowView;
            // nothing is raised then.
            if (row != null)
                SelectionChanged(row);
        }

        private DataRow currentRow()
        {
            DataGridViewRow gridRow = productGrid.CurrentRow;
            if (gridRow == null || !(gridRow.DataBoundItem is DataRowView))
                return null;
            return ((DataRowView)gridRow.DataBoundItem).Row;
        }

        /// <summary>
        /// The row is moved to once the grid has its rows (when shown), without raising
        /// SelectionChanged.
        /// </summary>
        public void setSelected(DataRow row)
        {
            selected = row;
            // Before the form is shown the grid may have no rows yet, so the Shown handler calls
            // select() instead.
            if (Visible)
                select();
        }

        private void select()
        {
            // The flag is restored rather than cleared. Called from Shown, it stays true until
            // that handler clears it; called later from setSelected, it goes back to false.
            bool wasBinding = binding;
            binding = true;
            try
            {
                foreach (DataGridViewRow gridRow in productGrid.Rows)
                {
                    DataRowView view = gridRow.DataBoundItem as DataRowView;
                    // When selected is null or not in the table, no row matches and the current
                    // cell is left unchanged.
                    if (view != null && view.Row == selected)
                    {
                        foreach (DataGridViewColumn column in productGrid.Columns)
                            if (column.Visible)
                            {
                                // The first visible column is used because the grid cannot make a
                                // cell in a hidden column current.
                                productGrid.CurrentCell = gridRow.Cells[column.Index];
                                break;
                            }
                        break;
                    }
                }
            }
            finally
            {
                binding = wasBinding;
            }
        }

        public void View(bool visible)
        {
            // ShowDialog blocks until the dialog closes.
            if (visible)
                ShowDialog();
            else
                Close();
        }

        /// <summary>
        /// The model must be a ProductSelectionModel; its product table is listed.
        /// </summary>
        public void SetModel(BaseModel model)
        {
            // Any other model type fails this cast with InvalidCastException. Only the first table
            // of the data set is bound.
            productGrid.DataSource = ((ProductSelectionModel)model).GetDataSource().Tables[0];
        }
    }
}

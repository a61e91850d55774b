using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace lordetra.Gui
{
    /// <summary>
    /// Edits the prices of one product, choice or option in each price template: one row per
    /// template, the template name read-only and the price editable. The rows are edited in place,
    /// and getData returns the same data set for saving.
    /// </summary>
    public class ProductTemplatePriceEditor : dortarel.Gui.BaseForm
    {
        private DataGridView priceGrid;
        private Button tamamButton;
        private Button iptalButton;
        private DataSet data;

        public ProductTemplatePriceEditor()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            priceGrid = new DataGridView();
            tamamButton = new Button();
            iptalButton = new Button();

            priceGrid.SetBounds(10, 10, 380, 300);
            priceGrid.AllowUserToAddRows = false;
            priceGrid.AllowUserToDeleteRows = false;
            priceGrid.RowHeadersVisible = false;
            priceGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            priceGrid.DataBindingComplete += priceGrid_DataBindingComplete;
            priceGrid.DataError += (s, e) => { e.ThrowException = false; };
            tamamButton.Text = "Tamam";
            tamamButton.SetBounds(10, 320, 185, 40);
            tamamButton.Click += tamamButton_Click;
            iptalButton.Text = "İptal";
            iptalButton.DialogResult = DialogResult.Cancel;
            iptalButton.SetBounds(205, 320, 185, 40);

            Controls.AddRange(new Control[] { priceGrid, tamamButton, iptalButton });
            CancelButton = iptalButton;
            Name = "ProductTemplatePriceEditor";
            Text = "Liste Fiyatları";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 370);
        }

        /// <summary>
        /// Only the template name and the price are shown; the keys stay in the rows.
        /// </summary>
        private void priceGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewColumn column in priceGrid.Columns)
            {
                column.Visible = column.DataPropertyName == "Name" || column.DataPropertyName == "Price";
                column.ReadOnly = column.DataPropertyName != "Price";
                if (column.DataPropertyName == "Name")
                    column.HeaderText = i18n.i18n.t("Şablon");
                if (column.DataPropertyName == "Price")
                    column.HeaderText = i18n.i18n.t("Fiyat");
            }
        }

        /// <summary>
        /// The cell being edited is committed before the dialog closes, so a price typed last is
        /// not lost.
        /// </summary>
        private void tamamButton_Click(object sender, EventArgs e)
        {
            priceGrid.EndEdit();
            BindingContext[data.Tables[0]].EndCurrentEdit();
            DialogResult = DialogResult.OK;
        }

        public void setData(DataSet ds)
        {
            data = ds;
            priceGrid.DataSource = ds.Tables[0];
        }

        public DataSet getData()
        {
            return data;
        }
    }
}

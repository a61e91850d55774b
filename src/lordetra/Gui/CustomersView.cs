/*
 * Lists customers for picking or maintenance: SetModel binds the customer table through a
 * DataView, and typing in the search box rewrites that view's row filter. Each button and the
 * double-click send the grid's current row to one event, and nothing is sent when no row is
 * current. In selection mode the Seç button appears and a double-click picks the row; otherwise a
 * double-click opens the account card. The table name and the amount due, set by the caller, are
 * shown beside the search box.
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
    /// Customer list: the search box filters the list by name, code or phone; the buttons create,
    /// select (selection mode only), open the account card of and delete the chosen row. Shown
    /// modally, so selectCustomer gets the choice when View(true) returns.
    /// </summary>
    public class CustomersView : dortarel.Gui.BaseForm, ICustomersView
    {
        private TextBox araText;
        private DataGridView musteriGrid;
        private Label bilgiLabel;
        private Button secButton;
        /// <summary>
        /// Null until SetModel gets a CustomerModel; filtering waits for it.
        /// </summary>
        private DataView musteriler;
        private string masa = "";
        private decimal odenecek = 0;
        /// <summary>
        /// Decides whether a double-click raises DoSec or NavigateToDebitCard.
        /// </summary>
        private bool secimModu = false;

        public event EventHandler DoClose;
        public event CreateNewDebitCardEventHandler DoNewDebitCard;
        public event DataRowEventHandler DoSec;
        public event DataRowEventHandler NavigateToDebitCard;
        public event DataRowEventHandler DoDeleteDataRow;

        public CustomersView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            FlowLayoutPanel ustPanel = new FlowLayoutPanel();
            FlowLayoutPanel altPanel = new FlowLayoutPanel();
            araText = new TextBox();
            musteriGrid = new DataGridView();
            bilgiLabel = new Label();

            ustPanel.Dock = DockStyle.Top;
            ustPanel.Height = 45;
            araText.Name = "araText";
            araText.Font = new Font("Tahoma", 14F);
            araText.Size = new Size(300, 30);
            araText.TextChanged += (s, e) => filtrele();
            ustPanel.Controls.Add(araText);
            bilgiLabel.AutoSize = true;
            bilgiLabel.Font = new Font("Tahoma", 12F);
            ustPanel.Controls.Add(bilgiLabel);

            musteriGrid.Dock = DockStyle.Fill;
            musteriGrid.ReadOnly = true;
            musteriGrid.AllowUserToAddRows = false;
            musteriGrid.AllowUserToDeleteRows = false;
            musteriGrid.MultiSelect = false;
            musteriGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            musteriGrid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                    raise(secimModu ? DoSec : NavigateToDebitCard);
            };

            altPanel.Dock = DockStyle.Bottom;
            altPanel.Height = 70;
            secButton = TableSelectionView.addButton(altPanel, "Seç", (s, e) => raise(DoSec));
            secButton.Visible = false;
            TableSelectionView.addButton(altPanel, "Yeni Kart", (s, e) => { if (DoNewDebitCard != null) DoNewDebitCard(araText.Text.Trim()); });
            TableSelectionView.addButton(altPanel, "Hesap Kartı", (s, e) => raise(NavigateToDebitCard));
            TableSelectionView.addButton(altPanel, "Sil", (s, e) => raise(DoDeleteDataRow));
            TableSelectionView.addButton(altPanel, "Kapat", (s, e) => { if (DoClose != null) DoClose(this, EventArgs.Empty); });

            Controls.Add(musteriGrid);
            Controls.Add(ustPanel);
            Controls.Add(altPanel);
            Name = "CustomersView";
            Text = "Müşteriler";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(800, 600);
        }

        /// <summary>
        /// Reads the current row at click time; both a handler and a bound row are needed.
        /// </summary>
        private void raise(DataRowEventHandler handler)
        {
            DataRowView secili = musteriGrid.CurrentRow == null ? null : musteriGrid.CurrentRow.DataBoundItem as DataRowView;
            if (handler != null && secili != null)
                handler(secili.Row);
        }

        private void filtrele()
        {
            // Text typed before a model is set is applied later, when SetModel calls this again.
            if (musteriler == null)
                return;
            // Escapes the text for a LIKE pattern: quotes are doubled and [, * and % are bracketed
            // so they match literally, e.g. "a*b" becomes "a[*]b". "[" is handled first so the
            // brackets added for * and % are not escaped again.
            string s = araText.Text.Trim().Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
            // An empty search clears the filter and shows every row.
            musteriler.RowFilter = s == "" ? "" : string.Format("CustomerName LIKE '%{0}%' OR CustomerCode LIKE '%{0}%' OR PhoneNumber LIKE '%{0}%'", s);
        }

        private void bilgiGoster()
        {
            // Each part is left out when it has no value, an empty table name or a zero amount, so
            // the label can be fully empty.
            bilgiLabel.Text = (string.IsNullOrEmpty(masa) ? "" : i18n.i18n.t("Masa") + ": " + masa + "  ")
                + (odenecek == 0 ? "" : i18n.i18n.t("Ödenecek") + ": " + DataService.Format(odenecek));
        }

        public void setSelectionModeEnabled(bool p)
        {
            secimModu = p;
            secButton.Visible = p;
        }

        public void setToBePaid(decimal tbp)
        {
            odenecek = tbp;
            bilgiGoster();
        }

        public void setCurrentTable(string currentTable)
        {
            masa = currentTable;
            bilgiGoster();
        }

        public void setPreTypedText(string customerName)
        {
            // Setting the text raises TextChanged, so the list is filtered by this name at once
            // when a model is set.
            araText.Text = customerName;
        }

        public void View(bool visible)
        {
            // ShowDialog blocks until the form closes, so the caller reads the chosen row only
            // after View(true) returns.
            if (visible)
                ShowDialog();
            else
                Close();
        }

        public void SetModel(BaseModel model)
        {
            CustomerModel customerModel = model as CustomerModel;
            if (customerModel == null)
                return;
            // Binds the first table's DefaultView so the row filter acts on the grid directly; a
            // model of another type leaves the grid unchanged.
            musteriler = customerModel.getData().Tables[0].DefaultView;
            musteriGrid.DataSource = musteriler;
            filtrele();
        }
    }
}

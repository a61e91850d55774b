/*
 * Records cash drawer entries: clicking Gelir or Gider stores the sign first and then raises
 * DoSave, and the save handler reads the description, signed amount and customer back through the
 * getters. After saving, setLastTransactions is expected to show today's entries and reset the
 * fields for the next one. The optional customer button opens the customer list in selection mode
 * and remembers the name and id chosen.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Controller;
using lordetra.Model;
using lordetra.Data;
using lordetra.View;

namespace lordetra.Gui
{
    /// <summary>
    /// Cash drawer entry: a description and an amount saved as income ("Gelir", positive) or
    /// expense ("Gider", negative), and today's entries below. The customer button, shown when
    /// the customer selection feature is on, picks the customer the entry is recorded for.
    /// </summary>
    public class DirectTransactionView : dortarel.Gui.BaseForm, IDirectTransactionView
    {
        private TextBox aciklamaText;
        private TextBox tutarText;
        private Button musteriButton;
        private DataGridView islemGrid;
        /// <summary>
        /// 1 for income and -1 for expense; stays at the last sign used until the next save.
        /// </summary>
        private decimal isaret = 1;
        private string musteriAdi = "";
        /// <summary>
        /// 0 means no customer chosen, also when the selection returns no Customer object.
        /// </summary>
        private int musteriId = 0;

        public event EventHandler DoSave;

        public DirectTransactionView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            FlowLayoutPanel ustPanel = new FlowLayoutPanel();
            Label aciklamaLabel = new Label();
            Label tutarLabel = new Label();
            aciklamaText = new TextBox();
            tutarText = new TextBox();
            islemGrid = new DataGridView();

            ustPanel.Dock = DockStyle.Top;
            ustPanel.Height = 140;
            aciklamaLabel.Text = "Açıklama";
            aciklamaLabel.Size = new Size(80, 30);
            aciklamaText.Name = "aciklamaText";
            aciklamaText.Font = new Font("Tahoma", 14F);
            aciklamaText.Size = new Size(400, 30);
            tutarLabel.Text = "Tutar";
            tutarLabel.Size = new Size(80, 30);
            tutarText.Name = "tutarText";
            tutarText.Font = new Font("Tahoma", 14F);
            tutarText.Size = new Size(150, 30);
            ustPanel.Controls.AddRange(new Control[] { aciklamaLabel, aciklamaText, tutarLabel, tutarText });
            ustPanel.SetFlowBreak(tutarText, true);
            TableSelectionView.addButton(ustPanel, "Gelir", (s, e) => kaydet(1));
            TableSelectionView.addButton(ustPanel, "Gider", (s, e) => kaydet(-1));
            musteriButton = TableSelectionView.addButton(ustPanel, "Müşteri", musteriButton_Click);
            musteriButton.Visible = FeatureManager.getInstance().isDirectTransactions_CustomerSelectionEnabled();
            TableSelectionView.addButton(ustPanel, "Kapat", (s, e) => View(false));

            islemGrid.Dock = DockStyle.Fill;
            islemGrid.ReadOnly = true;
            islemGrid.AllowUserToAddRows = false;
            islemGrid.AllowUserToDeleteRows = false;

            Controls.Add(islemGrid);
            Controls.Add(ustPanel);
            Name = "DirectTransactionView";
            Text = "Kasa İşlemi";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(800, 600);
        }

        /// <summary>
        /// The sign must be stored before DoSave fires, because the handler calls getAmount during
        /// the event.
        /// </summary>
        private void kaydet(decimal isaret)
        {
            this.isaret = isaret;
            if (DoSave != null)
                DoSave(this, EventArgs.Empty);
        }

        private void musteriButton_Click(object sender, EventArgs e)
        {
            string ad = musteriAdi;
            decimal iskonto = 0;
            Customer musteri = null;
            // The current amount is passed with the sign of the last save, initially positive;
            // fields change only when the selection returns true.
            if (CustomersController.selectCustomer(ref ad, ref iskonto, getAmount(), null, ref musteri))
            {
                musteriAdi = ad;
                musteriId = musteri == null ? 0 : musteri.Id;
                musteriButton.Text = ad;
            }
        }

        public string getDescription()
        {
            return aciklamaText.Text;
        }

        public decimal getAmount()
        {
            // Any sign typed by the user is dropped and the button's sign applied: "-50" saved as
            // Gider gives -50, as Gelir gives 50.
            return isaret * Math.Abs(DataService.StringToDecimal(tutarText.Text));
        }

        /// <summary>
        /// Also clears the entry fields, so each save starts a new entry.
        /// </summary>
        public void setLastTransactions(DataSet dataSet)
        {
            islemGrid.DataSource = dataSet.Tables[0].DefaultView;
            aciklamaText.Text = "";
            tutarText.Text = "";
            musteriAdi = "";
            musteriId = 0;
            musteriButton.Text = "Müşteri";
        }

        public string getCustomerName()
        {
            return musteriAdi;
        }

        public int getId()
        {
            return musteriId;
        }

        public void View(bool visible)
        {
            if (visible)
                ShowDialog();
            else
                Close();
        }

        public void SetModel(BaseModel model)
        {
        }
    }
}

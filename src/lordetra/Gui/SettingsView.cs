/*
 * Tabbed settings form that a controller fills through the set methods and reads back through the
 * get methods; the users grid is bound to the given table and edited in place. "Yetkileri" and the
 * user combo request a user's permissions through NavigateToPermissions, and setPermissionData
 * stores the answer and switches to the permission tab. "Yetkileri Kaydet" then writes the checks
 * back into that table and raises DoSavePermissions. The template buttons call
 * ProductTemplatesModel directly and show errors in a message box, each design button raises its
 * own navigation event, and the TeraPOS tab is added only when the feature is enabled.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Model;
using lordetra.View;
using dortarel.Gui;

namespace lordetra.Gui
{
    /// <summary>
    /// Settings: the users (edited in place in the users data set), one user's permissions, the
    /// barcode patterns, the POS parameter, the price templates and the buttons of the print
    /// designs. "Kaydet ve Çık" raises SaveAndExit; the controller saves and hides the form.
    /// </summary>
    public partial class SettingsView : dortarel.Gui.BaseForm, ISettingsView
    {
        private DataGridView userGrid;
        private ComboBox permissionUserCombo;
        private CheckedListBox permissionList;
        private TextBox barcodePatternsText;
        private TextBox posParamText;
        private ListBox templateList;
        private TextBox templateNameText;
        private Label activeTemplateLabel;
        private TabControl tabs;
        private TabPage permissionPage;
        private string permissionUserName;
        /// <summary>
        /// Set by setPermissionData. Its rows are in the same order as the permissionList items,
        /// and permissionSave_Click relies on that order by index.
        /// </summary>
        private DataTable permissionData;

        public event EventHandler SaveAndExit;
        public event EventHandler NavigateToPusulaTasarim;
        public event EventHandler NavigateToFaturaTasarim;
        public event EventHandler NavigateToMutfakTasarim;
        public event EventHandler NavigateToCoinDesign;
        public event EventHandler NavigateToFormalBillDesign;
        public event EventHandler NavigateToEAdisyonTasarim;
        public event NavigateToPermissionsEventHandler NavigateToPermissions;
        public event SavePermissionsEventHandler DoSavePermissions;

        public SettingsView()
        {
            InitializeComponent();
            i18n.i18n.pf(this);
        }

        private void InitializeComponent()
        {
            tabs = new TabControl();
            TabPage userPage = new TabPage("Kullanıcılar");
            permissionPage = new TabPage("Yetkiler");
            TabPage generalPage = new TabPage("Genel");
            TabPage designPage = new TabPage("Tasarımlar");
            userGrid = new DataGridView();
            permissionUserCombo = new ComboBox();
            permissionList = new CheckedListBox();
            barcodePatternsText = new TextBox();
            posParamText = new TextBox();
            templateList = new ListBox();
            templateNameText = new TextBox();
            activeTemplateLabel = new Label();

            // Users: rows are added and deleted in the grid; the password is the login key.
            userGrid.Dock = DockStyle.Fill;
            userGrid.RowHeadersWidth = 30;
            userGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            userGrid.DataBindingComplete += userGrid_DataBindingComplete;
            userGrid.DataError += (s, e) => { e.ThrowException = false; };
            FlowLayoutPanel userButtons = new FlowLayoutPanel();
            userButtons.Dock = DockStyle.Bottom;
            userButtons.Height = 70;
            TableSelectionView.addButton(userButtons, "Yetkileri", (s, e) => raisePermissions(selectedUserName()));
            userPage.Controls.Add(userGrid);
            userPage.Controls.Add(userButtons);

            // Permissions of one user; the combo picks another user.
            permissionUserCombo.Dock = DockStyle.Top;
            permissionUserCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            permissionUserCombo.SelectionChangeCommitted += (s, e) => raisePermissions(permissionUserCombo.Text);
            permissionList.Dock = DockStyle.Fill;
            permissionList.CheckOnClick = true;
            FlowLayoutPanel permissionButtons = new FlowLayoutPanel();
            permissionButtons.Dock = DockStyle.Bottom;
            permissionButtons.Height = 70;
            TableSelectionView.addButton(permissionButtons, "Yetkileri Kaydet", permissionSave_Click);
            permissionPage.Controls.Add(permissionList);
            permissionPage.Controls.Add(permissionUserCombo);
            permissionPage.Controls.Add(permissionButtons);

            // Barcode patterns, POS parameter, price templates.
            TableLayoutPanel general = new TableLayoutPanel();
            general.Dock = DockStyle.Fill;
            general.ColumnCount = 2;
            general.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160));
            general.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            barcodePatternsText.Dock = DockStyle.Fill;
            posParamText.Dock = DockStyle.Fill;
            templateList.Height = 150;
            templateList.Dock = DockStyle.Fill;
            templateNameText.Dock = DockStyle.Fill;
            activeTemplateLabel.AutoSize = true;
            FlowLayoutPanel templateButtons = new FlowLayoutPanel();
            templateButtons.AutoSize = true;
            TableSelectionView.addButton(templateButtons, "Yeni Şablon", newTemplate_Click);
            TableSelectionView.addButton(templateButtons, "Aktif Yap", activeTemplate_Click);
            addRow(general, "Barkod Desenleri", barcodePatternsText);
            addRow(general, "POS Parametresi", posParamText);
            addRow(general, "Fiyat Şablonları", templateList);
            addRow(general, "Şablon Adı", templateNameText);
            addRow(general, "", templateButtons);
            addRow(general, "Aktif Şablon", activeTemplateLabel);
            generalPage.Controls.Add(general);

            FlowLayoutPanel designs = new FlowLayoutPanel();
            designs.Dock = DockStyle.Fill;
            TableSelectionView.addButton(designs, "Pusula Tasarımı", (s, e) => raise(NavigateToPusulaTasarim));
            TableSelectionView.addButton(designs, "Fatura Tasarımı", (s, e) => raise(NavigateToFaturaTasarim));
            TableSelectionView.addButton(designs, "Mutfak Tasarımı", (s, e) => raise(NavigateToMutfakTasarim));
            TableSelectionView.addButton(designs, "Bozuk Para Tasarımı", (s, e) => raise(NavigateToCoinDesign));
            TableSelectionView.addButton(designs, "Resmi Adisyon Tasarımı", (s, e) => raise(NavigateToFormalBillDesign));
            TableSelectionView.addButton(designs, "e-Adisyon Tasarımı", (s, e) => raise(NavigateToEAdisyonTasarim));
            designPage.Controls.Add(designs);

            tabs.Dock = DockStyle.Fill;
            tabs.TabPages.AddRange(new TabPage[] { userPage, permissionPage, generalPage, designPage });
            if (FeatureManager.getInstance().isTeraPosEnabled())
                tabs.TabPages.Add(teraPosPage());
            FlowLayoutPanel altPanel = new FlowLayoutPanel();
            altPanel.Dock = DockStyle.Bottom;
            altPanel.Height = 70;
            TableSelectionView.addButton(altPanel, "Kaydet ve Çık", saveAndExit_Click);

            Controls.Add(tabs);
            Controls.Add(altPanel);
            Name = "SettingsView";
            Text = "Ayarlar";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(800, 600);
        }

        /// <summary>
        /// Each call adds the label and then the control, so in the two-column panel the label
        /// lands in the 160-pixel column and the control in the stretched one.
        /// </summary>
        private static void addRow(TableLayoutPanel panel, string label, Control control)
        {
            Label l = new Label();
            l.Text = label;
            l.AutoSize = true;
            panel.Controls.Add(l);
            panel.Controls.Add(control);
        }

        private void raise(EventHandler handler)
        {
            // With no subscriber the button does nothing.
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// A cell still being edited is committed to the users first.
        /// </summary>
        private void saveAndExit_Click(object sender, EventArgs e)
        {
            // Pushes the value of a cell that is still being edited into the bound row.
            userGrid.EndEdit();
            // The empty row for adding is not saved.
            if (userGrid.DataSource != null && userGrid.CurrentRow != null && !userGrid.CurrentRow.IsNewRow)
                BindingContext[userGrid.DataSource].EndCurrentEdit();
            // Raised even when nothing was edited; saving and hiding the form are left to the
            // handler.
            raise(SaveAndExit);
        }

        private void raisePermissions(string userName)
        {
            // A null or empty name, for example when the grid has no current row, requests
            // nothing.
            if (NavigateToPermissions != null && !String.IsNullOrEmpty(userName))
                NavigateToPermissions(userName);
        }

        private string selectedUserName()
        {
            DataGridViewRow row = userGrid.CurrentRow;
            if (row == null || !(row.DataBoundItem is DataRowView))
                return null;
            return ((DataRowView)row.DataBoundItem)["UserName"].ToString();
        }

        /// <summary>
        /// The flags and the record id are kept in the rows but not shown.
        /// </summary>
        private void userGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewColumn column in userGrid.Columns)
            {
                string name = column.DataPropertyName;
                // The position in the first array selects the header at the same position in the
                // second; for example, "Role" is at 2 and gets "Rol". A column whose name is not
                // listed gets -1 and is hidden.
                int shown = Array.IndexOf(new string[] { "UserName", "Password", "Role", "ProductTemplate", "DrawerPort" }, name);
                column.Visible = shown >= 0;
                if (shown >= 0)
                    column.HeaderText = i18n.i18n.t(new string[] { "Kullanıcı", "Şifre", "Rol", "Fiyat Şablonu", "Çekmece Portu" }[shown]);
            }
        }

        /// <summary>
        /// The values go back into the permission rows as "True"/"False", the text
        /// PermissionModel.hasPermissonFor compares with.
        /// </summary>
        private void permissionSave_Click(object sender, EventArgs e)
        {
            if (permissionData == null || DoSavePermissions == null)
                return;
            // Item i belongs to row i because setPermissionData added one item per row, in table
            // order.
            for (int i = 0; i < permissionData.Rows.Count; i++)
                permissionData.Rows[i]["PermissionValue"] = permissionList.GetItemChecked(i).ToString();
            DoSavePermissions(permissionUserName, permissionData);
        }

        private void newTemplate_Click(object sender, EventArgs e)
        {
            try
            {
                // The template is created from the typed name, and the list is reloaded from the
                // stored data. On an error the message is shown and the list stays as it was.
                ProductTemplatesModel.createNew(templateNameText.Text);
                setProductTemplates(ProductTemplatesModel.getData());
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex);
            }
        }

        private void activeTemplate_Click(object sender, EventArgs e)
        {
            try
            {
                ProductTemplatesModel.setActiveProductTemplate(templateList.Text);
                // The label changes only after the call has succeeded. With no list selection,
                // Text is empty.
                activeTemplateLabel.Text = templateList.Text;
            }
            catch (Exception ex)
            {
                MsgBox.ShowError(ex);
            }
        }

        public string getBarcodePatterns()
        {
            return barcodePatternsText.Text;
        }

        public void setBarcodePatterns(string s)
        {
            barcodePatternsText.Text = s;
        }

        public void setUsers(DataSet usersDataset)
        {
            userGrid.DataSource = usersDataset.Tables[0];
        }

        public void setPermissionData(string userName, DataTable permissionData, DataTable userList)
        {
            permissionUserName = userName;
            this.permissionData = permissionData;
            permissionUserCombo.Items.Clear();
            // Deleted rows are skipped because reading a column of a deleted row throws
            // DeletedRowInaccessibleException.
            foreach (DataRow row in userList.Rows)
                if (row.RowState != DataRowState.Deleted)
                    permissionUserCombo.Items.Add(row["UserName"].ToString());
            permissionUserCombo.Text = userName;
            permissionList.Items.Clear();
            foreach (DataRow row in permissionData.Rows)
                permissionList.Items.Add(i18n.i18n.t(row["PermissionName"].ToString()),
                    Boolean.TrueString.Equals(row["PermissionValue"].ToString()));
            tabs.SelectedTab = permissionPage;
        }

        public string getPosParam()
        {
            return posParamText.Text;
        }

        public void setPosParam(string p)
        {
            posParamText.Text = p;
        }

        public void setProductTemplates(DataSet dataSet)
        {
            templateList.Items.Clear();
            foreach (DataRow row in dataSet.Tables[0].Rows)
                if (row.RowState != DataRowState.Deleted)
                    templateList.Items.Add(row["Name"].ToString());
            // The label shows the stored named value, which can differ from the list if that name
            // is no longer present.
            activeTemplateLabel.Text = DataService.get().getNamedValue("ActiveProductTemplate");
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

/*
 * A product editing form that shows one Product in its editors and grids and writes the edited
 * values back into it. Loading and saving the product, deleting it, moving to the previous or next
 * one, and picking one are done by whoever handles the events; that handler calls back into the
 * form through ReadFromObject, WriteToObject, SetModel, SetSecim2Data and EditPrices. The
 * product's image and its group's image are held in two ProductImage objects and go through
 * imageModel. Deleting an option category is the one action that writes to the database directly;
 * the form then raises RefreshProduct and reloads currentProduct into the editors.
 */
using DevExpress.XtraEditors;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.View;
using lordetra.Model;
using lordetra.Production.Utility;
using dortarel.Model.ProductImage;
using dortarel.Model.Count;
using dortarel.Model.Cost;

namespace lordetra.Gui
{
    public partial class ProductEditView : dortarel.Gui.BaseForm, IProductEditView
    {
        /// <summary>
        /// Loads, saves and deletes the product image and the group image. It is created once in
        /// the constructor and used for every product shown afterwards.
        /// </summary>
        ProductImageModel imageModel;
        /// <summary>
        /// Image of the product now shown. ReadFromObject sets its ProductId, which is also the key
        /// the delete button passes to imageModel.
        /// </summary>
        ProductImage image;
        /// <summary>
        /// Image shared by the current product group, keyed by group name rather than by product
        /// id.
        /// </summary>
        ProductImage imageGroup;

        /// <summary>
        /// Created in the constructor inside the same try block that decides whether the cost list
        /// button stays visible.
        /// </summary>
        SayimModel sayimModel;
        CostModel costModel;
        /// <summary>
        /// These five ids are read from UserSettings in the constructor. If reading them throws
        /// partway, the fields not yet assigned keep their default of 0.
        /// </summary>
        int firmaId;
        int donemId;
        int depoId;
        int subeId;
        int kasaId;

        /// <summary>
        /// Last product passed to ReadFromObject. The template price buttons take its Id from here,
        /// and the category delete reloads it after refreshing.
        /// </summary>
        Product currentProduct;

        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraEditors.TextEdit urunKoduText;
        private DevExpress.XtraEditors.TextEdit urunAdiText;
        private DevExpress.XtraEditors.TextEdit fiyatText2;
        private DevExpress.XtraGrid.GridControl secim1GridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView secim1Grid;
        private DevExpress.XtraEditors.TextEdit kdvOraniText;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn1;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn2;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn5;
        private DevExpress.XtraGrid.GridControl seceneklerGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView seceneklerGrid;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn6;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn7;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn8;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox3;
        private DevExpress.XtraEditors.ComboBoxEdit ikramComboBox;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup3;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup4;
        private System.Windows.Forms.ContextMenuStrip gridMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem silToolStripMenuItem;
        private DevExpress.XtraEditors.ComboBoxEdit urunGroupText;
        private DevExpress.XtraEditors.ComboBoxEdit faturaGroupText;
        private DevExpress.XtraEditors.ComboBoxEdit productTypeCombo;
        private DevExpress.XtraEditors.TextEdit siraText;
        private DevExpress.XtraEditors.TextEdit pluTextEdit;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private DevExpress.XtraGrid.GridControl secim2GridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView secim2Grid;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn3;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn4;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn9;
        private DevExpress.XtraEditors.SimpleButton simpleButton3;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn10;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit1;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn11;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit2;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn12;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit3;
        private DevExpress.XtraEditors.SimpleButton simpleButton1;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem7;
        private DevExpress.XtraEditors.SimpleButton simpleButton2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem12;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar2;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1;
        private DevExpress.XtraBars.BarButtonItem barButtonItem2;
        private DevExpress.XtraBars.BarButtonItem barButtonItem3;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem barButtonItem4;
        private DevExpress.XtraBars.BarButtonItem barButtonItem5;
        private DevExpress.XtraBars.BarButtonItem barButtonItem6;
        private System.Windows.Forms.ToolStripMenuItem varsayılanSeçeneklerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem defaultOptionsMenu;
        private DevExpress.XtraEditors.CheckEdit skipOptions;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem9;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem10;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem13;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem11;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem14;
        private DevExpress.XtraLayout.LayoutControlItem pluLayoutItem;
        private DevExpress.XtraLayout.LayoutControlItem lctProductTemplatePrices1;
        private DevExpress.XtraLayout.TabbedControlGroup tabbedControlGroup1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup2;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup5;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem8;
        private DevExpress.XtraLayout.LayoutControlItem skipOptionsLayoutItem;
        private DevExpress.XtraGrid.GridControl gridControlgrdSecenekKategorileri;
        private DevExpress.XtraGrid.Views.Grid.GridView grdSecenekKategorileri;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn13;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn14;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn15;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn16;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit4;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox4;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem16;
        private DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit repositoryItemSpinEdit1;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn17;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryCategoryLookup;
        private DevExpress.XtraEditors.ComboBoxEdit cbFavorties;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem17;
        private DevExpress.XtraEditors.SimpleButton btnBazRecete;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem15;
        private DevExpress.XtraGrid.Columns.GridColumn grdRecete1;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit5;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit5Disabled;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit1;
        private DevExpress.XtraGrid.Columns.GridColumn grdRecete2;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit6;
        private DevExpress.XtraGrid.Columns.GridColumn grdReceteSecenek;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit7;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit8;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.SimpleButton addImage;
        private DevExpress.XtraEditors.SimpleButton removeImage;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem18;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem21;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem19;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private DevExpress.XtraEditors.PictureEdit pictureEdit1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem20;
        private DevExpress.XtraEditors.SimpleButton btnProductCostList;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemCostBtn;
        private System.Windows.Forms.ContextMenuStrip secenekKategoriMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem silToolStripMenuItem_Kategori;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn20;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn21;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn18;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn19;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn22;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn23;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn24;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn25;
        private DevExpress.XtraEditors.SimpleButton addGroupImage;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem6;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem22;
        private DevExpress.XtraEditors.PictureEdit pictureGroup;
        private DevExpress.XtraEditors.SimpleButton removeGroupImage;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem23;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem25;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem26;
        private DevExpress.XtraEditors.PictureEdit pictureEdit2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem24;
        private DevExpress.XtraEditors.ComboBoxEdit cbIstisnaKodu;
        private DevExpress.XtraEditors.ComboBoxEdit cbOzelMatrahKodu;
        private DevExpress.XtraLayout.LayoutControlItem layout;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem28;
        private DevExpress.XtraEditors.TextEdit stokKoduText;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem27;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn27;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn28;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn26;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn29;

        /// <summary>
        /// Raised with no null check, so a handler has to be attached before the matching button is
        /// used.
        /// </summary>
        public event EventHandler DoDelete;
        public event EventHandler DoNewUrun;
        public event EventHandler DoSave;
        public event EventHandler DoSelectUrun;
        public event EventHandler GoToNext;
        public event EventHandler GoToPrev;
        /// <summary>
        /// Raised with the id of a first-level choice when one gets focus or is loaded. The handler
        /// is expected to send the second-level rows back through SetSecim2Data.
        /// </summary>
        public event Secim1SelectedEventHandler Secim1Selected;

        private System.ComponentModel.IContainer components = null;

        public ProductEditView()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that every control it works on already exists.
            i18n.i18n.pf(this);
            // When no product templates exist, the template price layout item and the three price
            // button columns (for first-level choices, second-level choices and options) are
            // hidden together.
            if (!ProductTemplatesModel.hasAnyTemplate())
            {
                lctProductTemplatePrices1.ContentVisible = false;
                gridColumn10.Visible = false;
                gridColumn11.Visible = false;
                gridColumn12.Visible = false;
            }

            if (!FeatureManager.getInstance().isSkipOptionsEnabled())
                skipOptionsLayoutItem.HideToCustomization();

            // These layout items hold the image and group image controls and their add and remove
            // buttons. Setting them to Always keeps them shown whatever their saved layout state
            // is.
            layoutControlItem18.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutControlItem19.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutControlItem20.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutControlItem21.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutControlItem23.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutControlItem22.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutControlItem25.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            layoutControlItem26.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                        
            imageModel = new ProductImageModel();
            image = new ProductImage();
            // Called right after image and imageGroup are created, before any product is loaded,
            // so the picture controls start from empty objects.
            GetImageStatus();

            imageGroup = new ProductImage();
            GetGroupImageStatus();

            // Has to run before the FirmaPrefix and the id properties below are read.
            UserSettings.Instance.Initialize();

            try
            {
                sayimModel = new SayimModel();
                costModel = new CostModel(null);

                
                try
                {
                    // The thrown exception acts as a shortcut to the catch below. A missing
                    // company or period prefix is handled the same way as an id that cannot be
                    // converted.
                    if (UserSettings.Instance.FirmaPrefix == null || UserSettings.Instance.DonemPrefix == null)
                    {
                        throw new Exception();
                    }

                    firmaId = Convert.ToInt32(UserSettings.Instance.FirmaId);
                    donemId = Convert.ToInt32(UserSettings.Instance.DonemId);
                    depoId = Convert.ToInt32(UserSettings.Instance.DepoId);
                    subeId = Convert.ToInt32(UserSettings.Instance.SubeId);
                    kasaId = Convert.ToInt32(UserSettings.Instance.KasaId);
                }
                catch (Exception e)
                {
                    // Any failure while reading settings hides the cost list button's layout item
                    // for as long as this form exists. SetCostStatus acts on the button itself,
                    // not on this item.
                    layoutControlItemCostBtn.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                }
            }
            catch (Exception e)
            {
                // The outer catch covers failures from building SayimModel or CostModel, and has
                // the same effect as a settings failure.
                layoutControlItemCostBtn.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            }
        }

        /// <summary>
        /// Shows or hides the button, not its layout item. If the constructor has already hidden
        /// the layout item, passing true does not bring the button back.
        /// </summary>
        public void SetCostStatus(bool cost)
        {
            btnProductCostList.Visible = cost;
        }


        public void ReadFromObject(Product urun)
        {
            this.currentProduct = urun;

            // Adds the text these combos show before the new product is assigned, which is the
            // previously shown product's group or invoice name. This keeps that value in the
            // drop-down list even though it did not come from SetModel.
            if (urunGroupText.Properties.Items.IndexOf(urunGroupText.Text) == -1)
                urunGroupText.Properties.Items.Add(urunGroupText.Text);
            if (faturaGroupText.Properties.Items.IndexOf(faturaGroupText.Text) == -1)
                faturaGroupText.Properties.Items.Add(faturaGroupText.Text);


            urunAdiText.Text = urun.ProductName;
            urunGroupText.Text = urun.ProductGroup;
            urunKoduText.Text = urun.ProductCode;
            // The format uses the current culture. Under a culture that groups with "." and uses
            // "," for decimals, 1234.5 shows as "1.234,5", and WriteToObject removes the dots
            // again before parsing.
            fiyatText2.Text = urun.Price.ToString("#,#0.##");
            siraText.Text = urun.Order.ToString();
            kdvOraniText.Text = urun.VatRate.ToString();
            ikramComboBox.Text = urun.FreeItem.ToString();
            productTypeCombo.Text = urun.ProductType;
            cbFavorties.Text = urun.Favorites;
            cbOzelMatrahKodu.Text = urun.OzelMatrahKodu;
            cbIstisnaKodu.Text = urun.IstisnaKodu;
            stokKoduText.Text = urun.StockCode;            

            // Clears the second-level grid first so that rows of the previously shown product
            // don't stay on screen while the first-level choice below is raised.
            secim2GridControl.DataSource = null;
            secim1GridControl.DataSource = urun.getChoice1().Tables[0];
            faturaGroupText.Text = urun.InvoiceName;
            pluTextEdit.Text = urun.Plu;
           
            // When the product already has first-level choices, the base recipe button is disabled
            // and the first choice is raised at once. This lets the second-level grid fill without
            // the user clicking a row.
            if (urun.getChoice1().Tables[0].Rows.Count > 0)
            {
                btnBazRecete.Enabled = false;
                string secim1id = urun.getChoice1().Tables[0].Rows[0]["Id"].ToString();

                int id = -1;
                // If TryParse fails it sets id to 0, and 0 still passes the check below. Unlike
                // secim1Grid_FocusedRowChanged, which requires a value above 0, this path can
                // raise the event with 0.
                int.TryParse(secim1id, out id);
                if (id>-1)
                {
                    this.Secim1Selected(id);    
                }
            }


           
            seceneklerGridControl.DataSource = urun.getOptions().Tables[0];
            gridControlgrdSecenekKategorileri.DataSource = urun.getOptionCategories();
            skipOptions.Checked = urun.SkipOptionSelection;

            // The category lookup in the options grid uses the same object as the category grid. A
            // category added to that grid can therefore be chosen for an option straight away,
            // without reloading.
            repositoryCategoryLookup.DataSource = gridControlgrdSecenekKategorileri.DataSource;

            // The image is looked up by product id and the group image by group name. Two products
            // in the same group therefore show the same group picture.
            image.ProductId = urun.Id;
            image.Image = imageModel.GetImage(image.ProductId);

            GetImageStatus();

            imageGroup.ProductGroup = urun.ProductGroup;
            imageGroup.Image = imageModel.GetGroupImage(imageGroup.ProductGroup);

            GetGroupImageStatus();
        }

        private void secim1Grid_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            try
            {
                // Negative row handles do not stand for data rows in a DevExpress grid, for
                // example the new item row, so they are ignored.
                if (e.FocusedRowHandle < 0)
                    return;

                string secim1id = this.secim1Grid.GetRowCellValue(e.FocusedRowHandle, "Id").ToString();


                int id = 0;
                int.TryParse(secim1id, out id);
                // A row whose Id is empty or 0, such as a choice added but not saved, hides the
                // second-level grid instead of raising Secim1Selected.
                if (id > 0)
                {
                    this.Secim1Selected(id);

                    this.secim2GridControl.Visible = true;    
                }
                else
                {
                    this.secim2GridControl.Visible = false;
                }
            }
            catch (Exception ex)
            {

                

            }
        }

        public void SetModel(BaseModel model)
        {
            // The model has to be a ProductEditModel or the cast throws. Each list fills one
            // combo's drop-down from the first column of its first table.
            fillCombo(((ProductEditModel)model).getProductGroups(), urunGroupText);
            fillCombo(((ProductEditModel)model).getInvoiceNames(), faturaGroupText);
            fillCombo(((ProductEditModel)model).getFavorites(), cbFavorties);
        }

        static void fillCombo(DataSet dset, ComboBoxEdit combo)
        {
            // Appends without clearing, so every call to SetModel adds its rows again after the
            // ones already in the combo.
            foreach (DataRow item in dset.Tables[0].Rows)
            {
                combo.Properties.Items.Add(item[0].ToString());
            }
        }

        /// <summary>
        /// Called from outside, usually as a reply to Secim1Selected. Only the first table of the
        /// data set is bound.
        /// </summary>
        public void SetSecim2Data(DataSet dataSet)
        {
            secim2GridControl.DataSource = dataSet.Tables[0];
        }


        private void silToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Only the grid that has keyboard focus loses its selected rows. The rows are removed
            // from the bound tables, and nothing is written to the database here.
            if (secim1GridControl.IsFocused)
                secim1Grid.DeleteSelectedRows();
            if (secim2GridControl.IsFocused)
                secim2Grid.DeleteSelectedRows();
            if (seceneklerGridControl.IsFocused)
                seceneklerGrid.DeleteSelectedRows();

        }

        private void silToolStripMenuItem_Kategori_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult Result = MessageBox.Show("Kategori silinecek ve bu kategori altında kayıtlı tüm seçeneklerin kategori bilgisi kaybolacaktır.\r\nSilmek istediğinize emin misiniz?", "Uyarı", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (Result == System.Windows.Forms.DialogResult.No)
                    return;

                // Only the first selected row is used. If no row is selected, s[0] throws and the
                // catch below shows the stack trace.
                int[] s = grdSecenekKategorileri.GetSelectedRows();

                DataRowView selectRow = (DataRowView)grdSecenekKategorileri.GetRow(s[0]);
                System.Data.SqlClient.SqlConnection conn = DataService.get().getConnection();
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("delete from OptionCats where Id=@p1", conn);
                cmd.Parameters.AddWithValue("@p1", selectRow["Id"]);

                // Options are matched to the category by its name and by the product id, not by
                // the category id. Their Category value is reset to an empty string rather than
                // removed.
                System.Data.SqlClient.SqlCommand cmdUpdateOptions = new System.Data.SqlClient.SqlCommand("update Options set Category='' where Category=@p1 AND ProductId=@p2", conn);
                cmdUpdateOptions.Parameters.AddWithValue("@p1", selectRow["Name"]);
                cmdUpdateOptions.Parameters.AddWithValue("@p2", selectRow["ProductId"]);

                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                // Both commands run in one transaction, and Commit is only reached after both have
                // run. The category delete and the clearing of its options therefore succeed or
                // fail together.
                SqlTransaction transaction = conn.BeginTransaction("SilmeTransaction");
                cmd.Transaction = transaction;
                cmdUpdateOptions.Transaction = transaction;
                cmd.ExecuteNonQuery();
                cmdUpdateOptions.ExecuteNonQuery();
                transaction.Commit();
                conn.Close();

                // Both grids are unbound before RefreshProduct so that neither shows the deleted
                // category while the product is being reloaded.
                seceneklerGridControl.DataSource = null;
                this.seceneklerGridControl.DataBindings.Clear();
                seceneklerGridControl.Refresh();

                gridControlgrdSecenekKategorileri.DataSource = null;
                this.gridControlgrdSecenekKategorileri.DataBindings.Clear();
                gridControlgrdSecenekKategorileri.Refresh();

                this.grdSecenekKategorileri.RefreshData();

                // The handler is expected to reload currentProduct's data, and ReadFromObject then
                // binds the fresh options and categories again. This order matters: if
                // ReadFromObject ran first, the grids would be bound to the old tables.
                this.RefreshProduct.Invoke(null, null);

                ReadFromObject(currentProduct);

            }
            catch (Exception ex)
            {

                // Any error in the steps above ends up here, including a failure in the database
                // or in the refresh.
                MessageBox.Show(ex.StackTrace);
            }
        }
        
        


        public void View(bool visible)
        {
            // Opens the form as a modal dialog, so the caller waits until it is closed.
            this.ShowDialog();
        }

        public void WriteToObject(Product urun)
        {
            // A null product is skipped without an error, and no editor is read.
            if (urun == null)
                return;

            urun.ProductName = urunAdiText.Text;
            urun.ProductGroup = urunGroupText.Text;
            urun.ProductCode = urunKoduText.Text;
            urun.StockCode = stokKoduText.Text;
            // Removing every "." assumes the text uses "." only to group digits, the same way
            // ReadFromObject formats the price under such a culture. For example, "1.234,5"
            // becomes "1234,5" before it is converted.
            String fiyat = fiyatText2.Text.Replace(".", "");

            urun.Price = DataService.StringToDecimal(fiyat);
            urun.Order = siraText.Text;
            urun.VatRate = DataService.StringToDecimal(kdvOraniText.Text);
            // Stored as true only when the combo text equals bool.TrueString ("True"). Any other
            // text, including empty text, gives false.
            urun.FreeItem = ikramComboBox.Text == bool.TrueString;
            urun.InvoiceName = faturaGroupText.Text;
            urun.ProductType = productTypeCombo.Text;
            urun.Plu = pluTextEdit.Text;
            urun.SkipOptionSelection = skipOptions.Checked;
            urun.Favorites = cbFavorties.Text;
            // Only the first three characters are kept as the code, so "301 ..." stores "301".
            // Text shorter than three characters is kept whole. Empty text leaves the product's previous
            // code unchanged.
            if (!string.IsNullOrEmpty(cbIstisnaKodu.Text))
                urun.IstisnaKodu = cbIstisnaKodu.Text.Substring(0, Math.Min(3, cbIstisnaKodu.Text.Length));
            if (!string.IsNullOrEmpty(cbOzelMatrahKodu.Text))
                urun.OzelMatrahKodu = cbOzelMatrahKodu.Text.Substring(0, Math.Min(3, cbOzelMatrahKodu.Text.Length));
        }

        void Save(object sender, EventArgs e)
        {
            // DoSave is raised first and the confirmation message follows right after. The message
            // does not depend on what the handler did.
            DoSave(sender, e);
            MsgBox.Show(i18n.i18n.t("Kaydedildi."));
        }

        private void simpleButton3_Click(object sender, EventArgs e)
        {
            // All four ids are 0, which asks for template prices of the product as a whole and not
            // of a single choice or option.
            NavigateToEditTemplatePrices(currentProduct.Id, 0, 0, 0,0);
        }
        public event NavigateToTemplateEditEventHandler NavigateToEditTemplatePrices;
        /// <summary>
        /// The edited data is passed on through DoSaveTemplatePrices only when the dialog closes
        /// with OK. Any other result drops the changes.
        /// </summary>
        public void EditPrices(DataSet ds) 
        {
            ProductTemplatePriceEditor dlg = new ProductTemplatePriceEditor();
            dlg.setData(ds);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                DoSaveTemplatePrices(dlg.getData());
            }
        }
        public event GenericEventHandler<DataSet> DoSaveTemplatePrices;

        public event System.EventHandler RefreshProduct;

        private void repositoryItemButtonEdit1_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            DataRow row = secim1Grid.GetFocusedDataRow();

            if (row == null) return ;

            // A first-level choice that has not been saved yet has an Id read as 0. Prices can't
            // be keyed to it, so the user is asked to save first.
            int secim1Id = DataService.StringToInt(row["Id"].ToString());
            if (secim1Id == 0)
            {
                MsgBox.Show(i18n.i18n.t("Yeni açılan seçimleri önce kaydetmelisiniz."));
                return;
            }
            // Passes the first-level choice id in the second argument. The other levels stay 0.
            this.NavigateToEditTemplatePrices(currentProduct.Id, secim1Id, 0, 0, 0);
        }

        private void repositoryItemButtonEdit2_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            DataRow row = secim1Grid.GetFocusedDataRow();
            DataRow row2 = secim2Grid.GetFocusedDataRow();
            
            if (row == null)
                return;

            // Both the first-level and the second-level grid need a focused row, because
            // second-level prices are keyed by both ids.
            if (row2 == null)
                return;

            int secim1Id = DataService.StringToInt(row["Id"].ToString());
            int secim2Id = DataService.StringToInt(row2["Id"].ToString());

            if (secim1Id == 0 || secim2Id == 0)
            {
                MsgBox.Show(i18n.i18n.t("Yeni açılan seçimleri önce kaydetmelisiniz."));
                return;
            }
            this.NavigateToEditTemplatePrices(currentProduct.Id, secim1Id, secim2Id, 0, 0);
        }

        private void repositoryItemButtonEdit3_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            DataRow row = seceneklerGrid.GetFocusedDataRow();

            if (row == null)
                return;

            int optionId = DataService.StringToInt(row["Id"].ToString());

            if (optionId == 0)
            {
                MsgBox.Show(i18n.i18n.t("Yeni açılan seçimleri önce kaydetmelisiniz."));
                return;
            }
            // Option prices go in the fourth argument, and both choice levels stay 0.
            this.NavigateToEditTemplatePrices(currentProduct.Id, 0, 0, optionId, 0);
        }

        /// <summary>
        /// Add product editor
        /// </summary>
        private void barButtonItem1_ItemClick_2(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The handler is expected to load a blank product. The image status is refreshed after
            // it so the pictures follow that reload.
            DoNewUrun(sender, e);
            urunKoduText.Focus();
            GetImageStatus();
            GetGroupImageStatus();
        }

        /// <summary>
        /// Remove product editor
        /// </summary>
        private void barButtonItem3_ItemClick_1(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            DoDelete(sender, e);
            // Runs after DoDelete and uses the product id from the last ReadFromObject. The image
            // of the product just deleted is removed.
            imageModel.DeleteImage(image.ProductId);

        }

        private void barButtonItem2_ItemClick_1(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The product is saved before its images. The confirmation message inside Save
            // therefore appears before SaveImage and SaveGroupImage run.
            Save(sender, e);
            SaveImage();
            SaveGroupImage();
        }

        private void barButtonItem4_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The image status is refreshed after the navigation handler has done its work, as for
            // new and next.
            GoToPrev(null, null);
            GetImageStatus();
            GetGroupImageStatus();
        }

        private void barButtonItem5_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            GoToNext(null, null);
            GetImageStatus();
            GetGroupImageStatus();
        }

        private void barButtonItem6_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Only raises the event. Whatever choosing the product involves is left to the
            // handler.
            DoSelectUrun(null, null);
        }
    }
}

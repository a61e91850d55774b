/*
 * Runs the product selection screen for a phone order. Taps on groups, menus, products, first and
 * second choices and options lead to one product, and Add writes that line into the shared
 * PhoneOrderModel's items. The selection properties cascade, so setting a higher level resets
 * every level below it. Each added row is reported to the shared PhoneOrderPrinting so a later
 * cancel of it prints nothing. A stock leveling mode makes product and choice taps open a stock
 * level editor instead, and adding, editing options, cancelling and making free are refused on a
 * read-only model.
 */
using i18n;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.PhoneOrder;
using lordetra.Model.StockLevel;
using lordetra.View;
using lordetra.View.PhoneOrder;
using dortarel.Gui;

namespace lordetra.Controller.PhoneOrder
{
    /// <summary>
    /// Ürün selection ve adisyon(order) ekranının kontrolcüsü
    /// </summary>
    public class PhoneOrderProductSelectionController : lordetra.Controller.BaseController<PhoneOrderModel, IPhoneOrderProductSelectionOrderView>
    {
        #region Variables
        /// <summary>
        /// Set only when the custom product editor returns; Add clears it after each add, so the
        /// next custom product opens the editor again.
        /// </summary>
        private CustomProductInfo m_customProductInfo;
        /// <summary>
        /// Shared with the entry form controller; every row added here is passed to its
        /// AddNewlyAddedRow.
        /// </summary>
        private PhoneOrderPrinting printingState;

        /// <summary>
        /// -1 means nothing chosen at that level.
        /// </summary>
        private int m_selectedSecim1Id = -1;
        private int m_selectedSecim2Id = -1;
        private int m_selectedUrunId = -1;
        private int selectedMenuId = -1;
        private int selectedMenuSiraNo = -1;
        /// <summary>
        /// Options chosen for the current product; cleared whenever the product or menu changes.
        /// </summary>
        private List<String> selectedSecenekler = new List<string>();

        private String selectionTitle = "";
        /// <summary>
        /// Toggled by DoSwitchStockLevelsMode; while true, product and choice taps open the stock
        /// level editor.
        /// </summary>
        private bool inStockLevelingMode = false;
        #endregion 
        /// <summary>
        /// Raised when the screen is closed; the entry form uses it to refresh its total.
        /// </summary>
        public event EventHandler OrderDone;


        /// <summary>
        /// Paket siparis born.
        /// </summary>
        /// <param name="printingState"></param>
        public PhoneOrderProductSelectionController(PhoneOrderPrinting printingState)
        {
            this.printingState = printingState;
        }

        #region Private Functions

        /// <summary>
        ///  O ana kadar secilen menu bileşenlerini toplar ve siparisi asil veritabanina yazar.
        /// </summary>
        private void Add()
        {
            if (isReadOnly())
            {
                MsgBox.Show(i18n.i18n.t("Salt okunur"));
                return;
            }

            // A custom product takes two passes: the first, with no custom info yet, opens the
            // editor and returns; DoCustomProductEntered then stores the info and calls Add again,
            // which adds the row.
            if (Product.isCustomProduct(SelectedUrunId))
            {
                if (m_customProductInfo == null)
                {
                    Product product = DataService.get().getProductById(SelectedUrunId);
                    getView().ViewCustomProductEditor(product);
                    return;
                }
                else
                {
                    String productName = m_model.getProductName(SelectedUrunId, SelectedSecim1Id, SelectedSecim2Id);
                    decimal productPrice = m_model.getPrice(SelectedUrunId, SelectedSecim1Id, SelectedSecim2Id, selectedSecenekler.ToArray());

                    // The view is asked for a quantity, shown the resolved name and price, and the
                    // items collection uses it for the add that follows.
                    m_model.Items.setAddingQuantity(getView().getAddingQuantity(productName, productPrice));
                    DataRow dataRow = m_model.Items.add(SelectedMenuId, selectedMenuSiraNo, SelectedUrunId, SelectedSecim1Id, SelectedSecim2Id, selectedSecenekler.ToArray(), m_customProductInfo, 0);

                    //Row Ekleme Print i iptal yapma
                    printingState.AddNewlyAddedRow(dataRow);
                }

            }
            else
            {


                String productName = m_model.getProductName(SelectedUrunId, SelectedSecim1Id, SelectedSecim2Id);
                decimal productPrice = m_model.getPrice(SelectedUrunId, SelectedSecim1Id, SelectedSecim2Id, selectedSecenekler.ToArray());

                m_model.Items.setAddingQuantity(getView().getAddingQuantity(productName, productPrice));
                DataRow dataRow = m_model.Items.add(SelectedMenuId, selectedMenuSiraNo, SelectedUrunId, SelectedSecim1Id, SelectedSecim2Id, selectedSecenekler.ToArray(), 0);

                //Row Ekleme Print i iptal yapma
                printingState.AddNewlyAddedRow(dataRow);
            }
            // After either kind of add, service charges are recomputed, the grid is refreshed from
            // the items and the custom info is cleared.
            ServiceCalc.applyTo(m_model);
            getView().setOrderData(m_model.Items.getData().Tables[0], false);
            m_customProductInfo = null;
        }

        private bool isReadOnly()
        {
            return m_model.isReadOnly();
        }
        #endregion

        #region Overrides
        /// <inheritdoc />
        protected override void Bind()
        {
            getView().DoProductSelected += SiparisController_UrunSelected;
            getView().DoChoice1Selected += SiparisController_Secim1Selected;
            getView().DoChoice2Selected += SiparisController_Secim2Selected;
            getView().DoClose += SiparisController_SiparisKapat;
            getView().DoOptionsSelected += SiparisController_SeceneklerSelected;
            getView().DoGroupSelected += SiparisController_UrunGroupSelected;
            getView().DoCustomProductEntered += OrderController_DoCustomProductEntered;
            getView().DoMakeItFree += PhoneOrderProductSelectionController_DoMakeItFree;
            getView().DoCancelOrder += PhoneOrderProductSelectionController_DoCancelOrder;
            getView().DoSwitchStockLevelsMode += PhoneOrderProductSelectionController_DoSwitchStockLevelsMode;
            getView().DoSetStockLevels += PhoneOrderProductSelectionController_DoSetStockLevels;
            getView().DoBarcodeRead += PhoneOrderProductSelectionController_DoBarcodeRead;
            getView().DoEditOptions += PhoneOrderProductSelectionController_DoEditOptions;
            getView().OnQuantityChange += PhoneOrderProductSelectionController_OnQuantityChange;
        }

      



        /// <summary>
        /// Quantity edits change totals, so service charges are recomputed on the model.
        /// </summary>
        private void PhoneOrderProductSelectionController_OnQuantityChange(object sender, DataRowSelectedEventArgs e)
        {
            ServiceCalc.applyTo(getModel());
        }

        private void PhoneOrderProductSelectionController_DoEditOptions(object sender, DataRowSelectedEventArgs e)
        {
            if (isReadOnly())
            {
                MsgBox.Show(i18n.i18n.t("Salt okunur"));
                return;
            }

            // Looks up the row's product by its ProductId column, with 0 as the given default; a
            // product without options gets a message instead.
            Product product = DataService.get().getProductById(DataService.getInt(e.SelectedRow["ProductId"], 0));

            if (product.getOptions().Tables[0].Rows.Count == 0)
            {
                MsgBox.Show(i18n.i18n.t("Seçenek Yok"));
                return;
            }

            // The row's stored option string is split back into an array so the editor opens with
            // those options chosen; the row is passed along so the result returns to
            // SiparisController_SeceneklerSelected as the editing row.
            string[] opts = Order.StringToOptions(DataService.getString(e.SelectedRow["Options"]));

            getView().ViewOptions(product.getOptions().Tables[0], product.getOptionCategories(), DataService.getString(e.SelectedRow["ProductName"]), opts, e.SelectedRow, e.Selected);
        }

        private void PhoneOrderProductSelectionController_DoBarcodeRead(string barcode)
        {

            if (isReadOnly())
            {
                MsgBox.Show(i18n.i18n.t("Salt okunur"));
                return;
            }

            // When AddBarcode returns false a message is shown and the grid is left as it is.
            if (!getModel().AddBarcode(barcode))
            {
                MsgBox.Show(barcode + i18n.i18n.t(" ürün bulanamadı."));
                return;
            }
            getView().setOrderData(getModel().getOrderData(), false);
        }

  

        private void PhoneOrderProductSelectionController_DoSetStockLevels(StockLevelInfo info)
        {
            // A null info is ignored.
            if (info != null)
            {
                StockLevelServerModel.getInstance().setStokLevelInfo( info );
            }
        }

        private void PhoneOrderProductSelectionController_DoSwitchStockLevelsMode(object sender, EventArgs e)
        {
            // Toggling needs the stock leveling permission; without it the mode stays as it was.
            if (!PermissionModel.getInstance().hasPermissonFor(Permissions.StokSeviyelendirme))
                PermissionModel.showNotAuthorizedFor(Permissions.StokSeviyelendirme);
            else
                inStockLevelingMode = !inStockLevelingMode;
        }


        private void PhoneOrderProductSelectionController_DoCancelOrder(object sender, DataRowSelectedEventArgs e)
        {
            if (isReadOnly())
            {
                MsgBox.Show(i18n.i18n.t("Salt okunur"));
                return;
            }

            // The cancel ticket is built first, from the row as it is before cancelOrder runs;
            // rows added in this session are skipped by PhoneOrderPrinting.
            printingState.printCancelItem(e.SelectedRow);

            getModel().cancelOrder(e.SelectedRow, m_model.HeaderId);
            // Service charges follow the changed items.
            ServiceCalc.applyTo(m_model);
        }

        private void PhoneOrderProductSelectionController_DoMakeItFree(object sender, DataRowSelectedEventArgs e)
        {
            if (isReadOnly())
            {
                MsgBox.Show(i18n.i18n.t("Salt okunur"));
                return;
            }
            FreeItemsController.MakeFree(e.SelectedRow);
        }

        private void OrderController_DoCustomProductEntered(CustomProductEnteredArgs e)
        {
            m_customProductInfo = e.m_info;
            Add();
        }

        private void SiparisController_UrunGroupSelected(ItemSelectedHandlerArgs e)
        {
            string urunGroupName = e.Text;
            // Loads the products of the tapped group by its name.
            DataSet dataSlray = m_model.getProducts(urunGroupName);
            getView().setProductList(dataSlray, urunGroupName);
        }

        /// <summary>
        /// Setting the first choice resets the second to -1.
        /// </summary>
        public int SelectedSecim1Id
        {
            get { return m_selectedSecim1Id; }
            set
            {
                m_selectedSecim1Id = value;
                SelectedSecim2Id = -1;
            }
        }

        public int SelectedSecim2Id
        {
            get { return m_selectedSecim2Id; }
            set { m_selectedSecim2Id = value; }
        }

        /// <summary>
        /// Setting the product resets both choices through SelectedSecim1Id and clears the chosen
        /// options.
        /// </summary>
        public int SelectedUrunId
        {
            get { return m_selectedUrunId; }
            set
            {
                m_selectedUrunId = value;
                SelectedSecim1Id = -1;
                selectedSecenekler.Clear();
            }
        }

        /// <summary>
        /// Setting the menu resets product, both choices and options, so callers set the menu first
        /// and the product after.
        /// </summary>
        public int SelectedMenuId
        {
            get { return selectedMenuId; }
            set
            {
                selectedMenuId = value;
                SelectedUrunId = -1;
                SelectedSecim1Id = -1;
                selectedSecenekler.Clear();
            }
        }

        public int SelectedMenuSiraNo
        {
            get { return selectedMenuSiraNo; }
            set { selectedMenuSiraNo = value; }
        }

        public void setTableNo(string tableNo)
        {
        }

        private void SiparisController_SeceneklerSelected(SeceneklerSelectedArgs e, DataRow editingRow)
        {
            if (editingRow != null)
            {
                // With an editing row, the new options replace that row's options and nothing is
                // added; without one they become the current selection and Add runs.
                m_model.Items.setNewOptions(e.Items, editingRow);
                getView().setOrderData(m_model.Items.getData().Tables[0], false);
            }
            else
            {
                selectedSecenekler.Clear();
                selectedSecenekler.AddRange(e.Items);
                Add();
            }
        }

        private void SiparisController_Secim1Selected(ItemSelectedHandlerArgs e)
        {
            if (inStockLevelingMode)
            {
                // In stock leveling mode this first choice, with -1 for the second, opens the
                // stock editor instead of moving on.
                setStockLevel(SelectedUrunId, e.Id, -1);
                return;
            }

            SelectedSecim1Id = e.Id;
            selectionTitle = e.Text;
            DataSet dataSet = m_model.getChoice2(SelectedUrunId, e.Id);

            // Tags the tapped tile for the next level; a product with no second choices goes
            // straight to the options step.
            e.Selected.tagTable = "Choice2";


            if (dataSet.Tables[0].Rows.Count == 0)
                ViewSecenekler(e.Selected);
            else
                getView().ViewChoice2(dataSet, e.Text, e.Selected);
        }

        private void SiparisController_Secim2Selected(ItemSelectedHandlerArgs e)
        {
            if (inStockLevelingMode)
            {
                setStockLevel(SelectedUrunId, SelectedSecim1Id, e.Id);
                return;
            }
            // The second choice is the last choice level, so the options step follows directly.
            e.Selected.tagTable = "Options";
            SelectedSecim2Id = e.Id;
            selectionTitle = e.Text;
            ViewSecenekler(e.Selected);
        }

        private void setStockLevel(int productId, int choice1Id, int choice2Id)
        {
            // Stock levels are keyed by the product name encoded with the choice ids; an unknown
            // name gets a new info with zero for both counts.
            Product product = DataService.get().getProductById(productId);
            String productName = product.encodeProductName(choice1Id, choice2Id, null);
            StockLevelInfo info = StockLevelModel.getInstance().getStockLevelInfo(productName);
            if (info == null)
                info = new StockLevelInfo(productName, 0, 0);
            getView().showStockLevelingGui(info);
        }

        private void SiparisController_SiparisKapat(object sender, EventArgs e)
        {
            // Hides the screen, then lets the entry form refresh its total.
            getView().View(false);
            OrderDone( sender, e );
        }

        private void SiparisController_UrunSelected(ItemSelectedHandlerArgs e)
        {
            if (inStockLevelingMode)
            {
                setStockLevel(e.Id, -1, -1);
                return;
            }

            // Menu and row number are set before the product, since setting the menu resets the
            // product id.
            SelectedMenuId = e.Selected.selectedMenuId;
            SelectedMenuSiraNo = e.Selected.selectedMenuSiraNo;
            SelectedUrunId = e.Selected.selectedProductId;
            string menuName = "";
            if ( SelectedMenuId > 0 )
            {
                menuName = DataService.get().getMenuName(SelectedMenuId);
                if (menuName != "")
                    menuName += ".";
            }

            selectionTitle = e.Text;

            // A menu tile with product id 0 opens that menu's product list; any other tap goes
            // through the choice steps for the product.
            if (SelectedMenuId > 0 && SelectedUrunId == 0 )
            {
                DataSet dataSet1 = m_model.getMenuProduct(SelectedMenuId);
                getView().ViewMenuProduct(dataSet1, selectionTitle, e.Selected);
            }
            else
            {
                SelectedUrunId = e.Selected.selectedProductId;
                selectionTitle = e.Text;
                DataSet dataSet = m_model.getChoice1(SelectedUrunId);

                e.Selected.tagTable = "Choice1";

                // With no first choices the options step comes next.
                if (dataSet.Tables[0].Rows.Count == 0)
                    ViewSecenekler(e.Selected);
                else
                    getView().ViewChoice1(dataSet, e.Text, e.Selected);
            }
        }

        private void ViewSecenekler(TouchScreenPresenter.Selected selected = null)
        {
            // A product with no options is added at once. Otherwise the options
            // DefaultOptionsModel returns for the encoded product name are applied directly when
            // the model says to skip options for this product, or preselected in the options view.
            Product product = DataService.get().getProductById(SelectedUrunId);
            if (product.getOptions().Tables[0].Rows.Count == 0)
            {
                Add();
            }
            else
            {
                String productName = getModel().getEncodedProductName(SelectedUrunId, SelectedSecim1Id, SelectedSecim2Id,null);

                if (m_model.isOptionsShouldBeSkipped(SelectedUrunId))
                {
                    SeceneklerSelectedArgs args = new SeceneklerSelectedArgs(new List<string>(DefaultOptionsModel.getInstance().get(productName)));
                    SiparisController_SeceneklerSelected(args, null);
                }
                else
                    getView().ViewOptions(product.getOptions().Tables[0], product.getOptionCategories(), selectionTitle, DefaultOptionsModel.getInstance().get(productName), null, selected);
            }
        }

        public override void View(bool visible)
        {
            if (visible)
            {
                // Menu groups appear in the group list only when the fast food menu feature is on.
                if (FeatureManager.getInstance().isFastFoodMenuVisible())
                    getView().setGroupList(ProductGroups.getInstance().getGrupListAddMenu());
                else
                    getView().setGroupList(ProductGroups.getInstance().getGrupListAll());

                // With a single product group its products are shown at once, with no group tap
                // needed.
                if (!ProductGroups.getInstance().hasMultipleUrunGroup())
                {
                    string urunGroupName = ProductGroups.getInstance().getDefaultUrunGrup();
                    getView().setProductList(m_model.getProducts(urunGroupName), urunGroupName);
                }
                getView().setOrderData(m_model.Items.getData().Tables[0], false);
            }
            else
            {
                // On hide the group list is cleared and either the product list emptied or the sub
                // menus hidden, depending on whether there are several product groups.
                getView().setGroupList(null);
                if (ProductGroups.getInstance().hasMultipleUrunGroup())
                    getView().setProductList(null, "");
                else
                    getView().hideSubMenus();
            }
            base.View(visible);
        }
        #endregion

        internal void setModel(PhoneOrderModel phoneOrderModel)
        {
            // The controller works on the caller's model instance, so each add or cancel here
            // changes the entry form's order.
            m_model = phoneOrderModel;
        }

        internal void setReadOnly(bool p)
        {
            // Writes the flag onto the model itself, so it must be called after setModel.
            m_model.setReadOnly(p);
        }
    }
}

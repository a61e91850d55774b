/*
 * Runs the order-taking screen for one table. Bind attaches handlers to view events, and a touch
 * selection goes from group to product, then to first and second choice, then to options. Add then
 * passes the selected ids and options to the model as a new order row. Selection state lives in
 * the selected* fields, and each property setter resets the levels below it, so a new product
 * starts without the previous choices. FinalizeOrder guards leaving the screen: it handles
 * fast-food tables, table locks and customer credit, then saves, queues printing and clears the
 * pending order. The payment, bill, table-change and close handlers call it first and stop when it
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Model;
using i18n;

namespace lordetra.Controller
{
    /// <summary>
    /// Controller for the order view. m_model, getModel() and getView() come from the generic base,
    /// which is typed with OrderModel and IOrderView.
    /// </summary>
    public class OrderController : BaseController<OrderModel, lordetra.View.IOrderView>
    {
        /// <summary>
        /// The value -1 means nothing is selected. These ids go to the model unchanged, so an item
        /// without a second choice is added with -1 for it.
        /// </summary>
        int selectedChoice1Id = -1;
        int selectedChoice2Id = -1;
        int selectedProductId = -1;
        int selectedMenuId = -1;
        int selectedMenuSiraNo = -1;
        /// <summary>
        /// Set by updatePrintFormalBillFlag inside FinalizeOrder just before printing is queued, so
        /// it reflects only the most recent finalisation.
        /// </summary>
        bool printFormalBillFlag = false;
        //27/09/2016 bFastTableCikisYapma yerine getView().getNewFastTable(); return of fastTablePanelden geliyor
        bool bFastTableCikisYapma = false;
        /// <summary>
        /// Switched by OrderController_DoSwitchStockLevelsMode. While true, picking a product or
        /// choice opens the stock-level editor for it instead of adding an order line.
        /// </summary>
        bool inStockLevelingMode;
        /// <summary>
        /// OrderController siparisi kapatti.
        /// </summary>
        public event EventHandler OrderClosed;
        /// <summary>
        /// Selected choice1
        /// </summary>
        public int SelectedChoice1Id
        {
            get { return selectedChoice1Id; }
            set 
            {
                // Writing through the SelectedChoice2Id property also resets the second choice, so
                // a new first choice never keeps the second choice of the old one.
                selectedChoice1Id = value;
                SelectedChoice2Id = -1; 
            }
        }
        /// <summary>
        /// Selected choice2
        /// </summary>
        public int SelectedChoice2Id
        {
            get { return selectedChoice2Id; }
            set{ selectedChoice2Id = value;}
        }

        /// <summary>
        /// Selected product.
        /// </summary>
        public int SelectedProductId
        {
			get { return selectedProductId; }
			set 
            { 
                // Assigning the product cascades. SelectedChoice1Id = -1 also clears choice 2, and
                // the option list is emptied, so the product starts with no choices.
                selectedProductId = value;
                SelectedChoice1Id = -1;
                selectedSecenekler.Clear();
            }
        }

        /// <summary>
        /// Selected Menu Id
        /// </summary>
        public int SelectedMenuId
        {
            get { return selectedMenuId; }
            set
            {
                // The product field is written directly rather than through its property, and
                // choices and options are cleared here. Callers must set the menu before the
                // product, or this setter wipes the product they just chose.
                selectedMenuId = value;
                selectedProductId = -1;
                SelectedChoice1Id = -1;
                selectedSecenekler.Clear();
            }
        }
        /// <summary>
        /// Selected Menu SiraNo
        /// </summary>
        public int SelectedMenuSiraNo
        {
            get { return selectedMenuSiraNo; }
            set
            {
                // No cascade here. The slot number stays as it is until the next assignment,
                // including across AddProduct calls.
                selectedMenuSiraNo = value;
            }
        }

        /// <summary>
        /// sets table no.
        /// </summary>
        /// <param name="v"></param>
        public void setTableNo(lordetra.View.TableNumberEnteredArgs v)
        {
            // The model is updated before the view, so the view is redrawn with a table number the
            // model already holds.
            m_model.setTableNo(v);
            getView().setTableNo(v);
        }

        public void setReservationInfo(int reservationId)
        {
            getView().setReservationInfo(reservationId);
        }

        /// <summary>
        /// Option strings chosen for the current product. They are filled by
        /// OrderController_DoOptionsSelected, passed as an array to getPrice and m_model.Add, and
        /// emptied whenever the product or menu changes.
        /// </summary>
        List<string> selectedSecenekler = new List<string>();
        /// <summary>
        /// Caption shown on the choice and option dialogs. Each selection step overwrites it with
        /// the text of the item just picked.
        /// </summary>
        private string selectionTitle = "";

        /// <summary>
        /// Returns true, after showing a message, only when the table has a lock whose holder name
        /// is non-empty and differs from the logged-in user. A lock held by the current user or
        /// with a blank name counts as not locked.
        /// </summary>
        private bool checkIsLocked()
        {
            Locked locked;
            if (LockManager.getInstance().isLocked(getModel().getTableNumber().tableNo, out locked))
            {
                if (LoginModel.getUserName() != locked.userName && locked.userName != "")
                {
                    MsgBox.Show(("Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi.").t());
                    return true;
                }
                else
                    return false;
            }
            else return false;
        }
        /// <summary>
        /// Adisyonu baska masayla degistime handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderController_DoChangeTable(object sender, EventArgs e)
        {
            // The permission is checked before anything else. Without it the user only sees the
            // not-authorised notice and nothing is saved.
            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.MasaDegistirmeIslemi))
            {
                if (checkIsLocked()) return;

                // The pending order is saved or discarded first. If FinalizeOrder refuses, for
                // example because of a fast-food password or low credit, the table is not moved.
                if (!FinalizeOrder()) return;

                // Runs after FinalizeOrder, so lines just taken have already been saved when
                // occupancy is checked. A table with nothing on it is refused.
                if (!TableChecker.isTableOccupied(m_model.getTableNumber().tableNo)) {
                    MsgBox.ShowError("Boş masa taşınamaz.".t());
                    return;
                }   

                ChangeTableHelper helper = new ChangeTableHelper(this, m_model.getTableNumber());
                helper.Execute();
            }
            else
            {
                PermissionModel.showNotAuthorizedFor(Permissions.MasaDegistirmeIslemi);
                return;
            }
        }
        /// <summary>
        /// Tum satirlari sil
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderController_DoClear(object sender, EventArgs e)
        {
            // Empties the model's order table in place and redraws it. Nothing is written to
            // storage here.
            m_model.getOrderData().Rows.Clear();
            getView().setOrderData(m_model.getOrderData(), false);
        }


        /// <summary>
        /// Cari tanimlari cik handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderController_NavigateToCariTanimlari(object sender, EventArgs e)
        {
            CustomersController customersController = new CustomersController();
            customersController.View(true);
        }


        /// <summary>
        /// Odemeye git handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OrderController_NavigateToPayment(object sender, EventArgs e)
        {
           // Payment needs the OdemeAlma permission. The pending order is saved before the bill is
           // read.
           if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.OdemeAlma))
            {
                if (!FinalizeOrder())
                {
                    return;
                }

                // A new BillModel is built after FinalizeOrder, so it reads the table's bill
                // including the lines just saved. If it has no items the user is told the table is
                // empty.
                BillModel billModel = new BillModel();
                billModel.setTableNumber(getModel().getTableNumber().tableNo);
                if (billModel.hasItem(true))
                {
                    PaymentController paymentController = new PaymentController(billModel);
                    paymentController.setTableNumber(m_model.getTableNumber().tableNo);
                    paymentController.View(true);
                }
                else
                {
                    MsgBox.Show("Masa boş.".t());
                }
            }
            else
            {
                PermissionModel.showNotAuthorizedFor(Permissions.OdemeAlma);
            }
        }

        /// <summary>
        /// Urun tanimlari handlerinin atandigi fonksiyon.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OrderController_NavigateUrunTanimlari(object sender, EventArgs e)
        {
            ProductEditController pectl = new ProductEditController();
            pectl.View(true);
        }

        /// <summary>
        /// Sets model view
        /// </summary>
        /// <param name="v"></param>
        public override void View(bool visible)
        {
            if (visible)
            {
                // Menus are added to the group list only when the table is a fast-food table and
                // the fast-food menu feature is on. Otherwise every group is listed.
                if (FeatureManager.getInstance().isFastFoodTable(getModel().getTableNumber().tableNo) && FeatureManager.getInstance().isFastFoodMenuVisible())
                    getView().setGroupList(ProductGroups.getInstance().getGrupListAddMenu());
                else
                    getView().setGroupList(ProductGroups.getInstance().getGrupListAll());
                
                //Tek satis urun grubu varsa, direkt o urun gurubunu gonder.
                if(!ProductGroups.getInstance().hasMultipleUrunGroup())
                {
                    // With a single sales group the product list is filled at once, so the user
                    // never has to pick that group.
                    string defaultGroup = ProductGroups.getInstance().getDefaultUrunGrup();
                    getView().setProductList(m_model.getProductsByProductGroup(defaultGroup), defaultGroup);
                }

                
            }
            else
            {
                // On hide the group list is cleared. The product list is cleared in multi-group
                // mode, and in single-group mode the sub-menus are hidden instead.
                getView().setGroupList(null);
                if (ProductGroups.getInstance().hasMultipleUrunGroup())
                {
                    getView().setProductList(null, "");
                }
                else
                {//Bar mode, grup/urun panelleri 
                    getView().hideSubMenus();
                }
            }

            if (visible)
            {

                //Set bill view.
                BillModel billModel = new BillModel();
                // A new BillModel for the table supplies the bill panel with what is already on
                // the table's bill.
                billModel.setTableNumber(m_model.getTableNumber().tableNo);

                getView().setBillData(billModel.getData(false));
            }
            // The base View is called last, so the lists and bill data are in place before the
            // base handles visibility.
            base.View(visible);
        }
        /// <summary>
        /// Bind the subscribers.
        /// </summary>
        protected override void Bind()
        {
            // Attaches one handler to each view event. Handlers that take only an args object
            // match view-specific delegate types such as ItemSelectedHandler, not the
            // sender/EventArgs pattern.
            getView().NavigateToProducts += new System.EventHandler(OrderController_NavigateUrunTanimlari);
            getView().DoProductSelected += new lordetra.View.ItemSelectedHandler(OrderController_DoProductSelected);
            getView().DoChoice1Selected += new lordetra.View.ItemSelectedHandler(OrderController_DoChoice1Selected);
            getView().DoChoice2Selected += new lordetra.View.ItemSelectedHandler(OrderController_DoChoice2Selected);
            getView().DoClose += new System.EventHandler(OrderController_SiparisKapat);
            getView().NavigateToPayment += new EventHandler(OrderController_NavigateToPayment);
            getView().DoOptionsSelected += new lordetra.View.SeceneklerSelectedHandler(OrderController_DoOptionsSelected);
            
            getView().NavigateToBill += new System.EventHandler(OrderController_NavigateToBill);
            getView().NavigateToCustomers += new System.EventHandler(OrderController_NavigateToCariTanimlari);
            getView().DoGroupSelected+=new lordetra.View.ItemSelectedHandler(OrderController_UrunGroupSelected);
            getView().DoClear += new EventHandler(OrderController_DoClear);
            getView().DoChangeTable += new System.EventHandler(OrderController_DoChangeTable);
            getView().DoCustomProductEntered += new lordetra.View.CustomProductEnteredEventHandler(OrderController_DoCustomProductEntered);
            getView().DoInstantPay += new lordetra.View.DoInstantPayEventHandler(OrderController_DoInstantPay);
            getView().DoBarcodeRead += new lordetra.View.BarcodeReadEventHandler(OrderController_DoBarcodeRead);
            getView().DoMakeItFree += new EventHandler<lordetra.View.DataRowSelectedEventArgs>(OrderController_DoMakeItFree);
            getView().SendToPos += new EventHandler(OrderController_SendToPos);
            getView().DoSwitchStockLevelsMode += new EventHandler(OrderController_DoSwitchStockLevelsMode);
            getView().DoSetStockLevels += new lordetra.View.SetStockLevelsEventHandler(OrderController_DoSetStockLevels);
            getView().DoCancelOrder += new EventHandler<lordetra.View.DataRowSelectedEventArgs>(OrderController_DoCancelOrder);
            getView().NavigateToDirectTransaction += new EventHandler(OrderController_NavigateToDirectTransaction);
            getView().DoReturnOrder += new EventHandler<lordetra.View.DataRowSelectedEventArgs>(OrderController_DoReturnOrder);
            getView().DoEditOptions += new EventHandler<lordetra.View.DataRowSelectedEventArgs>(OrderController_DoEditOptions);
        }

        private void OrderController_DoEditOptions(object sender, lordetra.View.DataRowSelectedEventArgs e)
        {
            // Reopens the options dialog for an existing order row. The title is taken from the
            // row's ProductName, and ProductId falls back to 0 when it cannot be read as an int.
            selectionTitle = e.SelectedRow["ProductName"].ToString();
            Product product = DataService.get().getProductById(DataService.getInt(e.SelectedRow["ProductId"], 0));
            if (product.getOptions().Tables[0].Rows.Count == 0)
            {
                MsgBox.Show("Seçenek Yok.".t());
            }
            else
            {
                // The row's current Options string is split back into selections so the dialog
                // opens with them pre-checked. Passing the row makes
                // OrderController_DoOptionsSelected edit it instead of adding a new line.
                string[] selections = Order.StringToOptions(DataService.getString(e.SelectedRow["Options"]));
                getView().ViewOptions(product.getOptions().Tables[0], product.getOptionCategories(), selectionTitle, selections, e.SelectedRow, e.Selected);
            }

        }

        void OrderController_DoReturnOrder(object sender, lordetra.View.DataRowSelectedEventArgs e)
        {
            // Without the UrunIadesi permission the request is ignored silently, with no message.
            if (PermissionModel.getInstance().hasPermissonFor(Permissions.UrunIadesi))
            {
                getModel().returnProduct(e.SelectedRow);
            }
        }

        void OrderController_NavigateToDirectTransaction(object sender, EventArgs e)
        {
            DirectTransactionController.getInstance().View(true);
        }

        void OrderController_DoCancelOrder(object sender, lordetra.View.DataRowSelectedEventArgs e)
        {
            // When the feature is on, the model logs the deletion of an incomplete order line
            // before the view cancels the row. Otherwise the view just cancels it.
            if (lordetra.Model.FeatureManager.getInstance().isLogIncompleteOrderCancellation())
            {
                getModel().LogIncompleteOrderDeletion(e.SelectedRow);
            }
            getView().CancelOrder(e.SelectedRow);
        }

        void OrderController_DoSetStockLevels(lordetra.Model.StockLevel.StockLevelInfo info)
        {
            // A null info, such as one returned from a cancelled editor, is ignored.
            if (info != null)
            {
                lordetra.Model.StockLevel.StockLevelServerModel.getInstance().setStokLevelInfo(info);
            }
        }
        /// <summary>
        /// fastfood ise masa boşaltılmasın.
        /// </summary>
        /// <returns></returns>
        bool FinalizeOrder()
        {
            // Returns true when the pending order has been saved or discarded and the caller may
            // leave or continue. Returns false when the user must stay on the order. Each return
            // path below also redraws the order grid.
            Locked locked;
            // Fast-food handling applies when the table is configured as fast-food or the view
            // reports a new fast table.
            if(lordetra.Model.FeatureManager.getInstance().isFastFoodTable(m_model.getTableNumber().tableNo)|| getView().getNewFastTable())
            {
                if(lordetra.Model.FeatureManager.getInstance().isPasswordLockForFastfood())
                {
                    // With the password lock on, the reason dialog acts as the exit password
                    // prompt. Cancelling it or typing a value different from the configured
                    // password returns false.
                    if(lordetra.Controller.ReasonController.QueryForReason("fastfoodcikisparolasi","Çıkış parolası?",""))
                    {
                        if (!lordetra.Model.FeatureManager.getInstance().getPasswordLockForFastfood().Equals(lordetra.Model.ReasonModel.getInstance().getLastReasonSelection("fastfoodcikisparolasi")))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                // A fast-food table cannot keep an open bill. If lines are pending, the user
                // either agrees to discard them, which returns true without saving, or stays. With
                // no lines pending, execution continues to the normal save path.
                if (m_model.getData(false).Tables[0].Rows.Count > 0)
                {
                    DialogResult dr = dortarel.Gui.YesNoMessageBox.Show("Bu masa fastfood masası olarak tanımlı. Adisyon açılamaz. Siparis temizlenecek?".t(), "UYARI");
                    if (dr == DialogResult.Yes)
                    {
                        m_model.ClearOrder();
                        getView().setOrderData(m_model.getOrderData(), false);
                        return true;
                    }
                    return false;
                }
            }
            // 14/10/2016 hesabi kapamadan kilitli masayi cikma bug fixi
            if (m_model.getData(false).Tables[0].Rows.Count > 0 && LockManager.getInstance().isLocked(m_model.getTableNumber().tableNo, out locked))
            {
                // Applies when lines are pending and the table is locked. A lock by another named
                // user keeps the user on the order. Otherwise the pending lines are discarded and
                // true is returned without saving them.
                if (LoginModel.getUserName() != locked.userName && locked.userName != "")
                {
                    MsgBox.Show(("Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi.").t());
                    return false;
                }
                else
                {
                    m_model.ClearOrder();
                    getView().setOrderData(m_model.getOrderData(), false);
                    return true;
                }
            }

            //Eger musteri secilmis ise, secili musterinin yeterli bakiyesi olmali.
            string customerName = getModel().getPriceContext().customerName;
            // The credit check applies only when a customer is attached to the price context and
            // negative-balance prevention is non-zero.
            if(!string.IsNullOrEmpty(customerName))
            {
                if (FeatureManager.getInstance().getNegativeBalancePrevention() != 0)
                {//Negatif bakiye kontrolü.
                    // Totals of 0.01 or less skip the check. The check adds the account balance,
                    // the customer's open-table balance and this order's total. For example, 150 +
                    // 30 + 40 = 220 against a credit of 200 is refused and shows the excess, 220.
                    decimal totalAmount = m_model.getTotal();
                    if (totalAmount > 0.01M)
                    {//Mevcut siparis icin ödense bile, cari bakiyesi negatif kalacaksa hata ver-

                        decimal balance = DataService.get().getAccountBalance(customerName);
                        balance = balance + DataService.get().getBalanceOnOpenTables(customerName, "?????");
                        decimal difference = balance + totalAmount;
                        if (difference > DataService.get().getAccountCredit(customerName))
                        {
                            MsgBox.Show("Yetersiz bakiye. Bakiye aşımı:".t() + DataService.Format(difference));
                            getView().setOrderData(m_model.getOrderData(), false);
                            return false;
                        }
                    }
                }//if (FeatureManager.getInstance().getNegativeBalancePrevention() != 0)

            }//if(!string.IsNullOrEmpty(customerName))

            // The flag is evaluated before SaveOrder, so its occupancy check runs against the
            // table as it was before this order was saved.
            updatePrintFormalBillFlag();
            
            m_model.setPeople(getView().getNPeople());
            // The people count is copied from the view into the model immediately before saving,
            // so the saved order carries the current value.
            m_model.SaveOrder();


            //kuver varsa kayit et.
            BillModel billModel = new BillModel();
            billModel.setTableNumber(m_model.getTableNumber().tableNo);
            // The couvert is applied to a fresh bill that includes the lines just saved, and the
            // bill is saved again only when applyTo reports a change.
            if (lordetra.Model.Kuver.KuverManager.getInstance().applyTo(billModel))
                billModel.saveData();

            // The formal bill is queued ahead of the order print, and only when the flag was set
            // above.
            if (printFormalBillFlag)
            {
                lordetra.Printing.PrintQueue.addFormalPrint(getModel());
            }
            lordetra.Printing.PrintQueue.addOrder(getModel());

            // After saving and queueing, the pending order is emptied so the same lines cannot be
            // saved twice by a later finalisation.
            m_model.ClearOrder();
            getView().setOrderData(m_model.getOrderData(), false);
            return true;
        }

        void OrderController_DoBarcodeRead(string barcode)
        {
            // AddBarcode returns false when no product matches. The message shows the raw barcode
            // and the grid is left unchanged.
            if (!getModel().AddBarcode(barcode))
            {
                MsgBox.Show(barcode + " ürün bulanamadı.".t());
            }
            else
            {
                getView().setOrderData(getModel().getOrderData(), false);
            }
        }

        void OrderController_DoCustomProductEntered(lordetra.View.CustomProductEnteredArgs e)
        {
            // The entered custom product details are stored before Add runs. Add takes the custom
            // branch only while this field is non-null and resets it to null at the end.
            m_customProductInfo = e.m_info;
            Add();
        }


        /// <summary>
        /// Details of a custom product that the editor has just returned. Null means the editor
        /// still has to be shown.
        /// </summary>
        lordetra.Data.CustomProductInfo m_customProductInfo;
        /// <summary>
        /// Hizli odeme.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        bool OrderController_DoInstantPay(ref PaymentType paymentType, decimal discountRate, string paymentGroup, string paymentMethod,
            string customerName, decimal discTotal = 0, string quickDiscountComment = "", string okcSeriNo = "", bool bKasayaGit=true, bool hizliSatis=false)
        {
            // Quick payment is refused when the table already holds earlier orders, and also when
            // there is nothing pending to pay for.
            var payment = new lordetra.Model.InstantPay();

            if (!payment.getIsInstantPayPossible(getModel().getTableNumber().tableNo))
            {
                MsgBox.Show("Bu masada daha önceden alınmış siparişler var. Hızlı ödeme alınamaz.".t());
                return false;
            }

            //Sipariş yoksa.

            if (getModel().getOrderData().Rows.Count == 0)
            {
                MsgBox.Show("Sipariş almadan ödeme almaya çalışıyorsunuz.".t());
                return false;
            }

            // For debit, a discounted total is worked out only to show in customer selection. For
            // example, a total of 200 with a couvert of 20 and a 10% rate gives 200 - (180/100)*10
            // = 182, so the couvert is left out of the discount.
            if(paymentType == PaymentType.debit) {

                decimal customerDisc = 0;

                decimal total  = getModel().getTotal();

                decimal couvertAmount = 0;
                if (FeatureManager.getInstance().IncludeCouvertAfterDiscount())
                {
                    var billModel = new BillModel();
                    billModel.setTableNumber(getModel().getTableNumber().tableNo);
                    couvertAmount = lordetra.Model.Kuver.KuverManager.getInstance().getKuverAmount(billModel);
                }

                total -= ((total - couvertAmount) / 100) * discountRate;

                // A named customer other than the end-consumer placeholder is charged directly.
                // Otherwise the selection dialog may supply a customer and a customer discount,
                // and the larger of that discount and the requested rate is used. On the debit
                // path okcSeriNo is always sent as an empty string.
                if (!string.IsNullOrEmpty(customerName) && customerName != "Nihai Tüketici")
                {

                    return DoInstantPay(ref paymentType, discountRate > customerDisc ? discountRate : customerDisc, payment, customerName, paymentGroup, paymentMethod, discTotal, quickDiscountComment, bKasayaGit,"", hizliSatis);
                }
                else
                {
                    Customer windowSelectedCustomer = null;
                    // Cancelling customer selection aborts the payment with false and takes
                    // nothing.
                    if (CustomersController.selectCustomer(ref customerName, ref customerDisc, total, null,ref windowSelectedCustomer))
                    {
                        return DoInstantPay(ref paymentType, discountRate > customerDisc ? discountRate : customerDisc, payment, customerName, paymentGroup, paymentMethod, discTotal, quickDiscountComment, bKasayaGit,"", hizliSatis);
                    }
                    else
                    {
                        return false;
                        
                    }
                }

            }
            else return DoInstantPay(ref paymentType, discountRate, payment, customerName, paymentGroup, paymentMethod, discTotal, quickDiscountComment, bKasayaGit, okcSeriNo, hizliSatis);
        }

        /// <summary>
        /// The quick-discount comment is stored as the last "Discount" reason before paying. Any
        /// exception from pay is shown as an error and returns false. In both outcomes the order
        /// grid is redrawn from the model.
        /// </summary>
        private bool DoInstantPay(ref PaymentType paymentType, decimal discountRate, InstantPay payment, string accountName, string paymentGroup, string paymentMethod, decimal discTotal = 0, string quickDiscountComment = "", bool bKasayaGit = true, string okcSeriNo = "", bool hizliSatis=false)
        {
            try {
                ReasonModel.getInstance().setLastSelectedReason("Discount", quickDiscountComment);
                payment.pay(getModel(), ref paymentType, discountRate, accountName, paymentGroup, paymentMethod, discTotal, bKasayaGit, okcSeriNo, hizliSatis);
            }catch(Exception exc) {
                getView().setOrderData(m_model.getOrderData(), false);
                MsgBox.ShowError(exc.Message);
                return false;
            }
            getView().setOrderData(m_model.getOrderData(), false);
            return true;
        }
        void OrderController_DoMakeItFree(object sender, lordetra.View.DataRowSelectedEventArgs e)
        {
            // The selected row is passed to FreeItemsController.MakeFree as it is. This controller
            // does not check permission or redraw the grid here.
            FreeItemsController.MakeFree(e.SelectedRow);
        }

        void OrderController_DoSwitchStockLevelsMode(object sender, EventArgs e)
        {
            // The mode flips on each call, but only for users with the StokSeviyelendirme
            // permission. Other users see the not-authorised notice and the mode stays unchanged.
            if (!lordetra.Model.PermissionModel.getInstance().hasPermissonFor(lordetra.Model.Permissions.StokSeviyelendirme))
            {
                lordetra.Model.PermissionModel.showNotAuthorizedFor(lordetra.Model.Permissions.StokSeviyelendirme);
            }
            else
            {
                inStockLevelingMode = !inStockLevelingMode;
            }
        }
        /// <summary>
        /// close bill and navigate to bill.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OrderController_NavigateToBill(object sender, EventArgs e)
        {
            // The pending order must be saved first. If it is refused the bill screen does not
            // open.
            if (!FinalizeOrder()) {
                return;
            }

            BillModel billModel = new BillModel();
            billModel.setTableNumber(getModel().getTableNumber().tableNo);

            if (billModel.hasItem(true))
            {
                BillController billController = new BillController(billModel);
                // The button's Tag decides the bill screen's mode. The text "Reservation" opens it
                // in reservation view.
                if (((sender as dortarel.Gui.SefButton).Tag.ToString() == "Reservation")) billController.setReservationView();
                billController.setTableNumber(m_model.getTableNumber(), this);
                billController.View(true);

                // Redrawn after the bill screen returns, so changes made there show in the order
                // grid.
                getView().setOrderData(m_model.getOrderData(), false);
            }
            else
            {
                MsgBox.Show("Masa boş.".t());
            }

        }

        void OrderController_SendToPos(object sender, EventArgs e)
        {
            // Sends the current order model to the default POS device with no extra argument.
            lordetra.Pos.PosFactory.sendToDefaultPos(getModel(),null);
        }
        void OrderController_SiparisKapat(object sender, EventArgs e)
        {
            // On refusal the view's fast-table exit flag is set and the order screen stays open.
            if (!FinalizeOrder()) {
				getView().setFastTableCikisYapma(true);
				return;
			}

            // After saving, if the table's bill header has no lines and the table has no
            // sub-bills, the header and the table's preassigned customer and discount are removed.
            // This keeps them from carrying over to the next order.
            DataTable dt = DataService.get().getOrderLines( DataService.get().getBillHeaderId(m_model.getTableNumber().tableNo));

            if (dt.Rows.Count == 0) {
                if (DataService.get().getSubBills(m_model.getTableNumber().tableNo).Tables[0].Rows.Count == 0) {
                    //This is done so that unwanted previous value doesnt stay assigned to the table
                    m_model.DeleteBillHeader(m_model.getTableNumber().tableNo);
                   
                    DataService.get().setPreAssignedCust(m_model.getTableNumber().tableNo, "", "");
                    DataService.get().setPreDiscount(m_model.getTableNumber().tableNo, "");
                }
            }
            // The view is hidden before OrderClosed is raised, so subscribers run with the order
            // screen already closed.
            getView().View(false);
            OrderClosed.Invoke(null, null);
            // With e-ticket active and a provider other than the one checked, the table's stored
            // ETTN number is cleared on close.
            if (FeatureManager.getInstance().isEAdisyonAktif())
            {
                if (!FeatureManager.getInstance().isEFaturaServisSaglayiciVega())
                {
                    FeatureManager.getInstance().SetTableEFaturaETTNNumber(m_model.getTableNumber().tableNo, "");
                }
            }
            Locked locked;
            // The unlock is attempted only when isLocked returns false. It then requires that the
            // returned lock info is not set or that getBillHeader returns -1 for the table.
            if (!LockManager.getInstance().isLocked(m_model.getTableNumber().tableNo, out locked))
                if (!locked.locked || DataService.get().getBillHeader(m_model.getTableNumber().tableNo) == -1)
                {
                    LockManager.getInstance().setUnLock(m_model.getTableNumber().tableNo);
                }
        }

        void OrderController_UrunGroupSelected(lordetra.View.ItemSelectedHandlerArgs e)
        {
            string groupName=e.Text;

            // The chosen group's products replace the product list, and the group name is passed
            // so the view can label the list.
            var productsDs = m_model.getProductsByProductGroup(groupName);

            getView().setProductList(productsDs, groupName);
        }

        void OrderController_DoProductSelected(lordetra.View.ItemSelectedHandlerArgs e)
        {
            // The first-waitress check can veto any new line on this table. The handler then
            // returns without a message of its own.
            if (!FirstWaitressChecker.canAddNewOrder(getModel().getTableNumber().tableNo))
            {
                return;
            }

            if (inStockLevelingMode)
            {
                // In stock-leveling mode the tapped item opens the stock editor with no choices
                // (-1, -1) instead of being ordered.
                setStockLevel(0,e.Id, -1, -1);
            }
            else
            {
                // The order matters. SelectedMenuId resets the product, so SelectedProductId must
                // be assigned after it. Assigning the product also clears choices and options.
                SelectedMenuId = e.Selected.selectedMenuId;
                SelectedMenuSiraNo = e.Selected.selectedMenuSiraNo;
                SelectedProductId = e.Selected.selectedProductId;

                //Menu bilgisi varsa ürün basina menu adini duzenle.
                string menuName = "";
                // With a menu, its name plus a dot prefixes the product text on the Choice1
                // dialog. For example, menu "Lunch" and product "Soup" give "Lunch.Soup". A blank
                // menu name adds no dot.
                if (SelectedMenuId > 0)
                {
                    menuName = DataService.get().getMenuName(SelectedMenuId);
                    if (menuName != "") menuName += ".";
                }
                selectionTitle = e.Text;




                //Seçeneklerden gelen product ise, haric diger secenekleri sor.
                if (SelectedMenuId > 0 && SelectedProductId == 0)
                {
                    // A menu entry with product id 0 is a slot rather than a product, so the view
                    // shows the menu's product list for that slot instead of choices.
                    DataSet ds = m_model.getMenuProduct(SelectedMenuId);
                    getView().ViewMenuProduct(ds, selectionTitle , e.Selected);
                }
                else
                {
                    // The Choice1 list decides the next step. With no first choices the flow goes
                    // straight to options, otherwise the first-choice dialog opens with the
                    // menu-prefixed title.
                    DataSet ds = m_model.getChoice1(e.Id);
                    e.Selected.tagTable = "Choice1";
                    if (ds.Tables[0].Rows.Count == 0)
                    {//Choice olmadan URunu sip.ekle
                        ViewSecenekler(e.Selected);
                    }
                    else
                    {//Choice1 secenegi sordur.
                        getView().ViewChoice1(ds, menuName + e.Text, e.Selected);
                    }
                }
            }

        }

        public void AddProduct(int pid, string ptext)
        {
            

            // Starts the selection flow from a product id, resetting choices and options. Menu id
            // and slot number keep their previous values and go to the model with the line.
            SelectedProductId = pid;
           
            selectionTitle = ptext;
            
            
            
            DataSet ds = m_model.getChoice1(pid);
            // Unlike the touch flow, a product without choices goes straight to Add here and is
            // never offered the options dialog.
            if (ds.Tables[0].Rows.Count == 0)
            {//Choice olmadan URunu sip.ekle
                // Without choices the chosen product is added directly.
                Add();
            }
            else
            {//Choice1 secenegi sordur.
                // No Selected object is passed on, so the dialog receives null in place of touch
                // selection details.
                getView().ViewChoice1(ds, ptext,null);
            }
        }

        private void setStockLevel(int menuId, int productId, int choice1Id, int choice2Id)
        {
            // The stock record is keyed by the product name encoded with its choice ids. A product
            // with no record starts from a new info with both levels at 0.
            Product product = DataService.get().getProductById(productId);
            string name = product.encodeProductName(choice1Id, choice2Id, null);

            lordetra.Model.StockLevel.StockLevelInfo info =  lordetra.Model.StockLevel.StockLevelModel.getInstance().getStockLevelInfo(name);
            if (info == null)
            {
                info = new lordetra.Model.StockLevel.StockLevelInfo(name, 0, 0);
            }
            getView().showStockLevelingGui(info);
        }

        void updatePrintFormalBillFlag()
        {
            // With first-order printing on, a formal bill prints only when the table is not yet
            // occupied. Otherwise the always-print setting decides.
            if(FeatureManager.getInstance().isPrintFormalBillOnFirstOrderEnabled())
            {
                // Eger masa bos ise formal bill printing yap
                printFormalBillFlag = !TableChecker.isTableOccupied(getModel().getTableNumber().tableNo);
            }
            else
            {
                printFormalBillFlag = FeatureManager.getInstance().isPrintFormalBillAlwaysEnabled();
            }
        }

        void OrderController_DoOptionsSelected(lordetra.View.SeceneklerSelectedArgs e, DataRow editRow)
        {
            // A non-null editRow comes from OrderController_DoEditOptions. Its options are
            // replaced in place and no new line is added.
            if (editRow != null)
            {
                m_model.getOrder().setNewOptions(e.Items, editRow);
                getView().setOrderData(m_model.getOrderData(), false);
            }
            else
            {
                // For a new line the previous options are replaced, not merged, before Add reads
                // them.
                selectedSecenekler.Clear();
                selectedSecenekler.AddRange(e.Items);
                Add();
            }
        }

        void OrderController_DoChoice1Selected(lordetra.View.ItemSelectedHandlerArgs e)
        {
            if (inStockLevelingMode)
            {
                // In stock-leveling mode the first choice is paired with the current product and
                // no second choice.
                setStockLevel(0, SelectedProductId, e.Id, -1);
            }
            else
            {
                // The property resets the second choice, so a stale second choice cannot reach
                // Add.
                SelectedChoice1Id = e.Id;
                // bu seçimler için seçenekleri sor.
                selectionTitle = e.Text;
                // The second-choice list depends on both the product and this first choice. An
                // empty list moves straight on to options.
                DataSet ds = m_model.getChoice2(SelectedProductId, e.Id);
                e.Selected.tagTable = "Choice1";

                if (ds.Tables[0].Rows.Count == 0)
                {//Choice2 olmadan URunu sip.ekle
                    ViewSecenekler(e.Selected);
                    
                }
                else
                {//Choice2 secenegi sordur.
                    getView().ViewChoice2(ds, e.Text, e.Selected);
                }
            }
        }

        void OrderController_DoChoice2Selected(lordetra.View.ItemSelectedHandlerArgs e)
        {
            if (inStockLevelingMode)
            {
                // In stock-leveling mode the full product, choice 1 and choice 2 combination
                // identifies the stock entry.
                setStockLevel(0, SelectedProductId, SelectedChoice1Id, e.Id);
            }
            else
            {
                // The last choice level. Options always come next, or a direct Add when the
                // product has none.
                SelectedChoice2Id = e.Id;

                // bu seçimler için seçenekleri sor.
                selectionTitle = e.Text;
                e.Selected.tagTable = "Choice2";
                ViewSecenekler(e.Selected);
            }
        }

        /// <summary>
        /// Secenek yoksa urunu ekler, aksi halde secenekleri sorar.
        /// </summary>
        /// <param name="selected"></param>
        private void ViewSecenekler(dortarel.Gui.TouchScreenPresenter.Selected selected = null)
        {
            //Secenekleri sorulmadan "Add" fonksiyonunu cagir.
            //Aksi halde Secenekleri soran pencereyi goster.
            Product product = DataService.get().getProductById(SelectedProductId);
            // A product with no option rows is added immediately, without a dialog.
            if (product.getOptions().Tables[0].Rows.Count == 0)
            {
                Add();
            }
            else
            {
                // The encoded name (product plus choices) is both the dialog title and the key for
                // looking up default options.
                string productName = getModel().getEncodedProductName(selectedProductId, selectedChoice1Id, selectedChoice2Id, null);

                // When the selection came from a menu, the title is prefixed with the menu name
                // and a dot.
                if (selected.selectedMenuId > 0)
                {
                    _Menu menu = DataService.get().getMenuById_(selected.selectedMenuId);
                    selectionTitle = menu.MenuName + "." + productName;
                }
                else selectionTitle = productName;

                // For products whose options are to be skipped, the saved defaults are applied
                // directly through the normal options handler. This adds the line exactly as if
                // the user had confirmed them.
                if (getModel().isOptionsShouldBeSkipped(SelectedProductId))
                {
                    var args = new lordetra.View.SeceneklerSelectedArgs(new List<string>(DefaultOptionsModel.getInstance().get(productName)));
                    OrderController_DoOptionsSelected(args, null);
                }
                else
                    getView().ViewOptions(product.getOptions().Tables[0], product.getOptionCategories(), selectionTitle
                        , DefaultOptionsModel.getInstance().get(productName), null, selected);
            }
        }
        /// <summary>
        /// adding order.
        /// </summary>
        private void Add()
        {
            Locked locked;
            // The bool result of isLocked is not used. Unlike checkIsLocked, any set lock blocks
            // adding, whichever user holds it.
            LockManager.getInstance().isLocked(getModel().getTableNumber().tableNo, out locked);
            if (locked.locked)
            {
                MsgBox.Show(("Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi.").t());
            }
            else
            {
                // The quantity prompt shows the name and the price including the chosen options. A
                // quantity of 0 cancels the add, and no row is created.
                decimal qty = getView().getAddingQuantity(m_model.getProductName(SelectedProductId,
                SelectedChoice1Id, SelectedChoice2Id), m_model.getPrice(SelectedProductId,
                SelectedChoice1Id, SelectedChoice2Id, selectedSecenekler.ToArray()));

                if (qty == 0) return;
                m_model.setAddingQuantity(qty);

                System.Data.DataRow addedRow = null;
                             
                Product selectedProduct = DataService.get().getProductById(SelectedProductId);

                // A percentage couvert may appear only once per table. It is refused if it is
                // already in the pending order or in the table's pending bill.
                if (selectedProduct.getProductType() == ProductTypes.OransalKuver)
                {
                    DataRow[] oransalKuverRow = m_model.getData(false).Tables[0].Select("ProductId=" + selectedProduct.Id);
                    if (oransalKuverRow.Length > 0 || DataService.get().getPendingBill(m_model.getTableNumber().tableNo).Tables[0].Select("ProductId=" + selectedProduct.Id).Length > 0)
                    {
                        MsgBox.Show("Kuver zaten eklenmis".t());
                        return;
                    }
                }


                // A custom product needs details first. When none are stored the editor opens and
                // Add returns. The editor's result comes back through
                // OrderController_DoCustomProductEntered, which calls Add again.
                if (selectedProduct.getProductType() == ProductTypes.Custom)
                {
                    if(m_customProductInfo == null)
                    {
                        getView().ViewCustomProductEditor(DataService.get().getProductById(SelectedProductId));
                        return;
                    }
                    addedRow = m_model.Add(selectedMenuId, selectedMenuSiraNo, SelectedProductId,
                        SelectedChoice1Id, SelectedChoice2Id, selectedSecenekler.ToArray(), m_customProductInfo);
                }
                else
                {
                    addedRow = m_model.Add(selectedMenuId, selectedMenuSiraNo, SelectedProductId,
                        SelectedChoice1Id, SelectedChoice2Id, selectedSecenekler.ToArray());
                }


                string customerName = getModel().getPriceContext().customerName;
                

                // The credit check runs after the row is added, so it includes the new line. For
                // example, balance 150 + open tables 30 + order 45 = 225 against a credit of 200
                // removes the row and reports 225.
                if(addedRow != null && !string.IsNullOrEmpty(customerName) && FeatureManager.getInstance().getNegativeBalancePrevention() != 0)
                {//Negatif bakiye kontrolü.

                    decimal customerBalance = DataService.get().getAccountBalance(customerName);
                    customerBalance += DataService.get().getBalanceOnOpenTables(customerName,"?????");
                    decimal totalAmount = customerBalance + m_model.getTotal();
                    if (totalAmount > DataService.get().getAccountCredit(customerName))
                    {//Sipariş olusmus ama negatif bakiye olusacagi icin, siparisi siliyoruz.
                        getModel().getData(false).Tables[0].Rows.Remove(addedRow);
                        MsgBox.Show("Yetersiz bakiye. Bakiye aşımı:".t() + DataService.Format(totalAmount));
                    }
                }

                //Kuver %  ürünü seçildiyse kuver rate'ini belirlenen midir.?
                if (addedRow != null && selectedProduct.getProductType() == ProductTypes.OransalKuver)
                {
                    // The price is zeroed before the base total is read below, so this row's own
                    // Price contributes nothing to it.
                    addedRow["Price"] = 0;
                    string namedValue = DataService.get().getNamedValueDef("KUVER", null);
                    decimal rate = selectedProduct.Price;
                    // The rate defaults to the product's Price. When a KUVER named value exists, a
                    // rate picker is shown, and cancelling it removes the row.
                    if (namedValue != null)
                    {
                        dortarel.Gui.PicKuverRate kuverRatePicker = new dortarel.Gui.PicKuverRate(namedValue);
                        if (kuverRatePicker.ShowDialog() == DialogResult.OK)
                            rate = kuverRatePicker.selectedRate;
                        else
                        {
                            getModel().getData(false).Tables[0].Rows.Remove(addedRow);
                            return;
                        }
                        kuverRatePicker.Dispose();
                    }

                    // The couvert is a percentage of the pending order plus the pending bill. For
                    // example, 100 + 300 at a 10 rate gives (400/100)*10 = 40. The rate is also
                    // written into the row's comment.
                    decimal price = getModel().getTotal() + DataService.get().getPendingBillTotal(getModel().getTableNumber().tableNo);
                    addedRow["Price"] = (price / 100) * rate;
                    lordetra.Model.Kuver.KuverManager.getInstance().setCustomRateOnComment(addedRow, rate);

                    MsgBox.Show("Kuver eklediniz. %".t() + rate);
                }
                // The grid is redrawn and the custom details reset on every path that reaches
                // here, including a row removed by the credit check.
                getView().setOrderData(m_model.getOrderData(), false);

                m_customProductInfo = null;
            }
        }
        /// <summary>
        /// Adds a per-person couvert when auto person cover is on: pPeople units of the product
        /// named KUVER, saved at once.
        /// </summary>
        public void Add2(int pPeople)
        {
            //Autoperson

            if (!lordetra.Model.FeatureManager.getInstance().isAutoPersonCover())
                return;

            decimal qty = (decimal)pPeople;
            Product product = DataService.get().getProductByName("KUVER");


            // If the pending bill already has a KUVER line, the couvert on the table's reservation
            // bill header is deleted first, so it is replaced rather than doubled.
            if (DataService.get().getPendingBill(m_model.getTableNumber().tableNo).Tables[0].Select("ProductName='KUVER'").Length > 0)
            {
                int billHeaderId = DataService.get().getReservationBill(m_model.getTableNumber().tableNo);
                DataService.get().deleteBillKuver(billHeaderId);
            }

            if (product != null)
            {
                m_model.setAddingQuantity(qty);
                // Added with menu 0, slot 0 and no choices (-1, -1), but with whatever options are
                // currently selected, and saved right away instead of waiting for FinalizeOrder.
                m_model.Add(0, 0, product.Id, -1, -1, selectedSecenekler.ToArray());
                m_model.SaveOrder();
            }
            m_customProductInfo = null;

        }
    }
}

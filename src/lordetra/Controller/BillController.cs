/*
 * Drives the bill screen of one table. Bind wires every view event to a private handler, and most
 * handlers check the table lock, the closed state of the bill and the user's permission before
 * they change the main bill model or the sub-bill on screen. After a change they save and push
 * fresh totals to the view. m_activeSubBill is the sub-bill the view shows; handlers that act on
 * it return early while it is null. setTableNumber supplies the table arguments and order
 * controller that the table-change handler passes on, so it has to be called before that event
 * fires. Edits that change prices rerun KuverManager.applyTo and save again when it reports a
 * change. Printing is handed to PrintQueue.
 */
using System;
using System.Data;
using i18n;
using lordetra.Model;
using lordetra.Model.Kuver;
using lordetra.Data;
using lordetra.View;
using System.Windows.Forms;
using lordetra.Printing;

namespace lordetra.Controller
{
    public class BillController : BaseController<BillModel, IBillView>
    {
        /// <summary>
        /// Sub-bill currently shown in the view; it is set by showing or creating a sub-bill and
        /// stays null until one of those happens.
        /// </summary>
        SubBillModel m_activeSubBill;
        String m_tableNumber;
        /// <summary>
        /// Table arguments stored by setTableNumber and later handed to ChangeTableHelper together
        /// with orderController.
        /// </summary>
        TableNumberEnteredArgs args;
        TableSelectionController tableController;
        OrderController orderController;

        /// <summary>
        /// Kept private so a controller cannot be built without a BillModel; the public constructor
        /// stores the model in the base field that getModel reads.
        /// </summary>
        private BillController() { }
        public BillController(BillModel model)
        {
            base.m_model = model;
        }

        /// <summary>
        /// Several handler names differ from the event they serve (DoShowSubBill goes to
        /// BillController_DoShowAltPusula, DoNewSubBill to BillController_DoYeniAltPusula), so use
        /// this table when tracing an event.
        /// </summary>
        protected override void Bind()
        {
            getView().DoPrint += new EventHandler(BillController_Print);
            getView().DoChangeTable += new EventHandler(BillController_DoChangeTable);
            getView().DoShowSubBill += new DoShowAltPusulaEventHandler(BillController_DoShowAltPusula);
            getView().DoMoveToSubBill += new EventHandler<DataRowSelectedEventArgs>(BillController_DoMoveToAltPusula);
            getView().DoMoveToBill += new EventHandler<DataRowSelectedEventArgs>(BillController_DoMoveToPusula);
            getView().DoSubBillPrint += new EventHandler(BillController_DoAltPusulaYazdir);
            getView().DoNewSubBill += new EventHandler(BillController_DoYeniAltPusula);
            getView().DoShowSubBillList += new EventHandler(BillController_DoShowSubBillList);
            getView().DoMakeItFree += new EventHandler<DataRowSelectedEventArgs>(BillController_DoMakeItFree);
            getView().DoMakeItFree_SingleItem += new EventHandler<DataRowSelectedEventArgs>(BillController_DoMakeItFree_SingleItem);
            getView().DoMakeAllFree += new EventHandler(BillController_DoMakeAllFree);
            getView().DoCancelOrder += new DoCancelOrderEventHandler(BillController_DoCancelOrder);
            getView().DoPrintFormalBill += new EventHandler(BillController_DoPrintFormalBill);
            getView().DoChangeSubBillTable += new EventHandler(BillController_DoChangeSubBillTable);
            getView().DoSendToPos += new EventHandler(BillController_DoSendToPos);
            getView().DoSendSubBillToPos += new EventHandler(BillController_DoSendSubBillToPos);
            getView().DoPayBill += new PayBillEventHandler(BillController_DoPayBill);
            getView().DoPaySubBill += new PayBillEventHandler(BillController_DoPaySubBill);
            getView().DoUnLockTable += new EventHandler(BillController_DoUnLockTable);
            getView().DoStartOrder += new StartOrderEventHandler(BillController_DoStartOrder);
            getView().DoEAdisyonPrint += new EventHandler(BillController_DoPrintEAdisyon);
            getView().DoMakeItZayi_SingleItem += new EventHandler<DataRowSelectedEventArgs>(BillController_DoMakeItZayi_SingleItem);
        }

        /// <summary>
        /// The ids are first set back to normal state on the main bill; only if that call returns
        /// false are they tried on the active sub-bill, and only when one exists and is open. The
        /// start order is queued for printing when the main bill accepted the ids or a sub-bill was
        /// tried, whatever the sub-bill's own result.
        /// </summary>
        private void BillController_DoStartOrder(int[] ids)
        {
            if (checkIsLocked()) return;
            if (getModel().isClosed()) return;
            if (!m_model.setOrderState(ids, Order.ORDER_STATE_NORMAL))
            {
                if (m_activeSubBill == null) return;
                if (m_activeSubBill.isClosed()) return;
                m_activeSubBill.setOrderState(ids, Order.ORDER_STATE_NORMAL);
            }
           PrintQueue.addStartOrder(ids);
        }

        private void BillController_DoMakeItFree_SingleItem(object sender, DataRowSelectedEventArgs e)
        {
            if (checkIsLocked()) return;
            if (getModel().isClosed()) return;
            // The bill is saved before KuverManager.applyTo runs, and saved a second time only
            // when applyTo reports that it changed the bill, so a cover-charge change is stored as
            // well.
            if (FreeItemsController.MakeFreeSingleItem(e.SelectedRow,m_model))
            {
                m_model.saveData();
                if (KuverManager.getInstance().applyTo(this.getModel()))
                    m_model.saveData();
                getView().setBillTotal(m_model.getTotal());
            }
        }

        void BillController_DoMakeItZayi_SingleItem(Object sender, DataRowSelectedEventArgs e)
        {
            if (checkIsLocked()) return;
            if (getModel().isClosed()) return;
            // Same flow as the single free item, but the row is marked through MakeZayiSingleItem.
            if (FreeItemsController.MakeZayiSingleItem(e.SelectedRow, m_model))
            {
                m_model.saveData();
                if (KuverManager.getInstance().applyTo(this.getModel()))
                    m_model.saveData();
                getView().setBillTotal(m_model.getTotal());
            }
        }

        /// <summary>
        /// After a successful payment the view gets the new sub-bill list, an empty sub-bill panel
        /// and a zero sub-bill total; m_activeSubBill itself is left pointing at the paid sub-bill.
        /// </summary>
        private void BillController_DoPaySubBill(PaymentType pt)
        {
            if (m_activeSubBill != null)
            {
                if (payBy(m_activeSubBill, pt)) {
                    getView().setSubBillList(this.m_model.getSubBillList());
                    getView().showSubBill(null);
                    getView().setSubBillTotal(0);
                }
            }
        }

        /// <summary>
        /// Shared by the bill and sub-bill pay handlers. It refuses an empty or closed bill with a
        /// message and needs the MasaKilidiAcma permission. The model must implement HasOrderData
        /// or the cast throws InvalidCastException.
        /// </summary>
        private bool payBy(IBillModel model, PaymentType pt)
        {
            if (((HasOrderData)model).getData(false).Tables[0].Rows.Count == 0) {
                MsgBox.Show(i18n.i18n.t("Pusula boş."));
                return false;
            }
            if (model.isClosed()) {
                MsgBox.Show(i18n.i18n.t("Pusula kapalı."));
                return false;
            }           

            // The total is read before closeBill so the confirmation message reports the amount of
            // the bill being closed.
            decimal toPay = model.getTotal();

            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.MasaKilidiAcma))
            {
                // The lock released here belongs to the main bill's table, even when a sub-bill is
                // being paid.
                LockManager.getInstance().setUnLock(getModel().getTableNumber());
            }
            else {
                PermissionModel.showNotAuthorizedFor(Model.Permissions.MasaKilidiAcma);
                return false;
            }

            String paid_with = "";
            Payment p = new Payment();
            // The payment type picks the slot of setPaymentInfo that receives the full total: cash
            // the first, credit card the second, ticket the third, online the fourth. For example,
            // 120 paid by card gives (0, 120, 0, …).
            switch (pt)
            {
              case PaymentType.cash:
                    paid_with=i18n.i18n.t("nakit");
                    p.setPaymentInfo(toPay, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m);
                    break;
                case PaymentType.credit:
                    paid_with=i18n.i18n.t("kredi kartı");
                    p.setPaymentInfo(0, toPay, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m);
                    break;
                case PaymentType.ticket:
                    paid_with=i18n.i18n.t("y.çeki");
                    p.setPaymentInfo(0, 0m, toPay, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m);
                    break;
                case PaymentType.online:
                    paid_with=i18n.i18n.t("internet");
                    p.setPaymentInfo(0, 0, 0, toPay, 0m, 0m, 0m, 0m, 0m, 0m,0m,0m);
                    break;
            }


            int id = model.closeBill(p,false);
           
            MsgBox.Show(DataService.Format(toPay) + " " + paid_with + i18n.i18n.t("  ile tahsil edildi."));

            return true;
        
        }

        /// <summary>
        /// The result of payBy is not used here, and no view refresh follows the payment of the
        /// main bill.
        /// </summary>
        private void BillController_DoPayBill(PaymentType pt)
        {
            payBy(this.getModel(), pt);
       }

        /// <summary>
        /// Does nothing while no sub-bill is shown.
        /// </summary>
        private void BillController_DoSendSubBillToPos(object sender, EventArgs e)
        {
            if(this.m_activeSubBill!=null)
                lordetra.Pos.PosFactory.sendToDefaultPos(this.m_activeSubBill,null);
        }

        private void BillController_DoSendToPos(object sender, EventArgs e)
        {
            lordetra.Pos.PosFactory.sendToDefaultPos(this.getModel(),null);
        }

        /// <summary>
        /// A lock held by another user stops the move at once; checkIsLocked then applies its own
        /// rules. A sub-bill whose header already has a payment, or a table with any early payment,
        /// cannot be moved. The move itself runs inside a database transaction.
        /// </summary>
        private void BillController_DoChangeSubBillTable(object sender, EventArgs e)
        {
            Locked item;
            if (LockManager.getInstance().isLocked(m_model.getTableNumber(),out item))
            {
                if (lordetra.Model.LoginModel.getUserName() != item.userName)
                {
                    MsgBox.Show(i18n.i18n.t("Masa {0} kullanıcısı tarafından kilitli.",item.userName));
                    return;
                }
            }

            if (checkIsLocked()) return;

            // Nothing is moved when no sub-bill is open.
            if (m_activeSubBill == null) return;
            if (DataService.get().isHeaderPaymentReceived(this.m_activeSubBill.getHeaderId()))
            {
                MsgBox.Show("Pusulanın ödemesi alınmıştır.Taşıma yapamazsınız.");
                return;
            }

            // The early-payment total is taken for the whole table, so a prepayment on any part of
            // it blocks the move.
            decimal erkenOdeme = DataService.get().getPrePaymentTotal(this.m_model.getTableNumber());
            if (erkenOdeme > 0)
            {
                MsgBox.Show("Pusulaya ait erken ödeme bulunmaktadır.Taşıma yapamazsınız.");
                return;
            }

            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.MasaDegistirmeIslemi))
                PermissionModel.showNotAuthorizedFor(Model.Permissions.MasaDegistirmeIslemi);
            else
            {
                try
                {
                    DataService.get().BeginTransaction();
                    SubBillTableChangeHelper ch = new SubBillTableChangeHelper(m_activeSubBill, getModel());
                    ch.Execute();
                    ch.OnComplete += new EventHandler(BillController_DoShowSubBillList);
                    DataService.get().CommitTransaction();
                }
                catch (Exception ex)
                {
                    // The transaction is rolled back and the failure is rethrown as a SefException
                    // that carries only the original message text.
                    DataService.get().RollbackTransaction();
                    throw new SefException("Masa taşıma işlemi sırasında hata alındı:" + ex.Message);
                }
            }
        }

        private void BillController_DoPrintFormalBill(object sender, EventArgs e)
        {
            // The formal print is queued before the model is saved.
            PrintQueue.addFormalPrint(getModel());
            getModel().saveData();
        }

        /// <summary>
        /// After MakeAllFree accepts the data, every row's Aktarildi column is set to false before
        /// saving; the cover charge is then reapplied and the total refreshed.
        /// </summary>
        private void BillController_DoMakeAllFree(object sender, EventArgs e)
        {
            if (checkIsLocked()) return;
            if (getModel().isClosed()) return;

            if (FreeItemsController.MakeAllFree(m_model.getData(false))) {
                foreach (DataRow dr in m_model.getData(false).Tables[0].Rows) {
                    dr["Aktarildi"] = false;
                }
                m_model.saveData();
                if (KuverManager.getInstance().applyTo(this.getModel()))
                    m_model.saveData();
                getView().setBillTotal(m_model.getTotal());
            }
        }

        /// <summary>
        /// Cancellation from the view always prints a cancel slip, and the grid is reloaded from
        /// the model afterwards.
        /// </summary>
        private void BillController_DoCancelOrder(DataRow e,bool cancelAll)
        {
            if (checkIsLocked()) return;
            CancelOrder(e, true, cancelAll);
            getView().setBillData(this.m_model.getData(false));
        }

        /// <summary>
        /// Order of steps: permission, release of the table lock, a reason prompt that can end the
        /// flow, and a database check that the table is still open. The row is copied into a
        /// one-row table before cancelOrder runs, so the printed slip keeps the item as it was,
        /// with Quantity set to the value cancelOrder returns.
        /// </summary>
        private void CancelOrder(DataRow e,bool print,bool cancelAll)
        {
            if (getModel().isClosed()) return;

            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.IptalEtme))
            {
                // If the user lacks MasaKilidiAcma, unlockTable only shows a message and the
                // cancellation still goes on.
                unlockTable();

                if (!ReasonController.QueryForDeleteItemReason())
                    return;

                if (DataService.get().isTableClosed(m_model.getTableNumber()))
                    return;

                DataTable dt = null;
                if (print)
                {
                    dt = e.Table.Clone();
                    dt.Rows.Add(e.ItemArray);
                }

                decimal newQuantityOrderUpdated = m_model.cancelOrder(e, ReasonController.getLastStoredDeleteItemReason(),cancelAll);

                if (print)
                {
                    dt.Rows[0]["Quantity"] = newQuantityOrderUpdated;
                    PrintQueue.addCancelOrder(dt, m_model.getTableNumber());
                }
                if (KuverManager.getInstance().applyTo(this.getModel()))
                    m_model.saveData();
                getView().setBillTotal(m_model.getTotal());
            }
            else
                PermissionModel.showNotAuthorizedFor(Permissions.IptalEtme);
        }

        private void BillController_DoMakeItFree(object sender, DataRowSelectedEventArgs e)
        {
            if (checkIsLocked()) return;
            if (getModel().isClosed()) return;

            // Unlike the single-item variants, MakeFree gets only the row and not the model.
            if (FreeItemsController.MakeFree(e.SelectedRow)) {
                m_model.saveData();
                if (KuverManager.getInstance().applyTo(this.getModel()))
                    m_model.saveData();
                getView().setBillTotal(m_model.getTotal());
            }
        }

        private void BillController_DoShowSubBillList(object sender, EventArgs e)
        {
            getView().setSubBillList(m_model.getSubBillList());
        }

        private void BillController_DoUnLockTable(object sender, EventArgs e)
        {
            unlockTable();
        }

        /// <summary>
        /// Queues the active sub-bill for printing with its parent bill, then reloads the sub-bill
        /// list.
        /// </summary>
        private void BillController_DoAltPusulaYazdir(object sender, EventArgs e)
        {
            if (m_activeSubBill == null) return;
            PrintQueue.addSubBill(m_activeSubBill,this.m_model);
            getView().setSubBillList(this.m_model.getSubBillList());
        }

        /// <summary>
        /// Uses the args and orderController stored by setTableNumber; both are null if that method
        /// was never called.
        /// </summary>
        private void BillController_DoChangeTable(object sender, EventArgs e)
        {
            if (checkIsLocked()) return;

            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.MasaDegistirmeIslemi))
            {
                ChangeTableHelper ch = new ChangeTableHelper(this, args, orderController);
                ch.Execute();
            }
            else
                PermissionModel.showNotAuthorizedFor(Model.Permissions.MasaDegistirmeIslemi);
        }

        /// <summary>
        /// A true result tells the caller to stop. The decision uses item.locked, not the return
        /// value of isLocked. A lock that carries a user name blocks with a message. A lock with no
        /// user name blocks nothing, and is released when the database reports the table closed.
        /// </summary>
        private bool checkIsLocked()
        {
            Locked item;
            LockManager.getInstance().isLocked(getModel().getTableNumber(),out item);
            if (item.locked)
            {
                if (item.userName != "" && (LoginModel.getUserName() != item.userName || lordetra.Model.LoginModel.getUserName() == item.userName))
                    {
                    MsgBox.Show(i18n.i18n.t("Masa '"+item.userName+"' kullanıcısı tarafından kilitlendi."));
                    return true;
                }
                else
                {
                    if (DataService.get().isTableClosed(getModel().getTableNumber()))
                    {
                        unlockTable();
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Without MasaKilidiAcma only a message is shown; the lock stays and the view's lock state
        /// is not changed.
        /// </summary>
        private void unlockTable()
        {
            if (LoginModel.getPermissonModel().hasPermissonFor(Permissions.MasaKilidiAcma))
            {
                LockManager.getInstance().setUnLock(getModel().getTableNumber());
                getView().setTableIsLocked(false);
            }
            else
                PermissionModel.showNotAuthorizedFor(Model.Permissions.MasaKilidiAcma);
        }

        /// <summary>
        /// Moves one unit of the selected row from the main bill into the active sub-bill after the
        /// same lock, permission, open-state and payment checks as the reverse move. The payment
        /// check is skipped for a sub-bill whose header id is 0.
        /// </summary>
        private void BillController_DoMoveToAltPusula(object sender, DataRowSelectedEventArgs e)
        {
            Locked item;
            if (LockManager.getInstance().isLocked(m_model.getTableNumber(), out item))
            {
                if (lordetra.Model.LoginModel.getUserName() != item.userName)
                {
                    MsgBox.Show(i18n.i18n.t("Masa {0} kullanıcısı tarafından kilitli.", item.userName));
                    return;
                }
            }

            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.AltPusula))
            {
                PermissionModel.showNotAuthorizedFor(Model.Permissions.AltPusula);
                return;
            }

            if (checkIsLocked()) return;

            if (m_activeSubBill == null) return;

            if (m_activeSubBill.isClosed()) return;

            if (getModel().isClosed()) return;

            if (m_activeSubBill.getHeaderId() != 0 && DataService.get().isHeaderPaymentReceived(this.m_activeSubBill.getHeaderId()))
            {
                MsgBox.Show("Pusulanın ödemesi alınmıştır.Taşıma yapamazsınız.");
                return;
            }

            decimal erkenOdeme = DataService.get().getPrePaymentTotal(this.m_model.getTableNumber());
            if (erkenOdeme > 0)
            {
                MsgBox.Show("Pusulaya ait erken ödeme bulunmaktadır.Taşıma yapamazsınız.");
                return;
            }

            // A quantity of exactly 1.5 is moved as 1.5; any other value moves 1.0. For example, a
            // row of 3 sends 1 to the sub-bill. A missing quantity reads as 0 and also moves 1.0.
            decimal qty = DataService.getDecimal(e.SelectedRow["Quantity"], 0);
            if(qty == 1.5m)
                getModel().transferTo(e.SelectedRow,1.5m, m_activeSubBill);
            else
                getModel().transferTo(e.SelectedRow,1.0m, m_activeSubBill);

            // Campaign rules are rerun on the sub-bill's rows after the transfer, before either
            // model is saved.
            new dortarel.Model.Campaign.CampaignModel().ProcessCampaign(m_activeSubBill.getData(false).Tables[0]
                , null, null);

            this.m_model.saveData();
            this.m_activeSubBill.saveData();

            this.getView().setBillData(getModel().getData(false));
            // Reloads the sub-bill by header id, which also replaces m_activeSubBill with the
            // fresh copy from the model.
            BillController_DoShowAltPusula(this.m_activeSubBill.getHeaderId());
            UpdateToplam();
        }

        /// <summary>
        /// Moves the selected row from the sub-bill back to the main bill. Campaigns are processed
        /// on the sub-bill with the selected row passed in before the row is moved.
        /// </summary>
        private void BillController_DoMoveToPusula(object sender, DataRowSelectedEventArgs e)
        {
            Locked item;
            if (LockManager.getInstance().isLocked(m_model.getTableNumber(), out item))
            {
                if (lordetra.Model.LoginModel.getUserName() != item.userName)
                {
                    MsgBox.Show(i18n.i18n.t("Masa {0} kullanıcısı tarafından kilitli.",item.userName));
                    return;
                }
            }

            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.AltPusula))
            {
                PermissionModel.showNotAuthorizedFor(Model.Permissions.AltPusula);
                return;
            }

            if (checkIsLocked()) return;

            if (m_activeSubBill == null) return;

            if (m_activeSubBill.isClosed()) return;

            if (getModel().isClosed()) return;

            if (DataService.get().isHeaderPaymentReceived(this.m_activeSubBill.getHeaderId()))
            {
                MsgBox.Show("Pusulanın ödemesi alınmıştır.Taşıma yapamazsınız.");
                return;
            }

            decimal erkenOdeme = DataService.get().getPrePaymentTotal(this.m_model.getTableNumber());
            if (erkenOdeme > 0)
            {
                MsgBox.Show("Pusulaya ait erken ödeme bulunmaktadır.Taşıma yapamazsınız.");
                return;
            }

            new dortarel.Model.Campaign.CampaignModel().ProcessCampaign(m_activeSubBill.getData(false).Tables[0]
                , null, e.SelectedRow);

            Decimal paid = DataService.get().getHeaderPaymentTotal(this.m_activeSubBill.getHeaderId());
            // The row is added to the main bill before it is deleted from the sub-bill, and both
            // models are saved afterwards.
            m_model.addOrder(e.SelectedRow);
            m_activeSubBill.deleteOrder(e.SelectedRow);

            this.m_model.saveData();
            this.m_activeSubBill.saveData();

            this.getView().setBillData(getModel().getData(false));
            BillController_DoShowAltPusula(this.m_activeSubBill.getHeaderId());
            // When the move empties the sub-bill, the sub-bill list is reloaded.
            if (m_activeSubBill.getData(false).Tables[0].Rows.Count == 0)
                getView().setSubBillList(this.m_model.getSubBillList());
            UpdateToplam();
        }

        /// <summary>
        /// If getSubBill returns null, the getTotal call throws a NullReferenceException.
        /// </summary>
        private void BillController_DoShowAltPusula(int headerId)
        {
            m_activeSubBill = m_model.getSubBill(headerId);
            getView().showSubBill(m_activeSubBill);
            getView().setSubBillTotal(m_activeSubBill.getTotal());
        }

        /// <summary>
        /// A new sub-bill is created only while the main bill is open; it becomes the active one at
        /// once.
        /// </summary>
        private void BillController_DoYeniAltPusula(object sender, EventArgs e)
        {
            if (checkIsLocked()) return;

            if (!m_model.isClosed())
            {
                m_activeSubBill = m_model.newSubBill();
                this.getView().showSubBill(m_activeSubBill);
            }
            else
                MsgBox.Show(i18n.i18n.t("Adisyon kapalı."));
        }

        private void BillController_Print(object sender, EventArgs e)
        {
            // The automatic discount is applied before the permission check, so it runs even when
            // printing is refused.
            getModel().applyAutoDiscount();

            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.HesapPusulasiYazdirma))
            {
                PermissionModel.showNotAuthorizedFor(Model.Permissions.HesapPusulasiYazdirma);
                return;
            }

            PrintQueue.addBill(m_model);

            Locked item;
            // The table is locked after printing only when it is not already locked; the view is
            // marked locked in both cases.
            if (!LockManager.getInstance().isLocked(getModel().getTableNumber(), out item))
                if(!item.locked)
                    LockManager.getInstance().setLock(getModel().getTableNumber(), true);


            getView().setTableIsLocked(true);
        }

        /// <summary>
        /// Stores the table arguments and order controller for later table changes and passes the
        /// table number to the model.
        /// </summary>
        public void setTableNumber(TableNumberEnteredArgs ev,OrderController orderController)
        {
            this.orderController = orderController;
            args = ev;
            m_tableNumber = ev.tableNo;
            m_model.setTableNumber(ev.tableNo);
        }

        /// <summary>
        /// Refreshes the bill total, and the sub-bill total only while a sub-bill is active.
        /// </summary>
        private void UpdateToplam()
        {
            getView().setBillTotal(m_model.getTotal());
            if (m_activeSubBill != null)
                getView().setSubBillTotal(m_activeSubBill.getTotal());
        }

        /// <summary>
        /// The cover charge is applied and saved before any data is sent to the view, so the grid
        /// and totals shown already include it.
        /// </summary>
        public override void View(bool visible)
        {
            if (KuverManager.getInstance().applyTo(this.getModel()))
                getModel().saveData();

            getView().setBillData(m_model.getData(false));
            getView().setBillTotal(m_model.getTotal());
            getView().setSubBillList(m_model.getSubBillList());
            Locked item;
            bool isLocked = LockManager.getInstance().isLocked(getModel().getTableNumber(), out item);
            // The view's lock indicator follows item.locked; the return value of isLocked is not
            // used.
            getView().setTableIsLocked(item.locked);

            base.View(visible);
        }

        public void setReservationView()
        {
            getView().setReservationView();
        }

        private void BillController_DoPrintEAdisyon(object sender, EventArgs e)
        {
            PrintQueue.addEAdisyonPrint(m_model.getHeaderId());
        }
    }
}

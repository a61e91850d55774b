/*
 * Table picker controller. It passes table entry and exit up through its own TableSelected and
 * DoExit events, so helpers that move tables can reuse it. It also handles the view's own actions:
 * loading a group's tables, printing a bill or formal bill for a table, opening the payment
 * screen, and opening direct cash transactions for users with permission.
 */
using System;
using lordetra.Model;
using lordetra.View;

namespace lordetra.Controller
{
    public class TableSelectionController : BaseController<TableSelectionModel, ITableSelectionView>
    {
        /// <summary>
        /// Raised for every table number entered in the view; callers decide what selecting a table
        /// means.
        /// </summary>
        public event BaseEventHandler<TableNumberEnteredArgs> TableSelected;
        public event EventHandler DoExit;

        protected override void Bind()
        {
            getView().TableNumberEntered += new BaseEventHandler<TableNumberEnteredArgs>(MasaSecimController_MasanoGirildi);
            getView().TableGroupEntered += new BaseEventHandler<string>(MasaSecimController_MasaGroupSecildi);
            getView().DoExit += new EventHandler(TableSelectionController_DoExit);
            getView().DoShowContent += new BaseEventHandler<TableNumberEnteredArgs>(TableSelectionController_DoShowContent);
            getView().NavigateToDirectTransaction += new EventHandler(TableSelectionController_NavigateToDirectTransaction);
            getView().DoPrintBill += new BaseEventHandler<TableNumberEnteredArgs>(TableSelectionController_DoPrintBill);
            getView().DoPrintFormalBill += new BaseEventHandler<TableNumberEnteredArgs>(TableSelectionController_DoPrintFormalBill);
        }

        /// <summary>
        /// Queues a formal bill only when the table's bill has rows. This print does not check or
        /// set table locks.
        /// </summary>
        void TableSelectionController_DoPrintFormalBill(TableNumberEnteredArgs ev)
        {
            BillModel bill = new BillModel();
            bill.setTableNumber(ev.tableNo);
            if (bill.getData(false).Tables[0].Rows.Count > 0)
            {
                lordetra.Printing.PrintQueue.addFormalPrint(bill);
                getView().showNotification(ev.tableNo + " masasına ait resmi adisyon yazdırıldı.");
            }
            else
            {
                getView().showNotification("Masa boş !");
            }
        }

        /// <summary>
        /// A table that is already locked is treated as having had its bill printed, and is
        /// refused. Otherwise a non-empty bill gets its automatic discount applied, is queued for
        /// printing, and the table is then locked with setLock(..., true) and TableChecker is
        /// refreshed.
        /// </summary>
        void TableSelectionController_DoPrintBill(TableNumberEnteredArgs ev)
        {
            Locked locked;

            if (LockManager.getInstance().isLocked(ev.tableNo, out locked))
            {
                getView().showNotification("Hesap pusulası daha önce yazdırılmıştır!");
                return;
            }

            BillModel bill = new BillModel();
            bill.setTableNumber(ev.tableNo);
            if (bill.getData(false).Tables[0].Rows.Count > 0)
            {
                bill.applyAutoDiscount();
                lordetra.Printing.PrintQueue.addBill(bill);
                getView().showNotification(ev.tableNo + " masasına ait pusula yazdırıldı.");

                // The lock state is read again after printing, and the lock is set only if the
                // table is still unlocked.
                if (!LockManager.getInstance().isLocked(ev.tableNo, out locked))
                {
                    if (!locked.locked) LockManager.getInstance().setLock(ev.tableNo, true);
                    TableChecker.refresh();    
                }
            }
            else
            {
                getView().showNotification("Masa boş !");
            }
        }

        void TableSelectionController_NavigateToDirectTransaction(object sender, EventArgs e)
        {
            if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.KasaIslemiGiderKaydi))
            {
                PermissionModel.showNotAuthorizedFor(Permissions.KasaIslemiGiderKaydi);
                return;
            }
            DirectTransactionController.getInstance().View(true);
        }

        /// <summary>
        /// Quick bill mode "1" always uses the quick bill view. Outside that mode, users without
        /// the OdemeAlma permission also get the quick view, and only users with it get the full
        /// payment screen. For example, mode "0" with the permission gives the full screen.
        /// </summary>
        void TableSelectionController_DoShowContent(TableNumberEnteredArgs ev)
        {
            BillModel billModel = new BillModel();
            billModel.setTableNumber(ev.tableNo);
            PaymentController controller;
            if (FeatureManager.getInstance().getQuickBillMode() == "1")
                 controller = new PaymentController(billModel,getView().getQuickBillView());
            else
            {
                if (!LoginModel.getPermissonModel().hasPermissonFor(Permissions.OdemeAlma))
                {
                    controller = new PaymentController(billModel, getView().getQuickBillView());
                }
                else
                {
                    controller = new PaymentController(billModel);
                }
            }
            controller.setTableNumber(ev.tableNo);
            controller.View(true);
        }

        void TableSelectionController_DoExit(object sender, EventArgs e)
        {
            if (DoExit != null) DoExit(sender, e);
        }

        void MasaSecimController_MasaGroupSecildi(string tableGroup)
        {
            // An empty group name falls back to the model's default table group.
            if (String.IsNullOrEmpty(tableGroup)) tableGroup = m_model.getDefaultTableGroups();
            getView().setTableList(tableGroup, m_model.getTableList(tableGroup));
        }

        void MasaSecimController_MasanoGirildi(TableNumberEnteredArgs ev)
        {
            // Raised without a null check, so a subscriber must be attached before a table number
            // can be entered.
            TableSelected(ev);
        }

        public override void View(bool visible)
        {
            // Table groups are loaded only when showing, and are passed with an empty group name;
            // hiding just calls the base View.
            if (visible) getView().seTableGroups("", m_model.getTableGroups().Tables[0]);
            base.View(visible);  
        }

        internal void setExitText(string p)
        {
            getView().setExitText(p);
        }
    }
}

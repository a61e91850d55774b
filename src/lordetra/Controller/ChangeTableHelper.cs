/*
 * Moves a table's orders, or a reservation, to another table. Execute looks up the reservation in
 * args.reservationId. If that reservation already names a table and group, it goes straight to
 * ChangeTableOrMoveReservationProcess with that table as the target; otherwise it shows a
 * table-selection screen whose TableSelected event takes the same path. That method checks locks
 * and whether the table is closed, then sets m_targetTable and calls changeTable, which runs
 * TableChanger inside a transaction and sets m_changed only after commit. Only when m_changed is
 * true does the reservation follow-up run: delete the reservation, reopen the order screen (and a
 * fresh bill screen) on the new table, and link the reservation to the new bill header.
 */
using System;
using lordetra.Data;
using lordetra.Model;
using lordetra.View;

namespace lordetra.Controller
{
    public class ChangeTableHelper
    {
        readonly private BillController billController;
        readonly private OrderController orderController;
        private string m_sourceTable;
        private string m_targetTable;
        private bool m_changed;
        /// <summary>
        /// Placeholder arguments; both constructors replace them with the caller's event arguments,
        /// whose tableNo becomes m_sourceTable.
        /// </summary>
        TableNumberEnteredArgs args = new TableNumberEnteredArgs("", "", "", 0);
        /// <summary>
        /// Created lazily by getTableSelectionController and reused, so its event handlers are
        /// attached only once.
        /// </summary>
        TableSelectionController m_tableSelectionController = null;

        /// <summary>
        /// Use this constructor when a bill screen is open; the other constructor leaves
        /// billController null, which sends ChangeTableOrMoveReservationProcess to the order-only
        /// branch.
        /// </summary>
        public ChangeTableHelper(BillController billController, TableNumberEnteredArgs ev, OrderController orderController)
        {
            this.billController = billController;
            args = ev;
            this.orderController = orderController;
            m_sourceTable = ev.tableNo;
        }

        public ChangeTableHelper(OrderController orderControlller, TableNumberEnteredArgs ev)
        {
            this.orderController = orderControlller;
            args = ev;
            this.m_sourceTable = ev.tableNo;
        }

        /// <summary>
        /// m_changed is cleared first, so every early return and every rolled-back failure reads as
        /// "not changed" to the caller. Empty source or target tables return without a message. A
        /// target locked by another user stops the move and shows that user's name.
        /// </summary>
        private void changeTable(TableNumberEnteredArgs ev, int reservationId)
        {
            m_changed = false;
            if (String.IsNullOrEmpty(this.m_targetTable)) return;
            if (String.IsNullOrEmpty(this.m_sourceTable)) return;
            if (this.m_sourceTable.Equals(this.m_targetTable))
            {
                MsgBox.Show(i18n.i18n.t("Kaynak ve hedef masa aynı olamaz."));
                return;
            }

            Locked locked;
            LockManager.getInstance().isLocked(m_targetTable, out locked);
            if (locked.locked)
            {
                MsgBox.Show(i18n.i18n.t("Hedef masa {0} kullanıcısı tarafından kilitli.",locked.userName));
                return;
            }

            // The move runs between BeginTransaction and either CommitTransaction or
            // RollbackTransaction. Both tables are unlocked only after a successful commit.
            TableChanger TableChanger = new TableChanger(m_sourceTable, m_targetTable);
            lordetra.Data.DataService.get().BeginTransaction();
            try
            {
                // The changer reports failure by returning a message instead of throwing; the
                // message is checked before the transaction is committed, so that path rolls back.
                string e = TableChanger.execute();
                if (e != null) throw new SefException(e);
                lordetra.Data.DataService.get().CommitTransaction();
                // reservationId picks the message: a value above 0 reports a moved reservation,
                // and 0 or less reports moved orders.
                if (reservationId > 0)
                    MsgBox.Show(String.Format(i18n.i18n.t("{0} rezervasyonu {1} masasına aktarıldı."), m_sourceTable, m_targetTable));
                else
                    MsgBox.Show(String.Format(i18n.i18n.t("{0} masasına ait siparişler {1} masasına aktarıldı."), m_sourceTable, m_targetTable));

                lordetra.Model.LockManager.getInstance().setUnLock(m_sourceTable);
                lordetra.Model.LockManager.getInstance().setUnLock(m_targetTable);
                m_changed = true;
            }
            catch (SefException e)
            {
                lordetra.Data.DataService.get().RollbackTransaction();
                MsgBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Builds the picker on first use, subscribes to its TableSelected and DoExit events, and
        /// sets its exit button text. Later calls return the same instance.
        /// </summary>
        private TableSelectionController getTableSelectionController()
        {
            if (m_tableSelectionController == null)
            {
                m_tableSelectionController = new TableSelectionController();
                m_tableSelectionController.TableSelected += new lordetra.View.BaseEventHandler<TableNumberEnteredArgs>(m_tableSelectionController_TableSelected);
                m_tableSelectionController.DoExit += new EventHandler(m_tableSelectionController_DoExit);
                m_tableSelectionController.setExitText("VAZGEÇ");
            }
            return m_tableSelectionController;
        }

        /// <summary>
        /// Cancelling the picker only hides it; no target is set and nothing is moved.
        /// </summary>
        void m_tableSelectionController_DoExit(object sender, EventArgs e)
        {
            getTableSelectionController().View(false);
        }


        void m_tableSelectionController_TableSelected(TableNumberEnteredArgs ev)
        {
            ChangeTableOrMoveReservationProcess(ev);
        }
        
        /// <summary>
        /// A reservation skips the picker only if all of these hold: it exists, its group Id is
        /// above 0, and its table is neither empty nor "Seçilmedi". For example, group Id 3 with
        /// table "A5" moves straight to A5, while group Id 0 opens the picker.
        /// </summary>
        internal void Execute()
        {
            dortarel.Model.Reservation.Reservation res = DataService.get().getReservationById(args.reservationId);
            if (res != null
                &&  res.ReservationTableGroup.Id > 0
                && (!(res.ReservationTable == "Seçilmedi" || String.IsNullOrEmpty(res.ReservationTable))))
            {
                // Builds arguments carrying the reservation's table and its group name, and passes
                // them in as the target.
                TableNumberEnteredArgs retVal = new TableNumberEnteredArgs(res.ReservationTable, "", res.ReservationTableGroup.GroupName, 0);
                ChangeTableOrMoveReservationProcess(retVal);
                return;
            }

            getTableSelectionController().View(true);
        }


        /// <summary>
        /// The lock check applies to the target in ev, and the closed check applies to the source
        /// table in args. Either check stops the process before the picker is hidden.
        /// </summary>
        private void ChangeTableOrMoveReservationProcess(TableNumberEnteredArgs ev)
        {
            Locked locked;
            if (LockManager.getInstance().isLocked(ev.tableNo, out locked))
            {
                MsgBox.Show(String.Format(i18n.i18n.t("{0} Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi."),ev.tableNo));
                return;
            }

            if (DataService.get().isTableClosed(args.tableNo)) {
                MsgBox.Show("Masa kapatılmış");
                return;   
            }

            // Hides the picker on the direct reservation path as well; getTableSelectionController
            // creates it there first if needed.
            getTableSelectionController().View(false);
            m_targetTable = ev.tableNo;
            changeTable(ev, args.reservationId);
            if (!m_changed) return;

            // Only reservations (reservationId above 0) get this follow-up; a plain order move
            // ends after changeTable.
            if (args != null && args.reservationId > 0)
            {
                // Stores the source table number in the target arguments' customerName before they
                // are handed to the order and bill controllers.
                ev.customerName = args.tableNo;
                // Both screens are hidden before the reservation is deleted. The order controller
                // is then pointed at the target table, and a new BillModel and BillController are
                // built for it, because the old bill controller was bound to the source table.
                if (billController != null)
                {
                    billController.View(false);
                    orderController.View(false);
                    DataService.get().deleteReservation(args.reservationId, true);
                    orderController.setTableNo(ev);
                    orderController.View(true);
                    BillModel billModel = new BillModel();
                    billModel.setTableNumber(ev.tableNo);
                    BillController newBillController = new BillController(billModel);
                    newBillController.setTableNumber(ev,orderController);
                    newBillController.View(true);
                }
                else
                {
                    orderController.View(false);
                    DataService.get().deleteReservation(args.reservationId, true);
                    orderController.setTableNo(ev);
                    orderController.View(true);
                }

                // Looks up the bill header id for the target table and its group, and saves it on
                // the reservation so the two stay linked.
                int headerid = DataService.get().getBillHeaderId(ev.tableNo, ev.seciliMasaGroup, false, 0);
                DataService.get().updateReservationHeaderId(args.reservationId, headerid);
            }
        }
    }
}

/*
 * Moves a sub-bill from its source bill's table to another table. Execute shows a table picker
 * only when the sub-bill has rows; picking a table hides the picker and calls changeTable.
 * changeTable checks the inputs and both tables' locks, then locks the target, runs
 * SubBillTableChanger inside a transaction, raises OnComplete before committing, and releases the
 * target lock. A failure rolls back, releases the target lock, and throws SefException.
 */
using System;
using lordetra.Data;
using lordetra.Model;
using lordetra.View;

namespace lordetra.Controller
{
    public class SubBillTableChangeHelper
    {
        SubBillModel subBill;
        BillModel sourceBill;
        private string m_targetTable;
        TableSelectionController m_tableSelectionController = null;

        public SubBillTableChangeHelper(SubBillModel subbill, BillModel sourceBill)
        {
            this.sourceBill = sourceBill;
            this.subBill = subbill;
        }
        private void changeTable()
        {
            if (String.IsNullOrEmpty(this.m_targetTable)) return;
            // The source table comes from the source bill, not from a stored field; if it is
            // empty, nothing happens.
            if (String.IsNullOrEmpty(this.sourceBill.getTableNumber())) return;
            if (this.sourceBill.getTableNumber().Equals(this.m_targetTable))
            {
                MsgBox.Show(i18n.i18n.t("Kaynak ve hedef masa aynı olamaz."));
                return;
            }

            Locked locked;

            if (LockManager.getInstance().isLocked(sourceBill.getTableNumber(), out locked))
            {
                MsgBox.Show(i18n.i18n.t("Kaynak Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi."));
                return;
            }

            LockManager.getInstance().isLocked(m_targetTable, out locked);
            if (locked.locked)
            {
                MsgBox.Show(i18n.i18n.t("Hedef Masa '" + locked.userName + "' kullanıcısı tarafından kilitlendi."));
                return;
            }

            // The target is queried again. When it is not locked and the lock record has an empty
            // user name, the target is locked with setLock(..., false) before the move starts.
            bool flag = LockManager.getInstance().isLocked(m_targetTable, out locked);
            if (!flag && locked.userName == "")
                LockManager.getInstance().setLock(m_targetTable, false);

            // Read before the changer runs; the success message uses this amount.
            decimal alttoplam = subBill.getTotal();

            SubBillTableChanger SubBillTableChanger = new SubBillTableChanger();
            lordetra.Data.DataService.get().BeginTransaction();
            try
            {
                SubBillTableChanger.setSubBill(subBill);
                SubBillTableChanger.setTargetTableNumber(m_targetTable);
                SubBillTableChanger.setSourceBill(sourceBill);
                SubBillTableChanger.Execute();
                // OnComplete needs a subscriber, since it is invoked without a null check. Its
                // handlers run inside the transaction, so an exception they throw rolls the move
                // back.
                OnComplete.Invoke(null, null);
                DataService.get().CommitTransaction();
                MsgBox.Show(String.Format(i18n.i18n.t("{0} masasından {1}  tutarında bir alt pusula, {2} nolu masaya aktarıldı."), sourceBill.getTableNumber(), DataService.Format(alttoplam), m_targetTable));
                // Only the target lock is released, on success and on failure; the error is
                // rethrown with the original message attached.
                lordetra.Model.LockManager.getInstance().setUnLock(m_targetTable);
            }
            catch (Exception e)
            {
                lordetra.Data.DataService.get().RollbackTransaction();
                lordetra.Model.LockManager.getInstance().setUnLock(m_targetTable);
                throw new SefException("Masa taşıma işlemi tamamlanamadı:" + e.Message);
            }
        }

        /// <summary>
        /// Creates the picker once, wires its selection and exit events, and sets its exit text;
        /// later calls reuse it.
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

        void m_tableSelectionController_DoExit(object sender, EventArgs e)
        {
            getTableSelectionController().View(false);
        }


        /// <summary>
        /// The picker is hidden before the move, so an exception from changeTable surfaces after
        /// the picker has closed.
        /// </summary>
        void m_tableSelectionController_TableSelected(TableNumberEnteredArgs ev)
        {
            getTableSelectionController().View(false);
            m_targetTable = ev.tableNo;
            changeTable();
        }

        /// <summary>
        /// Raised during a successful move, before commit; see changeTable.
        /// </summary>
        public event EventHandler OnComplete;
        /// <summary>
        /// A null sub-bill, or one whose first table has no rows, opens nothing.
        /// </summary>
        internal void Execute()
        {
            if (this.subBill != null)
                if (subBill.getData(false).Tables[0].Rows.Count > 0)
                    getTableSelectionController().View(true);
        }
    }
}

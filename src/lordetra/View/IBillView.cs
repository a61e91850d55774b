/*
 * Declares the bill view. Its events report actions on the bill and its sub-bills, such as
 * cancelling, making items free, moving rows, changing tables, printing, sending to the POS,
 * paying and unlocking. Several events carry the chosen row in DataRowSelectedEventArgs,
 * DoCancelOrder adds a cancel-all flag, and the pay events carry a PaymentType. The setters push
 * bill data, totals, the sub-bill list, a sub-bill model and the table lock state into the view.
 */
using System.Data;
using lordetra.Model;

namespace lordetra.View
{
    public interface IBillView : IBaseView
    {
        event DoCancelOrderEventHandler DoCancelOrder;

        event System.EventHandler DoChangeTable;

        event System.EventHandler<DataRowSelectedEventArgs> DoMakeItFree;
        event System.EventHandler<DataRowSelectedEventArgs> DoMakeItFree_SingleItem;
        event System.EventHandler<DataRowSelectedEventArgs> DoMakeItZayi_SingleItem;

        event System.EventHandler<DataRowSelectedEventArgs> DoMoveToBill;
        event System.EventHandler<DataRowSelectedEventArgs> DoMoveToSubBill;

        event System.EventHandler DoMakeAllFree;

        event System.EventHandler DoNewSubBill;
        event System.EventHandler DoPrint;
        event DoShowAltPusulaEventHandler DoShowSubBill;

        event System.EventHandler DoShowSubBillList;
        event System.EventHandler DoSubBillPrint;
        event System.EventHandler DoPrintFormalBill;

        event System.EventHandler DoChangeSubBillTable;
        event System.EventHandler DoSendToPos;

        event System.EventHandler DoSendSubBillToPos;

        event PayBillEventHandler DoPayBill;

        event PayBillEventHandler DoPaySubBill;

        event System.EventHandler DoUnLockTable;

        /// <summary>
        /// Carries the ids of the orders as an int array.
        /// </summary>
        event StartOrderEventHandler DoStartOrder;

        event System.EventHandler DoEAdisyonPrint;

        void setBillData(DataSet dataSet);

        void setBillTotal(decimal p);

        void setSubBillList(DataSet altPusulaListesi);
        void setSubBillTotal(decimal toplam);

        void showSubBill(SubBillModel altPusulaModel);

        void setTableIsLocked(bool p);

        void setReservationView();
    }
}

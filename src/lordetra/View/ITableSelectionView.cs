/*
 * Declares the table selection view and BaseEventHandler, a generic one-argument callback. Most
 * events carry TableNumberEnteredArgs. The table group event carries a string, and exit and direct
 * transaction use EventHandler. getQuickBillView returns an IPaymentView.
 */
using System;
using System.Data;

namespace lordetra.View
{
    public delegate void BaseEventHandler<TEventArgs>(TEventArgs e);
    public interface ITableSelectionView : IBaseView
    {
        event BaseEventHandler<TableNumberEnteredArgs> DoPrintBill;
        event BaseEventHandler<TableNumberEnteredArgs> DoPrintFormalBill;

        event BaseEventHandler<TableNumberEnteredArgs> TableNumberEntered;

        event BaseEventHandler<string> TableGroupEntered;

        event System.EventHandler DoExit;

        event BaseEventHandler<TableNumberEnteredArgs> DoShowContent;
        event System.EventHandler NavigateToDirectTransaction;


        void setTableList(string tableGroup, DataTable dataSet);
        void seTableGroups(String tableGroup, DataTable table);
        void setExitText(string p);
        IPaymentView getQuickBillView();
        void showNotification(string p);
    }
}

/*
 * Declares the phone order list view and the argument types its events use. Its events cover
 * opening the collection screens, starting a new order from a phone number, refreshing, saving
 * deliverer data, assigning a deliverer, changing the working date, and editing or deleting an
 * order by header id. Its setters load the order list, deliverer data and working date.
 */
using System;
using System.Data;

namespace lordetra.View
{
    public interface IPhoneOrderView : IBaseView
    {
        event System.EventHandler NavigateToCollect;

        event System.EventHandler NavigateToCollect_Authomatic;

        event NavigateToNewPhoneOrderEventHandler NavigateToNewPhoneOrder;

        event DoRefreshHandler DoRefresh;

        event System.EventHandler DoSaveDeliverersData;

        event System.EventHandler<AssignDelivererEventArgs> DoAssignDeliverer;

        event System.EventHandler<ChangeWorkingDateEventArgs> DoChangeWorkingDate;

        event NavigateToEditPhoneOrderEventHandler NavigateToEditPhoneOrder;
        /// <summary>
        /// Reuses the edit delegate, so deleting also carries only the header id.
        /// </summary>
        event NavigateToEditPhoneOrderEventHandler DoDeletePhoneOrder;

        void setOrderList(DataSet dataSet);

        void setDeliverersData(DataSet dataSet);

        void setWorkingDate(DateTime dateTime);
    }
    public delegate void DoRefreshHandler();
    public delegate void NavigateToNewPhoneOrderEventHandler(string phoneNumber);
    public delegate void NavigateToEditPhoneOrderEventHandler(int headerId);

    /// <summary>
    /// The order that gets the deliverer.
    /// </summary>
    public class AssignDelivererEventArgs : EventArgs
    {
        public int HeaderiId;
        public string Deliverer;
        public bool RefreshList;
    }

    /// <summary>
    /// The new working date of the order list.
    /// </summary>
    public class ChangeWorkingDateEventArgs : EventArgs
    {
        public DateTime date_;
    }
}

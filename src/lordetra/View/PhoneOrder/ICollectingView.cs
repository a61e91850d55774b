/*
 * Declares the collection view. Its events cover selecting a deliverer, collecting, marking an
 * order paid, showing an order and showing a customer card by name. Its setters cover the
 * deliverer list, orders, balances, totals, the date and setAuthomatic. DoCollect uses
 * DoCollectEventHandler, which returns a string.
 */
using System.Data;

namespace lordetra.View.PhoneOrder
{
    public interface ICollectingView : IBaseView
    {
        event System.EventHandler<Model.PhoneOrder.DelivererQueryArgs> DoDelivererSelected;
        event DoCollectEventHandler DoCollect;
        event System.EventHandler<DoSetPaidEventArgs> DoSetPaid;
        event System.EventHandler<DataRowSelectedEventArgs> DoShowOrder;
        event ShowCustomerCardEventHandler DoShowDebitCard;
        void setDelivererList(DataSet dataset);
        void setOrderList(DataTable dataset);

        void setDelivererBalance(decimal d);
        void setOrdersTotal(lordetra.Model.PhoneOrder.CollectingModel.CollectTotals d);
        void setCollectedTotal(decimal d);
        void setOldBalance(decimal p);
        void checkDate(System.DateTime date);
        void setDate(System.DateTime date);
        void setAuthomatic(bool authomatic);
    }
    public delegate void ShowCustomerCardEventHandler(string customer);
}

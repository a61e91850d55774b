/*
 * Declares a direct transaction view with a save event, getters for description, amount, customer
 * and id, and a setter for recent transactions.
 */
using System.Data;

namespace lordetra.View
{
    public interface IDirectTransactionView : IBaseView
    {
        event System.EventHandler DoSave;

        string getDescription();
        decimal getAmount();

        void setLastTransactions(DataSet dataSet);

        string getCustomerName();

        int getId();
    }
}

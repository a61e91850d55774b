/*
 * Declares the customer list view. Its events cover closing, creating a debit card from a default
 * name and acting on a customer row. Its setters cover selection mode, the amount due, the current
 * table and pre-typed text.
 */
using lordetra.View.Debit;

namespace lordetra.View
{
    public interface ICustomersView : IBaseView
    {
        event System.EventHandler DoClose;
        event CreateNewDebitCardEventHandler DoNewDebitCard;
        event DataRowEventHandler DoSec;
        event DataRowEventHandler NavigateToDebitCard;
        event DataRowEventHandler DoDeleteDataRow;

        void setSelectionModeEnabled(bool p);

        void setToBePaid(decimal tbp);

        void setCurrentTable(string currentTable);
        void setPreTypedText(string customerName);
    }
}

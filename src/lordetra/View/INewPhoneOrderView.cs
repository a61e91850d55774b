/*
 * Declares the phone order entry view. Its events cover creating an invoice or an order, searching
 * by phone number, opening product selection, applying a discount and printing to the POS. Getters
 * and setters move customer, address, order, payment, direction and note fields in and out of the
 * form. setConsoleMessage flags a message as a warning or not, and setReadOnly with isReadOnly
 * controls editing.
 */
using lordetra.Model.PhoneOrder;

namespace lordetra.View
{
    public interface INewPhoneOrderView : IBaseView
    {
        event System.EventHandler DoCreateInvoice;

        event System.EventHandler DoCreateOrder;

        event System.EventHandler DoSearchByPhoneNumber;

        event System.EventHandler NavigateToProductSelection;

        event DoDiscountEventHandler DoDiscount;

        event System.EventHandler DoPrintToPos;

        string getAddress2();

        string getAddress1();

        string getCustomerName();

        string getOrderNo();
        string getOrderOwnerName();
        string getPaymentNote();
        string getPaymentDetail();
        string getPhoneNumber();

        void setAddress(string s);

        void setConsoleMessage(string p, bool warning);
        void setCustomerName(string s);
        void setOrderNo(string s);
        void setOrderOwnerName(string s);

        void setPaymentNote(string s);

        void setPhoneNumber(string s);

        void setTotal(TotalInfo d);

        string getDirections();

        void setDirections(string p);
        bool isPrintEnabled();
        void setCustomerNote(string p);
        string getCustomerNote();
        void setReadOnly(bool p);
        bool isReadOnly();
    }
}

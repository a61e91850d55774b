/*
 * Declares read access to order data and its total. IBillModel extends this with closing a bill
 * against a Payment, pre-discount details, the table number, the header id and setting the state
 * of orders by id.
 */
using System.Data;
using lordetra.Data;

namespace lordetra.Model
{
    public interface HasOrderData
    {
        DataSet getData(bool okcIslem = false);
        decimal getTotal();
    }

    public interface IBillModel : HasOrderData
    {
        int closeBill(Payment p, bool closeAll = false);
        bool isClosed();
        string getPreDiscount();
        decimal getCalculatedPreDiscountAmount();
        string getTableNumber();
        int getHeaderId();
        bool setOrderState(int[] id, int orderState);
    }
}

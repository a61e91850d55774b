/*
 * Declares callback types for a selected DataRow, a header id, cancelling one row or all of them,
 * a PaymentType and an array of ids.
 */
using lordetra.Model;

namespace lordetra.View
{
    public delegate void DataRowEventHandler(System.Data.DataRow selectedCariRow);
    public delegate void DoShowAltPusulaEventHandler(int headerId);
    public delegate void DoCancelOrderEventHandler(System.Data.DataRow selectedRow, bool cancelAll);
    public delegate void PayBillEventHandler(PaymentType pt);

    public delegate void StartOrderEventHandler(int[] ids);

}

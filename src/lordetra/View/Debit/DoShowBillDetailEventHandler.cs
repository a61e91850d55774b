/*
 * Declares a callback that receives the DataRow of one bill.
 */
using System.Data;

namespace lordetra.View.Debit
{
    public delegate void DoShowBillDetailEventHandler(DataRow row);
}

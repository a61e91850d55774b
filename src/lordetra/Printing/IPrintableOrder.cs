/*
 * Declares what a printable order supplies: its order rows as a DataTable and its table number.
 */
using System.Data;
using lordetra.Data;

namespace lordetra.Printing
{
    public interface IPrintableOrder
    {
        DataTable getOrderData();
        string getTableNumber();
    }
}

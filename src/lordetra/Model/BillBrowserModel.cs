/*
 * Thin model for a bill list: fetches bill headers between two times and removes a bill by the Id
 * column of a selected row, both through DataService.
 */
using System.Data;
using lordetra.Data;

namespace lordetra.Model
{
    public class BillBrowserModel:BaseModel
    {
        public DataSet getBills(System.DateTime dateTime, System.DateTime endTime)
        {
            return DataService.get().getBillHeaders(dateTime, endTime);
        }

        public System.Data.DataSet getPayment(int headerId)
        {
            return null;
        }

        public void remove(System.Data.DataRow row)
        {
            int headerId = DataService.getInt(row["Id"],0);
            DataService.get().removeBill(headerId);
        }
    }
}

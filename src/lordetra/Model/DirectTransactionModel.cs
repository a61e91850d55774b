/*
 * Records a direct transaction under the logged-in user name with the current time, and lists
 * today's transactions.
 */
using System;
using System.Data;
using lordetra.Data;

namespace lordetra.Model
{
    public class DirectTransactionModel:BaseModel
    {
        public void Transaction(string description, decimal total, string customer, int id)
        {
            string name = LoginModel.getUserName();
            if (string.IsNullOrEmpty(name))
                throw new SefException("Kullanıcı adı boş olamaz.");
            DataService.get().DirectTransaction(name, DateTime.Now, description, total, customer, id);
        }

        public DataSet getLastTransactions()
        {
            // The range runs from today's midnight to tomorrow's. The sort is set only on
            // DefaultView, so the table's own row order is unchanged.
            var data = DataService.get().getDirectTransactions(DateTime.Now.Date, DateTime.Now.Date.AddDays(1));
            data.Tables[0].DefaultView.Sort = "Date DESC";
            return data;
        }
    }
}

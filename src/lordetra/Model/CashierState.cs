/*
 * Holds one cashier record (an id, a timestamp, a user name, a cashier type and three decimal
 * amounts for cash, credit card and ticket) as plain properties over private fields, with no
 * validation or derived values.
 */
namespace lordetra.Model
{
    public class CashierState
    {
        /// <summary>
        /// Until set, the id and the three amounts are zero, the date is the default DateTime and
        /// the strings are null.
        /// </summary>
        int id;
        System.DateTime date;
        string userName;
        /// <summary>
        /// The setters store any value unchanged, so negative amounts are accepted.
        /// </summary>
        decimal cash;
        decimal creditCard;
        decimal ticket;
        string cashierType;

        public string CashierType
        {
            get { return cashierType; }
            set { cashierType = value; }
        }
        public decimal Ticket
        {
            get { return ticket; }
            set { ticket = value; }
        }
        public decimal CreditCard
        {
            get { return creditCard; }
            set { creditCard = value; }
        }
        public decimal Cash
        {
            get { return cash; }
            set { cash = value; }
        }
        public System.DateTime Date
        {
            get { return date; }
            set { date = value; }
        }
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Nothing here assigns the id, so callers must set it.
        /// </summary>
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
    }
}

/*
 * Holds one customer's debit payment, split into cash, credit, ticket and discount amounts, with a
 * description and a header id. The internal constructor fills every field and stamps the date from
 * the local clock. All properties are plain read-write wrappers with no validation.
 */
using System;
using lordetra.Data;

namespace lordetra.Model.Debit
{
    public class DebitPayment
    {
        /// <summary>
        /// The amounts are stored as given; nothing here checks for negative values or that they
        /// add up to any total.
        /// </summary>
        private decimal discount;
        private decimal cash;
        private decimal credit;
        private decimal ticket;
        private Customer customer;
        private DateTime date;
        private String description;
        private int headerId;

        public decimal Cash
        {
            get
            {
                return cash;
            }
            set
            {
                this.cash = value;
            }
        }
        public decimal Credit
        {
            get
            {
                return credit;
            }
            set
            {
                this.credit = value;
            }
        }

        public decimal Ticket
        {
            get
            {
                return ticket;
            }
            set
            {
                this.ticket = value;
            }
        }
        /// <summary>
        /// Customer1 and Customer both read and write the same customer field, so setting either
        /// one changes what the other returns.
        /// </summary>
        public Customer Customer1
        {
            get
            {
                return customer;
            }
            set
            {
                this.customer = value;
            }
        }

        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                this.date = value;
            }
        }

        public Customer Customer
        {
            get
            {
                return customer;
            }
            set
            {
                this.customer = value;
            }
        }
        public decimal Discount
        {
            get
            {
                return discount;
            }
            set
            {
                this.discount = value;
            }
        }
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                this.description = value;
            }
        }
        /// <summary>
        /// The header id is only stored; this class does no lookup or check with it.
        /// </summary>
        public int HeaderId
        {
            get { return headerId; }
            set { headerId = value; }
        }
        /// <summary>
        /// Only code in the same assembly can create instances. The date is not a parameter, so it
        /// records when the object was built unless Date is set afterwards.
        /// </summary>
        internal DebitPayment(Customer c, decimal cash, decimal credit, decimal ticket,decimal discount, String description,int headerId)
        {
            this.headerId = headerId;
            this.customer = c;
            this.cash = cash;
            this.credit = credit;
            this.ticket = ticket;
            this.discount = discount;
            // DateTime.Now gives local time, not UTC.
            this.date = DateTime.Now;
            this.description = description;
        }
    }
}

/*
 * Customer holds one customer's record as plain get/set properties with no validation, plus
 * methods that look up account data through the DataService singleton. Every lookup method except
 * getBalanceOpenTablesByCustomer keys on this instance's CustomerName rather than Id, so
 * CustomerName must be set before calling them. getPhoneOrderPart fetches phone order headers for
 * a whole calendar month and then narrows them to this customer in memory.
 */
using System;
using System.Data;

namespace lordetra.Data
{
    public class Customer
    {
        private string address1;
        private string address2;
        private string customerName;
        private int id;
        private string taxNumber;
        private string taxOffice;
        private string phoneNumber;
        private string customerCode;
        private string fullName;
        private decimal discountRate;
        private string category;
        private bool passive;
        private decimal creditAllowance;
        private bool eFaturaUser;
        private string adi;
        private string soyadi;
        private string ePosta;
        private string ticariSicilNo;
        /// <summary>
        /// Neither IsSynced nor IsUpdated is changed by any code in this class; they stay false
        /// until a caller sets them.
        /// </summary>
        private bool isSynced;
        private bool isUpdated;
        public const string SOURCE_RESTAURANT = "Restoran";
        public const string SOURCE_PAKET = "Paket";
        public string PhoneNumber
        {
            get
            {
                return phoneNumber;
            }
            set
            {
                phoneNumber = value;
            }
        }

        /// <summary>
        /// Sets Id to 0, the same as the int default, and leaves every other field at its default:
        /// null strings, zero decimals and false flags.
        /// </summary>
        public Customer()
		{
            id = 0;
		}

        public string Address1
        {
            get
            {
                return address1;
            }
            set
            {
                address1 = value;
            }
        }

        public string Address2
        {
            get
            {
                return address2;
            }
            set
            {
                address2 = value;
            }
        }

        public string CustomerName
        {
            get
            {
                return customerName;
            }
            set
            {
                customerName = value;
            }
        }

        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
     
        public string TaxNumber
        {
            get
            {
                return taxNumber;
            }
            set
            {
                taxNumber = value;
            }
        }

        public string TaxOffice
        {
            get
            {
                return taxOffice;
            }
            set
            {
                taxOffice = value;
            }
        }

        public string CustomerCode
        {
            get
            {
                return customerCode;
            }

            set
            {
                customerCode = value;
            }
        }

        public string FullName
        {
            get
            {
                return fullName;
            }

            set
            {
                fullName = value;
            }
        }

        public decimal DiscountRate
        {
            get
            {
                return discountRate;
            }

            set
            {
                discountRate = value;
            }
        }

        public string Category
        {
            get
            {
                return category;
            }

            set
            {
                category = value;
            }
        }

        public bool Passive
        {
            get
            {
                return passive;
            }

            set
            {
                passive = value;
            }
        }

        public decimal CreditAllowance
        {
            get
            {
                return creditAllowance;
            }

            set
            {
                creditAllowance = value;
            }
        }

        /// <summary>
        /// Passes null for both of the other arguments, so whatever limits they set are left to
        /// getDebitList in DataService.
        /// </summary>
        public DataSet getDebitList()
        {
            return DataService.get().getDebitList(this.CustomerName, null, null);
        }
        /// <summary>
        /// For year 2023 and month 2, DaysInMonth gives 28, so the range runs from day 1 to day 28.
        /// Both bounds carry a midnight time of day. The DateTime constructors throw
        /// ArgumentOutOfRangeException for a month outside 1 to 12.
        /// </summary>
        private DataSet getPhoneOrderPart(int year, int month)
        {
            DateTime ilk_Gun = new DateTime(year, month, 1);
            DateTime son_Gun = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            DataSet siparisler= DataService.get().getPhoneOrderHeaders(false, ilk_Gun, son_Gun);
            // Returns null when the service returns null, so callers must check for null before
            // reading tables.
            if (siparisler == null) return null;
            // Setting RowFilter changes the default view of the fetched DataSet itself. The filter
            // text is built with DataService.qs around the name. Tables[0] throws if the set comes
            // back with no tables.
            siparisler.Tables[0].DefaultView.RowFilter = "CustomerName=" + DataService.qs(this.CustomerName);
            // ToTable copies only the rows that pass the filter into a new DataTable. That table
            // belongs to no DataSet, so it can be added to the new one below.
            DataTable dt = siparisler.Tables[0].DefaultView.ToTable();
            // The result is a new DataSet named "list" whose only table is the filtered copy.
            DataSet ds = new DataSet("list");
            ds.Tables.Add(dt);
            return ds;

        }
        public DataSet getDebitPayments()
        {
            return DataService.get().getDebitPayments(this.CustomerName, null, null);
        }


        public DataSet getDetailedDebitList(DateTime start, DateTime end)
        {
            // Expects a DataSet with at least one table. A null result or an empty table
            // collection throws on the next line.
            DataSet debitList = DataService.get().getDetailedDebitList(this.CustomerName, start, end);
            // Renames the first table to "DebitDetails", so consumers can look it up by that name.
            debitList.Tables[0].TableName = "DebitDetails";
 
            return debitList;
        }

        public decimal getBalance()
        {
            return DataService.get().getAccountBalance(this.CustomerName);
        }

        /// <summary>
        /// Forwards this customer's name along with the table to leave out; how that exclusion is
        /// applied is up to DataService.
        /// </summary>
        public decimal getBalanceOnOpenTables(string exceptThisTable)
        {
            return DataService.get().getBalanceOnOpenTables(this.CustomerName, exceptThisTable);
        }

        /// <summary>
        /// Uses only the customerName argument and never reads this instance's fields, so it
        /// returns the same figure whichever Customer it is called on.
        /// </summary>
        public decimal getBalanceOpenTablesByCustomer(string customerName)
        {
            return DataService.get().getOpenTablesBalanceByCustomer(customerName);
        }

        public bool EFaturaUser
        {
            get
            {
                return eFaturaUser;
            }

            set
            {
                eFaturaUser = value;
            }
        }

        public string Adi
        {
            get
            {
                return adi;
            }

            set
            {
                adi = value;
            }
        }

        public string Soyadi
        {
            get
            {
                return soyadi;
            }

            set
            {
                soyadi = value;
            }
        }

        public string EPosta
        {
            get
            {
                return ePosta;
            }

            set
            {
                ePosta = value;
            }
        }

        public string TicariSicilNo
        {
            get
            {
                return ticariSicilNo;
            }

            set
            {
                ticariSicilNo = value;
            }
        }

        public bool IsSynced
        {
            get
            {
                return isSynced;
            }

            set
            {
                isSynced = value;
            }
        }

        public bool IsUpdated
        {
            get
            {
                return isUpdated;
            }

            set
            {
                isUpdated = value;
            }
        }
    }
}

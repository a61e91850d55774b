/*
 * Caches customer rows in a DataSet that is loaded from DataService on first use. Additions,
 * lookups and deletions all work on its first table in memory, and nothing goes back to
 * DataService until saveData passes the cached DataSet to it. Lookups by name and optional tax
 * number share one Select filter builder, and DataRowMapper turns rows into Customer objects.
 * refreshData drops the cache, so the next read reloads.
 */
using System.Data;
using System.Linq;
using lordetra.Data;
using dortarel.server;

namespace lordetra.Model
{
    public class CustomerModel : BaseModel
    {
        /// <summary>
        /// Null until the first getData call, and null again after refreshData.
        /// </summary>
        DataSet data_ = null;

        public DataSet getData()
        {
            if (data_ == null)
            {
                data_ = DataService.get().getCustomers();
            }
            return data_;
        }

        public void saveData()
        {
            DataService.get().saveCustomers(data_);
        }

        public void add(Customer customer)
        {
            // The duplicate check uses the same lookup as Get, so a customer with an empty
            // TaxNumber clashes with any existing row of the same name.
            if (Get(customer.CustomerName, customer.TaxNumber) == null)
            {
                var newRow = getData().Tables[0].NewRow();
                DataRowMapper mapper = new DataRowMapper(newRow);
                mapper.copyValuesFrom(customer);
                getData().Tables[0].Rows.Add(newRow);
            }
            else throw new SefException(customer.CustomerName + " zaten var.");
        }

        public Customer Get(string customerName, string vkn = "")
        {
            var findRowByCustomerName = this.findRowByCustomerName(customerName, vkn);
            if (findRowByCustomerName != null)
            {
                Customer customer = new Customer();
                DataRowMapper mapper = new DataRowMapper(findRowByCustomerName);
                mapper.copyValuesTo(customer);
                return customer;
            }
            return null;
        }

        public Customer get(int index)
        {
            return new DataRowMapper(getData().Tables[0].Rows[index]).copyValuesTo(new Customer()) as Customer;
        }

        public int getCustomerCount() { return getData().Tables[0].Rows.Count; }

        public void delete(string p, string vkn)
        {
            DataRow findRowByCustomerName = this.findRowByCustomerName(p, vkn);
            if (findRowByCustomerName == null)
                throw new SefException(p + " isimli customer yok.");
            // Delete only marks a loaded row for removal, so saveData can pass the deletion on; a
            // row added since loading is removed at once.
            findRowByCustomerName.Delete();
        }

        /// <summary>
        /// Doubling single quotes stops a quote from ending the quoted literal in the Select filter
        /// early: A'B becomes A''B.
        /// </summary>
        private static string escapeFilterValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        private DataRow findRowByCustomerName(string p, string vkn = "")
        {
            DataRow[] rows = null;
            // An empty vkn filters on name alone, and when several rows match, only the first is
            // used.
            if (vkn != "")
                rows = getData().Tables[0].Select(string.Format("CustomerName = '{0}' and TaxNumber = '{1}'", escapeFilterValue(p), escapeFilterValue(vkn)));
            else
                rows = getData().Tables[0].Select(string.Format("CustomerName = '{0}'", escapeFilterValue(p)));
            if (rows.Length > 0)
                return rows[0];
            else
                return null;
        }

        internal void refreshData()
        {
            this.data_ = null;
        }

        public Customer getByCardNo(string p)
        {
            DataRow findRow = null;
            // This lookup matches on CustomerCode, not on name, and returns the first match.
            DataRow[] rows = getData().Tables[0].Select(string.Format("CustomerCode = '{0}'", escapeFilterValue(p)));
            if (rows.Length > 0)
                findRow = rows[0];
            else
                return null;
            
            Customer customer = new Customer();
            DataRowMapper mapper = new DataRowMapper(findRow);
            mapper.copyValuesTo(customer);
            return customer;
        }

        internal DataTable getSelectablePersonNames(string customerName)
        {
            return DataService.get().getCustomer_SelectablePersonNames(customerName);
        }
    }
}

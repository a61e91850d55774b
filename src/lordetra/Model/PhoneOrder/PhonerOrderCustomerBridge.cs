using lordetra.Data;

namespace lordetra.Model.PhoneOrder
{
    /// <summary>
    /// An unpaid phone order goes on the open account of its customer name, so that name must be
    /// a Customer row; this creates the row from the order's name, phone and address when it is
    /// missing.
    /// </summary>
    public class PhonerOrderCustomerBridge
    {
        /// <summary>
        /// An order without a customer name yet (a new one) is left alone.
        /// </summary>
        public static void ensureExist(PhoneOrderModel order)
        {
            if (string.IsNullOrEmpty(order.CustomerName))
                return;
            if (DataService.get().isCustomerWithCustomerName(order.CustomerName))
                return;

            DataService.get().executeSql(@"INSERT INTO Customer (CustomerName, FullName, PhoneNumber, Address1, Address2, IsSynced, IsUpdated)
                VALUES (@par1, @par2, @par3, @par4, @par5, @par6, @par7)",
                order.CustomerName, order.CustomerName, order.PhoneNumber ?? "", order.getAddress1(), order.getAddress2(), false, false);
            CacheManager.setDirty("Customer");
        }
    }
}

/*
 * Menu, menu product, payment and bill queries on the partial SqlData class, each a single SQL
 * statement whose @par1, @par2 placeholders are filled in order from the trailing arguments.
 */
using System.Data;
using System.Linq;
using lordetra.Data;

namespace dortarel.server
{
    public partial class SqlData
    {
        public DataSet getUserProducts(string userName)
        {
            return getDataSet("select * from UserProducts Where UserName=@par1", null, userName);
        }
        public DataSet getMenuTanim()
        {
            return getDataSet("select * from Menu", null);
        }
        public DataSet getMenu()
        {
            // Isnull treats a menu with no Active value as inactive, so only rows with Active = 1
            // are returned.
            return getDataSet("select * from Menu where Isnull(Active,0)=1", "Menu", null);
        }

        public DataSet getMenuProduct(int menuId)
        {
            return getDataSet("select * from MenuProduct where MenuId=@par1", null, menuId);
        }

        public DataSet getMenuProducts(int menuId)
        {
            // The inner join drops menu products whose name has no matching Product row, and the
            // result follows the product's Order column.
            return getDataSet(@"select mp.MenuId, mp.ProductName, mp.Price, p.Id from MenuProduct mp
                                Inner Join Product p  on p.ProductName = mp.ProductName where mp.MenuId = @par1 Order By p.[Order]", null, menuId);
        }

        public decimal getMenuProductPrice(int menuId, string productName)
        {
            return getDecimal(getSqlValue("Select ISNULL(Price,0) from MenuProduct where MenuId=@par1 and ProductName=@par2", new object[] { menuId, productName }));
        }

        public int addMenu(DataRow menu)
        {
            int val = getInt(getSqlValue("Select Id from Menu where MenuName=@par1", new object[] { menu["MenuName"].ToString() }));
            if (val == 0)
            {
                val = getInt(getSqlValue("Insert Into Menu (MenuName, Price, ChoiceCount, Active, IsSynced, IsUpdated) Values (@par1, @par2, @par3, @par4, 0, 0);SELECT @@IDENTITY",
                new object[] { menu["MenuName"], menu["Price"], menu["ChoiceCount"], menu["Active"], }));

            }
            else
                executeSql("Update Menu set MenuName=@par1, Price=@par2, ChoiceCount=@par3, Active=@par4 where Id=@par5",
                    new object[] { menu["MenuName"], menu["Price"], menu["ChoiceCount"], menu["Active"], val });

            return val;
        }

        public void saveMenuProduct(int menuId, DataSet data)
        {
            // Deleting first makes the save replace the whole product list of the menu instead of
            // merging with it.
            executeSql("delete from MenuProduct where MenuId=@par1", new object[] { menuId });
            saveDataSet("MenuProduct", data);
        }
        public void PhoneOrderHeaderPaymentDiscountUpdate(int headerId, decimal discount)
        {
            // Subtracts the amount from every Payment row of the header, not from a single
            // payment.
            executeSql("update Payment set Discount = Discount - @par1 where  HeaderId = @par2", discount, headerId);
        }

        public int getBillHeaderDailyBillNumber(int headerId)
        {

            var result = getSqlValue(@"select DailyBillNumber from BillHeader 
                where Id=@par1 ", headerId);
            // -1 is the fallback handed to getInt when no usable value comes back.
            return DataService.getInt(result, -1);
        }

        public DataSet GetPaymentPaket()
        {
            return getDataSet("select Top 1 * from PaymentPaket", null);
        }

        public void DelPaymentPaket(int headerid)
        {
            executeSql("delete from PaymentPaket where HeaderId=@par1", headerid);
        }
    }
}

/*
 * Reads data over one shared connection: bill-of-materials lines priced from an external
 * accounting database, menus, product choices and options, bills, payments, phone orders, material
 * stock and products. Almost every method writes its query with positional placeholders @par1,
 * @par2 and so on, and passes it with its arguments to getDataSet, getDataTable or getSqlValue.
 * getSqlValue builds its command through getSqlCommand, which opens the connection when needed,
 * attaches the current transaction held in trans and binds each argument in order. Phone order
 * reads join a header row with its bill lines in a PhoneOrderModel. Product lookups by id retry
 * once after resetting the product cache.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.PhoneOrder;

namespace dortarel.server
{
    public partial class SqlData
    {
        public DataSet getBomOptionsEqu(string pProductName, string pOptions, string db, string firma, string donem, DateTime tarih, int depo, int stokMaliyetHesabSekli)
        {
            // Mode 1 takes, per material, one cost row, choosing by source priority first (Oncelik
            // 1 to 5) and then by the newest date on or before tarih. Any other mode reads only
            // the stock card cost. A missing unit becomes 0 and a missing cost becomes 1.
            if (stokMaliyetHesabSekli == 1)
                return getDataSet(@"Declare @ProductName nvarchar(max), @Options nvarchar(max), @Depo Int; 
                    set @ProductName = @par2; set @Depo =" + depo.ToString() + @"; set @Options = @par3;
                    SELECT * FROM (
                    Select ROW_NUMBER() OVER(PARTITION BY MaterialKod ORDER BY Oncelik, TARIH DESC) SIRA, Oncelik, TARIH, MaterialKod, StokBirimId, Maliyet, Quantity, MaterialName, StokID From
                    (
                    Select 1 Oncelik, D.TARIH, D.STOKKODU MaterialKod, ISNULL(D.BIRIMEX, 0) StokBirimId, ISNULL(D.AFIYATI, 1) Maliyet, BO.Quantity, BO.MaterialName, BO.StokID
                    from BomOptions BO
                    Inner Join " + db + ".dbo." + firma + donem + @"TBLDEPOHARHAREKET D on D.STOKNO = BO.StokID where BO.ProductName = @ProductName and D.DEPO = @Depo
                    UNION ALL
                    Select 2 Oncelik, SB.TARIH, SH.STOKKODU MaterialKod, ISNULL(SH.BIRIMEX, 0) StokBirimId, ISNULL(SH.AFIYATI, 1) Maliyet, BO.Quantity, BO.MaterialName, BO.StokID
                    from BomOptions BO
                    left Join " + db + ".dbo." + firma + donem + @"TBLALFATHAREKET SH on SH.STOKNO = BO.StokID
                    left Join " + db + ".dbo." + firma + donem + @"TBLALFATBASLIK SB on SB.IND = SH.EVRAKNO
                    where BO.ProductName = @ProductName and SH.DEPO = @Depo AND ISNULL(SB.IADE, 0) = 0
                    UNION ALL
                    Select 3 Oncelik, SB.TARIH, SH.STOKKODU MaterialKod, ISNULL(SH.BIRIMEX, 0) StokBirimId, ISNULL(SH.AFIYATI, 1) Maliyet, BO.Quantity, BO.MaterialName, BO.StokID
                    from BomOptions BO
                    left Join " + db + ".dbo." + firma + donem + @"TBLSTKGIRHAREKET SH on SH.STOKNO = BO.StokID
                    left Join " + db + ".dbo." + firma + donem + @"TBLSTKGIRBASLIK SB on SB.IND = SH.EVRAKNO
                    where BO.ProductName = @ProductName and SH.DEPO = @Depo AND ISNULL(SB.IADE, 0) = 0
                    UNION ALL
                    Select 4 Oncelik, SB.TARIH, SH.STOKKODU MaterialKod, ISNULL(SH.BIRIMEX, 0) StokBirimId, ISNULL(SH.AFIYATI, 1) Maliyet, BO.Quantity, BO.MaterialName, BO.StokID
                    from BomOptions BO
                    left Join " + db + ".dbo." + firma + donem + @"TBLSAYIMGIRISHAREKET SH on SH.STOKNO = BO.StokID
                    left Join " + db + ".dbo." + firma + donem + @"TBLSAYIMGIRISBASLIK SB on SB.IND = SH.EVRAKNO
                    Where BO.ProductName = @ProductName and SH.DEPO = @Depo AND SB.BELGETIPI = 93
                    UNION ALL
                    select 5 Oncelik, '1900-01-01', S.STOKKODU MaterialKod, ISNULL(S.BIRIMEX, 0) StokBirimId, ISNULL(S.MALIYET, 1) Maliyet, BO.Quantity, BO.MaterialName, BO.StokID
                    from BomOptions BO
                    left Join " + db + ".dbo." + firma + @"TBLSTOKLAR S on S.IND = BO.StokID where BO.ProductName = @ProductName) T
                    Where T.TARIH <= @par1) A WHERE A.SIRA = 1", null, tarih, pProductName ?? "", pOptions ?? "");
            else
                return getDataSet(@"Declare @ProductName nvarchar(max), @Options nvarchar(max), @Depo Int; 
                    set @ProductName = @par1; set @Depo =" + depo.ToString() + @"; set @Options = @par2;
                    select 5 Oncelik, '1900-01-01' TARIH, S.STOKKODU MaterialKod, ISNULL(S.BIRIMEX, 0) StokBirimId, ISNULL(S.MALIYET, 1) Maliyet, BO.Quantity, BO.MaterialName, BO.StokID
                    from BomOptions BO
                    left Join " + db + ".dbo." + firma + "TBLSTOKLAR S on S.IND = BO.StokID where BO.ProductName = @ProductName", null, pProductName ?? "", pOptions ?? "");
        }

        /// <summary>
        /// Returns BOM option lines for one product and option name. It adds the stock code and
        /// card cost from the stock card, and the unit multiplier CARPAN from the unit table
        /// matched by unit name and stock id. With no unit match, CARPAN is 1. Here StokBirimId is
        /// the card's BIRIMEX value, while getBomCikis takes it from the matched unit row.
        /// </summary>
        public DataSet getBomOptionsCikis(string pProductName, string pOptions, string db, string firma)
        {
            // A null argument is bound as DBNull, and an equality test against NULL matches no
            // rows under default settings, so a null product or option name gives an empty result.
            return getDataSet(@"select S.STOKKODU MaterialKod,  ISNULL(S.BIRIMEX ,0) StokBirimId, ISNULL(S.MALIYET, 1) Maliyet, ISNULL(BR.CARPAN,1) CARPAN,
             BO.* from BomOptions BO
             left Join " + db + ".dbo." + firma + @"TBLSTOKLAR S on S.IND = BO.StokID
             left Join " + db + ".dbo." + firma + @"TBLBIRIMLEREX BR on BR.BIRIMADI = BO.Unit and S.IND=BR.STOKNO  where BO.ProductName=@par1 and BO.OptionsName=@par2", null, pProductName, pOptions);
        }

        /// <summary>
        /// Reads the plain BOM lines of a product found by name. StokBirimId is the id of the unit
        /// row whose name matches the line's Unit, or 0 with no match, and CARPAN is 1 in that
        /// case. Cost falls back to 1 when the stock card has none.
        /// </summary>
        public DataSet getBomCikis(string pProductName, string db, string firma)
        {
            return getDataSet(@"select S.STOKKODU MaterialKod,  ISNULL(BR.IND ,0) StokBirimId, ISNULL(S.MALIYET, 1) Maliyet, ISNULL(BR.CARPAN,1) CARPAN, 
             B.* from Bom B
             left Join " + db + ".dbo." + firma + @"TBLSTOKLAR S on S.IND = B.StokID 
             left Join " + db + ".dbo." + firma + @"TBLBIRIMLEREX BR on BR.BIRIMADI = B.Unit and S.IND=BR.STOKNO where B.ProductName=@par1", null, pProductName);
        }

        /// <summary>
        /// Same as the name overload, but selects the lines by ProductId.
        /// </summary>
        public DataSet getBomCikis(int pProductId, string db, string firma)
        {
            return getDataSet(@"select S.STOKKODU MaterialKod,  ISNULL(BR.IND ,0) StokBirimId, ISNULL(S.MALIYET, 1) Maliyet, ISNULL(BR.CARPAN,1) CARPAN, 
             B.* from Bom B
             left Join " + db + ".dbo." + firma + @"TBLSTOKLAR S on S.IND = B.StokID 
             left Join " + db + ".dbo." + firma + @"TBLBIRIMLEREX BR on BR.BIRIMADI = B.Unit and S.IND=BR.STOKNO where B.ProductId=@par1", null, pProductId);
        }



        /// <summary>
        /// Rows[0] throws when no menu has that id, so the null checks in the callers never come
        /// into play for a missing menu.
        /// </summary>
        public DataRow getMenuById(int menuId)
        {
            return getDataSet("select * from Menu where Id=@par1", null, menuId).Tables[0].Rows[0];
        }

        /// <summary>
        /// As with getMenuById, an unknown name throws at Rows[0] instead of giving null. If
        /// several menus share a name, the first row the server returns is used.
        /// </summary>
        public DataRow getMenuByName(string menuName)
        {
            return getDataSet("select * from Menu where MenuName=@par1", null, menuName).Tables[0].Rows[0];
        }


        public string getMenuName(int menuId)
        {
            DataRow row = getMenuById(menuId);

            if (row != null)
                return row["MenuName"].ToString();
            else
                return "";
        }


        /// <summary>
        /// A missing menu throws inside getMenuById, so the zero branch is not reached for an
        /// unknown id.
        /// </summary>
        public decimal getMenuPrice(int menuId)
        {
            DataRow row = getMenuById(menuId);

            // The price goes through its text form and is parsed with the current culture. A NULL
            // Price gives an empty string, which Convert.ToDecimal cannot parse.
            if (row != null)
                return Convert.ToDecimal(row["Price"].ToString());
            else
                return 0.0m;
        }

        /// <summary>
        /// Lists the first-level choices of a product. Rows with no Order sort as 0, and ties fall
        /// back to Id, so the order is stable.
        /// </summary>
        public DataSet getChoice1(int urunId)
        {
            return getDataSet("select * from Choice1 where ProductId=@par1 Order By IsNull([Order], 0), Id", "choice1", urunId);
        }

        public DataSet getChoice1ById(int choice1Id)
        {
            // A NULL price reads as 0. An unknown id gives an empty table rather than a row with
            // 0.
            return getDataSet("select Isnull(Price, 0) Price from Choice1 where Id=@par1", "choice1", choice1Id);
        }

        public DataSet getChoice2(int urunId, int secim1Id)
        {
            // Second-level choices depend on both the product and the first-level choice picked,
            // with the same Order-then-Id sorting as getChoice1.
            return getDataSet("select * from Choice2 where ProductId=@par1 AND Choice1Id=@par2 Order By IsNull([Order], 0), Id", "choice2", urunId, secim1Id);
        }

        public DataSet getChoice2ById(int choice2Id)
        {
            // A NULL price reads as 0. An unknown id gives an empty table.
            return getDataSet("select Isnull(Price, 0) Price from Choice2 where Id=@par1", "choice2", choice2Id);
        }

        /// <summary>
        /// Reads every line of one closed bill header from the BillWithHeader view.
        /// </summary>
        public DataSet getClosedBillData(int headerId)
        {
            // Lines whose product name contains the literal "[R]" are left out. The escape stops
            // "[" from being read as a LIKE character class.
            return getDataSet("select * from BillWithHeader where   ProductName NOT LIKE '%\\[R]%' ESCAPE '\\' and HeaderId=@par1", null, headerId);
        }

        public DataSet getCustomers()
        {
            // Returns every customer row with all columns, with no filter or sort.
            return getDataSet("select * from Customer", null);
        }

        public DataSet getCustomerNames()
        {
            // Returns only the name column of every customer, unsorted.
            return getDataSet("select CustomerName from Customer", null);
        }

        /// <summary>
        /// Both bounds are inclusive. With d1 and d2 null, every debit payment of the customer is
        /// returned, sorted by date.
        /// </summary>
        public DataSet getDebitPayments(String customerName, DateTime? d1, DateTime? d2)
        {
            // A missing bound is widened to a far past or far future date, so the range is open on
            // that side.
            d1 = d1 == null ? new DateTime(1901, 01, 01) : d1;
            d2 = d2 == null ? new DateTime(2901, 01, 01) : d2;
            // Debit payments come from two tables: Payment rows marked as DEBIT with Debit=0, and
            // rows from DebitPayment. The Id is renumbered by each source's own id, so Ids from
            // the two tables can interleave.
            return getDataSet(@"SELECT ROW_NUMBER() OVER(ORDER BY oldID) Id,* FROM 
                            (select Id as oldID,CustomerName,PaymentTime as Date,CashPayment,CreditPayment,TicketPayment,Discount,Description,ReceivedByUserName from Payment 
                            where CustomerName=@par1 AND [PaymentTime] >= @par2 AND [PaymentTime] <= @par3 AND Debit=0 and TableNo='DEBIT'
                            union all
                            select Id as OldID,CustomerName,Date,CashPayment,CreditPayment,TicketPayment,Discount,Description,ReceivedByUserName from DebitPayment
                            where CustomerName=@par1 AND [Date] >= @par2 AND [Date] <= @par3 ) allPayment
                            order by[Date]", null, customerName, d1, d2);
        }

        public DataSet getDeletedOrders(DateTime starts, DateTime ends)
        {
            // Both bounds are inclusive. setTableName renames the first result table to
            // "deleted_orders".
            return setTableName("deleted_orders", getDataSet("select * from DeletedBill where [DeletingTime]>=@par1 and [DeletingTime]<=@par2", null, starts, ends));
        }

        public DataSet getDeliverers()
        {
            // Returns every deliverer row.
            return getDataSet("select * from Deliverer", "Deliverer");
        }

        public DataSet getDigipanQueue()
        {
            // Returns the whole DigiPan table in Id order.
            return getDataSet("select * from DigiPan order by Id", null);
        }

        public DataSet getInvoiceNames()
        {
            // GROUP BY gives one row per distinct invoice name, and products with no invoice name
            // share one NULL row.
            return getDataSet("select InvoiceName from Product GROUP BY InvoiceName ORDER BY InvoiceName", "InvoiceName");
        }

        /// <summary>
        /// Unit cost is the value of the units still on hand divided by the on-hand quantity. Each
        /// counted row is priced at the latest price on or before its own date. In the example from
        /// the comment below, with prices 3 for the newest 4 units, 2 for the 5 and 1 for the 8,
        /// cost is (4×3 + 5×2 + 1×1) / 10 = 2.3. Materials whose net stock is zero are not
        /// returned.
        /// </summary>
        public DataTable getMaterialInventoryWithFifoCost(DateTime inventoryAt)
        {
            // A null Branch or Department in the table counts as an empty string, so rows with no
            // branch match when getSingleBranch returns an empty value.
            string branch = BranchManager.getSingleBranch();
            // The branch and department values are bound as @par2 and @par3, next to inventoryAt
            // as @par1, to filter every movement the query reads.
            string department = BranchManager.getSingleDeparment();

            // Per material, the row whose running intake from the newest date backwards first
            // reaches the stock on hand marks the oldest receipt still in stock. Only part of that
            // receipt is left (kullanilan), while every newer receipt counts in full. Example:
            // on-hand 10, receipts of 4 (newest), 5 and 8 give running totals 4, 9 and 17, so the
            // cut is the receipt of 8, with 10 - (17 - 8) = 1 unit left.
            string sqlCommand = @"WITH
har as (
    select
        MaterialName stok,
		case WHEN TransactionType = 1 then Quantity else 0 end giren,
		case WHEN TransactionType<> 1 then Quantity else 0 end cikan,
       DATE AS tarih,

       isnull(price, 0) BIRIMMALIYET
    from MaterialTransaction
    where
        [Date]<= @par1

        AND ISNULL(Branch,'')= @par2

        AND ISNULL(Department,'')= @par3
),


envanter AS(SELECT har.stok, SUM(giren -cikan) AS envanter FROM har GROUP BY har.stok HAVING SUM(giren - cikan) <> 0 ),
yuruyen_envanter AS(SELECT dis.stok, dis.tarih, dis.giren, (SELECT SUM(ic.giren) FROM har AS ic WHERE ic.stok = dis.stok AND ic.tarih>= dis.tarih) AS yuruyen_envanter
FROM har as dis),

envanter_yuruyen_birlikte AS
(SELECT
envanter.stok,
envanter.envanter,
ye.tarih,
ye.giren,
ye.yuruyen_envanter,
envanter.envanter -(ye.yuruyen_envanter - ye.giren) as kullanilan
FROM envanter
CROSS APPLY(
SELECT TOP 1
* FROM
yuruyen_envanter
WHERE
yuruyen_envanter.stok = envanter.stok AND
yuruyen_envanter.yuruyen_envanter >= envanter.envanter
ORDER BY
yuruyen_envanter.tarih DESC

) as ye) ,

fifolistesi AS(
SELECT
    envanter_yuruyen_birlikte.stok,
    envanter_yuruyen_birlikte.envanter,
    SUM(
    (CASE WHEN har.tarih= envanter_yuruyen_birlikte.tarih THEN envanter_yuruyen_birlikte.kullanilan ELSE har.giren END) *Price.BIRIMMALIYET) / envanter_yuruyen_birlikte.envanter

    AS birimmaliyet

FROM envanter_yuruyen_birlikte
LEFT JOIN har ON

    har.stok = envanter_yuruyen_birlikte.stok AND

    har.tarih >= envanter_yuruyen_birlikte.tarih

CROSS APPLY(
    SELECT TOP(1)        
		p.BIRIMMALIYET
    FROM har AS p
    WHERE

        p.tarih <= har.tarih AND

        p.stok = envanter_yuruyen_birlikte.stok

    ORDER BY p.tarih DESC
) AS Price
GROUP BY

    envanter_yuruyen_birlikte.stok,
	envanter_yuruyen_birlikte.envanter
)

select
    stok MaterialName,
    envanter Inventory,
    birimmaliyet Cost
from fifolistesi";

            // The three arguments are bound in order as @par1 (the cut-off date, inclusive), @par2
            // and @par3.
            return getDataTableDirectly(sqlCommand, inventoryAt, branch, department);
        }

        public void close()
        {
            // Closes the shared connection. getSqlCommand reopens it on the next scalar read,
            // because it opens a connection that is not open.
            connection.Close();
        }

        public DataSet getMaterialList(DateTime inventoryAt, String branch, String department)
        {
            // The three transaction type enum values are turned into ints and put into the query
            // text through string.Format, where {0} is production, {1} losses and {2} procurement.
            int production = Convert.ToInt32(lordetra.Production.MaterialModel.MaterialTransactionTypes.Production);
            int losses = Convert.ToInt32(lordetra.Production.MaterialModel.MaterialTransactionTypes.Losses);
            int procurement = Convert.ToInt32(lordetra.Production.MaterialModel.MaterialTransactionTypes.Procurement);

            // Stock on hand is procurement minus production minus losses, each counted up to
            // inventoryAt within the given branch and department. Materials that appear only in
            // Bom still get a row, and with no movements that row is 0.
            return getDataSet(string.Format(@"SELECT DISTINCT V.MaterialName,
-ISNULL((SELECT SUM(Quantity) FROM  MaterialTransaction WHERE TransactionType={0} AND MaterialName=V.MaterialName AND [Date]<=@par1 AND
ISNULL(Branch,'')=@par2 AND
ISNULL(Department,'')=@par3),0)

-ISNULL((SELECT SUM(Quantity) FROM  MaterialTransaction WHERE TransactionType={1} AND MaterialName=V.MaterialName AND [Date]<=@par1 AND
ISNULL(Branch,'')=@par2 AND
ISNULL(Department,'')=@par3),0)

+ISNULL((SELECT SUM(Quantity) FROM  MaterialTransaction WHERE TransactionType={2} AND MaterialName=V.MaterialName AND [Date]<=@par1 AND
ISNULL(Branch,'')=@par2 AND
ISNULL(Department,'')=@par3),0)

AS Inventory
FROM 
(
select DISTINCT MaterialName from MaterialTransaction 
UNION
select DISTINCT MaterialName from Bom
) AS V

ORDER BY V.MaterialName", production, losses, procurement), null, inventoryAt, branch, department);
        }

        public string getAppVerValue(string valueName)
        {
            // Returns null when no row has that name. A NULL value comes back as DBNull, whose
            // ToString is an empty string.
            object val = getSqlValue("select [Value] from [Appver] where [Name]=@par1", valueName);

            if (val == null)
                return null;

            return val.ToString();
        }

        public String getNamedValue(String valueName)
        {
            // Same pattern as getAppVerValue, against the Value table. A missing name gives null,
            // and a NULL value gives an empty string.
            Object val = getSqlValue("select [value] from [Value] where [name]=@par1", valueName);

            if (val == null)
                return null;
            return val.ToString();
        }

        /// <summary>
        /// Reads the first column of the first row, or returns null when there are no rows. A
        /// database NULL comes back as DBNull, not null. The lock makes all callers share one
        /// connection one at a time, and the reader is always closed before the lock is released.
        /// </summary>
        public Object getSqlValue(string sqlCommand, params Object[] par1)
        {
            // The command is built and run inside the lock, so getSqlCommand's open-if-closed
            // check and the reader never overlap with another scalar read on this connection.
            lock (connection)
            {
                SqlCommand cmd = getSqlCommand(sqlCommand, par1);
                SqlDataReader rdr = cmd.ExecuteReader();
                Object ret = null;
                try
                {
                    if (!rdr.Read())
                        return null;

                    if (!rdr.HasRows)
                        return null;

                    // Only the first column is read. Any further columns or rows are ignored.
                    ret = rdr.GetValue(0);
                }
                finally
                {
                    rdr.Close();
                }
                return ret;
            }
        }

        /// <summary>
        /// This overload turns a single argument into a one-element array. Without it, a single
        /// argument could bind as the whole params array.
        /// </summary>
        private Object getSqlValue(string sqlCommand, Object par1)
        {
            return getSqlValue(sqlCommand, new object[1] { par1 });
        }

        public SqlCommand getSqlCommand(string sqlCommand, object[] args)
        {
            if (connection.State != System.Data.ConnectionState.Open)
                connection.Open();

            SqlCommand command = new SqlCommand(sqlCommand, connection);
            command.Transaction = trans;

            for (int i = 0; i < args.Length; ++i)
            {
                // A parameter whose value is null is treated by ADO.NET as not supplied, so null
                // becomes DBNull to send SQL NULL. The swap is written into the caller's array.
                if (args[i] == null)
                    args[i] = DBNull.Value;

                command.Parameters.AddWithValue("par" + (i + 1), args[i]);
            }

            return command;
        }

        public DataSet getOptions(int urunId)
        {
            // Lists a product's options sorted by Order, with a missing Order as 0, then by Id.
            return getDataSet("select * from Options where ProductId=@par1 Order By IsNull([Order], 0), Id", null, urunId);
        }

        public DataSet getOptionsCatsAll()
        {
            // Returns each category name once, across all products, in alphabetical order.
            return getDataSet("select Distinct [Name] from OptionCats Order By [Name]", null);
        }

        public DataSet getOptionById(int Id)
        {
            // A NULL price reads as 0. An unknown id gives an empty table.
            return getDataSet("select Name, IsNull(Price, 0) Price from Options where Id=@par1", null, Id);
        }

        public DataSet getOptionByName(string optName, int urunId)
        {
            // Option names are matched only within the given product, so the same name under
            // another product is not returned.
            return getDataSet("select * from Options where [Name]=@par1 and ProductId=@par2", null, optName, urunId);
        }

        internal DataTable getOptionCats(int urunId)
        {
            // Categories with no Order sort as 0, and ties sort by Name.
            return getDataTable("select * from OptionCats where ProductId=@par1 order by IsNull([Order], 0), Name", null, urunId);
        }

        public String getProductEqu(string pProductName)
        {
            // The raw scalar, which is null when no mapping row exists, goes to
            // DataService.getString for conversion.
            return DataService.getString(getSqlValue("select EquProductName from ProductEqu where ProductName=@par1", pProductName));
        }

        public String getEquOption(int pProductEquId, string pOption)
        {
            // The two arguments go through the params overload, binding the equivalent product id
            // as @par1 and the option text as @par2.
            return DataService.getString(getSqlValue("select EquOptions from OptionsEqu where ProductEquId=@par1 and Options=@par2", pProductEquId, pOption));
        }

        public DataSet getOrderPrinterSetttingsList()
        {
            return getDataSet("select * from OrderPrinter", "OrderPrinter");
        }

        private DataSet setTableName(string p, DataSet dataSet)
        {
            // Renames only the first table and needs the DataSet to have at least one. The same
            // DataSet instance is returned.
            dataSet.Tables[0].TableName = p;
            return dataSet;
        }

        /// <summary>
        /// Only normal pending bills for the table are counted. The total is rounded to 2 places,
        /// and an empty result gives 0.
        /// </summary>
        public decimal getPendingBillTotal(string tableNo)
        {
            // Parameters bind in order: pending state as @par1, normal bill type as @par2 and the
            // table number as @par3.
            return DataService.getDecimal(getSqlValue(@"select ROUND(SUM(Price * Quantity),2) as total from BillWithHeader where BillState=@par1 and 
            BillType=@par2 and TableNumber = @par3", DataService.BILL_STATE_PENDING, DataService.BILL_TYPE_NORMAL, tableNo), 0);
        }

        /// <summary>
        /// This counts every bill type for the table, not just normal bills.
        /// </summary>
        public decimal getPendingAllBillTotal(string tableNo)
        {
            return DataService.getDecimal(getSqlValue(@"select ROUND(SUM(Price * Quantity),2) as total from BillWithHeader where BillState=@par1 and 
           TableNumber = @par2", DataService.BILL_STATE_PENDING, tableNo), 0);
        }


        public DataSet getPendingBill(string tableNo)
        {
            // Lists the pending normal lines of a table in Id order. Lines whose product name
            // contains "[R]" are left out, as in getClosedBillData.
            return getDataSet(@"select * from BillWithHeader where  ProductName NOT LIKE '%\[R]%' ESCAPE '\' and BillState=@par1 and 
            BillType=@par2 and TableNumber = @par3 ORDER BY Id",
                   null, DataService.BILL_STATE_PENDING, DataService.BILL_TYPE_NORMAL, tableNo);
        }

        public DataSet getPendingBillOKC(string tableNo)
        {
            // Same filter and order as getPendingBill, but read from the BillWithHeaderOKC view.
            return getDataSet(@"select * from BillWithHeaderOKC where  ProductName NOT LIKE '%\[R]%' ESCAPE '\' and BillState=@par1 and 
            BillType=@par2 and TableNumber = @par3 ORDER BY Id",
                   null, DataService.BILL_STATE_PENDING, DataService.BILL_TYPE_NORMAL, tableNo);
        }

        /// <summary>
        /// Despite its name, this reads phone order lines for the header whatever their state, with
        /// no pending filter.
        /// </summary>
        public DataSet getPendingBillHeaderId(int headerId)
        {
            return getDataSet(@"select * from BillWithHeader where  ProductName NOT LIKE '%\[R]%' ESCAPE '\' and 
            BillType=@par1 and HeaderId = @par2 ORDER BY Id",
                    null, DataService.BILL_TYPE_PHONE_ORDER, headerId);
        }


        public DataSet getPendingBillOKCHeaderId(int headerId)
        {
            // Same selection as getPendingBillHeaderId, read from the BillWithHeaderOKC view.
            return getDataSet(@"select * from BillWithHeaderOKC where  ProductName NOT LIKE '%\[R]%' ESCAPE '\' and 
            BillType=@par1 and HeaderId = @par2 ORDER BY Id",
                    null, DataService.BILL_TYPE_PHONE_ORDER, headerId);
        }

        public DataTable getPermissionData(String userName)
        {
            // Returns every permission row stored for the user name.
            return getDataTable("select * from Permission where UserName = @par1", "permission", userName);
        }

        public DataSet getPhoneDictionary()
        {
            // Returns the whole PhoneDictionary table.
            return getDataSet("select * from PhoneDictionary", null);
        }

        /// <summary>
        /// This throws when no header row exists. DailyNumber must parse as an int, and a missing
        /// creation or scheduled time falls back to the current time.
        /// </summary>
        public PhoneOrderModel getPhoneOrder(int headerId)
        {
            PhoneOrderModel phoneOrder = new PhoneOrderModel();

            DataTable dataTable = getDataTable("select * from PhoneOrderHeader where HeaderId=@par1", null, headerId);

            // The local getString maps NULL columns to null, so empty header fields stay null in
            // the model rather than becoming empty strings.
            phoneOrder.Address = getString(dataTable.Rows[0]["Address"]);
            phoneOrder.CustomerName = getString(dataTable.Rows[0]["CustomerName"]);
            phoneOrder.Deliverer = getString(dataTable.Rows[0]["Deliverer"]);
            phoneOrder.HeaderId = headerId;
            phoneOrder.OrderNo = getString(dataTable.Rows[0]["OrderNo"]);
            phoneOrder.OrderOwnerName = getString(dataTable.Rows[0]["OrderOwnerName"]);
            phoneOrder.PaymentNote = getString(dataTable.Rows[0]["PaymentNote"]);
            phoneOrder.PhoneNumber = getString(dataTable.Rows[0]["PhoneNumber"]);
            phoneOrder.PaymentDetail = getString(dataTable.Rows[0]["PaymentDetail"]);
            // Paid goes through getBoolean, so NULL counts as unpaid.
            phoneOrder.setPaid(getBoolean(dataTable.Rows[0]["Paid"]));
            phoneOrder.Directions = getString(dataTable.Rows[0]["Directions"]);
            phoneOrder.CustomerNote = getString(dataTable.Rows[0]["CustomerNote"]);
            phoneOrder.Discount = DataService.getDecimal(dataTable.Rows[0]["Discount"]);
            phoneOrder.TrackingNumber = getString(dataTable.Rows[0]["TrackingNumber"]);
            phoneOrder.CreationTime = DataService.getDateTime(dataTable.Rows[0]["CreationTime"], DateTime.Now);
            phoneOrder.ScheduledDate = DataService.getDateTime(dataTable.Rows[0]["ScheduledDate"], DateTime.Now);
            // The item lines exclude "[R]" products and are read whatever their bill state.
            DataSet dataSet = getDataSet(@"select * from BillWithHeader where  ProductName NOT LIKE '%\[R]%' ESCAPE '\' and HeaderId=@par1", null, headerId);
            phoneOrder.PhoneOrderDailyNumber = int.Parse(dataTable.Rows[0]["DailyNumber"].ToString());
            // The model's item list is filled from the first table of the line DataSet.
            phoneOrder.Items.setData(dataSet);
            return phoneOrder;
        }


        /// <summary>
        /// Fills the same header fields as getPhoneOrder except ScheduledDate, which is not read
        /// here. The item lines can be replaced by a grouped table.
        /// </summary>
        public PhoneOrderModel getPhoneOrderforDesign(int headerId)
        {
            PhoneOrderModel phoneOrder = new PhoneOrderModel();

            DataTable dataTable = getDataTable("select * from PhoneOrderHeader where HeaderId=@par1", null, headerId);

            phoneOrder.Address = getString(dataTable.Rows[0]["Address"]);
            phoneOrder.CustomerName = getString(dataTable.Rows[0]["CustomerName"]);
            phoneOrder.Deliverer = getString(dataTable.Rows[0]["Deliverer"]);
            phoneOrder.HeaderId = headerId;
            phoneOrder.OrderNo = getString(dataTable.Rows[0]["OrderNo"]);
            phoneOrder.OrderOwnerName = getString(dataTable.Rows[0]["OrderOwnerName"]);
            phoneOrder.PaymentNote = getString(dataTable.Rows[0]["PaymentNote"]);
            phoneOrder.PhoneNumber = getString(dataTable.Rows[0]["PhoneNumber"]);
            phoneOrder.PaymentDetail = getString(dataTable.Rows[0]["PaymentDetail"]);
            phoneOrder.setPaid(getBoolean(dataTable.Rows[0]["Paid"]));
            phoneOrder.Directions = getString(dataTable.Rows[0]["Directions"]);
            phoneOrder.CustomerNote = getString(dataTable.Rows[0]["CustomerNote"]);
            phoneOrder.Discount = DataService.getDecimal(dataTable.Rows[0]["Discount"]);
            phoneOrder.TrackingNumber = getString(dataTable.Rows[0]["TrackingNumber"]);
            phoneOrder.CreationTime = DataService.getDateTime(dataTable.Rows[0]["CreationTime"], DateTime.Now);
            phoneOrder.PhoneOrderDailyNumber = int.Parse(dataTable.Rows[0]["DailyNumber"].ToString());
            DataSet billWithHeaderDataSet = getDataSet(@"select * from BillWithHeader where  ProductName NOT LIKE '%\[R]%' ESCAPE '\' and HeaderId=@par1", null, headerId);
            // When grouping is on, the compressed table takes the place of the raw line table at
            // index 0, which is where setData reads the items.
            if (FeatureManager.getInstance().isBillProductGroupingEnabled())
            {
                // The grouped table is built from the raw line table before that table is removed,
                // so the removal has to come after this call.
                DataTable groupedTable = OrderCompressor.compress(billWithHeaderDataSet.Tables[0], true, "1=1");
                billWithHeaderDataSet.Tables.RemoveAt(0);
                billWithHeaderDataSet.Tables.Add(groupedTable);
            }
            phoneOrder.Items.setData(billWithHeaderDataSet);
            return phoneOrder;
        }

        public String getPhoneOrderDelivererByTrackingNumber(String trackingNum)
        {

            // This returns the Address column, not the deliverer.
            Object val = getSqlValue("select Address from PhoneOrderHeader where TrackingNumber=@par1", trackingNum);

            if (val == null)
                return null;
            return val.ToString();
        }

        public Boolean getPhoneOrderByTrackingNumber(String trackingNum)
        {

            // True when at least one header carries this tracking number.
            DataSet dataSet = getDataSet("select * from PhoneOrderHeader where TrackingNumber=@par1", null, trackingNum);

            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
                return true;


            return false;
        }

        public Boolean isDelivererUsed(String name)
        {
            // GROUP BY gives at most one row, so any row means at least one phone order header
            // names this deliverer.
            DataTable dataSet = getDataTable("select Deliverer from PhoneOrderHeader where Deliverer=@par1 group by Deliverer", null, name);

            if (dataSet.Rows.Count > 0)
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Examples: a bool true gives true, an int 0 or the string "0" gives false, and an int 2
        /// or the string "false" gives true.
        /// </summary>
        private bool getBoolean(object p)
        {
            if (p == null)
            {
                return false;
            }
            else if (p is DBNull)
            {
                return false;
            }
            else if (p is Boolean)
            {
                return (bool)p;
            }
            else
            {
                // Any value other than a bool or DBNull counts as true unless its text is exactly
                // "0".
                return !"0".Equals(p.ToString());
            }
        }


        /// <summary>
        /// NULL and DBNull both become null. Any other value becomes its ToString text.
        /// </summary>
        private String getString(object p)
        {
            if (p == null)
            {
                return null;
            }
            else if (p is DBNull)
            {
                return null;
            }
            else
            {
                return p.ToString();
            }
        }


        public DataSet getPhoneOrderHeaders(bool fetchUnAssigneds, DateTime dateFirst, DateTime dateLast)
        {
            if (fetchUnAssigneds)
            {
                // Unassigned means a null or empty Deliverer. In the other branch these orders are
                // always included whatever their date, and assigned orders are limited by
                // CreationTime. Total is the line sum minus the header Discount.
                return getDataSet(@"
                    select 
                        POH.*, 
                        (SELECT ROUND(SUM(Price * Quantity),2) from Bill where Bill.HeaderId = POH.HeaderId) - POH.Discount as Total,
                        (select top 1 PaymentTime from Payment where Payment.HeaderId=POH.HeaderId) PaymentTime, PE.CompanyName 
                    from PhoneOrderHeader POH
                    left join PaketEntegrasyon PE on PE.Id = POH.PaketEntegrasyonId
                    where 
                        ISNULL(POH.Deliverer,'') =''", null);
            }
            else
            {
                // Both date bounds are inclusive. If a header has no Bill lines, the sum is NULL,
                // so Total is NULL too. CompanyName is NULL when the header has no package
                // integration link.
                return getDataSet(@"

                    select 
                        POH.*, 
                        (SELECT ROUND(SUM(Price * Quantity),2) from Bill where Bill.HeaderId = POH.HeaderId) - POH.Discount as Total,
                        (select top 1 PaymentTime from Payment where Payment.HeaderId=POH.HeaderId) PaymentTime, PE.CompanyName
                    from PhoneOrderHeader POH
                    left join PaketEntegrasyon PE on PE.Id = POH.PaketEntegrasyonId
                    where 
                        ISNULL(POH.Deliverer,'') ='' OR 
                        (
                            POH.CreationTime >= @par1 and
                            POH.CreationTime <= @par2
                        )", null, dateFirst, dateLast);
            }
        }

        /// <summary>
        /// For example, table "12" is read from the named value "PRE_DISC_12".
        /// </summary>
        public string getPreDiscount(string tableNumber)
        {
            // The pre-discount is stored as a named value keyed by the table number. It returns
            // null when none is set.
            return getNamedValue("PRE_DISC_" + tableNumber);
        }

        public DataSet getPrePaymentData(string tableNo)
        {
            // A null or empty table number throws before any query runs, rather than reading
            // prepayments of an empty table number.
            if (string.IsNullOrEmpty(tableNo)) { throw new NullReferenceException("tableNo null veya boş olamaz."); }

            return getDataSet("select * from PrePayment where TableNumber = @par1", null, tableNo);
        }

        public decimal getPrePaymentTotal(string tableNo)
        {
            if (string.IsNullOrEmpty(tableNo)) { throw new NullReferenceException("tableNo null veya boş olamaz."); }

            // ISNULL makes the query return 0 rather than NULL when the table has no prepayments,
            // which keeps the decimal cast from failing.
            DataSet data = getDataSet("select ISNULL(Sum(Total),0) EO_Toplam from PrePayment where TableNumber = @par1", null, tableNo);

            // Each guard returns 0 for a missing DataSet, table or row. The final unboxing cast
            // needs the EO_Toplam column to come back as a decimal.
            if (data == null) { return decimal.Zero; }
            else if (data.Tables.Count == 0) { return decimal.Zero; }
            else if (data.Tables[0].Rows.Count == 0) { return decimal.Zero; }
            else { return (decimal)data.Tables[0].Rows[0]["EO_Toplam"]; }
        }


        /// <summary>
        /// index is a row position within the full product list, not a product id. An index past
        /// the end gives null.
        /// </summary>
        public Product getProductByIndex(int index)
        {

            // The whole product list is fetched through getProductsAll, and index counts rows of
            // its first table.
            DataSet dataSet = getProductsAll();
            if (dataSet == null) { return null; }
            else if (dataSet.Tables.Count == 0) { return null; }
            else if (dataSet.Tables[0].Rows.Count == 0) { return null; }
            else if (index < dataSet.Tables[0].Rows.Count)
            {
                return new Product(dataSet.Tables[0].Rows[index]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// On a miss, the product cache is cleared and marked dirty, and the lookup runs once more
        /// so recently added products are found. A product still missing after that throws.
        /// </summary>
        public Product getProductById(int urunId)
        {
            Product item = internalGetProductsById(urunId);
            if (item == null)
            {
                // Both resets happen before the second lookup, so the retry runs after the local
                // product field and the "products" cache entry have been cleared.
                products = null;

                CacheManager.setDirty("products");

                item = internalGetProductsById(urunId);
            }
            if (item == null)
            {
                // Throws SefException with the missing id in its message.
                throw new SefException("Urun bulunamadi Id: " + urunId);
            }
            return item;
        }
        /// <summary>
        /// This does the same retry but returns null instead of throwing.
        /// </summary>
        public Product getProductById_(int urunId)
        {
            // Same retry as getProductById. The caller must handle the null returned for an id
            // that is still unknown.
            Product item = internalGetProductsById(urunId);
            if (item == null)
            {
                products = null;

                CacheManager.setDirty("products");

                item = internalGetProductsById(urunId);
            }
            return item;
        }

        /// <summary>
        /// Wraps the menu row in a _Menu object. A missing id throws inside getMenuById before the
        /// null branch is reached.
        /// </summary>
        public _Menu getMenuById_(int menuId)
        {
            DataRow row = getMenuById(menuId);

            if (row != null)
            {
                _Menu item = new _Menu(row);
                return item;
            }
            else return null;
        }
    }
}

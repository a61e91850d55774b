/*
 * Data-access methods for products, tables, bills, customers and orders, all run against SQL
 * Server through shared helpers. Reads go through getDataSet, which combines a cache key with the
 * arguments and serves a cached DataSet under CacheManager's lock, or otherwise fills a new table
 * with getDataTableDirectly under a lock on the shared connection. getDataTable follows the same
 * pattern for DataTables without taking the cache lock. Product lookups filter the products
 * DataSet held in a field, which killProducts or a failed name lookup resets. saveOrder runs under
 * orderLock, skips guids it has already seen, and stamps every line with a new OrderHeader id and
 * the table's pending BillHeader id from getBillHeaderId before saving the lines as Bill rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using lordetra.Data;
using lordetra.Model;
using dortarel.Pos;
using lordetra.Log;
using i18n;

namespace dortarel.server
{
    public partial class SqlData
    {
        /// <summary>
        /// Returns the product with this Id from the cached product set, or null when no row
        /// matches; it reads through internalGetProductsById and adds nothing of its own.
        /// </summary>
        public Product getYemeksepetiProductById(int urunId)
        {
            Product product = internalGetProductsById(urunId);

            return product;
        }

        /// <summary>
        /// The name is spliced into a DataTable.Select filter as a quoted literal, so it passes
        /// through escapeFilterValue first; the first matching row is wrapped in an EquProduct, and
        /// null is returned when nothing matches.
        /// </summary>
        public lordetra.Data.EquProduct getEquProductByName(string pProductName)
        {
            DataSet productsAll = getProductsEqu();
            DataRow[] rows = productsAll.Tables[0].Select("ProductName='" + escapeFilterValue(pProductName) + "'");

            if (rows.Length == 0) return null;

            EquProduct product = new EquProduct(rows[0]);
            return product;
        }

        /// <summary>
        /// A null cache key makes getDataSet query OptionsEqu again on every call.
        /// </summary>
        public DataSet getOptionEqu(string pProductName)
        {
            return getDataSet("select * from OptionsEqu where ProductName=@par1", null, pProductName);
        }
        /// <summary>
        /// Takes the first row whose Id matches from getProductsAll; rows named [R]Rezervasyon are
        /// filtered out, and null is returned on no match.
        /// </summary>
        private lordetra.Data.Product internalGetProductsById(int urunId)
        {
            DataSet productsAll = getProductsAll();
            DataRow[] rows = productsAll.Tables[0].Select("ProductName<> '[R]Rezervasyon' AND Id=" + urunId.ToString());
            if (rows.Length != 0)
            {
                Product product = new Product(rows[0]);
                return product;
            }
            return null;
        }

        /// <summary>
        /// A miss on the cached set drops the products field and marks the "products" key dirty, so
        /// the next getProductsAll reloads. The method then falls back to the [R]Rezervasyon row
        /// read straight from the database, whatever name was asked for, because getProductsAll
        /// excludes names containing [R]. SefException is thrown only when that row is missing as
        /// well.
        /// </summary>
        public lordetra.Data.Product getProductByName(string urunName)
        {
            lordetra.Data.Product product = internalGetProductsByName(urunName);

            if (product == null)
            {
                products = null;
                CacheManager.setDirty("products");
                product = internalGetSpecialProduct();
            }

            if (product == null)
                throw new SefException("Urun bulunamadi Name: " + urunName);

            return product;
        }

        /// <summary>
        /// Bypasses both the products field and CacheManager through getDataTableDirectly; returns
        /// the first [R]Rezervasyon row by Order, or null.
        /// </summary>
        private lordetra.Data.Product internalGetSpecialProduct()
        {
            DataTable tablo = getDataTableDirectly("select * from Product Where ProductName=@par1 order by [Order]", "[R]Rezervasyon");

            if (tablo.Rows.Count > 0)
            {
                return new Product(tablo.Rows[0]);
            }

            return null;
        }

        /// <summary>
        /// Exact-name match against the cached product set with the value escaped for the Select
        /// filter; returns the first row as a Product, or null.
        /// </summary>
        private lordetra.Data.Product internalGetProductsByName(string urunName)
        {
            DataSet productsAll = getProductsAll();
            DataRow[] rows = productsAll.Tables[0].Select("ProductName='" + escapeFilterValue(urunName) + "'");
            if (rows.Length != 0)
            {
                Product product = new Product(rows[0]);
                return product;
            }
            return null;
        }

        /// <summary>
        /// ISNULL turns a NULL group into an empty string, so such rows survive the $-prefix
        /// exclusion; groups are sorted by the smallest Order among their products and cached under
        /// "ProductGroups".
        /// </summary>
        public DataSet getProductGroups()
        {
            return getDataSet(
            @"
                            SELECT 
	                            Product.ProductGroup
                            FROM Product
                            WHERE NOT (ISNULL(Product.ProductGroup,'') LIKE '$%')
                            GROUP BY Product.ProductGroup
                            ORDER BY MIN(Product.[Order])
            ", "ProductGroups");
        }

        /// <summary>
        /// An id of 0 counts any product with this stock code; otherwise the product's own row is
        /// excluded, so the answer says whether another product already uses the code. The non-null
        /// cache key keeps one answer per stock code and id combination.
        /// </summary>
        public bool isProductWithStockCode(int id, string stockCode)
        {
            if (id == 0)
                return getDataSet("select * from Product where StockCode=@par1", "", stockCode).Tables[0].Rows.Count > 0;
            else
                return getDataSet("select * from Product where StockCode=@par1 and Id!=@par2", "", stockCode, id).Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// Loads once into the products field and also caches under "products". In the C# string,
        /// \\[ becomes \[ in SQL, and with ESCAPE '\' the bracket is matched literally, so names
        /// containing "[R]" are dropped; unescaped, [R] would be read as a character set matching
        /// the single letter R.
        /// </summary>
        public DataSet getProductsAll()
        {
            if (products == null)
            {
                products = getDataSet("select * from Product where ProductName NOT LIKE '%\\[R]%' ESCAPE '\\' order by [Order]", "products");
            }
            return products;
        }

        /// <summary>
        /// A NULL ProductGroup makes "not Like" unknown, so such rows are left out unless the name
        /// ends in KUVER; KUVER rows are kept even in $-prefixed groups through the OR.
        /// </summary>
        public DataSet getProducts()
        {
            // Cached under a key of its own, which the "products" dirty mark clears too.
            return getDataSet("select * from Product where (ProductGroup not Like '$%' and ProductName NOT LIKE '%\\[R]%' ESCAPE '\\') or ProductName like '%KUVER' order by [Order]", "productsShown");
        }

        /// <summary>
        /// The cache key carries connection.Database, so sets read from different databases get
        /// separate entries.
        /// </summary>
        public DataSet getProductsEqu()
        {
            if (productsEqu == null)
            {
                productsEqu = getDataSet("select * from ProductEqu", "ProductEqu_" + connection.Database);
            }
            return productsEqu;
        }

        /// <summary>
        /// Only the field is cleared; the CacheManager entry under the same key is untouched, so
        /// the next getProductsEqu can still be served from it.
        /// </summary>
        public void killProductsEqu()
        {
            if (productsEqu != null)
                productsEqu = null;
        }
        /// <summary>
        /// Unlike the miss path in getProductByName, this does not mark "products" dirty, so
        /// getProductsAll may refill the field from the CacheManager entry.
        /// </summary>
        public void killProducts()
        {
            if (products != null)
            {
                products = null;
            }
        }
        /// <summary>
        /// Bu method normal ekran için kullanılıyor compact veya tek ürün olsa da taranacak kümedeki ürünlerin hepsini dönderiyor
        /// </summary>
        /// <param name="urunGroup"></param>
        /// <returns></returns>
        public DataSet getProductsByProductGroup(string urunGroup)
        {
            // AND binds tighter than OR, so the [R] exclusion is tied to the ProductGroup match
            // and not to the Favorites match. The UNION adds active Menu rows, with _Id prefixed
            // by 'M', only when the group is 'Menü Tanımları' and no product has that group. Its
            // literal columns must line up in count and order with Product's columns for the UNION
            // to run. Results are cached per group under "Product".
            return getDataSet(@"select Cast(Id as nvarchar) _Id, * from Product where 
             ProductName NOT LIKE '%\[R]%' ESCAPE '\' and
            ProductGroup=@par1 OR
            Favorites=@par1 
            Union 
            Select  'M'+Cast(Id as nvarchar) _Id,Id, MenuName, 'Menü Tanımları', '00000', '' [Order], Price, 10, 0, '', 'Normal', '', 0, '',1,0,0, null, null, null, null, null, null from Menu
            where IsNull(Active,0) = 1 and @par1 = 'Menü Tanımları' and Not Exists (select * from Product where ProductName NOT LIKE '%\[R]%' ESCAPE '\' and ProductGroup=@par1)
            order by [Order]", "Product", urunGroup);
        }

        /// <summary>
        /// The search text is wrapped in % on the SQL side, so any % or _ it contains also acts as
        /// a wildcard; results are not cached.
        /// </summary>
        public DataSet getProductsByLike(string pName)
        {
            return getDataSet(@"select Cast(Id as nvarchar) _Id, * from Product where  ProductName NOT LIKE '%\[R]%' ESCAPE '\' and ProductName like '%' + @par1 + '%' and ProductGroup Not like '$%' order by [Order]", null, pName);
        }

        public DataSet getShifts()
        {
            return getDataSet(@"select * from Shift order by Starts", "Shift");
        }

        /// <summary>
        /// Stock equals the stored Inventory minus the Bill quantities with Id above the row's
        /// LastBillId. When options affect inventory, option use is subtracted too: each
        /// comma-separated entry of Bill.Options (from dbo.SplitString) is trimmed, and "NxName"
        /// counts N per line quantity, otherwise 1. For example, Quantity 3 with Options
        /// "2xCola,Ice" takes 6 from Cola and 3 from Ice. Only bills above the smallest LastBillId
        /// are split, and each StockLevel row then applies its own LastBillId.
        /// </summary>
        public DataSet getStockLevels()
        {
            if (!FeatureManager.getInstance().isOptionsAffectsInventory())
            {
                return getDataSet(@"select ProductName, CriticalLevel, Inventory - ISNULL(
                (
                SELECT SUM(Quantity) FROM Bill where Bill.Id>LastBillId AND
                Bill.ProductName = StockLevel.ProductName
                ),0) as Inventory from StockLevel", null);
            }
            else
            {
                return getDataSet(@"WITH base as (
SELECT
	Bill.Id,
	Bill.Quantity,
	LTRIM(RTRIM(split.s)) AS Opt
FROM
	Bill
CROSS APPLY
	dbo.SplitString(',',Bill.Options)  as split
WHERE
    Bill.Id>(SELECT MIN(LastBillId) FROM StockLevel) AND
	ISNULL(Bill.Options,'')<>''
),

base_with_optqty as (
SELECT 
	base.Id,
	base.Quantity * 
	CASE 
		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN
		SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)
	ELSE
		'1'
	END AS Quantity,
	
	CASE 
		WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN
		SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)
	ELSE
		base.Opt
	END AS Opt	
FROM 
	base)



select ProductName, CriticalLevel, Inventory - 
ISNULL(
(
	SELECT SUM(Quantity) FROM Bill where Bill.Id>LastBillId AND
	Bill.ProductName = StockLevel.ProductName
),0)


-

ISNULL((	
	SELECT 
		SUM(Quantity) 
	FROM base_with_optqty 
	WHERE 
		base_with_optqty.Opt = StockLevel.ProductName AND
		base_with_optqty.Id>LastBillId
),0)
 as Inventory from StockLevel", null);
            }
        }

        /// <summary>
        /// Uncached lines of one header, with [R] products left out.
        /// </summary>
        public DataSet getSubBill(int headerId)
        {
            return getDataSet(@"select * from BillWithHeader where  ProductName NOT LIKE '%\[R]%' ESCAPE '\' and HeaderId=@par1", null, headerId);
        }

        /// <summary>
        /// Per-header totals of the table's pending sub bills, each rounded to two decimals.
        /// </summary>
        public System.Data.DataSet getSubBills(string tableNo)
        {
            return getDataSet("select HeaderId, ROUND(SUM(Price * Quantity),2) as Total from BillWithHeader where \r\n            BillState=@par1 and BillType=@par2 and TableNumber=@par3 GROUP BY HeaderId",
                 null, DataService.BILL_STATE_PENDING, DataService.BILL_TYPE_SUB, tableNo);
        }

        /// <summary>
        /// Sums pending lines of every BillType on the table; no rows gives a NULL SUM, which
        /// getDecimal turns into zero.
        /// </summary>
        public decimal getTableExcludeClosed(string tableNo)
        {
            object result = getSqlValue(@"select ROUND(SUM(Price * Quantity),2) as Total from BillWithHeader where 
            BillState = @par1 and TableNumber = @par2", 
                DataService.BILL_STATE_PENDING, tableNo);
            if (result == null) return decimal.Zero;
            return getDecimal(result);

        }

        /// <summary>
        /// Within a row the five columns are added first, so a NULL in any of them makes that row
        /// NULL, and SUM skips it; no rows yields zero.
        /// </summary>
        public decimal getHeaderPaymentTotal(int headerId)
        {
            object result = getSqlValue(@"select Sum(CashPayment+ CreditPayment + TicketPayment + OnlinePayment + Debit) Total from Payment where 
            HeaderId = @par1",
                headerId);
            if (result == null) return decimal.Zero;
            return getDecimal(result);

        }

        /// <summary>
        /// Reads Bill directly and uncached, so unlike getSubBill it includes [R] lines.
        /// </summary>
        public DataTable getOrderLines(int headerId)
        {
            return getDataTableDirectly("select * from Bill where HeaderId=@par1", headerId);
        }


        /// <summary>
        /// Returns every line, not totals, of the table's pending sub bills; not cached.
        /// </summary>
        public DataSet getSubBills_AllLines_ThreadSafe(string tableNo)
        {
            return getDataSet(@"select * from BillWithHeader where  ProductName NOT LIKE '%\[R]%' ESCAPE '\' and BillType=@par1 and BillState=@par2 and TableNumber=@par3", null,
                DataService.BILL_TYPE_SUB,
                DataService.BILL_STATE_PENDING, tableNo);
        }

        /// <summary>
        /// [R] table groups are returned only when both the "Reservation" named value is true and
        /// the reservation feature is on; both branches share the cache key "TableGroups".
        /// </summary>
        public DataSet getTableGroups()
        {
            if (DataService.getBoolean(DataService.get().getNamedValue("Reservation")) && FeatureManager.getInstance().isReservationEnabled())
                return getDataSet("select * from TableGroups", "TableGroups");
            else
                return getDataSet("select * from TableGroups where Prefix!='[R]' or Prefix is null", "TableGroups");
        }
        /// <summary>
        /// Returns only groups above lastId with a non-empty prefix other than [R], uncached.
        /// </summary>
        public DataSet getTableGroupsFS(int lastId)
        {
            return getDataSet("select * from TableGroups where ISNULL(Prefix,'')<>'' AND Prefix<>'[R]' and Id>@par1", null, lastId);
        }
        /// <summary>
        /// Returns the first non-deleted user whose Password matches, or null; getDataTable caches
        /// the table per password under "user".
        /// </summary>
        public DataRow getUserRow(string password)
        {
            DataTable tablo = getDataTable(@"select * from [User] where ISNULL(Deleted,0) = 0 AND Password=@par1", "user", 
               password);

            if (tablo == null) return null;
            if (tablo.Rows.Count == 0) return null;

            return tablo.Rows[0];
        }

        
        public DataTable getDataTableDirectly(string p, params object[] args)
        {
            SqlCommand sqlCommand = getSqlCommand(p, args);

            SqlDataAdapter sqlDA = new SqlDataAdapter(sqlCommand);
            DataTable tablo = new DataTable();

            lock (connection)
            {
                sqlDA.Fill(tablo);
            }
            return tablo;
        }

        /// <summary>
        /// Lookup, query and add all happen inside CacheManager's lock, so two callers with the
        /// same key do not both query the database. The key is combined with the arguments, so
        /// "Product" for two different groups makes two entries. A null key always queries and
        /// returns a new DataSet.
        /// </summary>
        public DataSet getDataSet(string sql, string cacheKey, params object[] args)
        {
            lock (CacheManager.getLockObject())
            {
                if (cacheKey != null)
                {
                    cacheKey = CacheManager.getCombinedKey(cacheKey, args);

                    if (CacheManager.contains(cacheKey))
                    {
                        return (DataSet)CacheManager.get(cacheKey);
                    }
                }

                DataSet results = new DataSet();
                results.Tables.Add(getDataTableDirectly(sql, args));

                if (cacheKey != null)
                {
                    CacheManager.add(cacheKey, results);
                }

                return results;
            }
        }
        /// <summary>
        /// Same caching pattern as getDataSet but without CacheManager's lock. Each method casts
        /// the cached object to its own type, so a key used here must not also be used with
        /// getDataSet, or the cast throws InvalidCastException.
        /// </summary>
        private DataTable getDataTable(string p, string cacheKey, params object[] args)
        {
            if (cacheKey != null)
            {
                cacheKey = CacheManager.getCombinedKey(cacheKey, args);

                if (CacheManager.contains(cacheKey))
                {
                    return (DataTable)CacheManager.get(cacheKey);
                }
            }
            DataTable results = getDataTableDirectly(p, args);

            if (cacheKey != null)
            {
                CacheManager.add(cacheKey, results);
            }

            return results;
        }

        public DataSet getUsers()
        {
            return getDataSet("select * from [User] WHERE ISNULL(Deleted,0) = 0", "User");
        }

        /// <summary>
        /// Counts Bom rows for the product; a null result counts as no BOM.
        /// </summary>
        public bool hasBom(string productName)
        {
            object result = getSqlValue("select count(*) from Bom where ProductName=@par1", productName);
            if (result == null) return false;

            return int.Parse(result.ToString()) > 0;
        }

        /// <summary>
        /// The window runs from midnight to 23:59:59 of the given day; a call at 14:30 checks
        /// 00:00:00 through 23:59:59 of that date. NULL Branch and Department compare as empty
        /// strings.
        /// </summary>
        public bool isMaterialTransactionMadeAt(DateTime dateTime, string branch, string department)
        {
            object result = getSqlValue("select count(*) from MaterialTransaction where [Date] >=@par1 and [Date]<=@par2 " +
                " AND ISNULL(Branch,'')=@par3 AND ISNULL(Department,'')=@par4",
                dateTime.Date, dateTime.Date.AddDays(1).AddSeconds(-1), branch, department);

            return int.Parse(result.ToString()) > 0;
        }

        /// <summary>
        /// state adds 1 for an existing TableLock row to the BillHeader term, and the table counts
        /// as locked when the total is 2. A lock held by the logged-in user never blocks them. If
        /// reading the login throws, the catch falls back to the plain state check.
        /// </summary>
        public bool isTableLocked(string tableName, out Locked locked)
        {
            object state = getSqlValue(@"SELECT 
                ISNULL((select TOP 1 1 as RETVAL from TableLock where TableNumber = @par1),0)+
                ISNULL((select TOP 1 1 as RETVAL from BillHeader where BillState = @par2 AND TableNumber = @par1),1)", tableName, DataService.BILL_STATE_PENDING);
            locked = isTableLockedUsers(tableName);

            try
            {
                if (LoginModel.getUserName() == locked.userName && locked.userName != "")
                {
                    return false;
                }

                return (DataService.getInt(state, 0) == 2);
            }
            catch //if login model isnt set
            {
                return (DataService.getInt(state, 0) == 2);
            }
           
        }

        /// <summary>
        /// Same state check as isTableLocked without the logged-in user exemption; locked is filled
        /// only for the caller's information.
        /// </summary>
        public bool isTableLockedTerminal(string tableName, out Locked locked)
        {
            object state = getSqlValue(@"SELECT 
                ISNULL((select TOP 1 1 as RETVAL from TableLock where TableNumber = @par1),0)+
                ISNULL((select TOP 1 1 as RETVAL from BillHeader where BillState = @par2 AND TableNumber = @par1),1)", tableName, DataService.BILL_STATE_PENDING);
            locked = isTableLockedUsers(tableName);
            return (DataService.getInt(state, 0) == 2);
        }

        /// <summary>
        /// With a null cache key this always reads TableLock fresh; when no row exists it returns
        /// an empty user name and false.
        /// </summary>
        public Locked isTableLockedUsers(string tableName)
        {
            DataTable locks = getDataTable(@"select TOP 1 IsNull(UserName, '') UserName, IsNull(Locked, 0) Locked from TableLock where TableNumber = @par1", null, tableName);
            Locked lockedUser = new Locked();

            if(locks == null || locks.Rows.Count == 0)
            {
                lockedUser.userName = "";
                lockedUser.locked = false;
                return lockedUser;
            }

            lockedUser.userName =  getString(locks.Rows[0]["UserName"]);
            lockedUser.locked =  getBoolean(locks.Rows[0]["Locked"]);

            return lockedUser;
        }

        /// <summary>
        /// Sorting by BillState ascending, then newest Id, picks a lower state over state 1, so the
        /// table counts as closed only when that top row has state 1; no header gives 0, which
        /// returns false.
        /// </summary>
        public bool isTableClosed(string tableName)
        {
            object state = getSqlValue(@"select TOP 1 BillState from BillHeader where TableNumber = @par1 order by BillState Asc,Id Desc", tableName);
            return DataService.getInt(state, 0) == 1;

        }

        public bool isTableOccupied(string tableNumber)
        {
            object result = getSqlValue(@"select TOP 1 1 as RETVAL from BillWithHeader
                              where BillState = @par2 AND TableNumber = @par1", tableNumber, DataService.BILL_STATE_PENDING);
            return DataService.getInt(result, 0) > 0;
        }

        /// <summary>
        /// Builds a pipe-delimited list that starts and ends with "|"; tables 5 and 12 give
        /// "|5|12|", so a search for "|5|" cannot match 15, and no tables gives "|". Results are
        /// not cached.
        /// </summary>
        public string getOccupiedTableList()
        {
            DataSet ds = getDataSet(getOccupiedTableListQuery()
                , null,
                DataService.BILL_STATE_PENDING);
            string occupiedTableNumbers = "|";

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                occupiedTableNumbers += ds.Tables[0].Rows[i]["TableNumber"].ToString() + "|";

            }
            return occupiedTableNumbers;
        }

        /// <summary>
        /// With call-waiter enabled, open tables come first (Sira 0), followed by call-waiter
        /// entries from the configured table: '!' prefixes Status 1 and '?' prefixes Status 2. That
        /// table name is concatenated into the SQL. Open headers count only when they have at least
        /// one Bill row.
        /// </summary>
        public static string getOccupiedTableListQuery()
        {
            string sql;
            if (FeatureManager.getInstance().isCallWaiter())
            {
                sql = @"SELECT T.TableNumber
                    FROM (
                    select DISTINCT ISNULL(TableNumber,'NULL') AS TableNumber,0 AS Sira from dbo.BillHeader 
                    where BillState=@par1  AND (SELECT TOP 1 Id froM Bill WHERE Bill.HeaderId = dbo.BillHeader.Id) IS NOT NULL
                    UNION
                    SELECT DISTINCT '!'+ISNULL(MASANO,'NULL') AS TableNumber,1 AS Sira FROM " + FeatureManager.getInstance().getCallWaiterTable() + @"
                    WHERE Isnull(Status,0)=1                    
                    UNION
                    SELECT DISTINCT '?'+ISNULL(MASANO,'NULL') AS TableNumber,2 AS Sira FROM " + FeatureManager.getInstance().getCallWaiterTable() + @"
                    WHERE Isnull(Status,0)=2
                    ) AS T
                    ORDER BY T.Sira,T.TableNumber";
            }
            else
            {
                // This variant checks BillState=0 as a literal and ignores @par1, so headers
                // without any Bill lines are listed too; NULL table numbers appear as 'NULL'.
                sql = @"select DISTINCT ISNULL(TableNumber,'NULL') AS TableNumber from dbo.BillHeader 
--left join Bill on Bill.HeaderId=dbo.BillHeader.Id
where BillHeader.BillState=0 --and BillHeader.BillType=0 --and Bill.Id is not null
ORDER BY ISNULL(TableNumber,'NULL') ";
            }
            return sql;
        }


        /// <summary>
        /// DataTable.Clone copies only the schema, so the row is re-added from ItemArray before the
        /// audit columns are filled and the copy is saved into DeletedBill. The source table must
        /// have HeaderId, OrderId, Aktarildi, BillState, IsSynced and BillType, or the indexer
        /// throws. DeletingUserName, DeletingTime, BillId, DeleteReason, DeleteDetails and
        /// Integration must not already exist, or Columns.Add throws DuplicateNameException; only
        /// DailyNumber is checked first.
        /// </summary>
        public void logOrderDeletion(DataRow dataRow, string deletingUser, string reason, string details, int headerId = 0)
        {
            DataTable clonedTable = dataRow.Table.Clone();
            clonedTable.Rows.Add(dataRow.ItemArray);
            if (headerId > 0)
                clonedTable.Rows[0]["HeaderId"] = headerId;
            clonedTable.Rows[0]["OrderId"] = 0;
            clonedTable.Columns.Add("DeletingUserName", typeof(string));
            clonedTable.Rows[0]["DeletingUserName"] = deletingUser;
            clonedTable.Columns.Add("DeletingTime", typeof(DateTime));
            clonedTable.Rows[0]["DeletingTime"] = DateTime.Now;
            clonedTable.Columns.Add("BillId", typeof(int));
            clonedTable.Rows[0]["BillId"] = dataRow["Id"];
            clonedTable.Columns.Add("DeleteReason", typeof(string));
            clonedTable.Rows[0]["DeleteReason"] = reason;
            clonedTable.Columns.Add("DeleteDetails", typeof(string));
            clonedTable.Rows[0]["DeleteDetails"] = details;
            clonedTable.Columns.Add("Integration", typeof(bool));
            clonedTable.Rows[0]["Integration"] = false;
            clonedTable.Rows[0]["Aktarildi"] = false;
            clonedTable.Rows[0]["BillState"] = 0;
            clonedTable.Rows[0]["IsSynced"] = false;
            if (clonedTable.Columns.IndexOf("DailyNumber") < 0) clonedTable.Columns.Add("DailyNumber", typeof(int));
            clonedTable.Rows[0]["DailyNumber"] = 0;
            if (clonedTable.Rows[0]["BillType"] is DBNull) clonedTable.Rows[0]["BillType"] = -1;

            DataSet data = new DataSet();
            data.Tables.Add(clonedTable);
            saveDataSet("DeletedBill", data);
        }

        /// <summary>
        /// Returns null on success or a message string on failure. The source's pending header is
        /// found first, lines whose product has ProductType 'OransalKuver' are removed, and the
        /// header and prepayments are moved to the target. If the target already had its own
        /// pending normal header, the lines are merged into it and the source header is deleted.
        /// </summary>
        public string moveTableContent(string kaynakMasa, string hedefMasa, string comment)
        {
            if (hedefMasa.Equals(kaynakMasa))
            {
                return "Kaynak ile Hedef Masa Aynı Olamaz";
            }

            // Kaynak Masanın BillHeader.Id si bul           
            int kaynakBillHeaderId = getInt(getSqlValue("select Id from BillHeader where TableNumber=@par1 and BillState=@par2", kaynakMasa, DataService.BILL_STATE_PENDING));
            if (kaynakBillHeaderId == 0)
            {
                return kaynakMasa + " Açık Değil";
            }


            executeSql("delete from Bill where HeaderId=@par1 and ProductId IN \r\n                (Select Id from Product where ProductType='OransalKuver')", kaynakBillHeaderId);


            // Appends the source table name plus comment to each pending line's Comment, cut to
            // 250 characters. For table "5" and comment "->12", an empty Comment becomes "5->12",
            // because LTRIM removes the leading space.
            executeSql(@"update Bill set Aktarildi=0, Comment = LTRIM(SUBSTRING(ISNULL(Comment,'') +' '+@par1,1,250)) where HeaderId in 
            (select Id from BillHeader where BillState=@par2 and TableNumber=@par3) ", kaynakMasa + comment, DataService.BILL_STATE_PENDING, kaynakMasa);


            // After this update the target can hold two pending headers; the next query tells them
            // apart by excluding kaynakBillHeaderId, so it must run after this move.
            executeSql(@"update BillHeader set Aktarildi=0,TableNumber=@par1
                where TableNumber=@par2 and BillState=@par3", hedefMasa, kaynakMasa, DataService.BILL_STATE_PENDING);

            // Ödemeler
            executeSql(@"update PrePayment set Aktarildi=0,TableNumber=@par1
                where TableNumber=@par2", hedefMasa, kaynakMasa);

            int hedefBillHeaderId = getInt(getSqlValue(@"select Id from BillHeader where 
                TableNumber=@par1 and BillType=@par2 and BillState=@par3 and Id<>@par4",
                                                hedefMasa, DataService.BILL_TYPE_NORMAL, DataService.BILL_STATE_PENDING, kaynakBillHeaderId));
            if (hedefBillHeaderId > 0)
            {
                // Kaynak BillHeader silinir tüm içinde. Çünkü hedef masanın hali hazırda yeni bir billheaderi var
                executeSql(@"UPDATE Bill set Aktarildi=0,HeaderId=@par1 where HeaderId=@par2", hedefBillHeaderId, kaynakBillHeaderId);
                executeSql(@"DELETE BillHeader where Id=@par1", kaynakBillHeaderId);
            }

            return null;
        }

        /// <summary>
        /// Deletes every queued DigiPan row whose Message equals the given text.
        /// </summary>
        public void removeDigiPanQueue(string p)
        {
            executeSql("DELETE FROM DigiPan WHERE Message=@par1", p);

        }
        public void saveBillPrinterSettings(DataSet data)
        {
            saveDataSet("BillPrinter", data);
        }

        public void saveBom(string productName, DataSet data)
        {
            deleteBom(productName);
            saveDataSet("Bom", data);
        }

        public void saveCustomerRow(DataRow row)
        {
            int id = getInt(row["Id"]);
            if (id == 0)
            {
                id = getInt(getSqlValue(@"INSERT INTO [Customer]
           (CustomerName
           ,TaxOffice
           ,TaxNumber
           ,Address1
           ,Address2
           ,PhoneNumber
           ,CustomerCode
            ,FullName
            ,DiscountRate
            ,Category
            ,CreditAllowance
            ,Adi, Soyadi, EPosta, TicariSicilNo, IsSynced, IsUpdated)
     VALUES (@par1,@par2,@par3,@par4,@par5,@par6,@par7,@par8,@par9, @par10,@par11,@par12, @par13,@par14,@par15,@par16,@par17);SELECT @@IDENTITY",
        row["CustomerName"], row["TaxOffice"], row["TaxNumber"], row["Address1"],
        row["Address2"], row["PhoneNumber"], row["CustomerCode"], row["FullName"], row["DiscountRate"], 
                    row["Category"], row["CreditAllowance"], row["Adi"], row["Soyadi"], row["EPosta"], row["TicariSicilNo"],
                    false, false));
                row["Id"] = id;
            }
            else
            {
                executeSql(@"UPDATE [Customer] SET Aktarildi=0, [CustomerName] = @par1
      ,[TaxOffice] = @par2 ,[TaxNumber] = @par3
      ,[Address1] = @par4 ,[Address2] = @par5, PhoneNumber=@par6, CustomerCode=@par7, 
        FullName=@par8, DiscountRate=@par9, Category=@par11, CreditAllowance=@par12
        , Adi=@par13, Soyadi=@par14, EPosta=@par15, TicariSicilNo=@par16  WHERE Id=@par10",
        row["CustomerName"], row["TaxOffice"], row["TaxNumber"], row["Address1"],
        row["Address2"], row["PhoneNumber"], row["CustomerCode"], row["FullName"], row["DiscountRate"], id,
        row["Category"], row["CreditAllowance"], row["Adi"], row["Soyadi"], row["EPosta"], row["TicariSicilNo"]);
            }

            CacheManager.setDirty("Customer");
        }

        public int getInt(object o)
        {
            if (o == null) { return 0; }
            if (o is DBNull) { return 0; }
            return int.Parse(o.ToString());
        }
        /// <summary>
        /// Parses with the current culture, the same culture decimal.ToString uses, so a decimal
        /// value round-trips.
        /// </summary>
        private decimal getDecimal(object o)
        {
            if (o == null) { return 0; }
            if (o is DBNull) { return 0; }
            return decimal.Parse(o.ToString());
        }

        public void saveCustomers(DataSet customers)
        {
            saveDataSet("Customer", customers);
        }

        public void saveDeliverers(DataSet dataset_)
        {
            saveDataSet("Deliverer", dataset_);
        }

        public void saveMaterialList(DataSet data)
        {
            saveDataSet("Material", data);
        }

        public void saveMaterialTransaction(DataSet ds)
        {
            saveDataSet("MaterialTransaction", ds);
        }

        /// <summary>
        /// Inside orderLock a guid seen before returns its stored order id without saving again. A
        /// date-validation failure is logged and rethrown before any insert. Every line gets the
        /// new OrderHeader id and the table's pending BillHeader id, and the guid is recorded only
        /// after the lines are saved.
        /// </summary>
        public int saveOrder(lordetra.Data.Order siparis, string guid,bool elTerminali=false)
        {
            lock (orderLock)
            {
                if (saveOrderPreventer.contains(guid))
                {
                    return saveOrderPreventer.getId(guid);
                }

                try
                {
                    validateServerDate(siparis.getData(), "Date", DateTime.Now);
                }catch(Exception hata)
                {
                    LogManager.log(i18n.i18n.t("saveOrder " + hata));
                    throw;
                }
                // Siparis tablosuna insert
                int orderId = getInt(getSqlValue("INSERT INTO OrderHeader (Date, UserName) VALUES (@par1, @par2);SELECT @@IDENTITY", DateTime.Now, siparis.getUserName()));

                //Hedef bill Head al
                var billHeaderId = getBillHeaderId(siparis.getTableNo(), siparis.getTableGroupNo(), false, 0);

                DataSet dt = siparis.getData();

                decimal siparisToplam = 0;

                // Pusula tablosuna insert. Sıralamanın onemli
                for (int i = 0; i < dt.Tables[0].Rows.Count; i++)
                {
                    dt.Tables[0].Rows[i]["OrderId"] = orderId;
                    dt.Tables[0].Rows[i]["HeaderId"] = billHeaderId;
                    if (elTerminali) //El terminalinde zayi ve ikram oldu mu kontrolu yaptığımız zaman
                    {
                        // The handheld marks lines by price: 0.02 becomes Zayi with the price
                        // reset to 0.01, and 0.01 becomes Ikram; the 0.02 check runs first.
                        if (DataService.getDecimal(dt.Tables[0].Rows[i]["Price"], 0) == DataService.getDecimal(0.02)) //Zayi
                        {
                            dt.Tables[0].Rows[i]["Zayi"] = true;
                            dt.Tables[0].Rows[i]["Ikram"] = false;
                            dt.Tables[0].Rows[i]["Price"] = 0.01;
                        }
                        else if (DataService.getDecimal(dt.Tables[0].Rows[i]["Price"], 0) == DataService.getDecimal(0.01)) //İkram
                        {
                            dt.Tables[0].Rows[i]["Ikram"] = true;
                            dt.Tables[0].Rows[i]["Zayi"] = false;
                        }
                    }

                    // Contains, not StartsWith, is checked, and Substring(3) always drops the
                    // first three characters: "wi_123" is stored as "123".
                    if (!string.IsNullOrEmpty(siparis.getExtOrderNo()) && siparis.getExtOrderNo().Contains("wi_"))
                    {
                        dt.Tables[0].Rows[i]["ExtOrderNo"] = siparis.getExtOrderNo().Substring(3);
                    }

                    siparisToplam += DataService.getInt(dt.Tables[0].Rows[i]["Quantity"], 0) * DataService.getDecimal(dt.Tables[0].Rows[i]["Price"], 0);
                }
                saveDataSet("Bill", dt);

                saveOrderPreventer.add(guid, orderId);
                Pos.CashReg.izBirak(siparis.getTableNo());
                
               
                return orderId;
            }
        }
 
        /// <summary>
        /// Returns the table's pending normal header and creates one when none exists. On creation,
        /// a fiscal receipt is started unless the Ingenico setting is 1, and the daily number comes
        /// from dbo.getDailyBillNumber. RestOrderNumber is then set to newNumber, which stays 0
        /// here. With fisNoGuncelle on an existing header, a new receipt number is started and
        /// stored. If no id comes back, an ApplicationException is thrown.
        /// </summary>
        public int getBillHeaderId(string tableNo, string groupId = null, bool fisNoGuncelle = false, int nPeople = 0)
        {
            object billHeaderId = getSqlValue(@"select Id from BillHeader 
                where 
                BillType=@par1 and 
                BillState=@par2 and
                TableNumber = @par3", DataService.BILL_TYPE_NORMAL, DataService.BILL_STATE_PENDING, tableNo);

            if (DataService.getInt(billHeaderId, -1) == -1)
            {
                int newNumber = 0;

                //sıfır ise bir yap komple
                if (FeatureManager.getInstance().GetRestOrderNumber() == "0")
                {
                    DataService.getLocalSettings().setValue("RestOrderNumber", "1");
                }

                //tarih sıfır ise bir yap komple
                if (FeatureManager.getInstance().GetRestOrderDate() == "0")
                    DataService.getLocalSettings().setValue("RestOrderDate", DateTime.Now.ToString());


                //şuandaki tarih kaydedilmiş tarihten farklıysa bir yap komple
                if ((DateTime.Now - Convert.ToDateTime(FeatureManager.getInstance().GetRestOrderDate())).TotalDays >= 1)
                {
                    DataService.getLocalSettings().setValue("RestOrderNumber", "1");
                }

                string fisNo = "";
                if (!(DataService.getCfgInt("Ingenico", 0) == 1))
                    fisNo = Pos.CashReg.startFis(tableNo);


                billHeaderId = getSqlValue(@"INSERT INTO BillHeader (BillType, BillState, TableNumber, Persons,Fisno,DailyBillNumber,TableGroupId)
                                       VALUES (@par1, @par2, @par3, @par4, @par5,dbo.getDailyBillNumber(),@par6);select @@IDENTITY",
                                             DataService.BILL_TYPE_NORMAL, DataService.BILL_STATE_PENDING, tableNo, nPeople, fisNo, groupId);

                DataService.getLocalSettings().setValue("RestOrderNumber", newNumber.ToString());
                DataService.getLocalSettings().setValue("RestOrderDate", DateTime.Now.ToString());
            }
            else if (fisNoGuncelle)
            {
                string fisNo = Pos.CashReg.startFis(tableNo);
                getSqlValue("UPDATE BillHeader set Fisno =@par1 where Id =@par2", fisNo, billHeaderId);
            }

            if (DataService.getInt(billHeaderId, -1) == -1)
            {
                throw new ApplicationException("Yeni bir pusula başlığı oluşturualamadi.");
            }

            return DataService.getInt(billHeaderId, -1);
        }

        /// <summary>
        /// Same lookup as getBillHeaderId without creating anything; returns -1 when the table has
        /// no pending normal header.
        /// </summary>
        public int getBillHeader(string tableNo)
        {
            object billHeaderId = getSqlValue(@"select Id from BillHeader 
                where 
                BillType=@par1 and 
                BillState=@par2 and
                TableNumber = @par3", DataService.BILL_TYPE_NORMAL, DataService.BILL_STATE_PENDING, tableNo);

            return DataService.getInt(billHeaderId, -1);
        }

        /// <summary>
        /// True only when the header's state is 1; a missing header reads as 0 and returns false.
        /// </summary>
        public bool getMasaKapaliMi(int headerId)
        {
            object durum = getSqlValue("select BillState from BillHeader where  Id=@par1",
            headerId);

            return DataService.getInt(durum, 0) == 1;
        }

        /// <summary>
        /// Takes the latest fieldName value among non-deleted rows, raises it to at least dateTime,
        /// then adds 30 minutes. Any Bill dated after that limit throws DateLockException carrying
        /// that date. With now at 10:00 and rows at 09:50, the limit is 10:30, and a bill dated
        /// 11:00 would throw. dataSet must contain at least one table when it is not null.
        /// </summary>
        public void validateServerDate(DataSet dataSet, string fieldName, DateTime dateTime)
        {
            DateTime lastBillHar = DateTime.MinValue;
            if (dataSet != null)
            {
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    if (row.RowState == DataRowState.Deleted) continue;
                    if (row[fieldName] != null)
                    {
                        DateTime serverDate = DataService.StringToDateTime(row[fieldName].ToString());
                        if (serverDate > lastBillHar)
                        {
                            lastBillHar = serverDate;
                        }
                    }
                }
            }

            if (lastBillHar < dateTime)
            {
                lastBillHar = dateTime;
            }

            if (lastBillHar != DateTime.MinValue)
            {
                lastBillHar = lastBillHar.AddMinutes(30);
                object result = getSqlValue("select TOP 1 Date from Bill WHERE Date>@par1 ORDER BY [Date] DESC", lastBillHar);
                if (result != null)
                {
                    if (result is DBNull) result = null;
                }
                if (result != null)
                {
                    throw new lordetra.Exceptions.DateLockException(result);
                }
            }

        }

        public void saveOrderPrinterSettings(DataSet data)
        {
            saveDataSet("OrderPrinter", data);
        }
    }
}

/*
 * Part of SqlData that turns point-of-sale actions into SQL Server reads and writes through the
 * class helpers executeSql, getSqlValue, getDataSet, getDataTable and saveDataSet, passing values
 * as @par1, @par2 and so on in argument order. It records collections and debit payments, lists
 * payment methods and product choices, tracks kitchen readiness on Bill rows, finds customers,
 * builds occupied-table lists, queries bill-of-materials costs and saves an order's lines.
 * saveBillData is the busiest path: under orderLock it skips a guid it has already seen, inserts
 * an OrderHeader, copies the order's rows by position into a fixed Bill schema and saves them. The
 * ready-order methods form a cycle: setReadyOrder raises a line's isReady and clears isSee,
 * getReadyOrder(userName) lists unseen lines, and updateReadyOrderStatus marks one as seen.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using lordetra.Data;
using lordetra.Model;
using lordetra.Model.Debit;
using dortarel.Pos;
using dortarel.Model.Campaign;
using lordetra.Exceptions;
using lordetra.Log;
using dortarel.server.Json;

namespace dortarel.server
{
    public partial class SqlData
    {
        public int kisisayisi;
        private SqlConnection connection;
        /// <summary>
        /// Product set held by this instance; clearProduct sets it back to null.
        /// </summary>
        DataSet products;
        DataSet productsEqu;
        SqlRowUpdatingEventArgs exx;
        private IDataServiceProgressViewer progressViewer;
        private SqlTransaction trans;
        JsonHandler jsonHandler;
        private OrderModel m_model;
        /// <summary>
        /// Serializes saveBillData per instance, so the guid check, the inserts and the recording
        /// of the guid happen as one step and two calls with the same guid cannot both write.
        /// </summary>
        Object orderLock = new Object();
        /// <summary>
        /// Maps a request guid to the orderId it produced, so a repeated save returns the first id;
        /// constructed with 100.
        /// </summary>
        private RepeatativeRequestPreventer<int> saveOrderPreventer = new RepeatativeRequestPreventer<int>(100);
        /// <summary>
        /// Lock and preventer pairs declared in the same pattern as orderLock and
        /// saveOrderPreventer, each preventer constructed with 10 and keyed by DataSet.
        /// </summary>
        Object savePendingBillLock = new Object();
        private RepeatativeRequestPreventer<DataSet> savePendingBillPreventer = new RepeatativeRequestPreventer<DataSet>(10);
        Object saveSubBillLock = new Object();
        private RepeatativeRequestPreventer<DataSet> saveSubBillPreventer = new RepeatativeRequestPreventer<DataSet>(10);
        bool isPersonNamesViewExists = true;

        /// <summary>
        /// Reachable only from this assembly or from subclasses.
        /// </summary>
        protected internal SqlData()

        {
        }
        

        /// <summary>
        /// Stamps the row with the current time and the logged-in user's name, so callers pass only
        /// the amounts, the deliverer and the sub type.
        /// </summary>
        public void addCollectFromDeliverers(string deliverer, decimal cashPayment, decimal creditPayment, decimal ticketPayment, decimal discountTotal, string subType)
        {
            executeSql(@"insert into Collect (Deliverer, CashPayment, 
            CreditPayment, TicketPayment, PaymentTime,ReceivedByUserName, Discount, SubType) values 
            (@par1, @par2, @par3, @par4, @par5, @par6, @par7, @par8)", new object[] { deliverer, cashPayment, creditPayment, ticketPayment, DateTime.Now, LoginModel.getUserName(), discountTotal, subType });
        }

        public void clearProduct()
        {
            products = null;
        }

        /// <summary>
        /// Treats both null and an empty string as missing, so a stored "" also yields defv.
        /// </summary>
        public String getNamedValueDef(string valTag, string defv)
        {
            String s = getNamedValue(valTag);
            if (s == null || s.Length == 0)
            {
                return defv;
            }

            return s;
        }

        /// <summary>
        /// Same columns and stamping as addCollectFromDeliverers, but the row goes to CollectPaid
        /// instead of Collect.
        /// </summary>
        internal void addPadCollectFromDeliverers(string deliverer, decimal cashPayment, decimal creditPayment, decimal ticketPayment, decimal discountTotal, string subType)
        {
            executeSql(@"insert into CollectPaid (Deliverer, CashPayment, 
            CreditPayment, TicketPayment, PaymentTime,ReceivedByUserName, Discount, SubType) values 
            (@par1, @par2, @par3, @par4, @par5, @par6, @par7, @par8)", new object[] { deliverer, cashPayment, creditPayment, ticketPayment, DateTime.Now, LoginModel.getUserName(), discountTotal, subType });
        }

        public int addDebitPayment(DebitPayment p)
        {
            // OUTPUT INSERTED.Id makes the insert return the new identity as a scalar, so no
            // second query is needed.
            Object Ido = getSqlValue(@"insert into DebitPayment 
            (CustomerName, Date, CashPayment, CreditPayment, TicketPayment, ReceivedByUserName, Discount, Description)
            OUTPUT INSERTED.Id values
            (@par1, @par2, @par3, @par4, @par5, @par6, @par7, @par8)", new object[] { p.Customer.CustomerName, DateTime.Now, p.Cash, p.Credit, p.Ticket, LoginModel.getUserName(), p.Discount, p.Description });

            // don't just delete as you may want to use Paid Column for revorks
            executeSql("update PhoneOrderHeader SET Paid=1 WHERE HeaderId=@par1", new object[] { p.HeaderId });
            // The Paid update above has already run by this point, even when no id came back.
            if (Ido == null) throw new NullReferenceException("Kaydedilen satirin Indsi null geldi.");
            return DataService.getInt(Ido, 0);
        }

        /// <summary>
        /// Null or empty messages are dropped without touching the database.
        /// </summary>
        public void addDigiPanQueue(string p)
        {
            if (String.IsNullOrEmpty(p)) return;
            executeSql("insert into DigiPan (Message,[Date]) values (@par1,@par2)", new object[] { p, DateTime.Now });
        }

        /// <summary>
        /// Looks up the pending header of the given bill type for the table, closes it through the
        /// int overload and returns its id; a table with no pending header of that type raises
        /// TableNotOccupiedException.
        /// </summary>
        private int closeBill(String tableNumber, int billType)
        {
            Object obj = getSqlValue(@"select Id from BillHeader where BillState = @par1 
            and BillType=@par3 
            and TableNumber = @par2", new object[] { DataService.BILL_STATE_PENDING, tableNumber, billType });
            if (obj == null)
            {
                throw new TableNotOccupiedException(tableNumber + " masası açık değil.");
            }
            closeBill(DataService.getInt(obj, 0));
            return (int)obj;
        }

        /// <summary>
        /// Returns zero when no customer matches the name; otherwise CreditAllowance, with zero as
        /// the fallback handed to getDecimal.
        /// </summary>
        internal decimal getAccountCredit(String custName)
        {
            DataRow rcust = findCustomerByName(custName);
            if (rcust == null) return Decimal.Zero;
            return DataService.getDecimal(rcust["CreditAllowance"], Decimal.Zero);
        }

        public DataSet getFavorites()
        {
            // ISNULL turns a null Favorites into '', so null groups are kept while values starting
            // with '$' are excluded; groups are ordered by the smallest Order value among their
            // products.
            return getDataSet(@"
                            SELECT 
	                            Product.Favorites
                            FROM Product
                            WHERE NOT (ISNULL(Product.Favorites,'') LIKE '$%')
                            GROUP BY Product.Favorites
                            ORDER BY MIN(Product.[Order])
            ", "Favorites");
        }

        public DataSet getPaymentMethodsGroupBy()
        {
            var dataset = getDataSet(@"
                            SELECT 
	                            PaymentGroup
                            FROM PaymentMethods
							group by PaymentGroup
                          Order by PaymentGroup", null);
            return dataset;
        }
        public DataSet getPaymentMethods()
        {
            var dataset = getDataSet(@"
                            SELECT 
	                            *
                            FROM PaymentMethods
                          Order by PaymentGroup, PaymentMethod", null);
            return dataset;
        }

        /// <summary>
        /// A row matches when its VisibleType (null read as 0) equals visibleType or is 0, so type
        /// 0 rows appear for every caller; with visibleType 2, rows of type 2 and type 0 come back.
        /// </summary>
        public DataSet getPaymentMethods(string paymentGroup, int visibleType=0)
        {
            var dataset = getDataSet(@"
                            SELECT 
	                            *
                            FROM PaymentMethods WHERE PaymentGroup=@par1 and (Isnull(VisibleType,0)=@par2 or (Isnull(VisibleType,0)=0)) Order by PaymentGroup, PaymentMethod", null, paymentGroup,visibleType);
            return dataset;
        }

        /// <summary>
        /// True when at least one Choice1 row belongs to the product; a null count falls back to 0,
        /// giving false.
        /// </summary>
        public Boolean getProductIsThereChoice1(int productId)
        {
            Object Ido = getSqlValue("Select Count(Id) from Choice1 Where ProductId=@par1", (object)productId);
            return DataService.getInt(Ido, 0) > 0;
        }

        public Boolean getChoice1IsThereChoice2(int choice1Id)
        {
            Object Ido = getSqlValue("Select Count(Id) from Choice2 Where Choice1Id=@par1", (object)choice1Id);
            return DataService.getInt(Ido, 0) > 0;
        }
        public DataSet getSelectedChoice1(int choiceId)
        {
            return getDataSet("SELECT * FROM Choice1 WHERE Id=@par1",null, choiceId);
        }

        public DataSet getSelectedChoice2(int choiceId)
        {
            return getDataSet("SELECT * FROM Choice2 WHERE Id=@par1", null, choiceId);
        }

        /// <summary>
        /// Covers lines dated yesterday or today (both sides cast to date) with isReady 0 or 1 and
        /// ProductId other than 1; NOLOCK reads without waiting on writers, so rows from
        /// uncommitted transactions can appear.
        /// </summary>
        public DataSet getNotReadyOrder()
        {
            return getDataSet(@"
                            SELECT dbo.BillHeader.TableNumber, dbo.BillHeader.BillState, dbo.BillHeader.BillType, dbo.BillHeader.SubBillNo, dbo.BillHeader.PaymentId, dbo.BillHeader.Persons, dbo.BillHeader.Fisno, dbo.BillHeader.DailyBillNumber, 
dbo.BillHeader.TableGroupId, dbo.Bill.Id, dbo.Bill.Date, dbo.Bill.UserName, dbo.Bill.ProductName, dbo.Bill.ProductId, dbo.Bill.Choice1Id, dbo.Bill.Choice2Id, dbo.Bill.Options, dbo.Bill.Price, dbo.Bill.Quantity, dbo.Bill.Comment, 
dbo.Bill.HeaderId, dbo.Bill.OrderId, dbo.Bill.CampaignSold, dbo.Bill.CampaignFree, dbo.Bill.Canceling, dbo.Bill.OriginalPrice, dbo.Bill.Printed, dbo.Bill.OrderState, dbo.Bill.CampaignDetailId, dbo.Bill.isReady, dbo.Bill.isSee, dbo.Bill.ReadyDate, 
dbo.Bill.UserK, dbo.Bill.Aktarildi, dbo.Bill.ExtOrderNo, dbo.Bill.IsSynced, dbo.Bill.IsUpdated
FROM dbo.Bill WITH (NOLOCK)
LEFT JOIN dbo.BillHeader  WITH (NOLOCK)  ON dbo.Bill.HeaderId = dbo.BillHeader.Id 
          WHERE Cast([Date] as Date) between  Cast(getdate()-1 as Date) and Cast(getdate() as Date) and
          Bill.ProductId <> 1 and                
                         (isReady=0 or isReady=1)", null);
        }

        /// <summary>
        /// Only today's lines with isReady 2; the LEFT JOIN keeps a Bill line even when its header
        /// is missing, with null header columns.
        /// </summary>
        public DataSet getReadyOrder()
        {
            return getDataSet(@"
                            SELECT dbo.BillHeader.TableNumber, dbo.BillHeader.BillState, dbo.BillHeader.BillType, dbo.BillHeader.SubBillNo, dbo.BillHeader.PaymentId, dbo.BillHeader.Persons, dbo.BillHeader.Fisno, dbo.BillHeader.DailyBillNumber, 
dbo.BillHeader.TableGroupId, dbo.Bill.Id, dbo.Bill.Date, dbo.Bill.UserName, dbo.Bill.ProductName, dbo.Bill.ProductId, dbo.Bill.Choice1Id, dbo.Bill.Choice2Id, dbo.Bill.Options, dbo.Bill.Price, dbo.Bill.Quantity, dbo.Bill.Comment, 
dbo.Bill.HeaderId, dbo.Bill.OrderId, dbo.Bill.CampaignSold, dbo.Bill.CampaignFree, dbo.Bill.Canceling, dbo.Bill.OriginalPrice, dbo.Bill.Printed, dbo.Bill.OrderState, dbo.Bill.CampaignDetailId, dbo.Bill.isReady, dbo.Bill.isSee, dbo.Bill.ReadyDate, 
dbo.Bill.UserK, dbo.Bill.Aktarildi, dbo.Bill.ExtOrderNo, dbo.Bill.IsSynced, dbo.Bill.IsUpdated
FROM dbo.Bill WITH (NOLOCK)
LEFT JOIN dbo.BillHeader  WITH (NOLOCK)  ON dbo.Bill.HeaderId = dbo.BillHeader.Id 
           WHERE Cast([Date] as Date) = Cast(getdate() as Date) and Bill.ProductId <> 1 
                             and isReady=2", null);
        }

        /// <summary>
        /// Both branches write the same values: isReady becomes status, isSee is reset to 0 so
        /// getReadyOrder(userName) shows the line again, and UserK and ReadyDate record who changed
        /// it and when.
        /// </summary>
        public void setReadyOrder(int status,int Id)
        {
            if (status == 1)   // status 1 mutfaktan hazır haberi geldi. status 2 ürünün teslim edildiğini gösteriyor. barda göstermek için.   
                executeSql("Update Bill set isSee=@par1, isReady=@par2, UserK=@par3,ReadyDate=@par4 where  Id=@par5 ", new object[] {  0,status ,LoginModel.getUserName(), DateTime.Now, Id });
            else
                executeSql("Update Bill set isSee=@par1, isReady=@par2, UserK=@par3,ReadyDate=@par4 where  Id=@par5 ", new object[] { 0, status, LoginModel.getUserName(), DateTime.Now, Id });
        }

        /// <summary>
        /// Joins the bill line's UserName to the User table; returns null when the line does not
        /// exist or its user has no row.
        /// </summary>
        public string getSorumluPassword(int Id)
        {
            Object Ido = getSqlValue("select [User].Password from Bill,[User] where Bill.UserName=[User].UserName and Bill.Id=@par1", (object)Id);
            if (Ido == null)
            {
                return null;
            }
            return Ido.ToString();
        }

        /// <summary>
        /// Lists the user's open lines (BillState 0, Quantity above 0) whose isReady is 1 or 2 and
        /// that have not been seen; updateReadyOrderStatus takes a line out of this list by setting
        /// isSee to 1.
        /// </summary>
        public DataSet getReadyOrder(string userName)
        {
            return getDataSet(@"
                            SELECT 
	                            Id,TableNumber,ProductName,isReady
                            FROM BillWithHeader WHERE UserName=@par1 and BillState=0 and isSee=0 and Quantity>0 and (isReady=1 or isReady=2) ",null,userName);
        }

        public void updateReadyOrderStatus(string Id)
        {
            executeSql("Update Bill set isSee=1 where Id=@par1 ", new object[] { Id });
        }

        /// <summary>
        /// Only headers with BillState 0 are removed; their Bill lines are left in place.
        /// </summary>
        public void deleteBillHeader(string tableNo)
        {
            executeSql("delete from BillHeader where BillState=0 and TableNumber=@par1", new object[] { tableNo });
        }

     

        public void deleteBillPuan(int headerId)
        {
            executeSql("delete from Bill where HeaderId=" + headerId, new object[0]);
        }

        public int getBillCount(int headerId)
        {
            int count = getInt(getSqlValue("Select Count(Id) from Bill where HeaderId=@par1", (object)headerId));
            return count;
        }

        public DataSet getBillHeaderData(int headerId)
        {
            // Adds an empty TableNumber column so the result carries that column even though Bill
            // rows hold none.
            return getDataSet(@"Select *, '' TableNumber from Bill where HeaderId=@par1",null, headerId);
        }

        /// <summary>
        /// Returns the new OrderHeader id; a guid already recorded returns the id saved for it
        /// earlier with no new rows written.
        /// </summary>
        public int saveBillData(Order siparis, int porderId, int pheaderId, string guid)
        {
            lock (orderLock)
            {
                if (saveOrderPreventer.contains(guid))
                {
                    return saveOrderPreventer.getId(guid);
                }
                try
                {
                    // A date problem is logged and rethrown before any insert, so nothing is
                    // written for that order.
                    validateServerDate(siparis.getData(), "Date", DateTime.Now);
                }
                catch (Exception x)
                {
                    LogManager.log(i18n.i18n.t("saveOrder " + x));
                    throw;
                }
                // Runs the insert and SELECT @@IDENTITY in one batch, so the new identity comes
                // back as the scalar.
                int orderId = getInt(getSqlValue("INSERT INTO OrderHeader (Date, UserName) VALUES (@par1, @par2);SELECT @@IDENTITY",
                    new object[] { DateTime.Now, siparis.getUserName() }));
                Object ho = getBillHeaderId(siparis.getTableNo(), siparis.getTableGroupNo(), false, 0);

                // Target schema for the Bill save; column order matters because rows are filled by
                // position below.
                DataSet clonedDataSet = new DataSet();
                clonedDataSet.Tables.Add(new DataTable("Order"));
                clonedDataSet.Tables[0].Columns.Add("Id", typeof(int));
                clonedDataSet.Tables[0].Columns["Id"].AutoIncrement = true;
                clonedDataSet.Tables[0].Columns.Add("Date", typeof(DateTime));
                clonedDataSet.Tables[0].Columns.Add("UserName", typeof(string));
                clonedDataSet.Tables[0].Columns.Add("TableNumber", typeof(string));
                clonedDataSet.Tables[0].Columns.Add("ProductName", typeof(string));
                clonedDataSet.Tables[0].Columns.Add("ProductId", typeof(int));
                clonedDataSet.Tables[0].Columns.Add("Choice1Id", typeof(int));
                clonedDataSet.Tables[0].Columns.Add("Choice2Id", typeof(int));
                clonedDataSet.Tables[0].Columns.Add("Options", typeof(string));
                clonedDataSet.Tables[0].Columns.Add("Price", typeof(decimal));
                clonedDataSet.Tables[0].Columns.Add("Quantity", typeof(decimal));
                clonedDataSet.Tables[0].Columns.Add("Comment", typeof(string));
                clonedDataSet.Tables[0].Columns.Add("HeaderId", typeof(int));
                clonedDataSet.Tables[0].Columns.Add("OrderId", typeof(int));
                clonedDataSet.Tables[0].Columns.Add("OriginalPrice", typeof(decimal));
                clonedDataSet.Tables[0].Columns.Add("Printed", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("OrderState", typeof(int));
                clonedDataSet.Tables[0].Columns.Add("CampaignFree", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("CampaignSold", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("Canceling", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("Aktarildi", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("CampaignDetailId", typeof(int));
                clonedDataSet.Tables[0].Columns.Add("isReady", typeof(int));
                clonedDataSet.Tables[0].Columns.Add("isSee", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("ReadyDate", typeof(DateTime));
                clonedDataSet.Tables[0].Columns.Add("UserK", typeof(string));
                clonedDataSet.Tables[0].Columns.Add("ExtOrderNo", typeof(string));
                clonedDataSet.Tables[0].Columns.Add("IsSynced", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("IsUpdated", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("VatRate", typeof(decimal));
                clonedDataSet.Tables[0].Columns.Add("Zayi", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("Ikram", typeof(bool));
                clonedDataSet.Tables[0].Columns.Add("MenuName", typeof(string));
                clonedDataSet.Tables[0].Columns.Add("MenuSiraNo", typeof(int));
                clonedDataSet.Tables[0].Columns.Add("AktarimDurumu", typeof(int));

                DataSet streamDataSet = siparis.getData(); 


                // Column j of each output row takes value j of the source row, so the order's
                // table must list at least these 35 columns in this same order; fewer columns make
                // the row indexer throw.
                for (int i = 0; i < streamDataSet.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = clonedDataSet.Tables[0].NewRow();

                    for (int j = 0; j < clonedDataSet.Tables[0].Columns.Count; j++)
                    {
                        dr[clonedDataSet.Tables[0].Columns[j].ColumnName] = streamDataSet.Tables[0].Rows[i][j];
                    }
                   
                    // Id, OrderId and HeaderId are overwritten whatever the source row held, tying
                    // every line to the new order and to the table's header.
                    dr["Id"] = 0;
                    dr["OrderId"] = orderId;
                    dr["HeaderId"] = ho;

                    // The check is Contains, and three leading characters are then cut: "wi_123"
                    // is stored as "123".
                    if (!String.IsNullOrEmpty(siparis.getExtOrderNo()) && siparis.getExtOrderNo().Contains("wi_"))
                    {
                        dr["ExtOrderNo"] = siparis.getExtOrderNo().Substring(3);
                    }
                    clonedDataSet.Tables[0].Rows.Add(dr);
                }

                saveDataSet("Bill", clonedDataSet);

                // The guid is recorded only after saveDataSet succeeds, so a failed save can be
                // retried with the same guid.
                saveOrderPreventer.add(guid, orderId);

                CashReg.izBirak(siparis.getTableNo());
                return orderId;
            }
        }

        /// <summary>
        /// Removes Bom rows for the name and each of its dot-separated ancestors: "A.B.C" has two
        /// dots, so the loop runs three times and deletes "A.B.C", then "A.B", then "A".
        /// </summary>
        public void deleteBom(String productName)
        {
            // must try from child to parent!
            int dotCount = productName.Count(x => x == '.');

            String t = productName;
            for (int i = 0; i <= dotCount; i++)
            {
                executeSql("delete from Bom where ProductName=@par1", new object[] { t });
                t = t.Substring(0, t.LastIndexOf('.') > -1 ? t.LastIndexOf('.') : t.Length - 1);
            }
        }


        /// <summary>
        /// Deletes Bill lines first, then the PhoneOrderHeader row, then the BillHeader, all keyed
        /// by the same header id.
        /// </summary>
        public void deletePhoneOrder(int headerId)
        {
            executeSql("delete from Bill where HeaderId=@par1", new object[] { headerId });
            executeSql("delete from PhoneOrderHeader where HeaderId=@par1", new object[] { headerId });
            executeSql("delete from BillHeader where Id=@par1", new object[] { headerId });
        }

        /// <summary>
        /// Starts the runner and returns at once, so the caller receives no result from the
        /// statement.
        /// </summary>
        public void executeSqlAsync(String sqlCommand, params object[] args)
        {
            AsyncSqlRunner runner = new AsyncSqlRunner(sqlCommand, args);
            runner.start();
        }

        /// <summary>
        /// Child rows (Choice1, Choice2, Options and campaign entries) go first; the product row is
        /// then marked deleted and its table saved, which sends that deletion to the database.
        /// </summary>
        public void deleteProduct(Product urun)
        {
            executeSql("delete Choice1 where ProductId=@par1", new object[] { urun.Id });
            executeSql("delete Choice2 where ProductId=@par1", new object[] { urun.Id });
            executeSql("delete Options where ProductId=@par1", new object[] { urun.Id });
            new CampaignModel().DeleteCampaignProduct(urun.Id);
            urun.HeaderRow.Delete();
            saveDataTable("Product", urun.HeaderRow.Table);
        }

        public void deleteSubBill(int headerId)
        {
            executeSql("delete from Bill where HeaderId=@par1", new object[] { headerId });
            executeSql("delete from BillHeader where Id=@par1", new object[] { headerId });
        }

        /// <summary>
        /// Reads only the customer name stored by setPreAssignedCust; the id stored under
        /// PRE_CUSTID_ is not returned here.
        /// </summary>
        public String getPreAssignedCust(String tableNumberp)
        {

            return getNamedValue("PRE_CUST_" + tableNumberp);
        }

        /// <summary>
        /// Fills list with one string per occupied TableNumber whose name contains tablePrefix and
        /// returns that same table; list must accept a string in its first column.
        /// </summary>
        public DataTable fillOccupiedTableList(DataTable list, String tablePrefix)
        {
            String sql = "";
            // Default query: pending headers of any type except phone orders, copied to a temp
            // table and listed in TableNumber order.
            if (FeatureManager.getInstance().isPaymentTransferEnabled())
            {
                sql = @"select* into #bheader from BillHeader where TableNumber like @par1 and BillState=@par2 and BillType<> @par3
            select distinct TableNumber from #bheader bh left join  Bill B  on B.HeaderId=BH.Id
            UNION
            select distinct TableNumber from #bheader bh left join  Bill B  on B.HeaderId=BH.Id
            and TableNumber in (select Distinct TableNo from Payment where (ReceivedByUserName = 'ingenico' OR ReceivedByUserName = 'profilo') ) ORDER BY TableNumber

            drop table #bheader";
            }
            else
            {
                sql = @"select* into #bheader from BillHeader where TableNumber like @par1 and BillState=@par2 and BillType<> @par3 
                select distinct TableNumber from #bheader bh left join  Bill B  on B.HeaderId=BH.Id ORDER BY TableNumber
                drop table #bheader ";
            }

            // Sort mode 1 replaces the query chosen above and orders tables by the date of their
            // latest Bill line instead of by name.
            if (FeatureManager.getInstance().getCustomTableListSortMode() == 1)
            {
                if (FeatureManager.getInstance().isPaymentTransferEnabled())
                {
                    // The second UNION branch adds tables whose closed headers (@par4, @par5) have
                    // a Payment row taken by either of the two listed receiver names; it does not
                    // filter by tablePrefix.
                    sql = @"select distinct TableNumber, max(BB.LastOrder) LastOrder FROM BillHeader as BH
                     CROSS APPLY(SELECT TOP 1[Date] LastOrder FROM Bill
                     WHERE Bill.HeaderId = BH.Id  ORDER BY[Date] DESC ) BB
                     where TableNumber like @par1 and BillState=@par2 and BillType <> @par3
                     group by TableNumber
                     UNION
                     select distinct TableNumber, max(BB.LastOrder) LastOrder FROM BillHeader as BH
                     CROSS APPLY(SELECT TOP 1[Date] LastOrder FROM Bill
                     WHERE Bill.HeaderId = BH.Id  ORDER BY[Date] DESC ) BB
                     where BillState=@par4 and BillType <> @par5
                     and TableNumber in (select Distinct TableNo from Payment where (ReceivedByUserName = 'ingenico' OR ReceivedByUserName = 'profilo') )
                     group by TableNumber order by LastOrder ";
                }
                else
                {
                    sql = @"select* into #bheader from BillHeader where TableNumber like @par1 and BillState=@par2 and BillType<> @par3
                select distinct TableNumber, max(BB.LastOrder) LastOrder FROM #bheader as BH
                CROSS APPLY(SELECT TOP 1[Date] LastOrder FROM Bill
                WHERE Bill.HeaderId = BH.Id  ORDER BY[Date] DESC ) BB
                --where TableNumber like @par1 and BillState=@par2 and BillType <> @par3
                group by TableNumber order by LastOrder  
                
                drop table #bheader ";
                }

            }

            // All five values are passed every time; queries that use only @par1 to @par3 ignore
            // the other two.
            DataTable dt = getDataTable(
                sql,
                null,
                "%" + tablePrefix + "%", DataService.BILL_STATE_PENDING, DataService.BILL_TYPE_PHONE_ORDER, DataService.BILL_STATE_CLOSED, DataService.BILL_TYPE_PHONE_ORDER);

            foreach (DataRow r in dt.Rows)
            {
                list.Rows.Add(new object[]{
                    r["TableNumber"].ToString()
                });
            }
            return list;
        }

        /// <summary>
        /// Stores the name and the id under separate keys built from the table number; custId
        /// defaults to an empty string.
        /// </summary>
        public void setPreAssignedCust(String tableNumberp, String customerName, string custId = "")
        {
            DataService.get().setNamedValue("PRE_CUST_" + tableNumberp, customerName, false);
            DataService.get().setNamedValue("PRE_CUSTID_" + tableNumberp, custId, false);
        }

        public DataRow findCustomerById(int id)
        {
            DataSet ds = getDataSet("select * from Customer where Id = @par1", null, id);
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }

            return ds.Tables[0].Rows[0];
        }

        /// <summary>
        /// When no customer has the id, returns a new detached row carrying the Customer columns;
        /// it is not added to the table or saved.
        /// </summary>
        public DataRow findCustomerOrEmptyById(int id)
        {
            DataSet ds = getDataSet("select * from Customer where Id = @par1", null, id);
            if (ds.Tables[0].Rows.Count == 0)
            {
                var newRow = ds.Tables[0].NewRow();
                return  newRow;
            }

            return ds.Tables[0].Rows[0];
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside the quoted literal of a DataTable.Select
        /// filter: a'b becomes a''b.
        /// </summary>
        private static String escapeFilterValue(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Filters the full customer set in memory and returns the first row whose CustomerName or
        /// FullName equals the text, or null when none match.
        /// </summary>
        public DataRow findCustomerByName(String cariUnvan)
        {
            DataSet ds = getCustomers();
            DataRow[] rows = ds.Tables[0].Select("CustomerName='" + escapeFilterValue(cariUnvan) + "' or FullName='" + escapeFilterValue(cariUnvan) + "'");
            if (rows.Length == 0)
            {
                return null;
            }
            return rows[0];
        }

        public DataRow findCustomerByTaxNumber(String taxNumber)
        {
            DataSet ds = getCustomers();
            DataRow[] rows = ds.Tables[0].Select("TaxNumber='" + escapeFilterValue(taxNumber) + "'");
            if (rows.Length == 0)
            {
                return null;
            }
            return rows[0];
        }

        public DataRow findCustomerByCustomerCode(String cardNo)
        {
            DataSet ds = getCustomers();
            DataRow[] rows = ds.Tables[0].Select("CustomerCode='" + escapeFilterValue(cardNo) + "'");
            if (rows.Length == 0)
            {
                return null;
            }
            return rows[0];
        }

        /// <summary>
        /// ESCAPE '\' makes \[ a literal bracket, so lines whose ProductName contains "[R]" are
        /// left out; a null BillType counts as 0, and only types 0 and 1 are kept.
        /// </summary>
        public DataSet getActiveOrders()
        {
            return getDataSet("select * from BillWithHeader where  ProductName NOT LIKE '%\\[R]%' ESCAPE '\\' and BillState=@par1 AND ISNULL(BillType,0) IN (0,1)",
                null, DataService.BILL_STATE_PENDING);
        }

        public DataSet getBillPrinterSetttingsList()
        {
            return getDataSet("select * from BillPrinter", "BillPrinter");
        }

        public DataSet getEAdisyonPrinterSetttingsList()
        {
            return getDataSet("select * from FormalBillPrinter", "EAdisyonPrinter");
        }

        public DataSet getBom(String p)
        {
            return getDataSet("select * from Bom where ProductName=@par1", null, p);
        }

        /// <summary>
        /// Returns per-material cost rows for a product's Bom; db, firma and donem are joined into
        /// the table names, and depo is written into the batch as a number.
        /// </summary>
        public DataSet getBomEqu(String pBom, String db, String firma, String donem, DateTime tarih, int depo, int stokMaliyetHesabSekli)
        {
            // In mode 1, @par1 is tarih and @par2 is the product name; each material gets rows
            // from five sources ranked by Oncelik 1 to 5, only rows dated on or before tarih
            // count, and ROW_NUMBER keeps the lowest Oncelik, newest TARIH per MaterialKod.
            if(stokMaliyetHesabSekli == 1)return getDataSet(" Declare @ProductName nvarchar(max), @Depo Int; set @ProductName = @par2; set @Depo ="+ depo.ToString() + @"
                    SELECT * FROM (
                    Select ROW_NUMBER() OVER(PARTITION BY MaterialKod ORDER BY Oncelik, TARIH DESC) SIRA, Oncelik, TARIH, MaterialKod, StokBirimId, Maliyet, Quantity, MaterialName, StokID From
                    (
                    Select 1 Oncelik, D.TARIH, D.STOKKODU MaterialKod, ISNULL(D.BIRIMEX, 0) StokBirimId, ISNULL(D.AFIYATI, 1) Maliyet, B.Quantity, B.MaterialName, B.StokID
                    from Bom B
                    Inner Join " + db+".dbo."+firma+donem+@"TBLDEPOHARHAREKET D on D.STOKNO = B.StokID where B.ProductName = @ProductName and D.DEPO = @Depo
                    UNION ALL
                    Select 2 Oncelik, SB.TARIH, SH.STOKKODU MaterialKod, ISNULL(SH.BIRIMEX, 0) StokBirimId, ISNULL(SH.AFIYATI, 1) Maliyet, B.Quantity, B.MaterialName, B.StokID
                    from Bom B
                    left Join "+ db + ".dbo." + firma + donem + @"TBLALFATHAREKET SH on SH.STOKNO = B.StokID
                    left Join "+ db + ".dbo." + firma + donem + @"TBLALFATBASLIK SB on SB.IND = SH.EVRAKNO
                    where B.ProductName = @ProductName and SH.DEPO = @Depo AND ISNULL(SB.IADE, 0) = 0
                    UNION ALL
                    Select 3 Oncelik, SB.TARIH, SH.STOKKODU MaterialKod, ISNULL(SH.BIRIMEX, 0) StokBirimId, ISNULL(SH.AFIYATI, 1) Maliyet, B.Quantity, B.MaterialName, B.StokID
                    from Bom B
                    left Join " + db + ".dbo." + firma + donem + @"TBLSTKGIRHAREKET SH on SH.STOKNO = B.StokID
                    left Join " + db + ".dbo." + firma + donem + @"TBLSTKGIRBASLIK SB on SB.IND = SH.EVRAKNO
                    where B.ProductName = @ProductName and SH.DEPO = @Depo AND ISNULL(SB.IADE, 0) = 0
                    UNION ALL
                    Select 4 Oncelik, SB.TARIH, SH.STOKKODU MaterialKod, ISNULL(SH.BIRIMEX, 0) StokBirimId, ISNULL(SH.AFIYATI, 1) Maliyet, B.Quantity, B.MaterialName, B.StokID
                    from Bom B
                    left Join " + db + ".dbo." + firma + donem + @"TBLSAYIMGIRISHAREKET SH on SH.STOKNO = B.StokID
                    left Join " + db + ".dbo." + firma + donem + @"TBLSAYIMGIRISBASLIK SB on SB.IND = SH.EVRAKNO
                    Where B.ProductName = @ProductName and SH.DEPO = @Depo AND SB.BELGETIPI = 93
                    UNION ALL
                    select 5 Oncelik, '1900-01-01', S.STOKKODU MaterialKod, ISNULL(S.BIRIMEX, 0) StokBirimId, ISNULL(S.MALIYET, 1) Maliyet, B.Quantity, B.MaterialName, B.StokID
                    from Bom B
                    left Join " + db + ".dbo." + firma + @"TBLSTOKLAR S on S.IND = B.StokID where B.ProductName = @ProductName) T
                    Where T.TARIH <= @par1) A WHERE A.SIRA = 1", null, tarih, pBom);
            
            else return getDataSet(" Declare @ProductName nvarchar(max), @Depo Int; set @ProductName = @par1; set @Depo =" + depo.ToString() + @"
                    select 1 Oncelik, '1900-01-01' TARIH, S.STOKKODU MaterialKod, ISNULL(S.BIRIMEX, 0) StokBirimId, ISNULL(S.MALIYET, 1) Maliyet, B.Quantity, B.MaterialName, B.StokID
                    from Bom B
                    left Join " + db + ".dbo." + firma + @"TBLSTOKLAR S on S.IND = B.StokID               
                    where B.ProductName = @ProductName", null, pBom);
        }
    }
}

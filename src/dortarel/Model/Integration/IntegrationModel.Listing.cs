/*
 * Reads one date range of sales-side records from a branch database through a caller-supplied
 * SqlConnection and turns them into entity lists: returned bill lines, payments and refunds,
 * counts, production input and output, and cash-desk revenue and expense. Every reader takes
 * myLock and asks GetDataIntegrationStatus for a WHERE fragment for its table. It then runs a
 * query over the half-open range [start, end), fills a DataTable and projects the rows with LINQ.
 * All readers but GetProductionOutput first open the connection when it is closed. The return and
 * refund readers turn negative values positive with Math.Abs, so callers work with magnitudes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using lordetra.Production.Utility;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Returns the returned bill lines in [start, end) that pass the integration filter, one
        /// EntSold per line, with the sign removed from price and quantity. For example, a line of
        /// Quantity -2 and Price 15 gives Quantity 2 and Price 15, and a Price of -15 would also
        /// give 15.
        /// </summary>
        List<EntSold> GetReturnedProducts(string dbName, SqlConnection bCon, DateTime start, DateTime end)
        {
            // myLock serialises every reader in this class, so only one of them uses the shared
            // connection at a time.
            lock (myLock)
            {
                // The try covers every step, so a failure to open the connection, build the
                // filter, run the query or convert a row all surface as the same tagged Exception.
                try
                {
                    // The connection is opened here if needed and left open for the caller's next
                    // read.
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();
                    // diStatus is spliced into the SQL text as raw text, and it must be either
                    // empty or start with a logical operator such as AND. It filters out records
                    // already transferred for this table and date range, and every query here
                    // relies on it the same way.
                    var diStatus = GetDataIntegrationStatus(dbName, "BillHeader", start, end);
                    // Returned items are bill lines with a negative quantity under a header whose
                    // BillState is 1. Because the filter is in the WHERE clause, the left join to
                    // Bill acts as an inner join.
                    SqlDataAdapter da = new SqlDataAdapter($@"select bh.Id,b.Id as SoldId,b.ProductName,b.Options,b.Price,b.Quantity,b.Date,P.VatRate from BillHeader bh left join Bill b on b.HeaderId=bh.Id
                                left join Product P on P.Id=b.ProductId
                                where bh.BillState=1 and b.Quantity<0 and Date>=@p1 AND Date<@p2 {diStatus}", bCon);
                    // The range is half-open, [start, end), so consecutive ranges neither overlap
                    // nor skip records at the boundary.
                    da.SelectCommand.Parameters.AddWithValue("@p1", start);
                    da.SelectCommand.Parameters.AddWithValue("@p2", end);
                    DataTable dtBills = new DataTable();
                    // Fill runs the query on bCon and adds one DataRow per result row. An empty
                    // result leaves the table empty, and the method then returns an empty list,
                    // not null.
                    da.Fill(dtBills);
                    // A DBNull in Price, Quantity or Date makes its Convert call throw, and the
                    // whole read fails. A missing ProductName or Options becomes an empty string
                    // through DBNull.ToString. A NULL VatRate, which the left join to Product
                    // gives when no product matches, is replaced by 10.
                    var _returnedProducts = (from DataRow f in dtBills.Rows
                                             select new EntSold
                                             {
                                                 // Id takes the bill header Id, not the bill line Id,
                                                 // so several returned lines from one bill share the
                                                 // same Id. SoldId is selected by the query but never
                                                 // read.
                                                 Id = Convert.ToInt32(f["Id"]),
                                                 ProductName = f["ProductName"].ToString(),
                                                 Options = f["Options"].ToString(),
                                                 Price = Math.Abs(Convert.ToDecimal(f["Price"])),
                                                 Quantity = Math.Abs(Convert.ToDecimal(f["Quantity"])),
                                                 Date = Convert.ToDateTime(f["Date"]),
                                                 VatRate = Convert.ToInt32(f["VatRate"] == DBNull.Value ? "10" : f["VatRate"])
                                             }).ToList();
                    // ToList has already built every object inside the lock, so the returned list
                    // no longer depends on the DataTable or on the connection state.
                    return _returnedProducts;
                }
                catch (Exception e)
                {
                    // Each reader wraps any failure in a plain Exception whose message is the full
                    // original exception text followed by a tag. The tag here reads
                    // GetReturnedSold. The inner exception is not attached, so callers can only
                    // inspect the message.
                    throw new Exception(e + " " + "GetReturnedSold");
                }
            }
        }

        /// <summary>
        /// Returns payment headers with amounts kept as stored. A NULL Debit fails the Debit = 0
        /// test, so such payments are left out. A payment with one positive and one negative
        /// amount, such as Cash 50 and Credit -10, matches both this query and the one in
        /// GetPaymentReturn, so it appears in both lists.
        /// </summary>
        List<EntPaymentHeader> GetPayments(string dbName, SqlConnection bCon, DateTime start, DateTime end)
        {
            lock (myLock)
            {
                try
                {
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();
                    var diStatus = GetDataIntegrationStatus(dbName, "Payment", start, end);
                    // Only non-debit payments with at least one positive amount or discount are
                    // read. ISNULL turns missing amounts into 0 so the conversions below never see
                    // DBNull.
                    SqlDataAdapter da = new SqlDataAdapter($@"select Id,ISNULL(CashPayment,0) as CashPayment,ISNULL(CreditPayment,0) as CreditPayment,ISNULL(TicketPayment,0) as TicketPayment,ISNULL(OnlinePayment,0) as OnlinePayment,ISNULL(Discount,0) as Discount,PaymentTime from Payment P where 1=1 AND (P.CashPayment>0 OR P.CreditPayment>0 OR P.TicketPayment>0 OR P.OnlinePayment>0 OR P.Discount>0) and P.Debit = 0 and PaymentTime>=@p1 AND PaymentTime<@p2 {diStatus} ", bCon);
                    da.SelectCommand.Parameters.AddWithValue("@p1", start);
                    da.SelectCommand.Parameters.AddWithValue("@p2", end);
                    DataTable dtHeaders = new DataTable();
                    da.Fill(dtHeaders);
                    var _paymentHeaders = (from DataRow f in dtHeaders.Rows
                                           select new EntPaymentHeader
                                           {
                                               Id = Convert.ToInt32(f["Id"]),
                                               CashPayment = Convert.ToDecimal(f["CashPayment"]),
                                               CreditPayment = Convert.ToDecimal(f["CreditPayment"]),
                                               TicketPayment = Convert.ToDecimal(f["TicketPayment"]),
                                               OnlinePayment = Convert.ToDecimal(f["OnlinePayment"]),
                                               Discount = Convert.ToDecimal(f["Discount"]),
                                               PaymentTime = Convert.ToDateTime(f["PaymentTime"])
                                           }).ToList();
                    return _paymentHeaders;
                }
                catch (Exception e)
                {
                    throw new Exception(e + " " + "GetPayments");
                }
            }
        }

        /// <summary>
        /// Returns refund headers: non-debit payments in [start, end) with a negative cash, credit,
        /// ticket or online amount. The four amounts are made positive but Discount keeps its sign,
        /// so Cash -50 with Discount -5 comes back as Cash 50 and Discount -5. A payment whose only
        /// negative value is its Discount does not match this query.
        /// </summary>
        List<EntPaymentHeader> GetPaymentReturn(string dbName, SqlConnection bCon, DateTime start, DateTime end)
        {
            lock (myLock)
            {
                try
                {
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();
                    // Payments and refunds check the same "Payment" integration status, so one
                    // transfer mark covers both lists.
                    var diStatus = GetDataIntegrationStatus(dbName, "Payment", start, end);
                    // Refunds are non-debit payments with at least one negative amount. ISNULL
                    // turns missing amounts into 0 so the conversions below never see DBNull.
                    SqlDataAdapter da = new SqlDataAdapter($@"select Id,ISNULL(CashPayment,0) as CashPayment,ISNULL(CreditPayment,0) as CreditPayment,ISNULL(TicketPayment,0) as TicketPayment,ISNULL(OnlinePayment,0) as OnlinePayment,ISNULL(Discount,0) as Discount,PaymentTime from Payment P where Debit=0 AND (P.CashPayment<0 OR P.CreditPayment<0 OR P.TicketPayment<0 OR P.OnlinePayment<0) and PaymentTime>=@p1 AND PaymentTime<@p2 {diStatus} ", bCon);
                    da.SelectCommand.Parameters.AddWithValue("@p1", start);
                    da.SelectCommand.Parameters.AddWithValue("@p2", end);
                    DataTable dtHeaders = new DataTable();
                    da.Fill(dtHeaders);
                    var _paymentHeaders = (from DataRow f in dtHeaders.Rows
                                           select new EntPaymentHeader
                                           {
                                               Id = Convert.ToInt32(f["Id"]),
                                               CashPayment = Math.Abs(Convert.ToDecimal(f["CashPayment"])),
                                               CreditPayment = Math.Abs(Convert.ToDecimal(f["CreditPayment"])),
                                               TicketPayment = Math.Abs(Convert.ToDecimal(f["TicketPayment"])),
                                               OnlinePayment = Math.Abs(Convert.ToDecimal(f["OnlinePayment"])),
                                               Discount = Convert.ToDecimal(f["Discount"]),
                                               PaymentTime = Convert.ToDateTime(f["PaymentTime"])
                                           }).ToList();
                    return _paymentHeaders;
                }
                catch (Exception e)
                {
                    throw new Exception(e + " " + "GetPaymentReturn");
                }
            }
        }

        /// <summary>
        /// branchItem must have Store, Branch and Case set, because their IND values are read
        /// without a null check. A null one throws inside the try and comes back as a
        /// GetCount-tagged Exception.
        /// </summary>
        List<EntCount> GetCount(string dbName, BranchDef branchItem, SqlConnection bCon, DateTime start, DateTime end)
        {
            lock (myLock)
            {
                try
                {
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();
                    var diStatus = GetDataIntegrationStatus(dbName, "SayimBaslik", start, end);


                    // Only finished counts are read, for the firm and period in UserSettings and
                    // the store, branch and till of branchItem. All IDs are passed as strings.
                    SqlDataAdapter da = new SqlDataAdapter($@"select [Id],[SayimTarihi],[GirisBelgeNo],[CikisBelgeNo] from SayimBaslik where SayimSonlandi=1  AND FirmaId=@firmaId AND DonemId=@donemId AND DepoId=@depoId AND SubeId=@subeId AND KasaId=@kasaId and SayimTarihi>=@p1 AND SayimTarihi<@p2 {diStatus} ", bCon);

                    // UserSettings.Instance is read on each call, so changing the firm or period
                    // there changes which counts the next call returns.
                    da.SelectCommand.Parameters.AddWithValue("@firmaId", Convert.ToString(UserSettings.Instance.FirmaId));
                    da.SelectCommand.Parameters.AddWithValue("@donemId", Convert.ToString(UserSettings.Instance.DonemId));
                    da.SelectCommand.Parameters.AddWithValue("@depoId", Convert.ToString(branchItem.Store.IND));
                    da.SelectCommand.Parameters.AddWithValue("@subeId", Convert.ToString(branchItem.Branch.IND));
                    da.SelectCommand.Parameters.AddWithValue("@kasaId", Convert.ToString(branchItem.Case.IND));
                    da.SelectCommand.Parameters.AddWithValue("@p1", start);
                    da.SelectCommand.Parameters.AddWithValue("@p2", end);
                    DataTable dtCount = new DataTable();
                    da.Fill(dtCount);
                    var _count = (from DataRow f in dtCount.Rows
                                  select new EntCount
                                  {
                                      // GirisBelgeNo and CikisBelgeNo go through Convert.ToInt32.
                                      // A count row where either one is NULL therefore makes the
                                      // whole call fail rather than skipping that row.
                                      Id = Convert.ToInt32(f["Id"]),
                                      EntSayimTarihi = Convert.ToDateTime(f["SayimTarihi"]),
                                      GirisBelgeNo = Convert.ToInt32(f["GirisBelgeNo"]),
                                      CikisBelgeNo = Convert.ToInt32(f["CikisBelgeNo"])
                                  }).ToList();
                    return _count;
                }
                catch (Exception e)
                {
                    throw new Exception(e + " " + "GetCount");
                }
            }
        }

        /// <summary>
        /// Returns the quantity of each Bom product sold on paid bills in [start, end), grouped by
        /// product, VatRate and bill header, with a unit cost taken from the Cost table where one
        /// exists. The query text begins with BranchManager.getFullCTEs() and continues with ",pb
        /// as", so that text has to end in an open CTE list for the statement to parse.
        /// </summary>
        List<EntProductionInput> GetProductionInput(string dbName, SqlConnection bCon, DateTime start, DateTime end)
        {
            lock (myLock)
            {
                try
                {
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();
                    var diStatus = GetDataIntegrationStatus(dbName, "ProductionInput", start, end);
                    // Production input counts only paid bill lines whose product has a Bom row,
                    // and draws them from both the option parts of the Options string and the bill
                    // lines themselves. Each option part of the form "2xName" multiplies the line
                    // quantity by 2 and is counted under "Name"; a part without an 'x', or with a
                    // non-numeric prefix, counts once. Example: a line of quantity 3 with Options
                    // "2xCheese, Olive" adds 6 Cheese and 3 Olive.
                    var query = $@"{BranchManager.getFullCTEs()},pb as (select * from BillWithHeaderx bwh where bwh.Date>=@p1 AND bwh.Date < @p2),
                base as (SELECT PaidBill.HeaderId,	PaidBill.Id,PaidBill.Date,PaidBill.Quantity,LTRIM(RTRIM(split.s)) AS Opt,PaidBill.ProductId,PaidBill.Options,PaidBill.Price,PaidBill.VatRate FROM pb PaidBill CROSS APPLY dbo.SplitString(',',PaidBill.Options)  as split WHERE ISNULL(PaidBill.Options,'')<>''),
                base_with_optqty as (SELECT	base.HeaderId, base.Id as BillId,base.Date,base.Quantity,base.ProductId as OptId,base.Options as bOpt,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1) ELSE	'1'	END AS OptQty,CASE	WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)	ELSE base.Opt END AS Opt,base.Price as Prc,base.VatRate as VatR FROM base),
                satislar as (SELECT base_with_optqty.HeaderId, BillId,Date,Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,	Opt as ProductName, OptId as ProductId, bOpt as Options,Prc as Price,VatR as VatRate from base_with_optqty where EXISTS (SELECT 1 FROM Payment WHERE Payment.HeaderId = base_with_optqty.HeaderId) UNION ALL SELECT PaidBill.HeaderId, PaidBill.Id,Date,Quantity,ProductName,ProductId,Options,Price,VatRate FROM pb PaidBill WHERE EXISTS (SELECT 1 FROM Payment WHERE Payment.HeaderId = PaidBill.HeaderId)),
                birlitkestislar as (SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.ProductId,satislar.Options,SUM(satislar.Quantity) AS Quantity, satislar.Price,satislar.VatRate FROM satislar GROUP BY satislar.ProductName,satislar.ProductId,satislar.Options,satislar.Price,satislar.VatRate,satislar.BillId, satislar.HeaderId)
                SELECT ROW_NUMBER() over (order by satislar.ProductName) as Id, satislar.HeaderId, satislar.ProductName, SUM(satislar.Quantity)as Quantity, case when AVG(Cost1.Price)!=0 then ISNULL(AVG(Cost1.Price),AVG(satislar.Price)) else ISNULL(AVG(Cost.Price),AVG(satislar.Price))end as Price  ,satislar.VatRate FROM birlitkestislar satislar
                LEFT JOIN Product ON Product.ProductName = satislar.ProductName
                left join (select ProductName, AVG(Cost) as Price from Cost where Options=''  and CountId=(select top(1)CountId from Cost order by CountId desc) group by Cost.ProductName) as Cost on Cost.ProductName=satislar.ProductName
				left join (select ProductName, AVG(Cost) as Price from Cost where Options!=''  AND CountId=(select top(1)CountId from Cost order by CountId desc)group by Cost.ProductName) as Cost1 on Cost1.ProductName=satislar.ProductName
	            where ISNULL((SELECT TOP 1  '1' FROM Bom WHERE Bom.ProductName=satislar.ProductName),'0')= 1  {diStatus} group by satislar.ProductName,satislar.VatRate, satislar.HeaderId";

                    // The price comes from the average Cost of the highest CountId in the Cost
                    // table. It is the average of rows with non-empty Options when that is
                    // non-zero, otherwise the average of rows with empty Options, otherwise the
                    // average sale price. For example, with no Cost rows for a product both joined
                    // averages are NULL, the first test is not true, and the sale-price average is
                    // used.
                    SqlDataAdapter da = new SqlDataAdapter(query, bCon);

                    // These two parameters are read only inside the pb CTE, which limits bill
                    // lines by Date before their Options are split.
                    da.SelectCommand.Parameters.AddWithValue("@p1", start);
                    da.SelectCommand.Parameters.AddWithValue("@p2", end);

                    DataTable dtPaidBill = new DataTable();
                    da.Fill(dtPaidBill);
                    var _paidBillList = (from DataRow f in dtPaidBill.Rows
                                         select new EntProductionInput
                                         {
                                             // Id is the ROW_NUMBER over ProductName computed in
                                             // the query. It numbers the rows of this result and
                                             // is not a database key, so one product under two
                                             // headers gets two Ids, and the numbers can shift
                                             // between calls.
                                             Id = Convert.ToInt32(f["Id"]),
                                             ProductName = f["ProductName"].ToString(),
                                             Quantity = Convert.ToDecimal(f["Quantity"]),
                                             Price = Convert.ToDecimal(f["Price"]),
                                             VatRate = Convert.ToInt32(f["VatRate"] == DBNull.Value ? "10" : f["VatRate"])

                                         }).ToList();
                    return _paidBillList;
                }
                catch (Exception e)
                {
                    throw new Exception(e + " " + "GetProductionInput");
                }
            }
        }

        /// <summary>
        /// Returns material consumption for products on paid bills in [start, end), where a bill
        /// counts as paid when its header has a Payment row. The quantities are summed per product,
        /// material, StokID and VatRate across all bills. Example: 3 sold of a product whose Bom
        /// lists material quantity 0.2 gives 0.6. If the product reaches that Bom through
        /// ProductEqu with Multiplier 2, it gives 1.2.
        /// </summary>
        List<EntProductionOutput> GetProductionOutput(string dbName, SqlConnection bCon, DateTime start, DateTime end)
        {
            lock (myLock)
            {
                try
                {
                    // Unlike the other readers, this method does not open bCon, so the caller must
                    // pass an open connection or Fill handles the connection itself.
                    var diStatus = GetDataIntegrationStatus(dbName, "ProductionOutput", start, end);
                    // The material quantity is the sold quantity times the Bom quantity, with a
                    // missing Bom quantity counted as 1. Products reached through ProductEqu are
                    // also multiplied by their Multiplier. A BomOptions row adds the plain sold
                    // quantity whenever its OptionsName appears anywhere in the line's Options
                    // text.
                    var query = $@"{BranchManager.getFullCTEs()}, pb as (select * from BillWithHeaderx bwx where bwx.Date>=@p1 AND bwx.Date <@p2),
                    base as (SELECT	PaidBill.HeaderId, PaidBill.Id,PaidBill.Options,PaidBill.Price,PaidBill.VatRate,PaidBill.Date,PaidBill.Quantity,LTRIM(RTRIM(split.s)) AS Opt FROM pb PaidBill CROSS APPLY dbo.SplitString(',',PaidBill.Options)  as split WHERE ISNULL(PaidBill.Options,'')<>''),
                    base_with_optqty as (SELECT base.HeaderId, base.Id as BillId,base.Options,base.Price,base.VatRate,base.Date,base.Quantity,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1) ELSE '1' END AS OptQty,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)ELSE base.Opt END AS Opt FROM base),
                    satislar as (SELECT PaidBill.HeaderId, PaidBill.Id BillId,Options,Price,VatRate,Date,Quantity,ProductName FROM pb PaidBill WHERE EXISTS (SELECT 1 FROM Payment WHERE Payment.HeaderId = PaidBill.HeaderId)),
                    birlitkestislar as (SELECT satislar.HeaderId, satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate,satislar.ProductName,SUM(satislar.Quantity) AS Quantity FROM	satislar GROUP BY satislar.HeaderId, satislar.ProductName,satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate),
                    buguneaittuketim as (SELECT MaterialName,sum(Quantity) Quantity FROM MaterialTransaction WHERE  TransactionType=0 AND Date>=@p1 AND Date<@p2 GROUP BY MaterialName),
                    toplam_tuketim AS(SELECT satislar.HeaderId, satislar.BillId, satislar.ProductName, satislar.Options, satislar.Price, satislar.VatRate, Bom.MaterialName, SUM(satislar.Quantity* ISNULL(Bom.Quantity,1)) Quantity,Bom.StokID FROM birlitkestislar
                    satislar JOIN Bom ON Bom.ProductName = satislar.ProductName
                    GROUP BY satislar.HeaderId, Bom.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,Bom.StokID,satislar.Price,satislar.VatRate
                    union
                    SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,Bom.MaterialName,SUM(satislar.Quantity* ISNULL(Bom.Quantity,1)*ISNULL(ProductEqu.Multiplier,1)) Quantity,Bom.StokID FROM birlitkestislar
                      satislar
                    JOIN ProductEqu ON ProductEqu.ProductName = satislar.ProductName
                    JOIN Bom ON Bom.ProductName = ProductEqu.EquProductName
                    GROUP BY satislar.HeaderId, Bom.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,Bom.StokID,satislar.Price,satislar.VatRate
                    union
                    SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,BomOptions.MaterialName,SUM(satislar.Quantity) Quantity,BomOptions.StokID FROM birlitkestislar
                    satislar JOIN BomOptions ON BomOptions.ProductName = satislar.ProductName where satislar.Options like '%' + BomOptions.OptionsName + '%'
                    GROUP BY satislar.HeaderId, BomOptions.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,BomOptions.StokID,satislar.Price,satislar.VatRate
			        )
                    SELECT toplam_tuketim.ProductName,toplam_tuketim.VatRate,toplam_tuketim.MaterialName,SUM(toplam_tuketim.Quantity) as Quantity,toplam_tuketim.StokID FROM toplam_tuketim LEFT JOIN buguneaittuketim on	buguneaittuketim.MaterialName = toplam_tuketim.MaterialName
                    where 1=1 {diStatus} group by toplam_tuketim.ProductName,toplam_tuketim.VatRate,toplam_tuketim.MaterialName,toplam_tuketim.StokID";
                    // The three parts of toplam_tuketim are joined with UNION, not UNION ALL. Two
                    // parts that produce an identical row therefore keep only one copy before the
                    // final SUM.
                    SqlDataAdapter da = new SqlDataAdapter(query, bCon);

                    da.SelectCommand.Parameters.AddWithValue("@p1", start);
                    da.SelectCommand.Parameters.AddWithValue("@p2", end);

                    DataTable dtPaidBill = new DataTable();
                    da.Fill(dtPaidBill);
                    var _paidBillList = (from DataRow f in dtPaidBill.Rows
                                         select new EntProductionOutput
                                         {
                                             // StokID goes through Convert.ToInt32, so a material
                                             // whose Bom or BomOptions row has no StokID makes the
                                             // whole read fail.
                                             StokId = Convert.ToInt32(f["StokID"]),
                                             MaterialName = f["MaterialName"].ToString(),
                                             ProductName = f["ProductName"].ToString(),
                                             Quantity = Convert.ToDecimal(f["Quantity"])
                                         }).ToList();
                    // Rows for the same product and material from different bills and headers were
                    // already summed in SQL, so each entity holds the total for the range.
                    return _paidBillList;
                }
                catch (Exception e)
                {
                    throw new Exception(e + " " + "GetProductionOutput");
                }
            }
        }

        /// <summary>
        /// Returns the cash-desk transactions in [start, end), splitting each signed Total into
        /// Revenue or Expense.
        /// </summary>
        List<EntCase> GetCaseRevenueAndExpense(string dbName, SqlConnection bCon, DateTime start, DateTime end)
        {
            lock (myLock)
            {
                try
                {
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();
                    var diStatus = GetDataIntegrationStatus(dbName, "DirectTransaction", start, end);
                    // All DirectTransaction rows in the range are read with no sign or type
                    // filter. The split into revenue and expense happens in the projection below,
                    // and a NULL Description becomes an empty string.
                    SqlDataAdapter da = new SqlDataAdapter($@"select Id,Description,Total,Date  from DirectTransaction where Date>=@p1 AND Date<@p2 {diStatus} ", bCon);

                    da.SelectCommand.Parameters.AddWithValue("@p1", start);
                    da.SelectCommand.Parameters.AddWithValue("@p2", end);
                    DataTable dtCase = new DataTable();
                    da.Fill(dtCase);
                    var _case = (from DataRow f in dtCase.Rows
                                 select new EntCase
                                 {
                                     // Total 120 gives Revenue 120 and Expense 0. Total -45 gives
                                     // Revenue 0 and Expense 45. Total 0 gives 0 for both, so no
                                     // row carries a value in both fields.
                                     Id = Convert.ToInt32(f["Id"]),
                                     Revenue = Convert.ToDecimal(f["Total"]) > 0 ? Convert.ToDecimal(f["Total"]) : 0,
                                     Expense = Convert.ToDecimal(f["Total"]) < 0 ? Math.Abs(Convert.ToDecimal(f["Total"])) : 0,
                                     Description = f["Description"].ToString(),
                                     Date = Convert.ToDateTime(f["Date"])
                                 }).ToList();
                    return _case;
                }
                catch (Exception e)
                {
                    throw new Exception(e + " " + "GetCaseRevenueAndExpense");
                }
            }
        }
    }
}

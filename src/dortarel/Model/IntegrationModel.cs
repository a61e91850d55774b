/*
 * Sends production and cost data from the sales database into the accounting side through
 * VegaBelgeWrapper, and records each document it sends with the integration-data helpers so later
 * runs can find or undo it. The read methods open the shared SqlConnection if needed and prepend
 * BranchManager.getFullCTEs() to a CTE query. That query keeps bills dated in [startDate,
 * endDate), splits option strings into component products, joins bill-of-material tables and
 * appends the filter string from GetDataIntegrationStatus. The sending methods take myLock around
 * all their work, so they never overlap with each other. CancelSentOutputProduction calls
 * GetProductionOutputHeaderList and then GetProductionOutputIdList. SendCost walks the dates from
 * GetCostDateGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using Vega.Belge.Wrapper;

namespace dortarel.Model
{
    namespace Integration
    {
        public partial class IntegrationModel
        {
            /// <summary>
            /// Cast from a raw integer to MessageBoxOptions and passed as the options argument of
            /// the error dialog in SendCost.
            /// </summary>
            static readonly MessageBoxOptions TopMostOption = (MessageBoxOptions)0x40000;

            /// <summary>
            /// Builds one input document from a template header plus the given movement lines,
            /// saves it, then records the saved document number once for each id in the
            /// comma-separated IdList. The returned list holds one message per id whose integration
            /// row was inserted. Any exception is logged and swallowed, so the caller gets a
            /// partial or empty list rather than an error.
            /// </summary>
            List<string> SendInputProductionBomOptions(VegaBelgeBaslik _vegaBelgeBaslik, List<VegaBelgeHareket> vegaBelgeHareket, string IdList, SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay)
            {
                // Table name and key column under which the integration rows for this document are
                // stored.
                var tablename = "ProductionInput";
                var key = "Id";
                List<string> msgList = new List<string>();
                // Shares myLock with CancelSentOutputProduction and SendCost, so creating, saving
                // and recording a document cannot interleave with a cancel or cost run.
                lock (myLock)
                {
                    // The wrapper is built from conStr and the firm and period prefixes held by
                    // the UserSettings singleton. It is disposed when this block ends, which is
                    // after both the save and the bookkeeping.
                    using (VegaBelgeWrapper belgeWrapper = new VegaBelgeWrapper(conStr, lordetra.Production.Utility.UserSettings.Instance.FirmaPrefix, lordetra.Production.Utility.UserSettings.Instance.DonemPrefix, 100))
                    {
                        try
                        {
                            // A fresh header is used instead of the caller's: it copies depot,
                            // date, special codes 1 and 2 and the movement depot, and forces
                            // CariNo and KdvDahil to 0. Izahat is set to URETIMGIRIS, the same
                            // value passed as the document type when the row is recorded below.
                            VegaBelgeBaslik baslik = new VegaBelgeBaslik();
                            baslik.CariNo = 0;
                            baslik.BelgeAlSat = VegaBelgeHareketTipi.GirisBelgesi;
                            baslik.Izahat = URETIMGIRIS;
                            baslik.DepoNo = _vegaBelgeBaslik.DepoNo;
                            baslik.Tarih = _vegaBelgeBaslik.Tarih;
                            baslik.OzelKod1 = _vegaBelgeBaslik.OzelKod1;
                            baslik.OzelKod2 = _vegaBelgeBaslik.OzelKod2;
                            baslik.KdvDahil = 0;
                            baslik.HareketDeposu = _vegaBelgeBaslik.HareketDeposu;
                            // Fixed literal, set no matter what the caller's header holds in this
                            // field.
                            baslik.OzelKod5 = "SEFIM";
                            // BelgeEkle has to run before SatirEkle so the lines attach to this
                            // header. Neither boolean result is checked, so a failed add does not
                            // stop the save.
                            bool basliksonuc = belgeWrapper.BelgeEkle(baslik);
                            foreach (var item in vegaBelgeHareket)
                            {
                                bool hareketsonuc = belgeWrapper.SatirEkle(item);
                            }
                            // The document number returned by the save is the value stored against
                            // each id.
                            int DocNum = belgeWrapper.BelgeKaydet();

                            // An empty IdList leaves the saved document unrecorded. A null IdList
                            // passes this check, the Split below throws, and the catch logs that.
                            if (IdList != "")
                            {
                                var ids = IdList.Split(',');

                                foreach (var Id in ids)
                                {
                                    // GetProductionInputDate receives the full IdList rather than
                                    // the current Id, so each iteration queries again and gets the
                                    // same date. That date fills both date arguments of
                                    // InsertIntegrationData.
                                    var tarih = GetProductionInputDate(bCon, startDate, endDate, dbName, IdList);
                                    // The last argument is 0 here. SendCost passes the previous
                                    // cost in that position.
                                    int res = InsertIntegrationData(dbName, tablename, key, Id, DocNum, URETIMGIRIS, tarih, tarih, 0);
                                    // Only a positive count from the insert produces a message, so
                                    // ids whose insert affected no rows are silently left out.
                                    if (res > 0)
                                    {
                                        msgList.Add("Üretim Options Giriş İşlendi");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // The catch sits inside the using block, so the wrapper is still
                            // disposed after a failure. The full exception text is written with a
                            // timestamp.
                            WriteToFile(DateTime.Now + ">>>Üretim Options Giriş Belgesi Oluşturulamadı " + ex);

                        }
                    }

                }
                return msgList;
            }
            /// <summary>
            /// Undoes the output documents sent for the period. It reads the output headers,
            /// collects the header ids, and for each id with a recorded document number deletes the
            /// document and then its integration row. It returns null when it finishes and a
            /// message at the first deletion that fails.
            /// </summary>
            string CancelSentOutputProduction(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay)

            {
                lock (myLock)
                {
                    try
                    {
                        // Same table and key that the output documents were recorded under, so
                        // GetDocNum and DeleteIntegrationData address those rows.
                        string tablename = "ProductionOutput";
                        string key = "Id";
                        List<string> msgList = new List<string>();
                        // The SQL already keeps dates before endDate. This extra filter compares
                        // calendar dates only.
                        var productionList = GetProductionOutputHeaderList(bCon, startDate, endDate, branchItem, dbName).Where(x => x.Date.Date <= endDate.Date).ToList();

                        if (productionList.Count() > 0)
                        {
                            // Only the first header's product name is passed on. The list is known
                            // to be non-empty here, so FirstOrDefault does not return null.
                            var idList = GetProductionOutputIdList(bCon, startDate, endDate, dbName, productionList.FirstOrDefault().ProductName);

                            // An empty id string splits into a single empty element, which is
                            // still passed to GetDocNum.
                            var ids = idList.Split(',');

                            foreach (var Id in ids)
                            {
                                int DocNum = GetDocNum(dbName, tablename, key, Id, URETIMCIKIS);
                                // A document number of 0 or less is taken to mean nothing was sent
                                // for this id, so it is skipped.
                                if (DocNum > 0)
                                {
                                    // A new wrapper is created and disposed for each document
                                    // deleted.
                                    using (VegaBelgeWrapper belgeWrapper = new VegaBelgeWrapper(conStr, lordetra.Production.Utility.UserSettings.Instance.FirmaPrefix, lordetra.Production.Utility.UserSettings.Instance.DonemPrefix, 100))
                                    {
                                        var result = belgeWrapper.BelgeSil(DocNum, URETIMCIKIS);
                                        if (!result)
                                        {
                                            // Returning here leaves the later ids and this id's
                                            // integration row untouched. The lock statement still
                                            // releases myLock on the way out.
                                            return "Belge İptal Edilemedi";
                                        }
                                    }

                                    // Runs only after BelgeSil succeeded, so a failed deletion
                                    // keeps its integration row and can be tried again.
                                    DeleteIntegrationData(dbName, tablename, key, Id, DocNum, URETIMCIKIS);
                                }
                            }
                        }
                        return null;
                    }
                    catch (Exception ex)
                    {
                        // The original exception is turned into text with the method name
                        // appended. It is not kept as InnerException.
                        throw new Exception(ex.ToString() + " CancelSentOutputProduction");
                    }
                }
            }
            /// <summary>
            /// Returns TrackingNumber and Json for each phone order joined to the given header,
            /// with headerId bound as a parameter. No match gives an empty table. The connection is
            /// opened if needed and left open.
            /// </summary>
            DataTable GetPhoneOrderJson(SqlConnection bCon, int headerId)
            {
                DataTable dt = null;
                try
                {
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();
                    var adapter = new SqlDataAdapter("select poj.TrackingNumber, poj.Json from PhoneOrderHeader poh inner join PhoneOrderJson poj on poj.TrackingNumber = poh.TrackingNumber where poh.HeaderId = @headerId", bCon);
                    adapter.SelectCommand.Parameters.AddWithValue("@headerId", headerId);
                    DataTable t = new DataTable();
                    adapter.Fill(t);
                    dt = t;
                }
                catch (Exception ex)
                {
                    dt = null;
                    throw new Exception(ex.ToString() + " GetPhoneOrderJson");
                }
                return dt;
            }



            /// <summary>
            /// Returns sold quantities grouped by header, product, VAT rate, calendar day and
            /// options string. Each group becomes an EntProductionOutput. VatRate is selected but
            /// not copied into the result.
            /// </summary>
            List<EntProductionOutput> GetProductionOutputHeaderList(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName)
            {
                try
                {
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();

                    // The returned string is spliced into the SQL right after "where 1=1", so it
                    // must be empty or begin with a connector such as AND.
                    string dataStatus = GetDataIntegrationStatus(dbName, "ProductionOutput", startDate, endDate);
                    //satışlardan belli bir tarih aralığındaki satışları çeker


                    string sql = BranchManager.getFullCTEs() + @"
				,pb as (select * from BillWithHeaderx bwx where bwx.Date>=@p1 AND bwx.Date <@p2 and ((BillState=1 and BillType<2) or (BillType=2))),
                base as (SELECT	PaidBill.HeaderId, PaidBill.Id,PaidBill.Options,PaidBill.Price,PaidBill.VatRate,PaidBill.Date,PaidBill.Quantity 
                 FROM pb PaidBill

                WHERE ISNULL(PaidBill.Options,'')<>''),
                satislar as (SELECT HeaderId, Id BillId,Options,Price,VatRate,Date,Quantity,ProductName, ProductId FROM pb PaidBill),
                birlitkestislar as (SELECT satislar.HeaderId, satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate,satislar.ProductName,SUM(satislar.Quantity) AS Quantity,satislar.Date, satislar.ProductId
                FROM
	                satislar
                GROUP BY satislar.ProductName,satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate,satislar.Date, satislar.ProductId, satislar.HeaderId
                ),
                buguneaittuketim as (SELECT MaterialName,sum(Quantity) Quantity FROM MaterialTransaction WHERE  TransactionType=0 AND Date>=@p1 AND Date <@p2 GROUP BY MaterialName),
                toplam_tuketim AS (SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,SUM(satislar.Quantity ) Quantity,satislar.Date FROM birlitkestislar 
                satislar 
                GROUP BY satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,satislar.Date, satislar.HeaderId
                union
                SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,SUM(satislar.Quantity) Quantity,satislar.Date FROM birlitkestislar 
                satislar 
                GROUP BY satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,satislar.Date, satislar.HeaderId)
                SELECT 
                 toplam_tuketim.HeaderId, toplam_tuketim.ProductName,toplam_tuketim.VatRate,SUM(ISNULL(toplam_tuketim.Quantity,0)) as Quantity,Convert(varchar(10),toplam_tuketim.Date,126) as Date, toplam_tuketim.Options 
                 FROM toplam_tuketim 
                where 1=1 " + dataStatus + " group by toplam_tuketim.HeaderId, toplam_tuketim.ProductName,toplam_tuketim.VatRate,Convert(varchar(10),toplam_tuketim.Date,126), toplam_tuketim.Options";

                    SqlDataAdapter adapter = new SqlDataAdapter(sql, bCon);

                    // The window is half-open: rows at exactly endDate are excluded.
                    adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                    adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);

                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    // Convert.ToInt32 and Convert.ToDecimal throw on DBNull. Quantity is already
                    // wrapped in ISNULL in the SQL, but HeaderId is not.
                    var res = dt.Rows.Cast<DataRow>().Select(f => new EntProductionOutput
                    {
                        HeaderId = Convert.ToInt32(f["HeaderId"]),
                        Options = f["Options"].ToString(),
                        ProductName = f["ProductName"].ToString(),
                        Quantity = Convert.ToDecimal(f["Quantity"]),
                        Date = Convert.ToDateTime(f["Date"])

                    }).ToList();

                    return res;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + " GetProductionOutputHeaderList");
                }
            }
            /// <summary>
            /// Returns the distinct header ids that have material use in the window, joined with
            /// commas. Options are split on commas and trimmed. An option like "2xCheese" becomes
            /// product Cheese with quantity multiplied by 2, while an option with no numeric prefix
            /// before x counts once. For example, a bill of quantity 3 with option "2xCheese" adds
            /// a Cheese row of 6. The bill's own product rows are added with UNION ALL. Materials
            /// then come from Bom (a null Bom.Quantity counts as 1), from ProductEqu plus Bom for
            /// bills without options, and from BomOptions when the options text contains
            /// OptionsName. A last branch adds an empty-material row for every bill with options.
            /// The LEFT JOIN to buguneaittuketim removes no rows.
            /// </summary>
            string GetProductionOutputIdList(SqlConnection bCon, DateTime startDate, DateTime endDate, string dbName, string pName)
            {
                try
                {
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();

                    // The filter is spliced after "WHERE 1=1", with the same requirement as in
                    // GetProductionOutputHeaderList.
                    string dataStatus = GetDataIntegrationStatus(dbName, "ProductionOutput", startDate, endDate);
                    //satışlardan belli bir tarih aralığındaki satışları çeker


                    string sql = BranchManager.getFullCTEs() + @"
                    ,pb as (select * from BillWithHeaderx bwx where bwx.Date>=@p1 AND bwx.Date <@p2 and ((BillState=1 and BillType<2) or (BillType=2))),
            base as (SELECT	PaidBill.HeaderId, PaidBill.Id,PaidBill.Options,PaidBill.Price,PaidBill.VatRate,PaidBill.Date,PaidBill.Quantity,LTRIM(RTRIM(split.s)) AS Opt
                 FROM pb PaidBill
				 CROSS APPLY dbo.SplitString(',',PaidBill.Options)  as split
                WHERE ISNULL(PaidBill.Options,'')<>''),
            base_with_optqty as (SELECT	base.HeaderId, base.Id as BillId,base.Options,base.Price,base.VatRate,base.Date,base.Quantity,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1) ELSE '1' END AS OptQty,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)ELSE base.Opt END AS Opt FROM base),
            satislar as (SELECT  HeaderId, BillId,Options,Price,VatRate,Date,Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,	Opt as ProductName from base_with_optqty where 1=1 UNION ALL SELECT HeaderId, Id,Options,Price,VatRate,Date,Quantity,ProductName FROM pb PaidBill),
            birlitkestislar as (SELECT satislar.HeaderId, satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate,satislar.ProductName,SUM(satislar.Quantity) AS Quantity FROM	satislar
                GROUP BY satislar.ProductName,satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate, satislar.HeaderId),
            buguneaittuketim as (SELECT MaterialName,sum(Quantity) Quantity FROM MaterialTransaction WHERE  TransactionType=0 AND Date>=@p1 AND Date<@p2 GROUP BY MaterialName),
            toplam_tuketim AS(SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,Bom.MaterialName,SUM(satislar.Quantity* ISNULL(Bom.Quantity,1)) Quantity,Bom.StokID FROM birlitkestislar 
			satislar JOIN Bom ON Bom.ProductName = satislar.ProductName	
            GROUP BY satislar.HeaderId, Bom.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,Bom.StokID,satislar.Price,satislar.VatRate
			union
			SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,Bom.MaterialName,SUM(satislar.Quantity* ISNULL(Bom.Quantity,1)) Quantity,Bom.StokID FROM birlitkestislar 
			satislar 
			JOIN ProductEqu ON ProductEqu.ProductName = satislar.ProductName	
			JOIN Bom ON Bom.ProductName = ProductEqu.EquProductName
            where ISNULL(satislar.Options, '')=''
            GROUP BY satislar.HeaderId, Bom.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,Bom.StokID,satislar.Price,satislar.VatRate
			union 
			SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,BomOptions.MaterialName,SUM(satislar.Quantity) Quantity,BomOptions.StokID FROM birlitkestislar 
			satislar JOIN BomOptions ON BomOptions.ProductName = satislar.ProductName where  satislar.Options like '%'+BomOptions.OptionsName+'%'
			GROUP BY satislar.HeaderId, BomOptions.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,BomOptions.StokID,satislar.Price,satislar.VatRate		
            union
			SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,'' MaterialName,SUM(satislar.Quantity) Quantity,0 StokID FROM birlitkestislar satislar 
		    where ISNULL(satislar.Options, '')<>''
            GROUP BY satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate			
            )
            SELECT toplam_tuketim.HeaderId FROM toplam_tuketim LEFT JOIN buguneaittuketim on	buguneaittuketim.MaterialName = toplam_tuketim.MaterialName
            WHERE 1=1  " + dataStatus + " group by toplam_tuketim.HeaderId ";

                    string idList = "";
                    SqlDataAdapter adapter = new SqlDataAdapter(sql, bCon);
                    adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                    adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    foreach (DataRow r in dt.Rows)
                    {
                        // Rows 12 and 15 build "12,15,", which the trim turns into "12,15". No
                        // rows gives an empty string.
                        idList = idList + r[0] + ",";
                    }
                    return idList.TrimEnd(',');
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + " GetProductionOutputIdList");
                }
            }
            /// <summary>
            /// Returns the distinct calendar days on which option-expanded sales reach material
            /// use, using the same expansion and BOM joins as GetProductionOutputIdList. Here the
            /// ProductEqu branch has no options condition and there is no empty-material branch, so
            /// a bill adds a date only if it reaches a Bom or BomOptions row.
            /// </summary>
            List<DateTime> GetProductOutputDateGroup(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName)
            {
                try
                {
                    List<DateTime> dateList = new List<DateTime>();
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();

                    // Spliced after "where 1=1". It must be empty or start with a connector.
                    string dataStatus = GetDataIntegrationStatus(dbName, "ProductionOutput", startDate, endDate);
                    //satışlardan belli bir tarih aralığındaki satışları çeker


                    string sql = BranchManager.getFullCTEs() + @"
                    ,pb as (select * from BillWithHeaderx bwx where bwx.Date>=@p1 AND bwx.Date <@p2 and ((BillState=1 and BillType<2) or (BillType=2))),
            base as (SELECT	PaidBill.HeaderId, PaidBill.Id,PaidBill.Options,PaidBill.Price,PaidBill.VatRate,PaidBill.Date,PaidBill.Quantity,LTRIM(RTRIM(split.s)) AS Opt
                 FROM pb PaidBill
				 CROSS APPLY dbo.SplitString(',',PaidBill.Options)  as split
                WHERE ISNULL(PaidBill.Options,'')<>''),
            base_with_optqty as (SELECT	base.HeaderId, base.Id as BillId,base.Options,base.Price,base.VatRate,base.Date,base.Quantity,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1) ELSE '1' END AS OptQty,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)ELSE base.Opt END AS Opt FROM base),
            satislar as (SELECT  HeaderId, BillId,Options,Price,VatRate,Date,Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,	Opt as ProductName from base_with_optqty where 1=1 UNION ALL SELECT HeaderId, Id,Options,Price,VatRate,Date,Quantity,ProductName FROM pb PaidBill),
            birlitkestislar as (SELECT satislar.HeaderId, satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate,satislar.ProductName,SUM(satislar.Quantity) AS Quantity,satislar.Date FROM	satislar
                GROUP BY satislar.ProductName,satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate,satislar.Date, satislar.HeaderId),
            buguneaittuketim as (SELECT MaterialName,sum(Quantity) Quantity FROM MaterialTransaction WHERE  TransactionType=0 AND Date>=@p1 AND Date<@p2 GROUP BY MaterialName),
            toplam_tuketim AS(SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,Bom.MaterialName,SUM(satislar.Quantity* ISNULL(Bom.Quantity,1)) Quantity,Bom.StokID, satislar.Date FROM birlitkestislar 
			satislar JOIN Bom ON Bom.ProductName = satislar.ProductName	
            GROUP BY satislar.HeaderId, Bom.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,Bom.StokID,satislar.Price,satislar.VatRate,satislar.Date
			union
			SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,Bom.MaterialName,SUM(satislar.Quantity* ISNULL(Bom.Quantity,1)) Quantity,Bom.StokID, satislar.Date FROM birlitkestislar 
			satislar 
			JOIN ProductEqu ON ProductEqu.ProductName = satislar.ProductName	
			JOIN Bom ON Bom.ProductName = ProductEqu.EquProductName	
            GROUP BY satislar.HeaderId, Bom.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,Bom.StokID,satislar.Price,satislar.VatRate,satislar.Date
			union 
			SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,BomOptions.MaterialName,SUM(satislar.Quantity) Quantity,BomOptions.StokID, satislar.Date FROM birlitkestislar 
			satislar JOIN BomOptions ON BomOptions.ProductName = satislar.ProductName where  satislar.Options like '%'+BomOptions.OptionsName+'%'
			GROUP BY satislar.HeaderId, BomOptions.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,BomOptions.StokID,satislar.Price,satislar.VatRate, satislar.Date			
			)
            SELECT Convert(varchar(10),toplam_tuketim.Date,126) as Date FROM toplam_tuketim LEFT JOIN buguneaittuketim on	buguneaittuketim.MaterialName = toplam_tuketim.MaterialName
			where 1=1 " + dataStatus + " group by Convert(varchar(10),toplam_tuketim.Date,126)";

                    SqlDataAdapter adapter = new SqlDataAdapter(sql, bCon);
                    adapter.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                    adapter.SelectCommand.Parameters.AddWithValue("@p2", endDate);

                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    foreach (DataRow row in dt.Rows)
                    {
                        // The value is a yyyy-mm-dd string, so each DateTime comes back at
                        // midnight.
                        dateList.Add(Convert.ToDateTime(row["Date"]));
                    }

                    return dateList;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + " GetProductOutputDateGroup");
                }
            }
            /// <summary>
            /// satış tarihi alır
            /// </summary>

            DateTime GetProductionOutputDate(SqlConnection bCon, DateTime startDate, DateTime endDate, string dbName, string billId)
            {
                // Returns the earliest full timestamp in toplam_tuketim among the header ids in
                // billId, read from an expansion that matches GetProductionOutputIdList. The ids
                // are bound one parameter each instead of being pasted into the IN list.
                try
                {
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();

                    string dataStatus = GetDataIntegrationStatus(dbName, "ProductionOutput", startDate, endDate);
                    //satışlardan belli bir tarih aralığındaki satışları çeker

                    var idValues = (billId ?? "").Split(',');
                    // "7, 9" yields @id0 and @id1 with values "7" and "9" after trimming. A null
                    // billId becomes one parameter holding an empty string.
                    var idParams = new List<string>();
                    for (int i = 0; i < idValues.Length; i++)
                        idParams.Add("@id" + i);

                    string sql = BranchManager.getFullCTEs() + @"
                      ,pb as (select * from BillWithHeaderx bwx where bwx.Date>=@p1 AND bwx.Date <@p2 and ((BillState=1 and BillType<2) or (BillType=2))),
            base as (SELECT	PaidBill.HeaderId, PaidBill.Id,PaidBill.Options,PaidBill.Price,PaidBill.VatRate,PaidBill.Date,PaidBill.Quantity,LTRIM(RTRIM(split.s)) AS Opt
                 FROM pb PaidBill
				 CROSS APPLY dbo.SplitString(',',PaidBill.Options)  as split
                WHERE ISNULL(PaidBill.Options,'')<>''),
            base_with_optqty as (SELECT	base.HeaderId, base.Id as BillId,base.Options,base.Price,base.VatRate,base.Date,base.Quantity,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1) ELSE '1' END AS OptQty,CASE WHEN CHARINDEX('x',base.Opt) > 0 AND ISNUMERIC(SUBSTRING(base.Opt,1,CHARINDEX('x',base.Opt)-1)) = 1 THEN SUBSTRING(base.Opt,CHARINDEX('x',base.Opt)+1,100)ELSE base.Opt END AS Opt FROM base),
            satislar as (SELECT  HeaderId, BillId,Options,Price,VatRate,Date,Quantity * (CASE WHEN ISNUMERIC(OptQty) = 1 THEN CAST(OptQty AS INT) ELSE 1 END ) AS Quantity,	Opt as ProductName from base_with_optqty where 1=1 UNION ALL SELECT HeaderId, Id,Options,Price,VatRate,Date,Quantity,ProductName FROM pb PaidBill),
            birlitkestislar as (SELECT satislar.HeaderId, satislar.Date,satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate,satislar.ProductName,SUM(satislar.Quantity) AS Quantity FROM	satislar
                GROUP BY satislar.ProductName,satislar.BillId,satislar.Options,satislar.Price,satislar.VatRate,satislar.Date, satislar.HeaderId),
            buguneaittuketim as (SELECT MaterialName,sum(Quantity) Quantity FROM MaterialTransaction WHERE  TransactionType=0 AND Date>=@p1 AND Date<@p2 GROUP BY MaterialName),
            toplam_tuketim AS(SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,Bom.MaterialName,SUM(satislar.Quantity* ISNULL(Bom.Quantity,1)) Quantity,Bom.StokID, satislar.Date FROM birlitkestislar 
			satislar JOIN Bom ON Bom.ProductName = satislar.ProductName	
            GROUP BY satislar.HeaderId, Bom.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,Bom.StokID,satislar.Price,satislar.VatRate,satislar.Date
			union
			SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,Bom.MaterialName,SUM(satislar.Quantity* ISNULL(Bom.Quantity,1)) Quantity,Bom.StokID, satislar.Date FROM birlitkestislar 
			satislar 
			JOIN ProductEqu ON ProductEqu.ProductName = satislar.ProductName	
			JOIN Bom ON Bom.ProductName = ProductEqu.EquProductName
            where ISNULL(satislar.Options, '')=''
            GROUP BY satislar.HeaderId, Bom.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,Bom.StokID,satislar.Price,satislar.VatRate,satislar.Date
			union 
			SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,BomOptions.MaterialName,SUM(satislar.Quantity) Quantity,BomOptions.StokID, satislar.Date FROM birlitkestislar 
			satislar JOIN BomOptions ON BomOptions.ProductName = satislar.ProductName where  satislar.Options like '%'+BomOptions.OptionsName+'%'
			GROUP BY satislar.HeaderId, BomOptions.MaterialName,satislar.BillId,satislar.ProductName,satislar.Options,BomOptions.StokID,satislar.Price,satislar.VatRate, satislar.Date			
            union
			SELECT satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,'' MaterialName,SUM(satislar.Quantity) Quantity,0 StokID, satislar.Date FROM birlitkestislar satislar 
		    where ISNULL(satislar.Options, '')<>''
            GROUP BY satislar.HeaderId, satislar.BillId,satislar.ProductName,satislar.Options,satislar.Price,satislar.VatRate,satislar.Date			
            )
            SELECT top(1)toplam_tuketim.Date FROM toplam_tuketim LEFT JOIN buguneaittuketim on	buguneaittuketim.MaterialName = toplam_tuketim.MaterialName
			WHERE toplam_tuketim.HeaderId in(" + string.Join(",", idParams) + ") " + dataStatus + " group by toplam_tuketim.Date order by toplam_tuketim.Date asc ";

                    SqlCommand cmd = new SqlCommand(sql, bCon);
                    cmd.Parameters.AddWithValue("@p1", startDate);
                    cmd.Parameters.AddWithValue("@p2", endDate);
                    for (int i = 0; i < idValues.Length; i++)
                        cmd.Parameters.AddWithValue(idParams[i], idValues[i].Trim());
                    // When no row matches, ExecuteScalar returns null and the cast throws, and the
                    // catch rewraps that exception.
                    return (DateTime)cmd.ExecuteScalar();

                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + " GetProductionOutputIdList");
                }
            }
            /// <summary>
            /// For each date from GetCostDateGroup, takes that day's cost items. For each item it
            /// reads the current MALIYET for the product name, overwrites it with the new cost, and
            /// records an integration row with a document number one higher than the last one
            /// stored for the item, keeping the old cost in that row. A failing item is reported or
            /// logged and the loop moves on to the next item.
            /// </summary>
            List<string> SendCost(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay, bool hataMsjVer)
            {
                lock (myLock)
                {
                    // Both connections of con are opened if needed and left open when the method
                    // returns.
                    if (con.vegaConnection.State != ConnectionState.Open)
                        con.vegaConnection.Open();
                    if (con.connection.State != ConnectionState.Open)
                        con.connection.Open();
                    var tablename = "Cost";
                    var key = "Id";

                    List<string> msgList = new List<string>();
                    var dateList = GetCostDateGroup(bCon, startDate, endDate, branchItem, dbName);
                    foreach (var date in dateList)
                    {
                        // GetCost is queried over the whole range on each pass, and its results
                        // are then narrowed to items whose CostStart falls on this calendar day.
                        var costList = GetCost(dbName, bCon, startDate, endDate).Where(x => x.CostStart.Date == date.Date).ToList();

                        foreach (var item in costList)
                        {

                            try
                            {
                                // The product name is a parameter, but the firm prefix is joined
                                // into the table name, so it must be a valid name fragment.
                                SqlCommand cmdff = new SqlCommand("SELECT MALIYET FROM " + lordetra.Production.Utility.UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR where MALINCINSI=@p1 ", con.vegaConnection);
                                cmdff.Parameters.AddWithValue("@p1", item.ProductName);
                                object resFF = cmdff.ExecuteScalar();
                                decimal oldMaliyet = 0;
                                // A product with no matching row keeps an old cost of 0. The
                                // unboxing cast expects a decimal column, and a DBNull value makes
                                // it throw into the catch below.
                                if (resFF != null)
                                {
                                    oldMaliyet = (decimal)resFF;
                                }
                                // Updates every stock row with this name, not just one.
                                SqlCommand cmdF = new SqlCommand("UPDATE " + lordetra.Production.Utility.UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR SET MALIYET=@p1 where MALINCINSI=@p2  ", con.vegaConnection);
                                cmdF.Parameters.AddWithValue("@p1", item.Cost);
                                cmdF.Parameters.AddWithValue("@p2", item.ProductName);
                                cmdF.ExecuteNonQuery();
                                // Numbers work as a counter per item: a stored 0 becomes 1 and a
                                // stored 3 becomes 4.
                                int ClosingDocNum = GetDocNum(dbName, tablename, key, item.Id.ToString(), MALIYET);
                                if (ClosingDocNum == 0)
                                    ClosingDocNum = 1;
                                else
                                    ClosingDocNum = ClosingDocNum + 1;
                                // The day goes in as both dates, and the previous cost goes in the
                                // last argument.
                                int res = InsertIntegrationData(dbName, tablename, key, item.Id.ToString(), ClosingDocNum, MALIYET, date.Date, date.Date, oldMaliyet);
                                if (res > 0)
                                {
                                    msgList.Add("Maliyet İşlendi");
                                }
                            }
                            catch (Exception ex)
                            {
                                // The dialog is modal and is shown while myLock is still held. The
                                // log branch writes only a timestamped message without the
                                // exception text.
                                if (hataMsjVer)
                                    MessageBox.Show("Maliyet İşlenemedi \n" + ex, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, TopMostOption);
                                else
                                    WriteToFile(DateTime.Now + ">>>Maliyet İşlenemedi");
                            }
                        }
                    }
                    return msgList;
                }
            }
        }
    }
}

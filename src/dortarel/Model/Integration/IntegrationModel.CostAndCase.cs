/*
 * Reverses cost integration, sends and reverses cash revenue and expense documents, and copies
 * branch products into the TBLSTOKLAR and TBLBIRIMLEREX tables. Source rows are read from a branch
 * database through bCon, and target writes go through con.vegaConnection or a VegaBelgeWrapper.
 * Bookkeeping lives in the Integration table, reached through GetDocNum, InsertIntegrationData and
 * DeleteIntegrationData and keyed by dbName, table name, primary key name and value, document
 * number and a tag (MALIYET, GELIR or GIDER). Sending creates the document first and records the
 * Integration row second; cancelling reads the document number from that row, removes the document
 * or restores the cost, then deletes the row. The three methods that take myLock cannot run at the
 * same time as each other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using lordetra.Production.Utility;
using Vega.Belge.Wrapper;
using dortarel.Model.Integration;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        #region Maliyet
        /// <summary>
        /// Returns null when every matching cost id was handled, or the failure text at the first
        /// exception. Work already done for earlier ids is not rolled back when a later id fails.
        /// </summary>
        private string CancelSentCost(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay)
        {
            lock(myLock)
            {
                // Cost restores below run on vegaConnection, while the Integration lookup uses
                // con.connection, which is not opened here.
                if (con.vegaConnection.State == ConnectionState.Open == false)
                    con.vegaConnection.Open();
                string table = "Cost";
                string pKeyName = "Id";
                // The values are distinct by full CostStart timestamp. Two timestamps on the same
                // day give two entries for that day, and the body then runs again for that day's
                // products.
                List<DateTime> costDateGroup = GetCostDateGroup(bCon, startDate, endDate, branchItem, dbName);
                foreach (DateTime date in costDateGroup)
                {
                    // GetCost re-queries the whole range on every pass and keeps only rows whose
                    // CostStart falls on this entry's day. Its Id is a row number, so the real
                    // Cost table keys are fetched separately below.
                    List<EntCost> costList = GetCost(dbName, bCon, startDate, endDate).Where(x => x.CostStart.Date == date.Date).ToList().ToList();
                    foreach (EntCost cost in costList)
                    {
                        // Comma-joined Cost.Id values for this product on this day. An empty
                        // result still splits into one empty string, which is passed to GetDocNum.
                        string idList = GetCostIdList(bCon, startDate, endDate, dbName, cost.ProductName, date.Date);

                        foreach (string pkeyValue in idList.Split(','))
                        {
                            // Only ids that have an Integration row under the MALIYET tag give a
                            // docNum above zero. Any other id is skipped without a message.
                            int docNum = GetDocNum(dbName, table, pKeyName, pkeyValue, MALIYET);

                            if (docNum > 0)
                            {
                                try
                                {
                                    // Reads the cost value saved in the Integration row when the
                                    // cost was sent. @pkeyValue is bound as one value, so the IN
                                    // list matches exactly that single id.
                                    SqlCommand cmd = new SqlCommand("SELECT top(1) cost" +
                                                                    " FROM Integration " +
                                                                    "where DbName=@dbName" +
                                                                    " AND TableName = @tableName" +
                                                                    " AND pKeyName = @pKeyName" +
                                                                    " " +
                                                                    "AND pkeyValue in (@pkeyValue) AND docNum=@docNum and izahat = @izahat ", con.connection);
                                    cmd.Parameters.AddWithValue("@dbName", (object)dbName ?? "");
                                    cmd.Parameters.AddWithValue("@tableName", table);
                                    cmd.Parameters.AddWithValue("@pKeyName", pKeyName);
                                    cmd.Parameters.AddWithValue("@pkeyValue", pkeyValue);
                                    cmd.Parameters.AddWithValue("@docNum", docNum.ToString());
                                    cmd.Parameters.AddWithValue("@izahat", MALIYET.ToString());

                                    // ExecuteScalar gives the first column of the first row, or
                                    // null when no Integration row matches.
                                    object price = cmd.ExecuteScalar();

                                    // Every TBLSTOKLAR row whose MALINCINSI equals the product
                                    // name gets the saved cost back. The table name is FirmaPrefix
                                    // plus TBLSTOKLAR.
                                    SqlCommand cmdUpdateCost = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR SET MALIYET=@p1 where MALINCINSI=@p2  ",
                                            con.vegaConnection);
                                    cmdUpdateCost.Parameters.AddWithValue("@p1", price);
                                    cmdUpdateCost.Parameters.AddWithValue("@p2", cost.ProductName);

                                    // The Integration row is deleted only after the cost update
                                    // has run. If the update throws, the row stays and the id can
                                    // be cancelled again later.
                                    cmdUpdateCost.ExecuteNonQuery();
                                    //Entegrasyon tablosundan kayıtlarını sil
                                    DeleteIntegrationData(dbName, table, pKeyName, pkeyValue, docNum, MALIYET);
                                }
                                catch (Exception)
                                {
                                    // Leaves the lock and the method at once, so the remaining
                                    // ids, products and dates are not processed.
                                    return "Belge İptal Edilemedi";
                                }

                            }
                        }
                    }
                }
                return null;
            
            }
        }
        /// <summary>
        /// Builds one row per product and CostStart, with the cost averaged over the whole start to
        /// end range. Only rows whose Options is non-empty count toward the first average.
        /// </summary>
        private List<EntCost> GetCost(string dbName, SqlConnection bCon, DateTime start, DateTime end)
        {
            try
            {
                if (bCon.State == ConnectionState.Open == false)
                    bCon.Open();

                // The returned fragment is pasted after the date filter, so it has to be valid SQL
                // continuing the WHERE clause.
                string entStatus = GetDataIntegrationStatus(dbName, "Cost", start, end);

                // The CASE uses the average of rows with options when that average is non-zero.
                // Otherwise, and also when no option rows exist (NULL != 0 is not true), it falls
                // back to the average of rows with empty Options. Example: option rows 10 and 15
                // give 12.5; option rows of 0 fall back to the plain-row average.
                SqlDataAdapter da = new SqlDataAdapter("select ROW_NUMBER() over (order by ProductName)as Id,ProductName,CASE \r\n" +
                "                WHEN\r\n" +
                "                    (SELECT AVG(Cost) as Price from Cost as C2 where C2.Options != '' and C2.CostStart >= @p1 and C2.CostStart < @p2 and C2.ProductName = Cost.ProductName) != 0\r\n" +
                "                then\r\n" +
                "                    (SELECT AVG(Cost) as Price from Cost as C2 where C2.Options != '' and C2.CostStart >= @p1 and C2.CostStart < @p2 and C2.ProductName = Cost.ProductName) \r\n" +
                "                else \r\n" +
                "                (SELECT AVG(Cost) as Price from Cost as C1 where C1.Options = '' and C1.CostStart >= @p1 and C1.CostStart < @p2 and C1.ProductName = Cost.ProductName)\r\n" +
                "                end as Cost,CostStart\r\n" +
                "                from Cost where  CostStart>=@p1 AND CostStart<@p2 " + entStatus + " group by ProductName,CostStart"
                 , bCon);
                da.SelectCommand.Parameters.AddWithValue("@p1", start);
                da.SelectCommand.Parameters.AddWithValue("@p2", end);

                DataTable dt = new DataTable();
                // A product with no matching rows in either average yields a DBNull Cost, and
                // such a product is left out below.
                da.Fill(dt);

                // Id comes from ROW_NUMBER ordered by ProductName, so it numbers the result rows
                // and is not a Cost table key.
                List<EntCost> costList = dt.Rows.Cast<DataRow>().Where(f => f["Cost"] != DBNull.Value).Select(f => new EntCost
                {
                    Id = Convert.ToInt32(f["Id"]),
                    Cost = Convert.ToDecimal(f["Cost"]),
                    CostStart = Convert.ToDateTime(f["CostStart"]),
                    ProductName = f["ProductName"].ToString()
                }).ToList();
                return costList;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is the full original
                // text plus the method name. The original exception type is not kept.
                throw new Exception(ex.ToString() + " GetCost");
            }
        }
        /// <summary>
        /// Returns the distinct Cost ids for one product on one calendar day as a comma-separated
        /// string, or an empty string when there are none. startDate and endDate do not take part
        /// in the query.
        /// </summary>
        private string GetCostIdList(SqlConnection bCon, DateTime startDate, DateTime endDate, string dbName, string pName, DateTime date)
        {
            try
            {
                if (bCon.State == ConnectionState.Open == false)
                    bCon.Open();

                // The status filter is asked for with the same day as both start and end.
                string entStatus = GetDataIntegrationStatus(dbName, "Cost", date, date);

                string file = "select Id from Cost where  CostStart>=@p1 AND CostStart<@p2 "
                    + entStatus + " AND ProductName=@productName group by Id ";
                // Takes the text before the first space of the current-culture ToString output,
                // which is expected to be the date part.
                string[] da = date.ToString().Split(' ');
                // The date text has to match d.M.yyyy (day.month.year with dots) for ParseExact to
                // succeed. The result is the same day at 23:59:59.998. With any other culture
                // format ParseExact throws FormatException, which the catch below wraps.
                DateTime end = DateTime.ParseExact(da[0] + " 23:59:59.998", "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);

                string idList="";
                SqlDataAdapter dp = new SqlDataAdapter(file, bCon);
                dp.SelectCommand.Parameters.AddWithValue("@p1", date);
                dp.SelectCommand.Parameters.AddWithValue("@p2", end);
                dp.SelectCommand.Parameters.AddWithValue("@productName", (object)pName ?? "");

                DataTable dd = new DataTable();
                dp.Fill(dd);
                foreach (DataRow item in dd.Rows)
                {
                    // Each id is followed by a comma, and TrimEnd removes the last one. For
                    // example ids 4 and 9 become "4,9".
                    idList = idList + item[0] + ",";
                }
                return idList.TrimEnd(',');
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetCostIdList");
            }
        }
        /// <summary>
        /// Returns every distinct CostStart value in [startDate, endDate) that passes the status
        /// filter. CancelSentCost drives its per-day loop from this list.
        /// </summary>
        private List<DateTime> GetCostDateGroup(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName)
        {
            try
            {
                List<DateTime> dates = new List<DateTime>();

                if (bCon.State == ConnectionState.Open == false)
                    bCon.Open();

                string entStatus = GetDataIntegrationStatus(dbName, "Cost", startDate, endDate);
                SqlDataAdapter da = new SqlDataAdapter("select CostStart From cost where  CostStart>=@p1 AND CostStart<@p2 " +
                    entStatus + " group by CostStart "
                     , bCon);
                da.SelectCommand.Parameters.AddWithValue("@p1", startDate);
                da.SelectCommand.Parameters.AddWithValue("@p2", endDate);
                DataTable dt = new DataTable();
                da.Fill(dt);
                foreach (DataRow item in dt.Rows)
                {
                    dates.Add(Convert.ToDateTime(item["CostStart"]));
                }
                return dates;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetCostDateGroup");
            }
        }
        #endregion
        #region Kasa Gelir Gider
        /// <summary>
        /// Posts one cash document per DirectTransaction row returned by
        /// GetCaseRevenueAndExpenseList and records an Integration row for each. Each row has its
        /// own try, so one failure only skips that row and the loop carries on.
        /// </summary>
        private List<string> SendCaseRevenueAndExpense(System.Data.SqlClient.SqlConnection bCon, System.DateTime startDate, System.DateTime endDate, BranchDef branchItem, string dbName, System.DateTime endTimeOfDay, bool hataMsjVer)
        {
            lock (myLock)
            {
                try
                {
                    if (con.vegaConnection.State == ConnectionState.Open == false)
                        con.vegaConnection.Open();
                    string table = "DirectTransaction";
                    // pKeyName is looked up on the branch connection, and the cancel path has to
                    // produce the same value so that GetDocNum finds these rows.
                    string pKeyName = GetPrimaryKeyName(bCon, table);
                    List<string> rtnList = new List<string>();
                    //kasa gelir gider entegrasyonu gönderilmeyenleri seç
                    List<EntCase> caseList = GetCaseRevenueAndExpenseList(dbName, bCon, startDate, endDate);
                    foreach (EntCase entCase in caseList)
                    {
                        try
                        {
                            // A new wrapper is created and disposed for every row, using conStr,
                            // the firm and period prefixes and 100.
                            using (VegaBelgeWrapper vegaBelgeWrapper = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                            {
                                VegaBelgeKasa belgeBilgisi = new VegaBelgeKasa();
                                // The document date is the start of the requested range. The
                                // transaction's own date goes into IslemTarihi.
                                belgeBilgisi.Tarih = startDate.Date;
                                belgeBilgisi.Gelir = entCase.Revenue;
                                belgeBilgisi.Gider = entCase.Expense;
                                belgeBilgisi.ParaBirimi = "TL";
                                belgeBilgisi.Kur = 1;
                                belgeBilgisi.Aciklama = entCase.Description;
                                belgeBilgisi.IslemTipi = 1;
                                // Exactly one of Gelir and Gider is non-zero for a non-zero Total,
                                // because of the sign split in GetCaseRevenueAndExpenseList.
                                belgeBilgisi.IslemTarihi = entCase.Date;
                                belgeBilgisi.Sube = branchItem.Branch.SUBEADI;
                                belgeBilgisi.Kasa = branchItem.Case.KASAADI;
                                belgeBilgisi.KdvDahil = 1;
                                belgeBilgisi.Izahat = 160;

                                // docNum is the number of the created document. It is stored so
                                // that CancelSentCaseRevenueAndExpense can delete the document
                                // later.
                                int docNum = vegaBelgeWrapper.KasaGelirGider(belgeBilgisi);
                                // Reads the row's Date again by Id and uses it for both date
                                // arguments of the Integration row.
                                DateTime caseRevenueAndExpenseDate = GetCaseRevenueAndExpenseDate(bCon, entCase.Id);
                                // The tag is GELIR when Revenue is positive and GIDER otherwise. A
                                // Total of 0 gives Revenue 0 and is stored as GIDER, and the
                                // cancel path computes the same tag.
                                int insResult = InsertIntegrationData(dbName, table, pKeyName, entCase.Id.ToString(), docNum, entCase.Revenue > 0 ? GELIR : GIDER, caseRevenueAndExpenseDate, caseRevenueAndExpenseDate, 0);
                                if (insResult > 0)
                                {
                                    rtnList.Add("Kasa Gelir - Gider İşlendi");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // hataMsjVer picks how a row failure is reported: a message box with
                            // the full exception when true, or a timestamped line through
                            // WriteToFile when false.
                            if (hataMsjVer)
                                MessageBox.Show("Kasa Gelir - Gider Belgesi Oluşturulamadı \n" + ex, "",
                        MessageBoxButtons.OK, MessageBoxIcon.None,
                        MessageBoxDefaultButton.Button1,
                        (MessageBoxOptions)0x40000);
                            else
                                WriteToFile(DateTime.Now + ">>>Kasa Gelir - Gider Belgesi Oluşturulamadı");
                        }
                    }
                    // Holds one message for each row whose Integration insert reported more than
                    // zero rows. The list is empty when nothing was sent.
                    return rtnList;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + " SendCaseRevenueAndExpense");
                }
            }
        }
        /// <summary>
        /// Deletes the cash document of each listed row, then its Integration row. Returns the
        /// failure text at the first document that cannot be deleted. Otherwise it returns "Hareket
        /// Bulunamadı", whether or not any row was processed.
        /// </summary>
        private string CancelSentCaseRevenueAndExpense(SqlConnection bCon, DateTime startDate, DateTime endDate, BranchDef branchItem, string dbName, DateTime endTimeOfDay)
        {
            lock (myLock)
            {
                try
                {
                    if (con.vegaConnection.State == ConnectionState.Open == false)
                        con.vegaConnection.Open();

                    string table = "DirectTransaction";
                    string pKeyName = GetPrimaryKeyName(bCon, table);
                    // Uses the same list query as sending, so which rows come back depends on the
                    // status filter built by GetDataIntegrationStatus.
                    List<EntCase> caseList = GetCaseRevenueAndExpenseList(dbName, bCon, startDate, endDate);
                    foreach (EntCase entCase in caseList)
                    {
                        using (VegaBelgeWrapper vegaBelgeWrapper = new VegaBelgeWrapper(conStr, UserSettings.Instance.FirmaPrefix, UserSettings.Instance.DonemPrefix, 100))
                        {
                            // The GELIR/GIDER choice repeats the rule used when sending, so the
                            // same Integration row is found.
                            int docNum = GetDocNum(dbName, table, pKeyName, entCase.Id.ToString(), entCase.Revenue > 0 ? GELIR : GIDER);
                            // 160 is the same value that SendCaseRevenueAndExpense sets as Izahat
                            // on the document.
                            bool sonuc = vegaBelgeWrapper.BelgeSil(docNum, 160);
                            if (!sonuc)
                            {
                                // Rows cancelled earlier in this loop stay cancelled, and later
                                // rows are left as they are.
                                return "Belge İptal Edilemedi";
                            }

                            // Runs only after BelgeSil returned true, so the Integration row is
                            // never deleted while its document still exists.
                            DeleteIntegrationData(dbName, table, pKeyName, entCase.Id.ToString(), docNum, entCase.Revenue > 0 ? GELIR : GIDER);
                        }
                    }
                    return "Hareket Bulunamadı";
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString() + " CancelSentCaseRevenueAndExpense");
                }
            }
        }
        /// <summary>
        /// Reads the DirectTransaction rows in [start, end) that pass the status filter and splits
        /// the signed Total into Revenue and Expense.
        /// </summary>
        private List<EntCase> GetCaseRevenueAndExpenseList(string dbName, SqlConnection bCon, DateTime start, DateTime end)
        {
            try
            {
                if (bCon.State == ConnectionState.Open == false)
                    bCon.Open();

                string entStatus = GetDataIntegrationStatus(dbName, "DirectTransaction", start, end);
                SqlDataAdapter da = new SqlDataAdapter("select Id,Description,Total,Date " +
                " from DirectTransaction where Date>=@p1 AND Date<@p2 " + entStatus + " "
                     , bCon);
                da.SelectCommand.Parameters.AddWithValue("@p1", start);
                da.SelectCommand.Parameters.AddWithValue("@p2", end);

                DataTable dt = new DataTable();
                da.Fill(dt);

                // Worked cases: Total 250 gives Revenue 250 and Expense 0; Total -40 gives Revenue
                // 0 and Expense 40; Total 0 gives 0 for both. A NULL Total makes Convert.ToDecimal
                // throw, which is wrapped below.
                List<EntCase> costList = dt.Rows.Cast<DataRow>().Select(f => new EntCase
                {
                    Id = Convert.ToInt32(f["Id"]),
                    Revenue = Convert.ToDecimal(f["Total"]) > 0 ? Convert.ToDecimal(f["Total"]) : 0,
                    Expense = Convert.ToDecimal(f["Total"]) < 0 ? Math.Abs(Convert.ToDecimal(f["Total"])) : 0,
                    Description = f["Description"].ToString(),
                    Date = Convert.ToDateTime(f["Date"])
                }).ToList();
                return costList;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetCaseRevenueAndExpenseList");
            }
        }
        /// <summary>
        /// Returns the Date of the DirectTransaction row with the given Id. The integer id is
        /// concatenated straight into the SQL text.
        /// </summary>
        private DateTime GetCaseRevenueAndExpenseDate(SqlConnection bCon, int caseId)
        {
            try
            {
                if (bCon.State == ConnectionState.Open == false)
                    bCon.Open();
                SqlCommand cmd;

                cmd = new SqlCommand("select Date " +
                " from DirectTransaction " +
                " where Id= " + caseId + " order by Id desc ", bCon);
                // When no row matches, ExecuteScalar returns null and the unboxing cast throws. A
                // NULL Date is DBNull and also fails the cast. Both errors reach the wrapping
                // catch.
                DateTime des = (DateTime)cmd.ExecuteScalar();
                return des;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString() + " GetCaseRevenueAndExpenseDate");
            }
        }

        #endregion
        /// <summary>
        /// For each branch, reads its products with their choice combinations and its options. Each
        /// one either gets a new stock and price unit in the target tables or has its store, VAT
        /// rate and price updated.
        /// </summary>
        public void SaveProduct(List<BranchDef> branchList)
        {
            try
            {
                foreach (BranchDef branchItem in branchList)
                {
                    // A separate connection is built for each branch from its server, database,
                    // user name and password.
                    SqlConnection bCon = new SqlConnection("Data Source=" + branchItem.Server + ";Initial Catalog=" + branchItem.Db.Name + ";Persist Security Info=True;User ID=" + branchItem.UserName + ";Password=" + branchItem.Password + ";");
                    bCon.Open();
                    
                    // When the tables are missing, a message is shown for this branch.
                    if (!checkDatabase(bCon))
                    {
                        MessageBox.Show(branchItem.Db.Name + " Veritabanında Tablolar Bulunamadı.", "", MessageBoxButtons.OK, MessageBoxIcon.None,
                            MessageBoxDefaultButton.Button1,
                            (MessageBoxOptions)0x40000);
                        // break ends the whole foreach, so the branches after this one are not
                        // processed either.
                        break;
                    }
                    // Each product is listed once for every Choice1/Choice2 combination. The name
                    // gets ".choice" suffixes and the price adds the choice prices, with NULL
                    // taken as 0: Tea 10 with Choice1 Large 2 gives "Tea.Large" 12. Names starting
                    // with $ or containing [R] are left out, because the ESCAPE makes \[ a literal
                    // bracket. Options are added with an empty code, VAT 0 and an empty stock
                    // code. UNION drops duplicate rows.
                    SqlDataAdapter da = new SqlDataAdapter(@"SELECT
	                    Product.ProductCode,ProductName+COALESCE('.'+Choice1.Name,'') + COALESCE('.'+Choice2.Name,'') ProductName,VatRate,
                        ISNULL((Product.Price),0)+ISNULL((Choice1.Price),0)+ISNULL((Choice2.Price),0) as Price, Isnull(StockCode, '') StockCode               
                    FROM Product
                    LEFT JOIN Choice1 ON
	                    Choice1.ProductId = Product.Id
                    LEFT JOIN Choice2 ON
	                    Choice2.ProductId = Product.Id AND
	                    Choice2.Choice1Id=Choice1.Id
                    WHERE ProductName NOT LIKE '$%' AND ProductName NOT LIKE '%\[R]%' ESCAPE '\'
                    UNION
                    SELECT '',
                    Name ProductName,0,Price, ''
                    FROM Options
                    ORDER BY ProductName,Product.ProductCode, Isnull(Product.StockCode, '')"
                         , bCon);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    foreach (DataRow r in dt.Rows)
                    {
                        string productName = r["ProductName"].ToString();
                        string price = r["Price"].ToString();
                        string productCode = r["ProductCode"].ToString();
                        string stockCode = r["StockCode"].ToString();
                        // A code of "00000" is treated as no code. Below it gets barcode type 0
                        // and is bound as an empty string.
                        if (productCode == "00000")
                        {
                            productCode = null;
                        }

                        int vatRate = Convert.ToInt32(r["VatRate"]);
                        // The target connection is opened again for any row that finds it closed.
                        if (con.vegaConnection.State == ConnectionState.Open == false)
                            con.vegaConnection.Open();
                        // Apostrophes and outer spaces are removed before the name is used for
                        // lookup and insert, so a stock created from "Tea's " is stored as "Teas".
                        productName = productName.Replace("'", "");
                        productName = productName.TrimStart(' ');
                        productName = productName.TrimEnd(' ');
                        SqlCommand cmd = new SqlCommand();
                        // Matching rule: when checkEntegrasyonStokAdi is set, the first stock
                        // whose MALINCINSI equals the name is used. Otherwise STOKKODU is compared
                        // with the branch StockCode when checkEntegrasyonStokKodu is set and that
                        // code is non-empty, and with the product name in every other case.
                        if (!checkEntegrasyonStokAdi)
                        {
                            if (checkEntegrasyonStokKodu && stockCode != "")
                            {
                                cmd = new SqlCommand("select IND from " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR where STOKKODU=@stockCode ", con.vegaConnection);
                                cmd.Parameters.AddWithValue("@stockCode", stockCode);
                            }
                            else
                            {
                                cmd = new SqlCommand("select IND from " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR where STOKKODU=@productName ", con.vegaConnection);
                                cmd.Parameters.AddWithValue("@productName", productName);
                            }
                        }
                        else
                        {
                            cmd = new SqlCommand("select TOP 1 IND from " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR where MALINCINSI=@productName ", con.vegaConnection);
                            cmd.Parameters.AddWithValue("@productName", productName);
                        }
                        // null here means no stock matched, which leads to the insert branch.
                        object stokInd = cmd.ExecuteScalar();

                        // The barcode type depends on code length: 8 characters gives 2, 13 gives
                        // 1, and any other length or an empty code gives 0.
                        if (stokInd == null)
                        {
                            int barcodeType;
                            if (!String.IsNullOrEmpty(productCode))
                            {
                                if (productCode.Length == 8)
                                {
                                    barcodeType = 2;
                                }
                                else if (productCode.Length == 13)
                                {
                                    barcodeType = 1;
                                }
                                else
                                {
                                    barcodeType = 0;
                                }
                            }
                            else
                            {
                                barcodeType = 0;
                            }

                            // 19 is written as STOKTIPI for every new stock. MALIYET starts at 0
                            // and STATUS at 1.
                            int stokTipi = 19;
                            int ind = 0;
                            // STOKKODU follows the same rule as the lookup: the branch StockCode
                            // when that option is on and the code is non-empty, otherwise the
                            // product name. This lets a later run find the stock again.
                            if (checkEntegrasyonStokKodu && stockCode != "")
                            {
                                SqlCommand cmdInsertStok = new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR " +
                                    "(MALINCINSI,STOKKODU,DEPO,STOKTIPI,ALISKDVORANI,MALIYET,STATUS) " +
                                    "OUTPUT INSERTED.IND " +
                                    "values(@productName,@stockCode,@depo,'" + stokTipi + "','" + vatRate + "','0','1')", con.vegaConnection);
                                cmdInsertStok.Parameters.AddWithValue("@productName", productName);
                                cmdInsertStok.Parameters.AddWithValue("@stockCode", stockCode);
                                cmdInsertStok.Parameters.AddWithValue("@depo", (object)branchItem.Store.IND ?? "");
                                // OUTPUT INSERTED.IND returns the new stock key, which the unit
                                // insert below needs.
                                ind = (int)cmdInsertStok.ExecuteScalar();
                            }
                            else
                            {
                                SqlCommand cmdInsertStok = new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR " +
                               "(MALINCINSI,STOKKODU,DEPO,STOKTIPI,ALISKDVORANI,MALIYET,STATUS) " +
                               "OUTPUT INSERTED.IND " +
                               "values(@productName,@productName,@depo,'" + stokTipi + "','" + vatRate + "','0','1')", con.vegaConnection);
                                cmdInsertStok.Parameters.AddWithValue("@productName", productName);
                                cmdInsertStok.Parameters.AddWithValue("@depo", (object)branchItem.Store.IND ?? "");
                                ind = (int)cmdInsertStok.ExecuteScalar();
                            }

                            // Counts the TBLBIRIMLEREX columns whose names start with PB. A count
                            // above 3 selects the insert that also fills PB4 to PB6, so a table
                            // with PB1 to PB6 gets the six-column form.
                            SqlCommand cmdPriceGetValue = new SqlCommand("SELECT  COUNT(name) FROM sys.columns WHERE OBJECT_NAME(object_id) = @tableName AND name like 'PB%'", con.vegaConnection);
                            cmdPriceGetValue.Parameters.AddWithValue("@tableName", UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX");
                            int priceCount = (int)cmdPriceGetValue.ExecuteScalar();
                            SqlCommand cmdInsertPrice = priceCount > 3 ? cmdInsertPrice = new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX " +
                                "(BIRIMADI,CARPAN,BARCODESTD,SATISFIYATI1,ACIKLAMA,KDV,KDVDAHIL,PB1,PB2,PB3,PB4,PB5,PB6,STOKNO,BARCODE) " +
                                "OUTPUT INSERTED.IND " +
                                "values('ADET','1','" + barcodeType + "',@price,'FIYAT','" + vatRate + "','0','TL','TL','TL','TL','TL','TL','" + ind + " ',@productCode)", con.vegaConnection) :
                                cmdInsertPrice = new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX " +
                                "(BIRIMADI,CARPAN,BARCODESTD,SATISFIYATI1,ACIKLAMA,KDV,KDVDAHIL,PB1,PB2,PB3,STOKNO,BARCODE) " +
                                "OUTPUT INSERTED.IND " +
                                "values('ADET','1','" + barcodeType + "',@price,'FIYAT','" + vatRate + "','0','TL','TL','TL','" + ind + " ',@productCode)", con.vegaConnection);
                            cmdInsertPrice.Parameters.AddWithValue("@productCode", (object)productCode ?? "");
                            // The price text comes from the current culture, so a comma decimal
                            // separator is swapped for a dot ("12,50" becomes "12.50") before it
                            // is bound as a string.
                            cmdInsertPrice.Parameters.AddWithValue("@price", price.Replace(',', '.'));
                            int priceInd = (int)cmdInsertPrice.ExecuteScalar();
                            // The stock's ANABIRIM and BIRIMEX point at the new unit's IND. This
                            // can only run after the unit insert has returned priceInd.
                            SqlCommand cmdUpdate = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR SET ANABIRIM='" + priceInd + "', BIRIMEX='" + priceInd + "' WHERE IND='" + ind + "' ", con.vegaConnection);
                            cmdUpdate.ExecuteNonQuery();
                            // The new unit is marked with ANABIRIM=1 and VARSAYILAN=1.
                            SqlCommand cmdUpdatePrice = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX SET ANABIRIM=1, VARSAYILAN=1 WHERE IND=" + priceInd + "", con.vegaConnection);
                            cmdUpdatePrice.ExecuteNonQuery();
                        }
                        else
                        {
                            int barcodeType;
                            if (!String.IsNullOrEmpty(productCode))
                            {
                                if (productCode.Length == 8)
                                {
                                    barcodeType = 2;
                                }
                                else if (productCode.Length == 13)
                                {
                                    barcodeType = 1;
                                }
                                else
                                {
                                    barcodeType = 0;
                                }
                            }
                            else
                            {
                                barcodeType = 0;
                            }
                            // For an existing stock only DEPO and ALISKDVORANI change. The name
                            // and code are left as they are.
                            SqlCommand cmdInsertStok = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR SET DEPO=@depo,ALISKDVORANI='" + vatRate + "' WHERE IND=@stokInd ", con.vegaConnection);
                            cmdInsertStok.Parameters.AddWithValue("@depo", (object)branchItem.Store.IND ?? "");
                            cmdInsertStok.Parameters.AddWithValue("@stokInd", stokInd);
                            cmdInsertStok.ExecuteScalar();

                            SqlCommand cmdPriceGetValue = new SqlCommand("SELECT  COUNT(name) FROM sys.columns WHERE OBJECT_NAME(object_id) = @tableName AND name like 'PB%'", con.vegaConnection);
                            cmdPriceGetValue.Parameters.AddWithValue("@tableName", UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX");
                            int priceCount = (int)cmdPriceGetValue.ExecuteScalar();
                            // Both arms of the ternary build the same UPDATE, which sets
                            // SATISFIYATI1 on every unit row whose STOKNO is this stock.
                            SqlCommand cmdInsertPrice = priceCount > 3 ? cmdInsertPrice = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX SET SATISFIYATI1=@price WHERE STOKNO=@stokInd ", con.vegaConnection) :
                                cmdInsertPrice = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX SET SATISFIYATI1=@price WHERE STOKNO=@stokInd ", con.vegaConnection);
                            cmdInsertPrice.Parameters.AddWithValue("@price", price.Replace(',', '.'));
                            cmdInsertPrice.Parameters.AddWithValue("@stokInd", stokInd);
                            cmdInsertPrice.ExecuteScalar();

                            // Checks whether the stock has any unit row. If none exists the price
                            // update above touched nothing, so a unit is created next.
                            cmd = new SqlCommand("select IND from " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX where STOKNO=@stokInd ", con.vegaConnection);
                            cmd.Parameters.AddWithValue("@stokInd", stokInd);
                            object priceInd = cmd.ExecuteScalar();
                            // The unit is built like the one in the new-stock branch, except that
                            // STOKNO is bound as a parameter from stokInd.
                            if (priceInd == null)
                            {
                                SqlCommand cmdInsertPrice2 = priceCount > 3 ? new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX " +
                               "(BIRIMADI,CARPAN,BARCODESTD,SATISFIYATI1,ACIKLAMA,KDV,KDVDAHIL,PB1,PB2,PB3,PB4,PB5,PB6,STOKNO,BARCODE) " +
                               "OUTPUT INSERTED.IND " +
                               "values('ADET','1','" + barcodeType + "',@price,'FIYAT','" + vatRate + "','0','TL','TL','TL','TL','TL','TL',@stokInd,@productCode)", con.vegaConnection) :
                                   cmdInsertPrice2 = new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX " +
                               "(BIRIMADI,CARPAN,BARCODESTD,SATISFIYATI1,ACIKLAMA,KDV,KDVDAHIL,PB1,PB2,PB3,STOKNO,BARCODE) " +
                               "OUTPUT INSERTED.IND " +
                               "values('ADET','1','" + barcodeType + "',@price,'FIYAT','" + vatRate + "','0','TL','TL','TL',@stokInd,@productCode)", con.vegaConnection);
                                cmdInsertPrice2.Parameters.AddWithValue("@productCode", (object)productCode ?? "");
                                cmdInsertPrice2.Parameters.AddWithValue("@price", price.Replace(',', '.'));
                                cmdInsertPrice2.Parameters.AddWithValue("@stokInd", stokInd);
                                int priceInd2 = (int)cmdInsertPrice2.ExecuteScalar();
                                // Links the created unit to the existing stock in the same way the
                                // new-stock branch does.
                                SqlCommand cmdUpdate = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLSTOKLAR SET ANABIRIM='" + priceInd2 + "', BIRIMEX='" + priceInd2 + "' WHERE IND=@stokInd ", con.vegaConnection);
                                cmdUpdate.Parameters.AddWithValue("@stokInd", stokInd);
                                cmdUpdate.ExecuteNonQuery();
                                SqlCommand cmdUpdatePrice = new SqlCommand("UPDATE " + UserSettings.Instance.FirmaPrefix + "TBLBIRIMLEREX SET ANABIRIM=1, VARSAYILAN=1 WHERE IND=" + priceInd2 + "", con.vegaConnection);
                                cmdUpdatePrice.ExecuteNonQuery();
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Wraps any failure in one exception tagged " SaveOrGetProduct". Rows and branches
                // already written stay written.
                throw new Exception(ex.ToString() + " SaveOrGetProduct");
            }
        }

    }
}

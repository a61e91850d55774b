/*
 * Reads integration settings and branch definitions from a central database, then collects
 * day-by-day sales, payments, counts, production, cash and return data from each branch's own SQL
 * Server database. The constructor loads named settings and user prefixes into fields that the
 * query methods share. Branch rows are saved, read and deleted through the central connection
 * `con`. GetBranchAllDataSet walks the branches, resets the company and period prefixes for each
 * one, splits the date range into daily windows and runs the per-day queries on parallel threads.
 * It returns eight lists in a fixed order. Each query appends an Id filter built by
 * GetDataIntegrationStatus from the Integration table, and the isIntegrated flag set at the start
 * of a run decides whether that filter keeps or drops already-integrated rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data.SqlClient;
using System.Data;
using dortarel.server;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// Central connection used by the branch methods and by GetDataIntegrationStatus.
        /// SqlDataAdapter.Fill opens a closed connection and closes it again, but leaves an already
        /// open one open.
        /// </summary>
        Data.BaseConnection con;
        /// <summary>
        /// These are static, so every construction overwrites them for all instances. They come
        /// from the named values "Satis" and "Iade".
        /// </summary>
        static int SATIS, IADE;
        public static string dbEntegrasyon;
        /// <summary>
        /// Cast to MessageBoxOptions in GetBranchAllDataSet so the missing-table message appears
        /// above other windows.
        /// </summary>
        const int MB_TOPMOST = 0x40000;
        public IntegrationModel()
        {
            con = new Data.BaseConnection();

            // The string default is used only when the named value is null. A stored value that is
            // not numeric makes Convert.ToInt32 throw here, inside the constructor.
            SATIS = Convert.ToInt32(lordetra.Data.DataService.get().getNamedValue("Satis") ?? "21");
            IADE = Convert.ToInt32(lordetra.Data.DataService.get().getNamedValue("Iade") ?? "22");

            // Initial prefixes only. GetBranchAllDataSet replaces both for each branch it
            // processes, which changes later results of GetAllBranchDef and
            // GetDataIntegrationStatus.
            companyPrefix = lordetra.Production.Utility.UserSettings.Instance.FirmaPrefix;
            periodPrefix = lordetra.Production.Utility.UserSettings.Instance.DonemPrefix;

            // The VEGADB named value holds Base64 text that is turned into UTF-8 and kept as
            // conStr. A null value makes FromBase64String throw.
            byte[] bytes = Convert.FromBase64String(lordetra.Data.DataService.get().getNamedValue("VEGADB"));
            conStr = System.Text.Encoding.UTF8.GetString(bytes);

            // sefim is static, so each new IntegrationModel replaces the instance seen by all
            // others.
            sefim = new SqlData();

            checkEntegrasyonStokAdi = lordetra.Data.DataService.getBoolean(lordetra.Data.DataService.get().getNamedValue("checkEntegrasyonStokAdi"));
            checkEntegrasyonStokKodu = lordetra.Data.DataService.getBoolean(lordetra.Data.DataService.get().getNamedValue("checkEntegrasyonStokKodu"));

        }
        public static string sGunSonuSaati;
        public static SqlData sefim;
        bool checkEntegrasyonStokAdi, checkEntegrasyonStokKodu;
        Model.Cost.CostModel costModel;
        #region SaveAndGet


        /// <summary>
        /// Maps both null and DBNull to null so callers can treat a missing value and a database
        /// NULL the same way. Any other value goes through ToString.
        /// </summary>
        string getString(object p)
        {
            if (p == null) {
                return null;
            } else if (p is DBNull) {
                return null;
            } else
                return p.ToString();
        }
        /// <summary>
        /// Returns true for an empty string because the loop never runs. Char.IsNumber also accepts
        /// non-ASCII digits and characters such as '½', so true does not mean the text parses as an
        /// int. A null argument throws.
        /// </summary>
        bool IsNumeric(string text)
        {

            foreach (Char c in text) {
                if (!Char.IsNumber(c))

                    return false;
            }

            return true;
        }

        /// <summary>
        /// Cuts the string to at most maxSize characters, for example "ABCDEFG" with 4 gives
        /// "ABCD". Shorter strings come back unchanged.
        /// </summary>
        string fixSize(string s, int maxSize)
        {
            if (s.Length > maxSize)
                return s.Substring(0, maxSize);
            return s;
        }
        public string companyPrefix;
        public string periodPrefix;
        public string conStr;
        /// <summary>
        /// Updates the row with this Id when Id &gt; 0, otherwise inserts a new row. Returns true
        /// only when exactly one row was affected, so an update whose Id matches no row returns
        /// false.
        /// </summary>
        public bool SaveBranch(BranchDef branch)
        {
            if (con.connection.State != ConnectionState.Open)
                con.connection.Open();

            SqlCommand command;
            if (branch.Id > 0)
                command = new SqlCommand("UPDATE Branch  set [Server]=@p1,[UserName]=@p2,[Password]=@p3,[Db]=@p4,[SefCustomer]=@p5,[PaketCustomer]=@p6,[Store]=@p7,[Bank]=@p8,[Branch]=@p9,[Case]=@p10,[EndTime]=@p11,[Company]=@p12, [Firma]=@p13, [Donem]=@p14, [Kaynak]=@p15, [MaliyetHesapSekli]=@p16 WHERE Id=" + branch.Id, con.connection);
            else
                command = new SqlCommand("INSERT INTO Branch([Server],[UserName],[Password],[Db],[SefCustomer],[PaketCustomer],[Store],[Bank],[Branch],[Case],[EndTime],[Company], [Firma], [Donem], [Kaynak], [MaliyetHesapSekli]) VALUES (@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12, @p13,@p14,@p15, @p16) ", con.connection);

            // The parameter values must line up with @p1..@p16 in both statements. Lookup objects
            // contribute their IND (Db its Id), so every one of them must be non-null.
            command.Parameters.AddWithValue("@p1", branch.Server);
            command.Parameters.AddWithValue("@p2", branch.UserName);
            command.Parameters.AddWithValue("@p3", branch.Password);
            command.Parameters.AddWithValue("@p4", branch.Db.Id);
            command.Parameters.AddWithValue("@p5", branch.SefCustomer.IND);
            command.Parameters.AddWithValue("@p6", branch.PaketCustomer.IND);
            command.Parameters.AddWithValue("@p7", branch.Store.IND);
            command.Parameters.AddWithValue("@p8", branch.Bank.IND);
            command.Parameters.AddWithValue("@p9", branch.Branch.IND);
            command.Parameters.AddWithValue("@p10", branch.Case.IND);
            command.Parameters.AddWithValue("@p11", branch.EndTime);
            command.Parameters.AddWithValue("@p12", branch.Company);
            command.Parameters.AddWithValue("@p13", branch.Firma.IND);
            command.Parameters.AddWithValue("@p14", branch.Donem.IND);
            command.Parameters.AddWithValue("@p15", branch.Kaynak);
            command.Parameters.AddWithValue("@p16", branch.MaliyetHesapSekli);

            // The connection is closed after the command so the next Fill on `con` starts from a
            // closed state.
            var result = command.ExecuteNonQuery();
            con.connection.Close();

            if (result == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns only the branches whose Company equals the current companyPrefix; a null prefix
        /// matches Company = ''. Each row triggers several Utils.GetData lookups, and GetDb uses
        /// that branch's own server and credentials. A NULL in any column passed to Convert.ToInt32
        /// or ToDateTime throws.
        /// </summary>
        public List<BranchDef> GetAllBranchDef()
        {



            SqlDataAdapter da = new SqlDataAdapter("select * from Branch WHERE Company=@p1  ", con.connection);
            da.SelectCommand.Parameters.AddWithValue("@p1", companyPrefix ?? "");
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt.Rows.Cast<DataRow>().Select(f => new BranchDef
            {
                Id = Convert.ToInt32(f["Id"]),
                Server = f["Server"].ToString(),
                UserName = f["UserName"].ToString(),
                Password = f["Password"].ToString(),
                Db = Utils.GetData.GetDb(Convert.ToInt32(f["Db"]), f["Server"].ToString(), f["UserName"].ToString(), f["Password"].ToString()),
                SefCustomer = Utils.GetData.GetCustomer(Convert.ToInt32(f["SefCustomer"])),
                PaketCustomer = Utils.GetData.GetCustomer(Convert.ToInt32(f["PaketCustomer"])),
                Bank = Utils.GetData.GetBank(Convert.ToInt32(f["Bank"])),
                Store = Utils.GetData.GetStore(Convert.ToInt32(f["Store"])),
                Branch = Utils.GetData.GetBranch(Convert.ToInt32(f["Branch"]), Convert.ToInt32(f["Store"])),
                Case = Utils.GetData.GetCase(Convert.ToInt32(f["Case"]), Convert.ToInt32(f["Branch"])),
                EndTime = Convert.ToDateTime(f["EndTime"]),
                Firma = Utils.GetData.GetFirma(Convert.ToInt32(f["Firma"])),
                Donem = Utils.GetData.GetDonem(Convert.ToInt32(f["Donem"])),
                Kaynak = Convert.ToInt32(f["Kaynak"]),
                MaliyetHesapSekli = Convert.ToInt32(f["MaliyetHesapSekli"]),
            })
            .ToList();
        }
        /// <summary>
        /// Builds the same mapping as GetAllBranchDef but without the company filter. It returns
        /// every branch across companies whose Donem is set.
        /// </summary>
        public List<BranchDef> GetAllBranchDefService()
        {
            SqlDataAdapter da = new SqlDataAdapter("select * from Branch WHERE not Donem is null", con.connection);

            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt.Rows.Cast<DataRow>().Select(f => new BranchDef
            {
                Id = Convert.ToInt32(f["Id"]),
                Server = f["Server"].ToString(),
                UserName = f["UserName"].ToString(),
                Password = f["Password"].ToString(),
                Db = Utils.GetData.GetDb(Convert.ToInt32(f["Db"]), f["Server"].ToString(), f["UserName"].ToString(), f["Password"].ToString()),
                SefCustomer = Utils.GetData.GetCustomer(Convert.ToInt32(f["SefCustomer"])),
                PaketCustomer = Utils.GetData.GetCustomer(Convert.ToInt32(f["PaketCustomer"])),
                Bank = Utils.GetData.GetBank(Convert.ToInt32(f["Bank"])),
                Store = Utils.GetData.GetStore(Convert.ToInt32(f["Store"])),
                Branch = Utils.GetData.GetBranch(Convert.ToInt32(f["Branch"]), Convert.ToInt32(f["Store"])),
                Case = Utils.GetData.GetCase(Convert.ToInt32(f["Case"]), Convert.ToInt32(f["Branch"])),
                EndTime = Convert.ToDateTime(f["EndTime"]),
                Firma = Utils.GetData.GetFirma(Convert.ToInt32(f["Firma"])),
                Donem = Utils.GetData.GetDonem(Convert.ToInt32(f["Donem"])),
                Kaynak = Convert.ToInt32(f["Kaynak"]),
                MaliyetHesapSekli = Convert.ToInt32(f["MaliyetHesapSekli"]),
            })
            .ToList();
        }
        /// <summary>
        /// Loads one branch by Id. dt.Rows[0] throws when no row has that Id. Nested objects are
        /// filled through the same Utils.GetData lookups as in the list methods.
        /// </summary>
        public BranchDef GetBranch(int iBranchId)
        {
            SqlDataAdapter da = new SqlDataAdapter("select * from Branch WHERE Id=" + iBranchId.ToString(), con.connection);
            DataTable dt = new DataTable();
            da.Fill(dt);
            DataRow f = dt.Rows[0];

            BranchDef branch = new BranchDef();

            branch.Id = Convert.ToInt32(f["Id"]);
            branch.Server = f["Server"].ToString();
            branch.UserName = f["UserName"].ToString();
            branch.Password = f["Password"].ToString();
            branch.Db = Utils.GetData.GetDb(Convert.ToInt32(f["Db"]), f["Server"].ToString(), f["UserName"].ToString(), f["Password"].ToString());
            branch.SefCustomer = Utils.GetData.GetCustomer(Convert.ToInt32(f["SefCustomer"]));
            branch.PaketCustomer = Utils.GetData.GetCustomer(Convert.ToInt32(f["PaketCustomer"]));
            branch.Bank = Utils.GetData.GetBank(Convert.ToInt32(f["Bank"]));
            branch.Store = Utils.GetData.GetStore(Convert.ToInt32(f["Store"]));
            branch.Branch = Utils.GetData.GetBranch(Convert.ToInt32(f["Branch"]), Convert.ToInt32(f["Store"]));
            branch.Case = Utils.GetData.GetCase(Convert.ToInt32(f["Case"]), Convert.ToInt32(f["Branch"]));
            branch.EndTime = Convert.ToDateTime(f["EndTime"]);
            branch.Firma = Utils.GetData.GetFirma(Convert.ToInt32(f["Firma"]));
            branch.Donem = Utils.GetData.GetDonem(Convert.ToInt32(f["Donem"]));
            branch.Kaynak = Convert.ToInt32(f["Kaynak"]);
            return branch;
        }

        /// <summary>
        /// Opens `con` if needed and deletes the row by Id, leaving the connection open afterwards.
        /// </summary>
        public void DeleteBranchDef(int Id)
        {
            if (con.connection.State != ConnectionState.Open)
                con.connection.Open();

            SqlCommand command = new SqlCommand("DELETE FROM Branch WHERE Id=" + Id, con.connection);
            command.ExecuteNonQuery();

        }
        
        #endregion

        #region get branchList
        /// <summary>
        /// Set by GetBranchAllDataSet and read by GetDataIntegrationStatus to switch the Id filter
        /// between "in" and "not in". Being an instance field, one value applies to all threads of
        /// a run.
        /// </summary>
        bool isIntegrated = false;
        /// <summary>
        /// The result holds eight lists in this order: sold, payments, counts, production input,
        /// production output, case, returned sold, returned payments; callers read them by
        /// position. Each inner list is one day of one branch. Threads add to the parallel lists
        /// independently, so the same index in two lists need not be the same day.
        /// </summary>
        public List<object> GetBranchAllDataSet(bool _isIntegrated, List<BranchDef> branchList, DateTime start, DateTime end, bool isOkcClosed)
        {
            isIntegrated = _isIntegrated;
            List<object> dataList = new List<object>();
            List<Thread> tList = new List<Thread>();

            List<List<EntSold>> soldList = new List<List<EntSold>> { };
            List<List<EntPaymentHeader>> paymentList = new List<List<EntPaymentHeader>> { };
            List<List<EntCount>> countList = new List<List<EntCount>> { };
            List<List<EntProductionInput>> productionInputList = new List<List<EntProductionInput>> { };
            List<List<EntProductionOutput>> productionOutputList = new List<List<EntProductionOutput>> { };
            List<List<EntCase>> caseList = new List<List<EntCase>> { };
            List<List<EntSold>> soldReturnedList = new List<List<EntSold>> { };
            List<List<EntPaymentHeader>> paymentReturnedList = new List<List<EntPaymentHeader>> { };

            // Read once per run. When a setting is true, that production thread is never started
            // and its list stays empty.
            bool ckh_uretim_giris_aktarilmasin  = lordetra.Data.DataService.getBoolean(lordetra.Data.DataService.get().getNamedValue("checkUretimGirisAktarilmasin"));
            bool ckh_uretim_cikis_aktarilmasin = lordetra.Data.DataService.getBoolean(lordetra.Data.DataService.get().getNamedValue("checkUretimCikisAktarilmasin"));

            foreach (BranchDef branchItem in branchList)
            {
                // A new connection is opened for each branch and shared by all of that day's
                // threads. It is closed when the branch is done.
                var branchCon = new SqlConnection("Data Source=" + branchItem.Server + ";Initial Catalog=" + branchItem.Db.Name + ";Persist Security Info=True;User ID=" + branchItem.UserName + ";Password=" + branchItem.Password + ";Connect Timeout=500");

                branchCon.Open();

                // Re-reads the branch by Id from the central database, so Firma and Donem come
                // from the stored row rather than from the passed object.
                var branch = GetBranch(branchItem.Id);


                //Ref Numaranın ilk ounsundaki Firma ve Donem bilgileri.
                int firmaId = branch.Firma.IND;
                string firmaIdStr = firmaId.ToString();
                int donemId = branch.Donem.IND;
                string donemIdStr = donemId.ToString();
                //Id leri Prefixlere dönüştürüyorum
                string firmaPrefix = "F" + firmaIdStr.PadLeft(4, '0');
                string donemPrefix = "D" + donemIdStr.PadLeft(4, '0');
                lordetra.Data.DataService.get().setNamedValue("FirmaPrefix", firmaPrefix, true);
                lordetra.Data.DataService.get().setNamedValue("DonemPrefix", donemPrefix, true);

                lordetra.Data.DataService.get().setNamedValue("FirmaId", firmaIdStr, true);
                lordetra.Data.DataService.get().setNamedValue("DonemId", donemIdStr, true);

                // Reinitializing user settings picks up the prefixes just written. companyPrefix
                // and periodPrefix then scope the Integration lookups to this branch.
                lordetra.Production.Utility.UserSettings.Instance.Initialize();
                companyPrefix = lordetra.Production.Utility.UserSettings.Instance.FirmaPrefix;
                periodPrefix = lordetra.Production.Utility.UserSettings.Instance.DonemPrefix;


                // Splitting ToString() on the first space keeps only the date part, which is then
                // joined with the branch's end-of-day time. With EndTime at 06:00:00, each window
                // runs from 06:00 one day to 06:00 the next.
                string[] startSplitDatas = start.ToString().Split(' ');
                string[] endSplitDatas = end.ToString().Split(' ');

                DateTime startDate = DateTime.ParseExact(startSplitDatas[0] + " " + branchItem.EndTime.TimeOfDay.ToString(), "d.M.yyyy HH:mm:ss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture);
                // ParseExact needs the culture's short date to be d.M.yyyy and
                // TimeOfDay.ToString() to give HH:mm:ss; on other cultures the parse throws,
                // while both formats also accept up to seven
                // fractional digits.
                DateTime endDate = DateTime.ParseExact(endSplitDatas[0] + " " + branchItem.EndTime.TimeOfDay.ToString(), "d.M.yyyy HH:mm:ss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture );

                // When BillHeader is missing, the method shows a message, closes this connection
                // and leaves the branch loop. Later branches are not read, and the lists gathered
                // so far are returned.
                if (!checkDatabase(branchCon))
                { System.Windows.Forms.MessageBox.Show( branchItem.Db.Name+" Veritabanında Tablolar Bulunamadı.", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None, System.Windows.Forms.MessageBoxDefaultButton.Button1, (System.Windows.Forms.MessageBoxOptions)MB_TOPMOST); branchCon.Close(); break;}

                // Both bounds share the same time of day, so TotalDays is a whole number of days.
                // Ends three days apart give i = 1..3 with windows [start, +1), [+1, +2) and [+2,
                // +3); equal dates give no iteration. Every thread is joined before i increments,
                // which keeps the captured loop variable correct inside the lambdas.
                for (int i = 1; i <= (endDate - startDate).TotalDays; i++)
                {
                    // Holds exceptions from all threads of this day; CatchInto adds to it under a
                    // lock.
                    List<Exception> threadErrors = new List<Exception>();
                    List<EntSold> soldsList = null;
                    ThreadStart varGetSoldProducts = () => { soldsList = GetSoldProducts(branchItem.Db.Name, branchCon, startDate.AddDays(i - 1), startDate.AddDays(i), isOkcClosed); };
                    // The second delegate runs on the same thread after the query, so the list is
                    // added only after it is filled. If the query throws, the add is skipped and
                    // the error is rethrown on the calling thread after the joins.
                    varGetSoldProducts += () => { soldList.Add(soldsList); };
                    // Background threads do not keep the process alive if it exits while a query
                    // is still running.
                    Thread T1 = new Thread(CatchInto(varGetSoldProducts, threadErrors)) { IsBackground = true };
                    T1.Start();

                    List<EntPaymentHeader> paymentsList = null;
                    ThreadStart varGetPayments = () => { paymentsList = GetPayments(branchItem.Db.Name, branchCon, startDate.AddDays(i - 1), startDate.AddDays(i)); };
                    varGetPayments += () => { paymentList.Add(paymentsList); };
                    Thread T2 = new Thread(CatchInto(varGetPayments, threadErrors)) { IsBackground = true };
                    T2.Start();

                    List<EntCount> countsList = null;
                    ThreadStart varGetCount = () => { countsList = GetCount(branchItem.Db.Name, branchItem, branchCon, startDate.AddDays(i - 1), startDate.AddDays(i)); };
                    varGetCount += () => { countList.Add(countsList); };
                    Thread T3 = new Thread(CatchInto(varGetCount, threadErrors)) { IsBackground = true };
                    T3.Start();
                    // The production input thread is started and joined right away, so it overlaps
                    // only with T1 to T3.
                    if (!ckh_uretim_giris_aktarilmasin)
                    {
                        List<EntProductionInput> prdInputsLst = null;
                        ThreadStart varGetProductionInput = () => { prdInputsLst = GetProductionInput(branchItem.Db.Name, branchCon, startDate.AddDays(i - 1), startDate.AddDays(i)); };
                        varGetProductionInput += () => { productionInputList.Add(prdInputsLst); };
                        Thread T4 = new Thread(CatchInto(varGetProductionInput, threadErrors)) { IsBackground = true };
                        T4.Start();
                        T4.Join();
                    }
                    // Production output is also joined before the next step, so it never runs
                    // alongside production input.
                    if (!ckh_uretim_cikis_aktarilmasin)
                    {
                        List<EntProductionOutput> prdOutputsLst = null;
                        ThreadStart varGetProductionOutput = () => { prdOutputsLst = GetProductionOutput(branchItem.Db.Name, branchCon, startDate.AddDays(i - 1), startDate.AddDays(i)); };
                        varGetProductionOutput += () => { productionOutputList.Add(prdOutputsLst); };
                        Thread T5 = new Thread(CatchInto(varGetProductionOutput, threadErrors)) { IsBackground = true };
                        T5.Start();
                        T5.Join();
                    }
                    // T6 to T8 start only after both production steps have finished.
                    List<EntCase> casesList = null;
                    ThreadStart varGetCaseRevenueAndExpense = () => { casesList = GetCaseRevenueAndExpense(branchItem.Db.Name, branchCon, startDate.AddDays(i - 1), startDate.AddDays(i)); };
                    varGetCaseRevenueAndExpense += () => { caseList.Add(casesList); };
                    Thread T6 = new Thread(CatchInto(varGetCaseRevenueAndExpense, threadErrors)) { IsBackground = true };
                    T6.Start();
                    List<EntSold> soldsReturnedList = null;
                    ThreadStart varGetReturnedProducts = () => { soldsReturnedList = GetReturnedProducts(branchItem.Db.Name, branchCon, startDate.AddDays(i - 1), startDate.AddDays(i)); };
                    varGetReturnedProducts += () => { soldReturnedList.Add(soldsReturnedList); };
                    Thread T7 = new Thread(CatchInto(varGetReturnedProducts, threadErrors)) { IsBackground = true };
                    T7.Start();

                    List<EntPaymentHeader> paymentsReturnedList = null;
                    ThreadStart varGetPaymentReturn = () => { paymentsReturnedList = GetPaymentReturn(branchItem.Db.Name, branchCon, startDate.AddDays(i - 1), startDate.AddDays(i)); };
                    varGetPaymentReturn += () => { paymentReturnedList.Add(paymentsReturnedList); };
                    Thread T8 = new Thread(CatchInto(varGetPaymentReturn, threadErrors)) { IsBackground = true };
                    T8.Start();

                    // All remaining threads are joined before the error check, so no worker is
                    // still using branchCon when it is closed.
                    T1.Join();
                    T2.Join();
                    T3.Join();
                    T6.Join();
                    T7.Join();
                    T8.Join();
                    // Only the first recorded exception is thrown, and any others are dropped.
                    // Because the method then exits, the data from earlier days and branches is
                    // not returned.
                    if (threadErrors.Count > 0)
                    {
                        branchCon.Close();
                        throw threadErrors[0];
                    }
                }
                branchCon.Close();
            }
            // The order of these adds fixes the positions that callers read.
            dataList.Add(soldList);
            dataList.Add(paymentList);
            dataList.Add(countList);
            dataList.Add(productionInputList);
            dataList.Add(productionOutputList);
            dataList.Add(caseList);
            dataList.Add(soldReturnedList);
            dataList.Add(paymentReturnedList);
            
            return dataList;
        }

        /// <summary>
        /// Wraps a thread body so an exception is stored in `errors` instead of escaping the
        /// thread, where it would end the process. The lock is needed because several threads can
        /// fail at once. The body is a two-part delegate, so a failure in the query part also skips
        /// the add that follows it.
        /// </summary>
        private static ThreadStart CatchInto(ThreadStart body, List<Exception> errors)
        {
            return () =>
            {
                try { body(); }
                catch (Exception e) { lock (errors) errors.Add(e); }
            };
        }

        bool checkDatabase(SqlConnection bCon)
        {

            // The query returns 1 only when a BillHeader table exists and 0 otherwise. With no
            // tables at all, MAX gives NULL, which is treated as false.
            SqlCommand cmd = new SqlCommand("select max(case when table_name = 'BillHeader' then 1 else 0 end) as TableExists from INFORMATION_SCHEMA.TABLES;",bCon);
            // ExecuteScalar returns the first column of the first row, which here is the single
            // MAX value.
            object ob = cmd.ExecuteScalar();

            // Convert.ToBoolean turns 1 into true and 0 into false.
            if (ob != null && ob != DBNull.Value)
                return Convert.ToBoolean(ob);
            return false;
        }

        /// <summary>
        /// Collects pkeyValue rows from the Integration table for this database, table, current
        /// company and period, where Sdate &gt;= sDate and Edate &lt; eDate. It returns an SQL
        /// fragment that the caller appends to its WHERE clause. Rows 5 and 9 give "5,9", so for
        /// BillHeader with isIntegrated false the result is " AND bh.Id not in (5,9) ". The column
        /// prefix must match the alias in the calling query: bh for BillHeader, P for Payment,
        /// HeaderId for production.
        /// </summary>
        string GetDataIntegrationStatus(string dbName, string tableName, DateTime sDate, DateTime eDate)
        {
            using (SqlDataAdapter dataAdapter2 = new SqlDataAdapter("SELECT pkeyValue FROM Integration where DbName=@p3 AND TableName=@p4 AND Company=@p5 AND Period=@p6 AND Sdate>=@p1 AND Edate<@p2 ", con.connection))
            {
                // The logged text inlines the values only for the log; the query that runs uses
                // the parameters below.
                if (tableName == "BillHeader")
                    WriteToFile(DateTime.Now + ">>> GetDataIntegrationStatus>>>" + "SELECT pkeyValue FROM Integration where DbName='" + dbName + "' AND TableName='" + tableName + "' AND Company='" + companyPrefix + "' AND Period='" + periodPrefix + "' AND Sdate>='" + sDate + "' AND Edate<'" + eDate + "'");
                dataAdapter2.SelectCommand.Parameters.AddWithValue("@p1", sDate);
                dataAdapter2.SelectCommand.Parameters.AddWithValue("@p2", eDate);
                dataAdapter2.SelectCommand.Parameters.AddWithValue("@p3", dbName ?? "");
                dataAdapter2.SelectCommand.Parameters.AddWithValue("@p4", tableName ?? "");
                dataAdapter2.SelectCommand.Parameters.AddWithValue("@p5", companyPrefix ?? "");
                dataAdapter2.SelectCommand.Parameters.AddWithValue("@p6", periodPrefix ?? "");

                DataTable dataTable2 = new DataTable();
                dataAdapter2.Fill(dataTable2);
                string pkey="";
                foreach (DataRow row in dataTable2.Rows)
                {
                    pkey += row[0] + ",";
                }
                // No rows, or a single row with an empty value that leaves just ",", become "0".
                // The clause is then "in (0)" or "not in (0)".
                if (string.IsNullOrEmpty(pkey)||pkey==",")
                {
                    pkey = "0";
                }
                // Trimming removes the leading and trailing commas left by the join and by empty
                // values.
                pkey = pkey.TrimStart(',');
                pkey = pkey.TrimEnd(',');
                string str = "";
                string productTable = "Product";
                if (isIntegrated)
                {
                    if (tableName == "ProductionInput" || tableName == "ProductionOutput")
                        str = " AND HeaderId in (" + pkey + ") "; 
                    else if (tableName == "BillHeader")
                        str = " AND bh.Id in (" + pkey + ") "; 
                    else if (tableName == "Payment")
                        str = " AND P.Id in (" + pkey + ") ";
                    else
                        str = " AND Id in (" + pkey + ") ";
                }
                else
                {
                    if (tableName == "ProductionInput" || tableName == "ProductionOutput")
                        str = " AND HeaderId not in (" + pkey + ") "; 
                    else if (tableName == "BillHeader")
                        str = " AND bh.Id not in (" + pkey + ") "; 
                    else if (tableName == "Payment")
                        str = " AND P.Id not in (" + pkey + ") ";
                    else
                        str = " AND Id not in (" + pkey + ") ";
                }
                return str;
            }
        }
        /// <summary>
        /// Runs on a worker thread started by GetBranchAllDataSet. The lock on myLock makes calls
        /// that take it run one at a time, and it opens bCon if it is closed. The Integration
        /// filter is appended to both queries, so the isIntegrated choice applies to each.
        /// </summary>
        List<EntSold> GetSoldProducts(string dbName, SqlConnection bCon, DateTime start, DateTime end, bool isOkcClosed)
        {
            lock (myLock)
            {
                try
                {
                    List<EntSold> oSoldItems = new List<EntSold>();
                    List<EntSold> oSoldItems1 = new List<EntSold>();
                    if (bCon.State != ConnectionState.Open)
                        bCon.Open();

                    string filter = GetDataIntegrationStatus(dbName, "BillHeader", start, end);

                    // A bill counts when it is closed (BillState=1), or when it is an open
                    // delivery order of BillType 2 that has a deliverer. Its lines are dated by
                    // its latest payment time, so each line is returned once even when the bill
                    // has several payments.
                    string sqlCommand = @" select bh.Id,b.Id as SoldId,b.ProductName,b.Options,b.Price,b.Quantity,P.PaymentTime,Pr.VatRate from BillHeader bh 
                        left join Bill b on b.HeaderId=bh.Id
                        left join Product Pr on Pr.Id=b.ProductId
                        outer apply (select top 1 PaymentTime, CustomerName from Payment where HeaderId = bh.Id order by PaymentTime desc) P 
                        left join Customer C on C.CustomerName = P.CustomerName 
                        left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
                        where (bh.BillState=1 OR (bh.BillState=0 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'')) and b.Quantity>=0 and P.PaymentTime>=@p1 AND P.PaymentTime<@p2 " + filter;

                    SqlDataAdapter dataAdapter2 = new SqlDataAdapter(sqlCommand, bCon);
                    // Start is inclusive and end exclusive, so consecutive daily windows never
                    // count the same payment twice.
                    dataAdapter2.SelectCommand.Parameters.AddWithValue("@p1", start);
                    dataAdapter2.SelectCommand.Parameters.AddWithValue("@p2", end);
                    DataTable dataTable2 = new DataTable();
                    dataAdapter2.Fill(dataTable2);

                    // A NULL VatRate becomes 10. The b.Quantity >= 0 condition already drops rows
                    // with no Bill line, so the Bill columns here are not NULL from the join.
                    oSoldItems = dataTable2.Rows.Cast<DataRow>().Select(f => new EntSold
                    {
                        Id = Convert.ToInt32(f["Id"]),
                        ProductName = f["ProductName"].ToString(),
                        Options = f["Options"].ToString(),
                        Price = Convert.ToDecimal(f["Price"]),
                        Quantity = Convert.ToDecimal(f["Quantity"]),
                        Date = Convert.ToDateTime(f["PaymentTime"]),
                        VatRate = Convert.ToInt32(f["VatRate"] == DBNull.Value ? "10" : f["VatRate"])
                    })
                    .ToList();

                    // When isOkcClosed is true, open BillType 2 bills with a deliverer are also
                    // read, filtered by the line's own Date instead of a payment time.
                    // CommandTimeout 0 removes the time limit for this query. The first query
                    // accepts these bills only when one of their payments falls inside the window.
                    if (isOkcClosed)
                    {
                        SqlDataAdapter dataAdapter1 = new SqlDataAdapter(@"
                        select bh.BillState,bh.Id,b.Id as SoldId,b.ProductName,b.Options,b.Price,b.Quantity,b.Date as PaymentTime,Pr.VatRate from BillHeader bh 
                        left join Bill b on b.HeaderId=bh.Id
                        left join Product Pr on Pr.Id=b.ProductId
                        left join PhoneOrderHeader PO on PO.HeaderId=bh.Id
						        where ((bh.BillState=0 AND bh.BillType=2 AND ISNULL(PO.Deliverer,'')<>'')) and b.Quantity>=0 and b.Date>=@p1 AND b.Date<@p2 " + filter, bCon);
                        dataAdapter1.SelectCommand.Parameters.AddWithValue("@p1", start);
                        dataAdapter1.SelectCommand.Parameters.AddWithValue("@p2", end);
                        dataAdapter1.SelectCommand.CommandTimeout = 0;
                        DataTable dataTable1 = new DataTable();
                        dataAdapter1.Fill(dataTable1);
                        oSoldItems1 = dataTable1.Rows.Cast<DataRow>().Select(f => new EntSold
                        {
                            Id = Convert.ToInt32(f["Id"]),
                            ProductName = f["ProductName"].ToString(),
                            Options = f["Options"].ToString(),
                            Price = Convert.ToDecimal(f["Price"]),
                            Quantity = Convert.ToDecimal(f["Quantity"]),
                            Date = Convert.ToDateTime(f["PaymentTime"]),
                            VatRate = Convert.ToInt32(f["VatRate"] == DBNull.Value ? "10" : f["VatRate"])
                        })
                        .ToList();
                    }

                    // Rows from the main query come first. oSoldItems1 stays empty when
                    // isOkcClosed is false.
                    return oSoldItems.Concat(oSoldItems1).ToList();
                }
                catch (Exception e)
                {
                    // The new exception's message carries the full text of the original plus the
                    // method name, but the original exception type is not kept. On a worker
                    // thread, CatchInto records it.
                    throw new Exception(e.ToString() + " GetSoldProducts");
                }
            }
        }
        #endregion
    }
}

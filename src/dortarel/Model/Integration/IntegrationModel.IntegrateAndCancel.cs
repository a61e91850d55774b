/*
 * Sends branch records for a date range to a central store, or reverses that, and keeps a ledger
 * of what was sent. IntegrateAllData and CancelIntegratedAllData take each branch in turn, open a
 * connection to its database and cut the range into one-day windows that begin at the branch's
 * end-of-day time. For each window they run one worker thread per kind of record: sales, payments,
 * counts, production input and output, case revenue and expense, cost, and returns. The private
 * helpers read and write an Integration table on the shared con.connection, filtered by
 * companyPrefix and periodPrefix, and look up or create customers on con.vegaConnection.
 * Integration also rewrites shared settings in DataService and UserSettings for each branch before
 * that branch's work runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using lordetra.Data;
using lordetra.Production.Utility;
using dortarel.server;

namespace dortarel.Model.Integration
{
    public partial class IntegrationModel
    {
        /// <summary>
        /// The worker results are collected only into lists local to each branch pass, and the
        /// method returns null. Callers get nothing back from it; they see its effects only through
        /// the calls it makes.
        /// </summary>
        public List<List<string>> IntegrateAllData(List<BranchDef> branchList, DateTime start, DateTime end, bool isOkcClosed, bool isCountChecked, bool checkCommonCustomer, bool checkBatchTransfer)
        {
            // Cleared here and set to true by CancelIntegratedAllData, so the field shows which of
            // the two runs started last.
            isIntegrated = false;
            foreach (var item in branchList)
            {
                var branch = GetBranch(item.Id);
                // The firm and period IND values are padded to four digits behind a letter. For
                // example, a firm IND of 12 becomes "F0012" and a period IND of 3 becomes "D0003".
                var sFirmaID = branch.Firma.IND.ToString(); var sDonemID = branch.Donem.IND.ToString();
                string firmaPrefix = "F" + sFirmaID.PadLeft(4, '0');
                string donemPrefix = "D" + sDonemID.PadLeft(4, '0');
                // These named values are written before UserSettings.Instance.Initialize() is
                // called. Moving that call above these lines would run it with the previous
                // branch's firm and period.
                DataService.get().setNamedValue("FirmaPrefix", firmaPrefix, true); DataService.get().setNamedValue("DonemPrefix", donemPrefix, true);
                DataService.get().setNamedValue("FirmaId", sFirmaID, true); DataService.get().setNamedValue("DonemId", sDonemID, true);
                UserSettings.Instance.Initialize();

                List<List<string>> soldList = new List<List<string>>(); List<List<string>> paymentList = new List<List<string>>();
                List<List<string>> countList = new List<List<string>>(); List<List<string>> productionInputList = new List<List<string>>(); List<List<string>> productionOutputList = new List<List<string>>(); List<List<string>> caseList = new List<List<string>>(); List<List<string>> costList = new List<List<string>>(); List<List<string>> returnedList = new List<List<string>>();
                // One connection per branch is shared by every worker thread of that branch, and
                // it stays open for the whole day loop.
                SqlConnection branchCon = new SqlConnection("Data Source=" + branch.Server + ";Initial Catalog=" + branch.Db.Name + ";Persist Security Info=True;User ID=" + branch.UserName + ";Password=" + branch.Password + ";");
                if (branchCon.State != ConnectionState.Open) branchCon.Open();
                // These two sefim calls run before sefim is pointed at the new branch connection,
                // so each branch starts from the state they leave.
                sefim.killProductsEqu();
                sefim.killProducts();
                sefim.setConnection(branchCon);

                // With no linked server set, LinkedVega becomes an empty string. Otherwise a
                // linked server is created on the branch connection and the name is wrapped as a
                // prefix, so "X" becomes "[X].".
                if (UserSettings.Instance.LinkedVega == null)
                {
                    UserSettings.Instance.LinkedVega = "";
                }
                else
                {
                    DataService.get().createLinkedServer(branchCon, UserSettings.Instance.LinkedVega, UserSettings.Instance.LinkedVegaSunucu, UserSettings.Instance.LinkedVegaUserId, UserSettings.Instance.LinkedVegaPassword);
                    UserSettings.Instance.LinkedVega = "[" + UserSettings.Instance.LinkedVega + "].";
                }
                // The date part is taken from the culture-dependent ToString() by splitting at the
                // first space. It is then re-parsed with the branch end time as d.M.yyyy, so the
                // current culture must print the day first and use dots as separators.
                var sSplit = start.ToString().Split(' ');
                var eSplit = end.ToString().Split(' ');
                // With an end time of 04:00, both bounds fall at 04:00 on their dates. A range
                // spanning three calendar days therefore gives TotalDays = 3.
                DateTime startDate = DateTime.ParseExact(sSplit[0] + " " + branch.EndTime.TimeOfDay.ToString(), "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                // Both formats also accept fractional seconds (FFFFFFF), so an end time stored
                // with sub-second precision still parses.
                DateTime endDate = DateTime.ParseExact(eSplit[0] + " " + branch.EndTime.TimeOfDay.ToString(), "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                // Stores the branch end time as "HH:mm:ss" text in a field of the class, for use
                // outside this method.
                sGunSonuSaati = branch.EndTime.TimeOfDay.ToString();
                // When these two settings are true, the production input or production output
                // transfer is skipped for every window.
                bool checkUretimGirisAktarilmasin = DataService.getBoolean(DataService.get().getNamedValue("checkUretimGirisAktarilmasin"));
                bool checkUretimCikisAktarilmasin = DataService.getBoolean(DataService.get().getNamedValue("checkUretimCikisAktarilmasin"));

                // In batch mode, sales are sent once for the whole range, before the day loop
                // starts. In that case the per-day sales call inside the loop is not made.
                if (checkBatchTransfer == true)
                {
                    List<string> sResult1 = null;
                    // The second delegate added to the same ThreadStart runs after the first one
                    // on the same thread. The result variable is therefore already set when it is
                    // added to the list.
                    ThreadStart soldBatchStarter = delegate {
                        sResult1 = SendSoldBatch(branchCon, startDate, endDate, branch, branch.Db.Name, branch.EndTime, isOkcClosed, checkCommonCustomer, checkBatchTransfer, true);
                    };
                    soldBatchStarter += delegate { soldList.Add(sResult1); };
                    Thread t1 = new Thread(soldBatchStarter) { IsBackground = true };
                    // Join right after Start makes this a blocking call on another thread. Sales
                    // finish before any other worker for the branch begins.
                    t1.Start(); t1.Join();
                }

                // The loop runs with st = 1 up to TotalDays, and each pass covers the window from
                // startDate + (st - 1) days to startDate + st days. If both dates are the same
                // day, TotalDays is 0 and no window runs.
                for (int st = 1; st <= (endDate - startDate).TotalDays; st++)
                {

                    // Per-day sales are sent here only when batch mode is off, and they are joined
                    // before payments start.
                    if (checkBatchTransfer == false)
                    {
                        List<string> sResult1 = null;
                        ThreadStart soldStarter = delegate {
                            sResult1 = SendSold(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, isOkcClosed, checkCommonCustomer, checkBatchTransfer, true);
                        };
                        soldStarter += delegate { soldList.Add(sResult1); };
                        Thread t1 = new Thread(soldStarter) { IsBackground = true };
                        t1.Start(); t1.Join();
                    }

                    // Payments start here and are left running. They are joined only at the end of
                    // the window, together with the case, cost and return workers.
                    List<string> sResult2 = null;
                    ThreadStart paymentStarter = delegate {
                        sResult2 = SendPayment(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, isOkcClosed, true);
                    };
                    paymentStarter += delegate { paymentList.Add(sResult2); };
                    Thread t2 = new Thread(paymentStarter) { IsBackground = true };
                    t2.Start();

                    List<string> sResult3 = null;
                    ThreadStart countStarter = delegate {
                        sResult3 = SendCount(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, true);
                    };
                    countStarter += delegate { countList.Add(sResult3); };
                    // The count thread is created here but not started. It is started and joined
                    // from inside the output production delegate, so counts run after output
                    // production and only when that step is enabled.
                    Thread t3 = new Thread(countStarter) { IsBackground = true };

                    if (checkUretimGirisAktarilmasin == false)
                    {
                        // When isCountChecked is set, input production is sent only if the branch
                        // has at least two closed counts. With zero or one closed count, the step
                        // is skipped for this window.
                        if (isCountChecked == true)
                        {
                            var countItemList = GetClosedCountListWithOutDate(branchCon, branch, branch.Db.Name);
                            if (countItemList.Count >= 2)
                            {
                                List<string> sResult4 = null;
                                ThreadStart inputProductionStarter = delegate {
                                    sResult4 = SendInputProduction(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, true);
                                };
                                inputProductionStarter += delegate { productionInputList.Add(sResult4); };
                                Thread t4 = new Thread(inputProductionStarter) { IsBackground = true };
                                // Input production is joined at once, so it finishes before output
                                // production starts.
                                t4.Start(); t4.Join();
                            }
                        }
                        else
                        {
                            List<string> sResult4 = null;
                            ThreadStart inputProductionStarter = delegate {
                                sResult4 = SendInputProduction(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, true);
                            };
                            inputProductionStarter += delegate { productionInputList.Add(sResult4); };
                            Thread t4 = new Thread(inputProductionStarter) { IsBackground = true };
                            t4.Start(); t4.Join();
                        }
                    }

                    if (checkUretimCikisAktarilmasin == false)
                    {
                        List<string> sResult5 = null;
                        ThreadStart outputProductionStarter = delegate {
                            sResult5 = SendOutputProduction(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, true);
                        };
                        // Running t3 from inside this delegate keeps counts on the output thread's
                        // schedule. t5.Join() then waits for both output production and counts.
                        outputProductionStarter += delegate { productionOutputList.Add(sResult5); t3.Start(); t3.Join(); };
                        Thread t5 = new Thread(outputProductionStarter) { IsBackground = true };
                        t5.Start(); t5.Join();
                    }
                    // Case, cost, returned sales and returned payments start together and run in
                    // parallel with the payment thread that is still running.
                    List<string> sResult6 = null;
                    ThreadStart caseStarter = delegate {
                        sResult6 = SendCaseRevenueAndExpense(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, true);
                    };
                    caseStarter += delegate { caseList.Add(sResult6); };
                    Thread t6 = new Thread(caseStarter) { IsBackground = true };
                    t6.Start();
                    List<string> sResult7 = null;
                    ThreadStart costStarter = delegate {
                        sResult7 = SendCost(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, true);
                    };
                    costStarter += delegate { costList.Add(sResult7); };
                    Thread t7 = new Thread(costStarter) { IsBackground = true };
                    t7.Start();
                    List<string> sResult8 = null;
                    ThreadStart returnedSoldStarter = delegate {
                        sResult8 = SendReturnedSold(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, isOkcClosed, checkCommonCustomer, true);
                    };
                    returnedSoldStarter += delegate { returnedList.Add(sResult8); };
                    Thread t8 = new Thread(returnedSoldStarter) { IsBackground = true };
                    t8.Start();
                    List<string> sResult9 = null;
                    ThreadStart returnedPaymentStarter = delegate {
                        sResult9 = SendReturnedPayment(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, checkCommonCustomer, true);
                    };
                    // Returned sales and returned payments both add to returnedList, so its order
                    // depends on which thread finishes first.
                    returnedPaymentStarter += delegate { returnedList.Add(sResult9); };
                    Thread t9 = new Thread(returnedPaymentStarter) { IsBackground = true };
                    t9.Start();

                    // All threads still running for the window are joined here. The next day does
                    // not start until this window is done.
                    t2.Join();
                    t6.Join(); t7.Join(); t8.Join(); t9.Join();
                }

            }

            // The result is null on every path.
            List<List<string>> pd = null;
            return pd;
        }

        /// <summary>
        /// Reverses what IntegrateAllData sent for the same branches and range, one day window at a
        /// time. Like that method, it returns null and keeps results only in local lists.
        /// </summary>
        public List<List<string>> CancelIntegratedAllData(List<BranchDef> branchList, DateTime start, DateTime end, bool isOkcClosed)
        {
            // Marks the class as being in a cancel run; IntegrateAllData resets the flag.
            isIntegrated = true;
            foreach (var item in branchList)
            {
                var branch = GetBranch(item.Id);
                // Here each worker yields a single string, so these lists hold strings rather than
                // lists of strings.
                List<string> soldList = new List<string>(); List<string> paymentList = new List<string>();
                List<string> countList = new List<string>(); List<string> productionInputList = new List<string>();
                List<string> productionOutputList = new List<string>(); List<string> caseList = new List<string>();
                List<string> costList = new List<string>(); List<string> returnedList = new List<string>();
                // Unlike the integrate path, no DataService values, UserSettings, linked server or
                // sefim state are set here. The cancel calls use whatever the last integrate pass
                // or other code left in place.
                SqlConnection branchCon = new SqlConnection("Data Source=" + branch.Server + ";Initial Catalog=" + branch.Db.Name + ";Persist Security Info=True;User ID=" + branch.UserName + ";Password=" + branch.Password + ";");
                if (branchCon.State != ConnectionState.Open) branchCon.Open();
                // Uses the same split-and-reparse rule as IntegrateAllData. The windows line up
                // with the ones used when the data was sent.
                var sSplit = start.ToString().Split(' ');
                var eSplit = end.ToString().Split(' ');
                DateTime startDate = DateTime.ParseExact(sSplit[0] + " " + branch.EndTime.TimeOfDay.ToString(), "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                DateTime endDate = DateTime.ParseExact(eSplit[0] + " " + branch.EndTime.TimeOfDay.ToString(), "d.M.yyyy HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                // Same day windows as in IntegrateAllData, but here all nine reversals for a day
                // run in parallel. They are joined together before the next day starts, and what
                // one of them throws is thrown again here.
                List<Exception> threadErrors = new List<Exception>();
                // The same window rule applies: the pass for st covers startDate + (st - 1) days
                // to startDate + st days.
                for (int st = 1; st <= (endDate - startDate).TotalDays; st++)
                {
                    string sResult1 = null;
                    // Each reversal is wrapped by CatchInto with the shared threadErrors list
                    // before it is handed to its thread.
                    ThreadStart cancelSoldStarter = delegate { sResult1 = CancelSentSold(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime, isOkcClosed); }; cancelSoldStarter += delegate { soldList.Add(sResult1); };
                    Thread t1 = new Thread(CatchInto(cancelSoldStarter, threadErrors)) { IsBackground = true };
                    t1.Start();
                    string sResult2 = null;
                    ThreadStart cancelPaymentStarter = delegate { sResult2 = CancelSentPayment(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime); }; cancelPaymentStarter += delegate { paymentList.Add(sResult2); };
                    Thread t2 = new Thread(CatchInto(cancelPaymentStarter, threadErrors)) { IsBackground = true };
                    t2.Start();

                    string sResult3 = null;
                    ThreadStart cancelSentCountStarter = delegate { sResult3 = CancelSentCount(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name); }; cancelSentCountStarter += delegate { countList.Add(sResult3); };
                    Thread t3 = new Thread(CatchInto(cancelSentCountStarter, threadErrors)) { IsBackground = true };
                    t3.Start();

                    string sResult4 = null;
                    ThreadStart cancelSentInputProductionStarter = delegate { sResult4 = CancelSentInputProduction(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime); }; cancelSentInputProductionStarter += delegate { productionInputList.Add(sResult4); };
                    Thread t4 = new Thread(CatchInto(cancelSentInputProductionStarter, threadErrors)) { IsBackground = true };
                    t4.Start();

                    string sResult5 = null;
                    ThreadStart cancelSentOutputProductionStarter = delegate { sResult5 = CancelSentOutputProduction(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime); }; cancelSentOutputProductionStarter += delegate { productionOutputList.Add(sResult5); };
                    Thread t5 = new Thread(CatchInto(cancelSentOutputProductionStarter, threadErrors)) { IsBackground = true };
                    t5.Start();

                    string sResult6 = null;
                    ThreadStart cancelSentCaseRevenueStarter = delegate { sResult6 = CancelSentCaseRevenueAndExpense(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime); }; cancelSentCaseRevenueStarter += delegate { caseList.Add(sResult6); };
                    Thread t6 = new Thread(CatchInto(cancelSentCaseRevenueStarter, threadErrors)) { IsBackground = true };
                    t6.Start();

                    string sResult7 = null;
                    ThreadStart cancelSentCostStarter = delegate { sResult7 = CancelSentCost(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime); }; cancelSentCostStarter += delegate { costList.Add(sResult7); };
                    Thread t7 = new Thread(CatchInto(cancelSentCostStarter, threadErrors)) { IsBackground = true };
                    t7.Start();

                    string sResult8 = null;
                    ThreadStart cancelSentReturnedSoldStarter = delegate { sResult8 = CancelSentReturnedSold(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime); }; cancelSentReturnedSoldStarter += delegate { returnedList.Add(sResult8); };
                    Thread t8 = new Thread(CatchInto(cancelSentReturnedSoldStarter, threadErrors)) { IsBackground = true };
                    t8.Start();

                    string sResult9 = null;
                    ThreadStart cancelSentReturnedPaymentStarter = delegate { sResult9 = CancelSentReturnedPayment(branchCon, startDate.AddDays(st - 1), startDate.AddDays(st), branch, branch.Db.Name, branch.EndTime); }; cancelSentReturnedPaymentStarter += delegate { returnedList.Add(sResult9); };
                    Thread t9 = new Thread(CatchInto(cancelSentReturnedPaymentStarter, threadErrors)) { IsBackground = true };
                    t9.Start();

                    // All nine threads are joined first. Only then is the first recorded error
                    // rethrown, which stops the remaining days and branches.
                    t1.Join(); t2.Join(); t3.Join(); t4.Join(); t5.Join(); t6.Join(); t7.Join(); t8.Join(); t9.Join();
                    if (threadErrors.Count > 0)
                        throw threadErrors[0];
                }

            }
            // The result is null on every path.
            List<List<string>> pd = null;
            return pd;
        }

        /// <summary>
        /// Adds a ledger row for one sent source row, unless an identical row already exists. It
        /// returns 0 when skipped and otherwise the rows inserted. The duplicate check compares
        /// every column except docNum, so the same source key sent again under a new document
        /// number is not recorded again.
        /// </summary>
        private int InsertIntegrationData(string dbName, string tableName, string pKeyName, string pKeyValue, int docNum, int izahat, DateTime sDate, DateTime eDate, decimal cost = 0)
        {
            // The shared ledger connection is opened on demand and closed again after the insert.
            if (con.connection.State != ConnectionState.Open) con.connection.Open();

            // The DbName column is trimmed in SQL and the argument is trimmed in C#. A stored name
            // with padding spaces still counts as a match.
            SqlCommand scmd = new SqlCommand("SELECT Count(*) FROM Integration where LTRIM(RTRIM(DbName))=@p0 and TableName=@p1 and pKeyName=@p2 and pKeyValue=@p3 and izahat=@p4 and cost=@p5 and Company=@p6 and Period=@p7 and Sdate=@p8 and Edate=@p9 ", con.connection);
            scmd.Parameters.AddWithValue("@p0", (dbName).Trim()); scmd.Parameters.AddWithValue("@p1", tableName); scmd.Parameters.AddWithValue("@p2", pKeyName); scmd.Parameters.AddWithValue("@p3", pKeyValue); scmd.Parameters.AddWithValue("@p4", izahat);
            scmd.Parameters.AddWithValue("@p5", cost); scmd.Parameters.AddWithValue("@p6", companyPrefix); scmd.Parameters.AddWithValue("@p7", periodPrefix); scmd.Parameters.AddWithValue("@p8", sDate); scmd.Parameters.AddWithValue("@p9", eDate);
            int count = (int)scmd.ExecuteScalar();
            // On a duplicate, the method returns here, before the insert and the Close below.
            if (count > 0)
            {
                return 0;
            }

            // The insert stores dbName as given, untrimmed. docNum, which is absent from the check
            // above, is written here.
            SqlCommand cmd = new SqlCommand("INSERT INTO Integration(DbName,TableName,pKeyName,pKeyValue,docNum,izahat,cost,Company,Period,Sdate,Edate) VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10) ", con.connection);
            cmd.Parameters.AddWithValue("@p0", dbName); cmd.Parameters.AddWithValue("@p1", tableName); cmd.Parameters.AddWithValue("@p2", pKeyName); cmd.Parameters.AddWithValue("@p3", pKeyValue); cmd.Parameters.AddWithValue("@p4", docNum); cmd.Parameters.AddWithValue("@p5", izahat);
            cmd.Parameters.AddWithValue("@p6", cost); cmd.Parameters.AddWithValue("@p7", companyPrefix); cmd.Parameters.AddWithValue("@p8", periodPrefix); cmd.Parameters.AddWithValue("@p9", sDate); cmd.Parameters.AddWithValue("@p10", eDate);
            int returnValue = cmd.ExecuteNonQuery();
            con.connection.Close();

            return returnValue;
        }

        /// <summary>
        /// Deletes ledger rows by database, table, document number, explanation code, company and
        /// period. pKeyName and pKeyValue are accepted but not used in the filter, so every row of
        /// that document is removed. It returns the number of rows deleted.
        /// </summary>
        private int DeleteIntegrationData(string dbName, string tableName, string pKeyName, string pKeyValue, int docNum, int izahat)
        {
            if (con.connection.State != ConnectionState.Open) con.connection.Open();
            SqlCommand cmd = new SqlCommand("DELETE FROM Integration WHERE DbName=@p0 AND TableName=@p1 AND docNum=@p4 AND izahat=@p5 AND Company=@p6 AND Period=@p7 ", con.connection);
            cmd.Parameters.AddWithValue("@p0", dbName); cmd.Parameters.AddWithValue("@p1", tableName); cmd.Parameters.AddWithValue("@p4", docNum); cmd.Parameters.AddWithValue("@p5", izahat); cmd.Parameters.AddWithValue("@p6", companyPrefix); cmd.Parameters.AddWithValue("@p7", periodPrefix);
            int returnValue = cmd.ExecuteNonQuery();
            con.connection.Close();
            return returnValue;
        }

        /// <summary>
        /// Finds the document number under which one source row was sent for the current company
        /// and period. It returns 0 when no ledger row matches.
        /// </summary>
        private int GetDocNum(string dbName, string tableName, string pKeyName, string pKeyValue, int izahat)
        {
            try
            {
                if (con.connection.State != ConnectionState.Open) con.connection.Open();
                // With a single parameter, "in (@p4)" matches only that exact key value. If
                // several rows match, ExecuteScalar returns only the first docNum.
                SqlCommand cmd = new SqlCommand("SELECT docNum FROM Integration where DbName=@p1 AND TableName = @p2 AND pKeyName = @p3 AND pkeyValue in (@p4) and izahat = @p5 AND Company=@p6 AND Period=@p7", con.connection);
                cmd.Parameters.AddWithValue("@p1", dbName); cmd.Parameters.AddWithValue("@p2", tableName); cmd.Parameters.AddWithValue("@p3", pKeyName); cmd.Parameters.AddWithValue("@p4", pKeyValue); cmd.Parameters.AddWithValue("@p5", izahat); cmd.Parameters.AddWithValue("@p6", companyPrefix); cmd.Parameters.AddWithValue("@p7", periodPrefix);
                object result = cmd.ExecuteScalar();
                // ExecuteScalar gives null when the query returns no rows, which maps to 0 here.
                if (result == null) return 0;
                return Convert.ToInt32(result);
            }
            catch (Exception ex) { throw new Exception(ex.ToString() + " GetDocNum"); }
        }

        /// <summary>
        /// Returns every document number recorded for one source row. The result is an empty array
        /// when none match.
        /// </summary>
        private int[] GetDocNumForCount(string dbName, string tableName, string pKeyName, string pKeyValue, int izahat)
        {
            try
            {
                if (con.connection.State != ConnectionState.Open) con.connection.Open();
                List<int> docNumList = new List<int>();
                // This query has no Company or Period filter, so it also returns document numbers
                // recorded under other firms or periods.
                SqlCommand cmd = new SqlCommand("SELECT docNum FROM Integration where DbName=@p1 AND TableName = @p2 AND pKeyName = @p3 AND pkeyValue in (@p4) and izahat = @p5 ", con.connection);
                cmd.Parameters.AddWithValue("@p1", dbName); cmd.Parameters.AddWithValue("@p2", tableName); cmd.Parameters.AddWithValue("@p3", pKeyName); cmd.Parameters.AddWithValue("@p4", pKeyValue); cmd.Parameters.AddWithValue("@p5", izahat);
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // GetInt32 requires docNum to be stored as an int column. Any other column
                    // type makes this read throw.
                    docNumList.Add(reader.GetInt32(0));
                }
                reader.Close();
                return docNumList.ToArray();
            }
            catch (Exception ex) { throw new Exception(ex.ToString() + " GetDocNumForCount"); }
        }

        /// <summary>
        /// Returns the name of a primary key column of tableName in the branch database, or throws
        /// if the table has none.
        /// </summary>
        private string GetPrimaryKeyName(SqlConnection bCon, string tableName)
        {
            try
            {
                if (bCon.State != ConnectionState.Open) bCon.Open();
                // The query has no ORDER BY, and ExecuteScalar keeps only the first row. For a
                // composite key, which column is returned is not fixed.
                SqlCommand cmd = new SqlCommand("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE OBJECTPROPERTY(OBJECT_ID(CONSTRAINT_SCHEMA + '.' + QUOTENAME(CONSTRAINT_NAME)), 'IsPrimaryKey') = 1 AND TABLE_NAME = @p0", bCon);
                cmd.Parameters.AddWithValue("@p0", tableName);
                object result = cmd.ExecuteScalar();
                // This exception is caught by the catch below and wrapped a second time with the
                // GetPrimaryKey suffix.
                if (result == null) { throw new Exception(tableName + "tablosunda PrimaryKey Bulunamadı."); }
                return result.ToString();
            }
            catch (Exception ex) { throw new Exception(ex.ToString() + " GetPrimaryKey"); }
        }

        /// <summary>
        /// Returns the IND of the customer whose code matches the cleaned name, and creates that
        /// customer first if none exists. It works on con.vegaConnection and leaves that connection
        /// open.
        /// </summary>
        private int SaveOrGetCustomer(string customerName, string customerAdress, BranchDef brachItem)
        {
            try
            {
                if (con.vegaConnection.State != ConnectionState.Open) con.vegaConnection.Open();
                // Apostrophes are removed and only plain spaces are trimmed from both ends. For
                // example, "  Corner's Shop " becomes "Corners Shop". A null name or address
                // throws and comes back wrapped with the SaveOrGetCustomer suffix.
                customerName = customerName.Replace("'", "");
                customerName = customerName.TrimStart(' ');
                customerName = customerName.TrimEnd(' ');
                customerAdress = customerAdress.Replace("'", "");
                customerAdress = customerAdress.TrimStart(' ');
                customerAdress = customerAdress.TrimEnd(' ');
                // Names of 50 characters or more are cut to their first 50. The address is cleaned
                // the same way but never shortened.
                if (customerName.Length >= 50) customerName = customerName.Substring(0, 50);
                // The table name is built from UserSettings.Instance.FirmaPrefix, so the lookup
                // goes to the firm set by the last Initialize call.
                SqlCommand cmd = new SqlCommand("select IND from " + UserSettings.Instance.FirmaPrefix + "TBLCARI where FIRMAKODU=@p0 ", con.vegaConnection);
                cmd.Parameters.AddWithValue("@p0", customerName);

                object result = cmd.ExecuteScalar();
                // A new customer gets the cleaned name as both its code and its display name.
                // OUTPUT INSERTED.IND returns the new row's IND in the same statement.
                if (result == null)
                {
                    SqlCommand cmdSaveComs = new SqlCommand("INSERT INTO " + UserSettings.Instance.FirmaPrefix + "TBLCARI (FIRMAKODU,FIRMAADI,FIRMATIPI,PARABIRIMI,STATUS,ADRESFATURA) OUTPUT INSERTED.IND values(@p0,@p0,'1','TL','1',@p1)", con.vegaConnection);
                    cmdSaveComs.Parameters.AddWithValue("@p0", customerName);
                    cmdSaveComs.Parameters.AddWithValue("@p1", customerAdress);
                    return (int)cmdSaveComs.ExecuteScalar();
                }
                return Convert.ToInt32(result);
            }
            catch (Exception ex) { throw new Exception(ex.ToString() + " SaveOrGetCustomer"); }
        }

    }
}

/*
 * Parses the command line, opens the integration database and then works through the branches that
 * GetAllBranchDefService returns, one at a time, in the chosen mode. Each branch first writes its
 * company and period into DataService named values and re-runs UserSettings.Instance.Initialize.
 * The model calls that follow read this shared state, so these steps must come before them. A
 * failure in one branch is caught, logged through WriteToFile, and the loop moves to the next
 * branch. In "liste" mode, Count totals the rows per record kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using dortarel.Data;
using dortarel.Data.Integration;
using dortarel.server;
using lordetra.Data;
using lordetra.Production.Utility;

namespace dortarel.Model.Integration
{
    /// <summary>
    /// Start of the accounting integration service (App.exe entegrasyon ...): the integration
    /// database from ConnectionManager, the branches of GetAllBranchDefService, and for each branch
    /// the days from start to end sent (BranchIntegrateAllData), cancelled (CancelIntegratedAllData)
    /// or listed as sent and not sent (GetBranchAllDataSet). Everything is logged in
    /// Logs\ServiceLog_&lt;date&gt;.txt through WriteToFile.
    /// </summary>
    public static class IntegrationService
    {
        /// <summary>
        /// args: entegrasyon gonder|iptal|liste yyyy-MM-dd yyyy-MM-dd [isOkcClosed] [isCountChecked]
        /// [checkCommonCustomer] [checkBatchTransfer] ["Data Source=..;Initial Catalog=..;User ID=..;Password=..;"]
        /// The connection string answers ConnectionManager's question when entegrasyon.dat is not
        /// there yet.
        /// </summary>
        public static void Run(string[] args)
        {
            // With only one argument the mode is null, and null is not one of the three modes, so
            // the usage text is printed.
            string mode = args.Length > 1 ? args[1] : null;
            DateTime start, end;
            // Past the two dates, an argument containing "=" is taken as a connection string and
            // any other must be one of the four flag names. The dates must match yyyy-MM-dd
            // exactly, so a single-digit month or day is rejected.
            if (args.Length < 4 || !new[] { "gonder", "iptal", "liste" }.Contains(mode) || args.Skip(4).Any(a => !a.Contains("=") && !new[] { "isOkcClosed", "isCountChecked", "checkCommonCustomer", "checkBatchTransfer" }.Contains(a))
                || !DateTime.TryParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
                || !DateTime.TryParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out end))
            {
                Console.WriteLine("Kullanım: App.exe entegrasyon gonder|iptal|liste yyyy-MM-dd yyyy-MM-dd [isOkcClosed] [isCountChecked] [checkCommonCustomer] [checkBatchTransfer] [\"Data Source=..;Initial Catalog=..;User ID=..;Password=..;\"]");
                return;
            }
            // A flag counts only when its exact name, case-sensitive, appears after the dates.
            Func<string, bool> flag = name => args.Skip(4).Contains(name);
            // The first trailing argument containing "=" is used, or null when there is none.
            ConnectionStringEditor.Answer = args.Skip(4).FirstOrDefault(a => a.Contains("="));

            // A service has no one to answer the database messages.
            SqlDatabaseConnector.suppressMessages(true);
            BaseConfiguration config = new ConnectionManager().initConnection();
            // Returns before any model exists, so nothing reaches the log file in this case.
            if (config == null)
                return;
            DataService.set(SqlDataFactory.createSqlData(config.ConnectionString, true));
            UserSettings.Instance.Initialize();

            IntegrationModel model = new IntegrationModel();
            List<Thread> threads = new List<Thread>();
            // Labels are paired by position with the lists GetBranchAllDataSet returns. A result
            // with fewer than eight entries throws inside the try and is logged as that branch's
            // failure.
            string[] names = { "Satış", "Ödeme", "Sayım", "Üretim Giriş", "Üretim Çıkış", "Kasa", "Satış İade", "Ödeme İade" };
            foreach (BranchDef branch in model.GetAllBranchDefService())
            {
                try
                {
                    // The branch's company and period, and the linked server to the accounting
                    // database, as IntegrateAllData sets them before it sends.
                    string sFirmaID = branch.Firma.IND.ToString(); string sDonemID = branch.Donem.IND.ToString();
                    // IND 12 gives "F0012" and IND 3 gives "D0003". PadLeft never truncates, so
                    // 12345 gives "F12345".
                    DataService.get().setNamedValue("FirmaPrefix", "F" + sFirmaID.PadLeft(4, '0'), true); DataService.get().setNamedValue("DonemPrefix", "D" + sDonemID.PadLeft(4, '0'), true);
                    DataService.get().setNamedValue("FirmaId", sFirmaID, true); DataService.get().setNamedValue("DonemId", sDonemID, true);
                    // Runs again for each branch after its named values are set. The LinkedVega
                    // check below reads its result.
                    UserSettings.Instance.Initialize();
                    // Null becomes an empty prefix. Otherwise the linked server is created and the
                    // name is wrapped, so "X" becomes "[X].", ready to prefix object names.
                    if (UserSettings.Instance.LinkedVega == null)
                        UserSettings.Instance.LinkedVega = "";
                    else
                    {
                        // This connection is opened only to create the linked server and is
                        // disposed right after.
                        using (SqlConnection branchCon = new SqlConnection("Data Source=" + branch.Server + ";Initial Catalog=" + branch.Db.Name + ";Persist Security Info=True;User ID=" + branch.UserName + ";Password=" + branch.Password + ";"))
                        {
                            branchCon.Open();
                            DataService.get().createLinkedServer(branchCon, UserSettings.Instance.LinkedVega, UserSettings.Instance.LinkedVegaSunucu, UserSettings.Instance.LinkedVegaUserId, UserSettings.Instance.LinkedVegaPassword);
                        }
                        UserSettings.Instance.LinkedVega = "[" + UserSettings.Instance.LinkedVega + "].";
                    }

                    // The cancel and list calls take a list of branches, so the single branch is
                    // wrapped in one.
                    List<BranchDef> one = new List<BranchDef> { branch };
                    if (mode == "iptal")
                    {
                        model.CancelIntegratedAllData(one, start, end, flag("isOkcClosed"));
                        model.WriteToFile(DateTime.Now + ">>>" + branch.Server + " " + branch.Db.Name + " Aktarım Geri Alındı");
                    }
                    else if (mode == "liste")
                    {
                        List<object> sent = model.GetBranchAllDataSet(true, one, start, end, flag("isOkcClosed"));
                        List<object> notSent = model.GetBranchAllDataSet(false, one, start, end, flag("isOkcClosed"));
                        for (int i = 0; i < names.Length; i++)
                        {
                            string line = DateTime.Now + ">>>" + branch.Db.Name + " " + names[i] + ": Aktarılan " + Count(sent[i]) + ", Aktarılmayan " + Count(notSent[i]);
                            model.WriteToFile(line);
                            Console.WriteLine(line);
                        }
                    }
                    else
                    {
                        // The same threads list is passed for every branch. Run never waits on or
                        // joins these threads.
                        model.BranchIntegrateAllData(branch, start, end, flag("isOkcClosed"), flag("isCountChecked"), flag("checkCommonCustomer"), flag("checkBatchTransfer"), threads);
                        model.WriteToFile(DateTime.Now + ">>>" + branch.Server + " " + branch.Db.Name + " Aktarıldı");
                    }
                }
                catch (Exception ex)
                {
                    // Db may be null here, so it is guarded. Every exception, whatever its cause,
                    // is logged with this same text plus its message.
                    model.WriteToFile(DateTime.Now + ">>>" + branch.Server + " " + (branch.Db == null ? "" : branch.Db.Name) + " Bağlantı Sağlanamadı " + ex.Message);
                }
            }
        }

        static int Count(object days)
        {
            // Each element of days must be an IList, and null days are skipped. For days holding 3
            // rows, null and 2 rows, the result is 5.
            return ((IEnumerable)days).Cast<IList>().Where(day => day != null).Sum(day => day.Count);
        }
    }
}

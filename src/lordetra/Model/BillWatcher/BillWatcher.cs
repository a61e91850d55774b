/*
 * Polls the database on a low-priority background thread every three seconds for a per-table
 * summary of open bills and keeps it in a dictionary keyed by table number. Each result is turned
 * into a JSON snapshot; when it equals the previous one nothing is rebuilt and no listener is
 * told. When it differs, the dictionary is rebuilt under a lock that getTableInfo also takes, and
 * every listener gets onOccupiedTablesChange. Polling runs only if table info is enabled in the
 * settings.
 */
using System;
using System.Data;
using System.Threading;
using dortarel.server;
using System.Collections.Generic;
using dortarel.server.Json;
using lordetra.Data;
using lordetra.Log;
using static lordetra.Model.TableChecker;

namespace lordetra.Model.BillWatcher
{
    public class BillWatcher
    {
        public class TableInfo
        {
            public String tableNo;
            public DateTime opening;

            public DateTime lastActivity;

            public Decimal total;

            public String lastUser;

            public int notPrintedLineCount;

            public int Persons;

            public int locked;

            public int reserved;

            /// <summary>
            /// Whole minutes since the last bill line, e.g. 90.6 minutes gives "91dk".
            /// </summary>
            public String getElapsedFromLastActivity()
            {
                return (DateTime.Now - lastActivity).TotalMinutes.ToString("0") + "dk";
            }

            public String getElapsedFromOpening()
            {
                return (DateTime.Now - opening).TotalMinutes.ToString("0") + "dk";
            }
        }

        private Thread thread;
        private SqlData data;
        private Dictionary<String, TableInfo> infos = new Dictionary<String, TableInfo>();

        /// <summary>
        /// Settings are read once and cached for the life of the process.
        /// </summary>
        private static FeatureManager.TableInfoSettings tiSettings;

        private String lastSnapshot = "";

        public BillWatcher()
        {
            // When table info is disabled no thread starts and the dictionary stays empty, so
            // getTableInfo always returns null.
            if (!getSettings().isTableInfoEnabled()) return;

            data = SqlDataFactory.createSqlData();
                
            thread = new Thread(new ThreadStart(run));
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Lowest;
            thread.Start();
        }

        public static FeatureManager.TableInfoSettings getSettings()
        {
            if (tiSettings == null)
            {
                tiSettings = FeatureManager.getInstance().getTableInfoSettings();
            }

            return tiSettings;
        }

        public void run()
        {   
            while(true)
            {
                try
                {
                    // Copies bills with BillState 0 into a temp table, then groups their lines by
                    // table number: total is the sum of Price times Quantity, notPrintedLineCount
                    // counts lines whose Printed is not 1, opening and lastActivity are the
                    // earliest and latest line dates, and isLocked and isReserved are 1 when a
                    // matching TableLock or ReservationList row exists.
                    DataTable table = data.getDataTableDirectly(
@"select * into #bheader from BillHeader where BillState = 0 --and BillType=0

SELECT

    ISNULL(BH.TableNumber, '') tableNo, 
	ISNULL(SUM(BL.Price * BL.Quantity), 0.0) total,
	SUM(CASE WHEN ISNULL(BL.Printed, 0) = 1 THEN 0 ELSE 1 END) notPrintedLineCount,
	MIN(BL.DATE) opening,
	MAX(BL.DATE) lastActivity,
	ISNULL(MAX(BH.Persons), 0) persons,
	MAX(BL.UserName) lastuser,
	case when ISNULL(TableLock.TableNumber,'0')= '0' then 0 else 1 end isLocked,
 	case when ISNULL(ReservationList.TableNumber,'0')= '0' then 0 else 1 end isReserved
FROM  #bheader  BH
inner  join Bill BL on BL.HeaderId = BH.Id
left join TableLock ON TableLock.TableNumber = ISNULL(BH.TableNumber, 'NULL')
left join ReservationList On ReservationList.TableNumber = ISNULL(BH.TableNumber, 'NULL')

GROUP BY BH.TableNumber,TableLock.TableNumber,ReservationList.TableNumber

drop table #bheader ");

                    String snapshot = JsonTable.fromTable(table).toJson();

                    if (lastSnapshot.Equals(snapshot))
                    {
                        //tabloda herhangi bir degisiklik yoksa, aksiyonu çalistirmaya gerek yok
                        Thread.Sleep(3000);
                        continue;
                    }

                    // The snapshot is stored before the rebuild, so the same data is not processed
                    // again on the next pass.
                    lastSnapshot = snapshot;

                    lock (infos)
                    {
                        
                        // Clearing and refilling under one lock means readers see either the whole
                        // old set or the whole new one.
                        infos.Clear();
                        foreach (DataRow row in table.Rows)
                        {
                            TableInfo t = new TableInfo();
                            t.total = DataService.getDecimal(row["total"]);
                            t.lastActivity = (DateTime)row["lastactivity"];
                            t.opening = (DateTime)row["opening"];
                            t.lastUser = (String)row["lastuser"];
                            t.notPrintedLineCount = (int) row["notPrintedLineCount"];
                            t.Persons = (int)row["persons"];                            
                            
                            t.locked = row["isLocked"] == DBNull.Value ? 0 : (int)row["isLocked"];
                            
                            t.reserved = row["isReserved"] == DBNull.Value ? 0 : (int)row["isReserved"];

                            // Bills without a table number share the empty-string key, since the
                            // query maps a null table number to ''.
                            infos[DataService.getString(row["tableNo"])] = t;
                        }
                    }

                    foreach (ITableCheckerListener listener in listeners)
                    {
                        // Each listener is guarded on its own, so one failing listener does not
                        // stop the others from being notified.
                        try
                        {
                            listener.onOccupiedTablesChange();
                        } catch (Exception ex)
                        {
                            LogManager.log("Masa guncellerken hata:\n"+ex.Message + "\n" + ex.StackTrace);
                        }
                    }

                    Thread.Sleep(3000);
                } catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
            }
        }

        static BillWatcher instance;

        public static BillWatcher getInstance()
        {
            if (instance == null)
            {
                instance = new BillWatcher();
            }

            return instance;
        }

        /// <summary>
        /// Returns null for a table with no open bill.
        /// </summary>
        public TableInfo getTableInfo(String tableNo)
        {
            lock (infos)
            {
                if (!infos.ContainsKey(tableNo))
                {
                    return null;
                }

                return infos[tableNo];
            }
        }

        private List<ITableCheckerListener> listeners = new List<ITableCheckerListener>();

        public void addListener(ITableCheckerListener listener)
        {
            listeners.Add(listener);
        }
    }
}

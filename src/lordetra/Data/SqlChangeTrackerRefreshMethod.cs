/*
 * Detects changes to a query's result by polling. A low-priority background thread runs the query
 * every 3 seconds and turns the table into JSON text. Whenever that text differs from the previous
 * run, it calls the handler with a null sender and null args.
 */
using System;
using System.Threading;
using System.Data.SqlClient;
using dortarel.server;
using dortarel.server.Json;

namespace lordetra.Data
{
    public class SqlChangeTrackerRefreshMethod
    {

        public SqlData ownData;
        public EventHandler onNeedUpdate;
        public SqlDataReader reader;
        public string sql;
        public Object[] args;
        private Thread thread;

        String lastState = null;


        internal void start()
        {
            thread = new Thread(run);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Lowest;
            thread.Start();

        }

        void run()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(3000);
                try
                {
                    System.Data.DataTable dt = ownData.getDataTableDirectly(sql, args);
                    String s = JsonTable.fromTable(dt).toJson();
                    // The first successful run only records a starting snapshot, so the handler
                    // fires only when a later result differs.
                    if (lastState == null)
                    {
                        lastState = s;
                        continue;
                    }
                    else if (s.Equals(lastState))
                    {

                        continue;

                    }

                    lastState = s;
                    onNeedUpdate(null, null);

                }
                catch (Exception e)
                {
                    // Errors are logged and the loop keeps going. lastState is left as it was, so
                    // the next successful run compares against the last good snapshot.
                    lordetra.Log.LogManager.log(e);
                }

            }

        }
    }
}

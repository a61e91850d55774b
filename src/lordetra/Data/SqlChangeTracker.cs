/*
 * Calls an EventHandler whenever the result of a given SQL query changes, using SQL Server query
 * notifications through SqlDependency. start registers the connection string with
 * SqlDependency.Start, can enable Service Broker on the database, and runs the query with a
 * dependency attached. Each change notification calls the handler and subscribes again by running
 * the query again. start_refreshMethod hands the same inputs to SqlChangeTrackerRefreshMethod,
 * which polls instead.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using dortarel.server;
using System.Windows.Forms;

namespace lordetra.Data
{
    public class SqlChangeTracker

    {
        static List<SqlChangeTracker> trakers = new List<SqlChangeTracker>();

        SqlData ownData ;
        EventHandler onNeedUpdate;
        SqlDependency dep;
        SqlDataReader reader;
        string sql;
        Object[] args;

        void createDependency()
        {
            dep = null;
            SqlCommand cmd = ownData.getSqlCommand(sql, args);
            dep = new SqlDependency(cmd);
            dep.OnChange += new OnChangeEventHandler(dep_OnChange);
            // Running the command is what registers the notification subscription, so the reader
            // is opened here and kept open until the next change.
            reader = cmd.ExecuteReader();
        }

        /// <summary>
        /// A SqlDependency fires only once, so after calling the handler this closes the old reader
        /// and subscribes again. The handler gets a null sender and null args, and runs on the
        /// notification's background thread.
        /// </summary>
        void dep_OnChange(object sender, SqlNotificationEventArgs e)
        {
            // A Subscribe-type notification means the subscription itself failed. It is logged and
            // no new dependency is created, so tracking stops for this query.
            if (e.Type == SqlNotificationType.Subscribe)
            {
                lordetra.Log.LogManager.log("subscribe olamadik!!! sql=" + sql);
                lordetra.Log.LogManager.log("SQL Change subscrube olunamadi. Bir sorun var :" + e.Info);
                return;
            }
            onNeedUpdate(null , null);

            reader.Close();
            createDependency();
        }

        public static SqlChangeTracker start(EventHandler update, string sql, params Object[] args)
        {
            SqlData sdata = SqlDataFactory.createSqlData();
            // Broker enabling is requested only while the static trakers list is empty.
            return start(sdata, (trakers.Count == 0), update, sql, args);
        }

        public static SqlChangeTrackerRefreshMethod start_refreshMethod(EventHandler update, string sql, params Object[] args)
        {
            SqlData sdata = SqlDataFactory.createSqlData();
            return start_refreshMethod(sdata, (trakers.Count == 0), update, sql, args);
        }

        public static SqlChangeTracker start(SqlData sdata, bool enableBroker, EventHandler update, string sql, params Object[] args)
        {
            SqlChangeTracker tracker = new SqlChangeTracker();
            tracker.sql = sql;
            tracker.args = args;
            tracker.ownData = sdata;
            if (enableBroker)
            {
                tracker.enableBroker();
            }
            tracker.onNeedUpdate = update;
            // SqlDependency.Start must run for a connection string before a dependency on it can
            // receive notifications.
            SqlDependency.Start(tracker.ownData.getConnection().ConnectionString);
            tracker.createDependency();
            return tracker;

        }

        public static SqlChangeTrackerRefreshMethod start_refreshMethod(SqlData sdata, bool enableBroker, EventHandler update, string sql, params Object[] args)
        {
            SqlChangeTrackerRefreshMethod tracker = new SqlChangeTrackerRefreshMethod();
            tracker.sql = sql;
            tracker.args = args;
            tracker.ownData = sdata;
            tracker.onNeedUpdate = update;
            tracker.start();
            return tracker;

        }

        private void enableBroker()
        {
            string dbname = ownData.getConnection().Database;
            bool val = DataService.getBoolean(
                ownData.getSqlValue("select is_broker_enabled from sys.databases where sys.databases.name=@par1", new object[] { dbname }));

            // When the broker is off, the user is first told to restart the program. Then the
            // database owner is set to sa and a new broker is enabled, with open transactions
            // rolled back immediately.
            if (!val)
            {
                MessageBox.Show("Veritabanı ayarları değişti, lütfen programı yeniden çalıştırınız.");
                // Wrapping the name in brackets and doubling any ']' makes it a valid delimited
                // identifier in the statements below.
                string quotedName = "[" + dbname.Replace("]", "]]") + "]";
                ownData.executeSql(String.Format(
                    "ALTER AUTHORIZATION ON DATABASE::{0} TO [sa]; ALTER DATABASE {0} SET NEW_BROKER WITH ROLLBACK IMMEDIATE; alter database {0} set enable_broker with rollback immediate"
                    ,quotedName), new object[0]);
            }
        }
    }
}

using System;
using System.Data.SqlClient;
using System.Threading;
using lordetra.Data;
using lordetra.Log;

namespace dortarel.server
{
    /// <summary>
    /// Runs one statement (with @par1.. parameters, as SqlData.executeSql) in the background, for
    /// writes the caller does not wait for (SqlData.executeSqlAsync). It uses a connection of its
    /// own, a copy of the data service's, because the shared connection may only be used by one
    /// thread at a time; a failure is logged, not thrown.
    /// </summary>
    public class AsyncSqlRunner
    {
        private readonly string sql;
        private readonly object[] args;
        private readonly SqlConnection template;

        public AsyncSqlRunner(string sql, params object[] args)
        {
            this.sql = sql;
            this.args = args ?? new object[0];
            // Taken now, on the caller's thread, so a later DataService.set does not change where
            // the statement runs.
            this.template = DataService.get().getConnection();
        }

        public void start()
        {
            // The connection is copied on the caller's thread too: the clone keeps the password
            // even when the connection string no longer shows it.
            SqlConnection conn = (SqlConnection)((ICloneable)template).Clone();
            ThreadPool.QueueUserWorkItem(_ => run(conn));
        }

        /// <summary>
        /// Runs the statement on conn and closes it; returns the number of rows changed, -1 after
        /// an error.
        /// </summary>
        internal int run(SqlConnection conn)
        {
            try
            {
                using (conn)
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(sql, conn))
                    {
                        for (int i = 0; i < args.Length; ++i)
                            cmd.Parameters.AddWithValue("par" + (i + 1), args[i] ?? DBNull.Value);
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.log("AsyncSqlRunner: " + sql);
                LogManager.log(ex);
                return -1;
            }
        }
    }
}

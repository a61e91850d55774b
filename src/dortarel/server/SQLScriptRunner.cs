/*
 * Executes a SQL script batch by batch on an already open connection, logging each batch and
 * letting the user decide through a message box whether to stop after a failure.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using lordetra.Data;
using lordetra.Log;

namespace dortarel.server
{
    public class SQLScriptRunner

    {
        private static void ExecSql(SqlConnection connection, string sql)
        {

            SqlCommand cmd = new SqlCommand(sql, connection);
            cmd.ExecuteNonQuery();
        }

        public static void run(SqlConnection connection, string scriptSource, ILogOutput iLogOutput)
        {
            // Batches are separated only by the exact text "GO" followed by CRLF, so "go" or a GO
            // followed by a bare LF stays inside a batch; empty pieces are dropped.
            String[] splitter = new String[] { "GO\r\n" };
            String[] sqlscripts = scriptSource.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < sqlscripts.Length; i++)
            {
                try
                {
                    iLogOutput.log("ExecSQL");
                    iLogOutput.log(sqlscripts[i]);
                    ExecSql(connection, sqlscripts[i]);
                }
                catch (Exception e)
                {
                    iLogOutput.log(e.Message);
                    iLogOutput.log(e.StackTrace);
                    DialogResult choice = MessageBox.Show(e.GetType() + "\n\n" + e.Message + "\n\n" + e.StackTrace, "Error",
                        MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
                    // Only Abort rethrows and stops the remaining batches; Retry and Ignore both
                    // continue with the next batch without rerunning the failed one.
                    if (choice == DialogResult.Abort)
                        throw;
                }
            }

        }


    }
}

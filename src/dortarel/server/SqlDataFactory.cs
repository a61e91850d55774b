/*
 * Builds SqlData objects bound to an open connection. Every overload that starts from a connection
 * string goes through SqlDatabaseConnector.Open, which may create or upgrade the database before
 * the object is returned.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace dortarel.server
{
    public class SqlDataFactory
    {
        public static SqlData createSqlData(string connectionString, bool isIntegration = false)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            SqlDatabaseConnector.Open(conn, isIntegration);
            return createSqlData(conn);
        }
        public static SqlData createSqlData(SqlConnection sqlConnection)
        {
            // SqlData is only bound to a connection that is already open; a closed one is rejected
            // with ArgumentException.
            if (sqlConnection.State != ConnectionState.Open)
                throw new ArgumentException("Connection açık olmalı.");

            SqlData sqldata = new SqlData();
            sqldata.setConnection(sqlConnection);
            return sqldata;
        }

        public static SqlData createSqlData()
        {
            return createSqlData(ConnectionStringProvider.getLocalConnectionString());
        }
        public static SqlData createSqlData(string server, string dbname, string dbuser, string dbpassword)
        {

            // Uses SQL Server login credentials rather than integrated security.
            string connectionstring =
                string.Format("Data Source={0};Initial Catalog={1};Persist Security Info=True;User ID={2};Password={3}",
                server, dbname, dbuser, dbpassword);
            return createSqlData(connectionstring);
            
        }


    }
}

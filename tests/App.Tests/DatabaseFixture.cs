using System;
using dortarel.server;
using lordetra.Data;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// A new database on the SQL Server stand-in that test.sh starts, opened the way the program
    /// opens its own: SqlDataFactory.createSqlData runs the service scripts, then DataService holds it.
    /// </summary>
    public class DatabaseFixture
    {
        public readonly string ConnectionString;
        public readonly SqlData Db;

        public DatabaseFixture()
        {
            string port = Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433";
            ConnectionString = string.Format("Data Source=127.0.0.1,{0};Initial Catalog=t{1};User ID=sa;Password=x;", port, DateTime.Now.Ticks);
            // Parts that open their own connection (SqlDataFactory.createSqlData()) read it here.
            System.IO.File.WriteAllText(ConnectionStringProvider.getConnectionStringFileName(), ConnectionString);
            SqlDatabaseConnector.suppressMessages(true);
            Db = SqlDataFactory.createSqlData(ConnectionString);
            DataService.set(Db);
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}

/*
 * Checks the data layer on the shared database: the starting data the scripts create, binding of
 * @parN parameters, explicit transactions, how SQL errors reach the caller, and saving edited
 * reason rows back through ReasonModel. Each test works through fx.Db and reads results back with
 * getSqlValue or getDataSet.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using lordetra.Data;
using lordetra.Model;
using Xunit;

namespace App.Tests
{
    [Collection("database")]
    public class DatabaseTests
    {
        private readonly DatabaseFixture fx;

        public DatabaseTests(DatabaseFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void OpenCreatesTheDatabaseFromTheScripts()
        {
            // The scripts run when the database is opened are expected to create an Admin user.
            Assert.Equal(1, DataService.getInt(fx.Db.getSqlValue("select count(*) from [User] where UserName=@par1", "Admin"), 0));
            // DB_VERSION is expected as exactly 64 uppercase hexadecimal characters.
            Assert.Matches("^[0-9A-F]{64}$", fx.Db.getNamedValue("DB_VERSION"));
        }

        [Fact]
        public void ParametersReachTheStatements()
        {
            // The trailing arguments bind in order to @par1, @par2 and @par3.
            fx.Db.executeSql("insert into TableGroups ([Name], Prefix, TableCount) values (@par1, @par2, @par3)", "Bahçe", "B", 7);
            // Looking up 'BAHÇE' finds the row stored as 'Bahçe', so the comparison ignores case.
            Assert.Equal(7, DataService.getInt(fx.Db.getSqlValue("select TableCount from TableGroups where [Name]=@par1", "BAHÇE"), 0));
            DataSet ds = fx.Db.getDataSet("select Prefix from TableGroups where TableCount=@par1", null, 7);
            Assert.Equal("B", ds.Tables[0].Rows[0]["Prefix"]);
        }

        [Fact]
        public void RolledBackTransactionLeavesNoRow()
        {
            fx.Db.BeginTransaction();
            fx.Db.executeSql("insert into TableGroups ([Name], Prefix, TableCount) values (@par1, 'R', 1)", "Geri");
            fx.Db.RollbackTransaction();
            // The default -1 makes a missing value fail instead of passing as a zero count.
            Assert.Equal(0, DataService.getInt(fx.Db.getSqlValue("select count(*) from TableGroups where [Name]=@par1", "Geri"), -1));

            fx.Db.BeginTransaction();
            fx.Db.executeSql("insert into TableGroups ([Name], Prefix, TableCount) values (@par1, 'K', 1)", "Kalıcı");
            fx.Db.CommitTransaction();
            Assert.Equal(1, DataService.getInt(fx.Db.getSqlValue("select count(*) from TableGroups where [Name]=@par1", "Kalıcı"), -1));
        }

        [Fact]
        public void SqlErrorSurfacesAsSqlException()
        {
            // The SqlException reaches the caller unwrapped, with a message naming the missing
            // table.
            SqlException e = Assert.Throws<SqlException>(() => fx.Db.executeSql("select * from NoSuchTable"));
            Assert.Contains("NoSuchTable", e.Message);
        }

        [Fact]
        public void ReasonsAreSavedAddedChangedAndDeleted()
        {
            DataSet ds = fx.Db.getReasons();
            DataTable t = ds.Tables[0];
            DataRow a = t.NewRow(); a["Key"] = "Delete"; a["Description"] = "Yanlış sipariş"; t.Rows.Add(a);
            DataRow b = t.NewRow(); b["Key"] = "Free"; b["Description"] = "Müdür ikramı"; t.Rows.Add(b);
            // Rows added to the DataTable are inserted by save.
            ReasonModel.getInstance().save(ds);

            DataSet saved = fx.Db.getReasons();
            // Exactly two rows requires the reasons table to start empty in this database.
            Assert.Equal(2, saved.Tables[0].Rows.Count);
            saved.Tables[0].Select("[Key]='Delete'")[0]["Description"] = "Müşteri vazgeçti";
            saved.Tables[0].Select("[Key]='Free'")[0].Delete();
            // One edited row and one row marked deleted: save updates the first and removes the
            // second, leaving a single row.
            ReasonModel.getInstance().save(saved);

            DataTable back = fx.Db.getReasons().Tables[0];
            Assert.Single(back.Rows);
            Assert.Equal("Müşteri vazgeçti", back.Rows[0]["Description"]);
        }
    }
}

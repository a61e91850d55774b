// Stand-in for Microsoft SQL Server: test client run under Mono's System.Data.SqlClient.
// Build: mcs client.cs -r:System.Data.dll   Run: mono client.exe [port]
using System;
using System.Data;
using System.Data.SqlClient;

class Client
{
    static int fails = 0, passes = 0;
    static void Check(string what, bool ok) { if (ok) passes++; else fails++; Console.WriteLine((ok ? "ok   " : "FAIL ") + what); }
    static void Try(string what, Action a) { try { a(); } catch (Exception e) { fails++; Console.WriteLine("FAIL " + what + ": " + e.GetType().Name + ": " + e.Message); } }

    static int Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "1433";
        string master = "Data Source=127.0.0.1," + port + ";Initial Catalog=master;User ID=sa;Password=x;";
        string cs = "Data Source=127.0.0.1," + port + ";Initial Catalog=testdb;User ID=sa;Password=x;";
        using (var m = new SqlConnection(master))
        {
            m.Open();
            var c = new SqlCommand("select COUNT(*) from sysdatabases where [name]=@par1", m);
            c.Parameters.AddWithValue("@par1", "testdb");
            if ((int)c.ExecuteScalar() == 0) new SqlCommand("CREATE DATABASE [testdb]", m).ExecuteNonQuery();
            Check("master..sysdatabases", (int)new SqlCommand("select count(*) from master..sysdatabases where name='TESTDB'", m).ExecuteScalar() == 1);
        }
        using (var con = new SqlConnection(cs))
        {
            con.Open();
            Check("database", con.Database == "testdb");
            Try("create", () => {
                new SqlCommand("IF OBJECT_ID('Product') IS NOT NULL DROP TABLE Product", con).ExecuteNonQuery();
                new SqlCommand(@"CREATE TABLE [dbo].[Product](
  [Id] [int] IDENTITY(1,1) NOT NULL,
  [ProductName] [nvarchar](50) NOT NULL,
  [Price] [decimal](18, 2) NULL CONSTRAINT DF_P DEFAULT ((0)),
  [Created] [datetime] NULL DEFAULT (getdate()),
  [Active] [bit] NOT NULL DEFAULT 1,
  [Notes] nvarchar(max) NULL,
  [Pic] varbinary(max) NULL,
  [G] uniqueidentifier NULL,
  [Ratio] float NULL,
  [Big] bigint NULL,
  CONSTRAINT [PK_Product] PRIMARY KEY CLUSTERED ([Id] ASC) WITH (PAD_INDEX = OFF) ON [PRIMARY]
) ON [PRIMARY]", con).ExecuteNonQuery();
            });
            Try("params insert", () => {
                var c = new SqlCommand("insert into Product (ProductName, Price, Created, Active, Notes, Pic, G, Ratio, Big) OUTPUT INSERTED.Id values (@par1,@par2,@par3,@par4,@par5,@par6,@par7,@par8,@par9)", con);
                c.Parameters.AddWithValue("@par1", "Çay");
                c.Parameters.AddWithValue("@par2", 12.5m);
                c.Parameters.AddWithValue("@par3", new DateTime(2024, 5, 6, 7, 8, 9, 123));
                c.Parameters.AddWithValue("@par4", true);
                c.Parameters.AddWithValue("@par5", new string('x', 5000));
                c.Parameters.AddWithValue("@par6", new byte[] { 1, 2, 3 });
                c.Parameters.AddWithValue("@par7", Guid.NewGuid());
                c.Parameters.AddWithValue("@par8", 1.25);
                c.Parameters.AddWithValue("@par9", 1234567890123L);
                object id = c.ExecuteScalar();
                Check("OUTPUT INSERTED.Id int = 1", id is int && (int)id == 1);
                var c2 = new SqlCommand("insert Product (ProductName, Price) values (@par1, @par2)", con);
                c2.Parameters.AddWithValue("@par1", "kahve"); c2.Parameters.AddWithValue("@par2", DBNull.Value);
                Check("insert rowcount", c2.ExecuteNonQuery() == 1);
                Check("@@IDENTITY", Convert.ToInt32(new SqlCommand("SELECT @@IDENTITY", con).ExecuteScalar()) == 2);
            });
            Try("reader", () => {
                using (var r = new SqlCommand("select top 1 * from Product with (nolock) where ProductName = N'ÇAY' order by Id", con).ExecuteReader())
                {
                    Check("read row", r.Read());
                    Check("decimal", r.GetDecimal(2) == 12.5m);
                    Check("datetime", r.GetDateTime(3) == new DateTime(2024, 5, 6, 7, 8, 9, 123));
                    Check("bit", r.GetBoolean(4));
                    Check("max text", r.GetString(5).Length == 5000);
                    Check("binary", ((byte[])r[6]).Length == 3);
                    Check("guid", r[7] is Guid);
                    Check("float", r.GetDouble(8) == 1.25);
                    Check("bigint", r.GetInt64(9) == 1234567890123L);
                    Check("single row", !r.Read());
                }
            });
            Try("functions", () => {
                var c = new SqlCommand("select ISNULL(Price, 0) + 1, 'a' + ProductName + 'b', LEN(ProductName), CHARINDEX('h', ProductName), SUBSTRING(ProductName, 2, 2), DATEADD(day, 1, Created), DATEDIFF(day, Created, '2024-05-10'), CONVERT(varchar(10), Created, 104), CAST(Price AS int), YEAR(Created), GETDATE() from Product where Id = @par1", con);
                c.Parameters.AddWithValue("@par1", 1);
                using (var r = c.ExecuteReader())
                {
                    r.Read();
                    Check("isnull+1 " + r[0], Convert.ToDecimal(r[0]) == 13.5m);
                    Check("concat " + r[1], (string)r[1] == "aÇayb");
                    Check("len", Convert.ToInt32(r[2]) == 3);
                    Check("datediff " + r[6], Convert.ToInt32(r[6]) == 4);
                    Check("convert104 " + r[7], (string)r[7] == "06.05.2024");
                    Check("dateadd " + r[5], r[5] is DateTime);
                    Check("getdate " + r[10], r[10] is DateTime);
                }
            });
            Try("batch multi", () => {
                var da = new SqlDataAdapter("SET NOCOUNT ON; DECLARE @x int = 1; SELECT * FROM Product WHERE Id = @x; SELECT COUNT(*) AS n FROM Product", con);
                var ds = new DataSet(); da.Fill(ds);
                Check("two tables", ds.Tables.Count == 2 && ds.Tables[0].Rows.Count == 1 && Convert.ToInt32(ds.Tables[1].Rows[0]["n"]) == 2);
            });
            Try("command builder", () => {
                var da = new SqlDataAdapter(new SqlCommand("select * from Product", con));
                var b = new SqlCommandBuilder(da);
                b.ConflictOption = ConflictOption.OverwriteChanges;
                var dt = new DataTable(); da.Fill(dt);
                dt.Rows[0]["Price"] = 99.99m;
                dt.Rows[1].Delete();
                var nr = dt.NewRow(); nr["ProductName"] = "su"; nr["Active"] = false; dt.Rows.Add(nr);
                da.Update(dt);
                Check("update applied", Convert.ToDecimal(new SqlCommand("select Price from Product where Id=1", con).ExecuteScalar()) == 99.99m);
                Check("delete/insert applied", (int)new SqlCommand("select count(*) from Product", con).ExecuteScalar() == 2);
                var ds = new DataSet(); var da2 = new SqlDataAdapter("select * from Product", con); da2.FillSchema(ds, SchemaType.Source);
                Check("fillschema pk", ds.Tables[0].PrimaryKey.Length == 1 && ds.Tables[0].Columns["Id"].AutoIncrement);
            });
            Try("transaction", () => {
                var tx = con.BeginTransaction();
                var c = new SqlCommand("delete from Product", con, tx); c.ExecuteNonQuery();
                Check("deleted in tx", (int)new SqlCommand("select count(*) from Product", con, tx).ExecuteScalar() == 0);
                tx.Rollback();
                Check("rolled back", (int)new SqlCommand("select count(*) from Product", con).ExecuteScalar() == 2);
                tx = con.BeginTransaction();
                new SqlCommand("update Product set Notes = 'c' where Id = 1", con, tx).ExecuteNonQuery();
                tx.Commit();
                Check("committed", (string)new SqlCommand("select Notes from Product where Id=1", con).ExecuteScalar() == "c");
            });
            Try("error", () => {
                try { new SqlCommand("select * from NoSuchTable", con).ExecuteNonQuery(); Check("error raised", false); }
                catch (SqlException e) { Check("SqlException " + e.Number + " " + e.Message, e.Number == 208); }
                Check("connection still usable", (int)new SqlCommand("select 1", con).ExecuteScalar() == 1);
            });
        }
        Console.WriteLine(passes + " passed, " + fails + " failed");
        return fails == 0 ? 0 : 1;
    }
}

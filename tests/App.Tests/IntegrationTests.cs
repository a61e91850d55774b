using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using dortarel.Model.Integration;
using dortarel.server;
using lordetra;
using lordetra.Data;
using lordetra.Model;
using lordetra.Production.Utility;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The accounting integration service from its start (App.exe entegrasyon ...): a branch's POS
    /// database whose bills were closed by the POS models, the accounting database of
    /// stubs/Vega/vega.sql, and the integration database the start creates.
    /// </summary>
    [Collection("database")]
    public class IntegrationTests : IDisposable
    {
        readonly DatabaseFixture fx;
        readonly string port = Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433";
        readonly string suffix = DateTime.Now.Ticks.ToString();
        readonly string posConnection, vegaConnection, integrationConnection;
        readonly SqlData pos;
        readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        readonly string datFile = DataService.getAppDir() + "entegrasyon.dat";
        readonly string today = DateTime.Today.ToString("yyyy-MM-dd"), tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

        public IntegrationTests(DatabaseFixture fx)
        {
            this.fx = fx;
            // The service runs where dates read day.month.year, as its date parsing expects.
            CultureInfo tr = new CultureInfo("tr-TR");
            Thread.CurrentThread.CurrentCulture = tr;
            CultureInfo.DefaultThreadCurrentCulture = tr;
            File.Delete(datFile);

            posConnection = Connection("sube" + suffix);
            vegaConnection = Connection("vega" + suffix);
            integrationConnection = Connection("ent" + suffix);
            pos = Create(posConnection, false);
            using (SqlConnection master = new SqlConnection(Connection("master")))
            {
                master.Open();
                new SqlCommand("CREATE DATABASE [vega" + suffix + "]", master).ExecuteNonQuery();
            }
            using (SqlConnection vega = new SqlConnection(vegaConnection))
            {
                vega.Open();
                foreach (string batch in File.ReadAllText(Path.Combine(DataService.getAppDir(), "..", "..", "..", "..", "stubs", "Vega", "vega.sql")).Split(new[] { "\nGO" }, StringSplitOptions.RemoveEmptyEntries))
                    if (batch.Trim().Length > 0)
                        new SqlCommand(batch, vega).ExecuteNonQuery();
            }

            // The integration database as the start creates it, with the settings and the branch
            // the integration form would save.
            DataService.set(Create(integrationConnection, true));
            DataService.get().setNamedValue("VEGADB", Convert.ToBase64String(Encoding.UTF8.GetBytes(vegaConnection)), true);
            DataService.get().setNamedValue("LinkedVega", "VEGA" + suffix, true);
            DataService.get().setNamedValue("FirmaPrefix", "F0001", true);
            UserSettings.Instance.Initialize();
            IntegrationModel model = new IntegrationModel();
            model.SaveBranch(Branch(model, "sube" + suffix, "127.0.0.1," + port));
            DataService.set(fx.Db);
        }

        public void Dispose()
        {
            DataService.set(fx.Db);
            File.Delete(datFile);
            Thread.CurrentThread.CurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = null;
            dortarel.server.ConnectionStringEditor.Answer = null;
            UserSettings.Instance.Initialize();
        }

        /// <summary>
        /// A database created as its program's start creates it. The start reads its schema script
        /// once per process, so the script read for the fixture's database is dropped first.
        /// </summary>
        static SqlData Create(string connection, bool integration)
        {
            FieldInfo script = typeof(SqlDatabaseConnector).GetField("embeddedScript", BindingFlags.NonPublic | BindingFlags.Static);
            script.SetValue(null, "");
            try
            {
                return SqlDataFactory.createSqlData(connection, integration);
            }
            finally
            {
                script.SetValue(null, "");
            }
        }

        string Connection(string db)
        {
            return "Data Source=127.0.0.1," + port + ";Initial Catalog=" + db + ";User ID=sa;Password=x;";
        }

        BranchDef Branch(IntegrationModel model, string db, string server)
        {
            int dbId = Convert.ToInt32(fx.Db.getSqlValue("select dbid from master..sysdatabases where name=@par1", db));
            return new BranchDef
            {
                Server = server, UserName = "sa", Password = "x",
                Db = dortarel.Utils.GetData.GetDb(dbId, server, "sa", "x"),
                SefCustomer = dortarel.Utils.GetData.GetCustomer(1), PaketCustomer = dortarel.Utils.GetData.GetCustomer(1),
                Store = dortarel.Utils.GetData.GetStore(1), Bank = dortarel.Utils.GetData.GetBank(1),
                Branch = dortarel.Utils.GetData.GetBranch(1, 1), Case = dortarel.Utils.GetData.GetCase(1, 1),
                EndTime = new DateTime(1900, 1, 1), Company = "F0001",
                Firma = dortarel.Utils.GetData.GetFirma(1), Donem = dortarel.Utils.GetData.GetDonem(1),
            };
        }

        /// <summary>
        /// An open bill of the table with one line, closed as the payment form closes it. (The
        /// line is written directly: the order model's price lookup opens the program's own
        /// connectionstring.txt beside the running exe, which the test runner does not have.)
        /// </summary>
        void CloseBill(string table, int productId, int quantity, decimal cash, decimal credit)
        {
            int headerId = DataService.getInt(pos.getSqlValue("insert into BillHeader (BillType, BillState, TableNumber) values (0, 0, @par1); select @@IDENTITY", table), 0);
            pos.executeSql("insert into Bill (HeaderId, [Date], ProductId, ProductName, Price, OriginalPrice, Quantity, UserName) values (@par1, @par2, @par3, N'Adana Kebap', 150, 150, @par4, 'Admin')", headerId, DateTime.Now, productId, quantity);
            BillModel bill = new BillModel();
            bill.setTableNumber(table);
            bill.getData();
            Payment payment = new Payment();
            payment.Cash = cash;
            payment.Credit = credit;
            if (credit != 0) payment.KrediKarti = "Kredi Kartı";
            Assert.True(bill.closeBill(payment) > 0);
        }

        void MakeDay()
        {
            DataService.set(pos);
            Assert.True(new LoginModel().Authenticate("1234"));
            int productId = DataService.getInt(pos.getSqlValue("insert into Product (ProductName, Price, ProductGroup, VatRate) values (N'Adana Kebap', 150, N'Izgara', 10); select @@IDENTITY"), 0);
            CloseBill("A1", productId, 1, 150, 0);
            CloseBill("A2", productId, 1, 0, 150);
            CloseBill("A3", productId, -1, -150, 0);
            new DirectTransactionModel().Transaction("Market", -40, "", 0);
            // The card payment's bank account in the accounting system (bank 1 of vega.sql).
            pos.executeSql("update PaymentMethods set PaymentAccount=1 where PaymentMethod=N'Kredi Kartı'");
            DataService.set(fx.Db);
        }

        void Service(params string[] args)
        {
            try
            {
                IntegrationService.Run(new[] { "entegrasyon" }.Concat(args).Concat(new[] { today, tomorrow, "checkBatchTransfer", integrationConnection }).ToArray());
            }
            finally
            {
                DataService.set(fx.Db);
            }
        }

        object Vega(string sql)
        {
            using (SqlConnection vega = new SqlConnection(vegaConnection))
            {
                vega.Open();
                return new SqlCommand(sql, vega).ExecuteScalar();
            }
        }

        int Count(string sql)
        {
            return Convert.ToInt32(Vega(sql));
        }

        int Sent()
        {
            using (SqlConnection con = new SqlConnection(integrationConnection))
            {
                con.Open();
                return Convert.ToInt32(new SqlCommand("select count(*) from Integration", con).ExecuteScalar());
            }
        }

        /// <summary>The day's documents: sales, return, cash and card collections, the expense.</summary>
        void AssertDaySent()
        {
            Assert.Equal(1, Count("select count(*) from F0001D0001TBLALFATBASLIK where BELGETIPI=21 and IADE=0"));
            Assert.Equal(2m, Convert.ToDecimal(Vega("select sum(h.MIKTAR) from F0001D0001TBLALFATHAREKET h join F0001D0001TBLALFATBASLIK b on b.IND=h.EVRAKNO where b.BELGETIPI=21")));
            Assert.Equal(1, Count("select count(*) from F0001D0001TBLALFATBASLIK where BELGETIPI=22 and IADE=1"));
            Assert.Equal(150m, Convert.ToDecimal(Vega("select sum(AFIYATI) from F0001D0001TBLTAHSILATHAREKET where BANKAID=0")));
            Assert.Equal(150m, Convert.ToDecimal(Vega("select sum(TUTAR) from F0001D0001TBLVISAGIRIS where BANKAID=1")));
            Assert.Equal(40m, Convert.ToDecimal(Vega("select sum(GIDER) from F0001D0001TBLKASAHAREKET")));
        }

        [Fact]
        public void DayIsSentOnceAndNotTwice()
        {
            MakeDay();
            Service("gonder");
            AssertDaySent();
            int sent = Sent();

            Service("gonder");
            AssertDaySent();
            Assert.Equal(sent, Sent());
        }

        [Fact]
        public void CancelRemovesTheSentDayAndItIsSentAgain()
        {
            MakeDay();
            Service("gonder");
            Service("iptal");
            Assert.Equal(0, Count("select count(*) from F0001D0001TBLALFATBASLIK"));
            Assert.Equal(0, Count("select count(*) from F0001D0001TBLTAHSILATBASLIK"));
            Assert.Equal(0, Count("select count(*) from F0001D0001TBLKASAHAREKET"));
            Assert.Equal(0, Sent());

            Service("gonder");
            AssertDaySent();
        }

        [Fact]
        public void ListShowsTheDayUnsentThenSent()
        {
            MakeDay();
            string log = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\ServiceLog_" + DateTime.Now.Date.ToShortDateString().Replace('/', '_') + ".txt";
            string line = "sube" + suffix + " Satış: ";
            Service("liste");
            Assert.Contains(line + "Aktarılan 0, Aktarılmayan 2", File.ReadAllText(log));
            Service("gonder");
            Service("liste");
            Assert.Contains(line + "Aktarılan 2, Aktarılmayan 0", File.ReadAllText(log));
        }

        [Fact]
        public void SoldProductGetsItsStockCard()
        {
            MakeDay();
            Service("gonder");
            int card = Count("select IND from F0001TBLSTOKLAR where STOKKODU=N'Adana Kebap' and MALINCINSI=N'Adana Kebap' and ALISKDVORANI=10");
            Assert.Equal("ADET", Vega("select b.BIRIMADI from F0001TBLSTOKLAR s join F0001TBLBIRIMLEREX b on b.IND=s.BIRIMEX and b.STOKNO=s.IND where s.IND=" + card));
            Assert.Equal(card, Count("select distinct STOKNO from F0001D0001TBLALFATHAREKET"));
        }
    }
}
